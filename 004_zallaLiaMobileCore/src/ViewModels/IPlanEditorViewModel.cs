/*
 * Extends the plan view model with pin editing. It has flags that enable pin creation and
 * duplication, members that create a plain pin, a record pin or a record-pin workflow at a new
 * pin, and a handler for a duplicated pin. It also carries two workflow lists, and
 * CreateRecordPinAt returns a string dictionary.
 */
using System.Collections.Generic;
using System.ComponentModel;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Core.ViewModels
{
    public interface IPlanEditorViewModel : IPlanViewModel, INotifyPropertyChanged
    {
        bool CreatePinEnabled { get; set; }
        bool DuplicatePinEnabled { get; set; }
        void CreatePinAt(NewPin newPin);
		Dictionary<string, string> CreateRecordPinAt(NewPin newPin);
        void PinDuplicated(PinViewModel pin, NewPin newPin);

        List<WorkflowViewModel> AvailableWorkflowsForPinCreation { get; }
        List<WorkflowViewModel> AllAvailableWorkflows { get; }
        void CreateRecordPinWorkflow(NewPin newPin);
    }
}
