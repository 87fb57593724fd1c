/*
 * Adds a settable RecordViewModel to the pin properties it inherits from PinViewModel.
 */
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{
    public class DetailedPinViewModel : PinViewModel
    {
        public RecordViewModel RecordViewModel { get; set; }
    }
}
