using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{
    /// <summary>
    /// A row of a plan list: a plan, or a plan group whose counts cover its whole subtree. Filled
    /// by SQLite-net from column aliases or by the plan service.
    /// </summary>
    public class PlanListItemViewModel : ViewModel
    {
        public int ObjectID { get; set; }
        public string Name { get; set; }
        public int PinCount { get; set; }
        public int HotspotCount { get; set; }
        public string StorageKey { get; set; }
        public PlanListItemType Type { get; set; }

        /// <summary>
        /// Set when the list was opened from a scanned QR code; passed on to the plan.
        /// </summary>
        public int OptionGroupValueId { get; set; }

        public int PinRecordID { get; set; }
        public int PinRecordDefinitionID { get; set; }

        /// <summary>
        /// A group opens the plan list of that group, a plan opens the plan; the pin record IDs
        /// travel along in both cases.
        /// </summary>
        public ICommand ListItemTappedCommand => new MvxCommand(() =>
        {
            if (Type == PlanListItemType.Group)
            {
                ShowViewModel<PlanListViewModel>(new MvxBundle(new Dictionary<string, string>
                {
                    { "PlanGroupID", ObjectID.ToString() },
                    { ViewModelLocator.PinRecordID, PinRecordID.ToString() },
                    { ViewModelLocator.PinRecordDefinitionID, PinRecordDefinitionID.ToString() }
                }));
                return;
            }

            ShowViewModel<PlanViewModel>(new Dictionary<string, string>
            {
                { ViewModelLocator.ObjectID, ObjectID.ToString() },
                { ViewModelLocator.OptionGroupValueIdFromQrCode, OptionGroupValueId.ToString() },
                { ViewModelLocator.PinRecordID, PinRecordID.ToString() },
                { ViewModelLocator.PinRecordDefinitionID, PinRecordDefinitionID.ToString() }
            });
        });
    }
}
