/*
 * One plan group row whose tap opens PlanListViewModel for that group. The pin record IDs stamped
 * on the row by PlanGroupViewModel travel along in the bundle.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{

    public class PlanGroupItemViewModel : MvxViewModel
    {

        public string Name { get; set; }
        public int ProjectID { get; set; }
        public int PlanCount { get; set; }
        public int ObjectID { get; set; }

        public int PinRecordID { get; set; }
        public int PinRecordDefinitionID { get; set; }

        /// <summary>
        /// PlanListViewModel.InitFromBundle reads "PlanGroupID" to filter plans. The pin keys are
        /// always sent, even as "0", so the list view always takes its pin branch.
        /// </summary>
        public ICommand ListGroupTappedCommand => new MvxCommand(() =>
            ShowViewModel<PlanListViewModel>(new MvxBundle(new Dictionary<string, string>
                                            {
                                                { "PlanGroupID", ObjectID.ToString() },
                                                { ViewModelLocator.PinRecordID, PinRecordID.ToString() },
                                                { ViewModelLocator.PinRecordDefinitionID, PinRecordDefinitionID.ToString() }
                                            })));
    }
}
