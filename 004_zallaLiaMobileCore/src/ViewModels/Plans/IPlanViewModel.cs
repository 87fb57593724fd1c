/*
 * Declares plan view state that raises property change notifications. It holds plan identity and
 * storage key, hotspot and pin collections with their current selections, and switches for
 * visibility, clustering and selection. It also holds pixel dimensions, a filter applied through
 * ApplyFilter, and a preview overlay flag. ViewPinTapped and PinTapped deal with pin taps, and
 * GetPickerTitle builds a title from a set of selected pins. HotspotsFromQrCode holds hotspots as
 * integers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using zallaLia.Mobile.Core.Annotations;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.ViewModels.Filtering;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{
    public interface IPlanViewModel : INotifyPropertyChanged
    {
        int ObjectID { get; set; }
        string StorageKey { get; set; }
        int PinRecordID { get; set; }

        ObservableCollection<PlanHotspotViewModel> Hotspots { get; set; }
        ObservableCollection<PinViewModel> Pins { get; set; }
        ObservableCollection<DetailedPinViewModel> ActivePins { get; set; }
        PlanHotspotViewModel SelectedHotspot { get; set; }
        ClusteredPoint SelectedClusteredPoint { get; set; }
        DetailedPinViewModel SelectedPin { get; set; }
        bool IsDuplicatePinMenuToDisplay { get; set; }
        bool HotspotsVisible { get; set; }
        bool PinsVisible { get; set; }
        bool ClusteringEnabled { get; set; }
        bool SelectionEnabled { get; set; }

        void ViewPinTapped(PinViewModel pin);
		string GetPickerTitle(IEnumerable<PinViewModel> selectedPins);

        FilterViewModel FilterViewModel { get; set; }
        void ApplyFilter();
        IPlanManager GetPlanManager { get; }

        int WidthInPixels { get; set; }
        int HeightInPixels { get; set; }

        bool ShowRecordPreviewOverlay { get; set; }

        DetailedPinViewModel PinTapped { get; set; }

        IEnumerable<int> HotspotsFromQrCode { get; set; }
    }
}
