using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Services
{
    /// <summary>
    /// How a record list shows its records: list or overdue view, and the order of the rows.
    /// </summary>
    public class DataSourceDisplayOptions
    {
        public RecordListDisplayType DisplayType { get; set; }

        public OrderByField OrderByField { get; set; }
    }
}
