/*
 * Named group of form fields, shown together as one section.
 */
using System.Collections.ObjectModel;

namespace zallaLia.Mobile.Core.ViewModels.Forms
{
    public class FormSectionViewModel : ViewModel
    {
        public string Name { get; set; }

        public ObservableCollection<FormFieldViewModel> Fields { get; set; }
    }
}
