/*
 * Plain data holder for a record definition: its ID, singular and plural names, field prefix and
 * associated option groups.
 */
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class RecordDefinitionViewModel
    {
        public int ID { get; set; }
        public string NameSingular { get; set; }
        public string NamePlural { get; set; }
        public string FieldPrefix { get; set; }

        public ObservableCollection<OptionGroupViewModel> AssociatedOptionGroups { get; set; }
    }
}
