/*
 * Works out option group value mappings for form fields: whether a field can be mapped or has
 * mappings, which values are mapped for one field or a whole form, and which option groups relate
 * to a field's values.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Services
{
    public interface IOptionGroupValueMappingService
    {
        bool HasMappings(FormFieldViewModel field);

        IEnumerable<OptionGroupValue> GetMappedValuesForField(FormFieldViewModel field);

        IEnumerable<OptionGroup> GetOptionGroupsRelatedToFieldValues(FormFieldViewModel field);

        IEnumerable<OptionGroupValue> GetMappedValuesForForm(FormViewModel form);

        bool FieldCanBeMapped(FormFieldViewModel field);
    }
}
