/*
 * Describes one workflow entry and opens its first screen when tapped. The screen shown is picked
 * by InitialViewType.
 */
using zallaLia.Mobile.Core.Services;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.ViewModels.Forms
{
    public class WorkflowViewModel : ViewModel
    {
        public int ObjectID { get; set; }

        public int RecordDefinitionID { get; set; }

        public string Name { get; set; }

        public string ButtonText { get; set; }

        public NodeType InitialViewType { get; set; }

        public int OptionGroupValueIdFromQrCode { get; set; }

        public ICommand ItemTappedCommand
        {
            get { return new MvxCommand(GoToNode); }
        }

        /// <summary>
        /// Only FormNode and ChoiceNode navigate; any other node type makes the tap do nothing.
        /// Both screens receive the workflow ID and the QR-code option value ID as strings, so an
        /// unset QR value is sent as "0".
        /// </summary>
        private void GoToNode()
        {
            if (InitialViewType == NodeType.FormNode)
            {
                ShowViewModel<FormViewModel>(new Dictionary<string, string>
                                                 {
                                                     {ViewModelLocator.WorkflowID, ObjectID.ToString()},
                                                     {ViewModelLocator.OptionGroupValueIdFromQrCode, OptionGroupValueIdFromQrCode.ToString()}
                                                 });
            }
            else if (InitialViewType == NodeType.ChoiceNode)
            {
                ShowViewModel<ChoiceViewModel>(new Dictionary<string, string>
                                                   {
                                                       {ViewModelLocator.WorkflowID, ObjectID.ToString()},
                                                       {ViewModelLocator.OptionGroupValueIdFromQrCode, OptionGroupValueIdFromQrCode.ToString()}
                                                   });
            }
        }

        public bool PlanApplicable { get; set; }
    }
}
