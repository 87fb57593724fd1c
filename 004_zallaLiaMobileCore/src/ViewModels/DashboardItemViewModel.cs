/*
 * Wraps a dashboard's ID, its name and its widget view models. It relays every widget's
 * FilterSelected event through the dashboard's own FilterSelected event, so listeners need to
 * subscribe only to the dashboard.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Data;
namespace zallaLia.Mobile.Core.ViewModels
{
    public class DashboardItemViewModel : ViewModel
    {
        public DashboardItemViewModel(int id, string name, IEnumerable<WidgetItemViewModel> widgets)
        {
            ID = id;
            DashboardName = name;
            Widgets = new ObservableCollection<WidgetItemViewModel>(widgets);
            // Handlers are attached only to the widgets present at construction, so widgets added
            // afterwards, or a replacement Widgets collection, are not relayed.
            foreach (var wid in Widgets)
            {
                wid.FilterSelected += (filter) =>
                {
                    if(FilterSelected != null)
                    {
                        FilterSelected(filter);
                    }
                };
            }
        }

        public int ID { get; set; }
        public string DashboardName { get; set; }

        public ObservableCollection<WidgetItemViewModel> Widgets { get; set; }


        #region Navigation

        public event FilterChosen FilterSelected;
       
        #endregion
    }
}
