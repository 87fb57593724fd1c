/*
 * Two view-model types: a record list view model that holds its record view models and closes
 * itself through the base Close, and a plain holder for a plan tile's coordinates, zoom level and
 * storage key.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.Data;

using Xamarin.Essentials;

namespace zallaLia.Mobile.Android.ViewModels
{
    public class PlanRecordListViewModel : Core.ViewModels.ViewModel
    {
        public List<RecordViewModel> RecordViewModels { get; set; }

        public void Close() => base.Close(this);
    }

    public class PlanTileViewModel
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int ZoomLevel { get; set; }
        public string StorageKey { get; set; }
    }
}
