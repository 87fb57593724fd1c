/*
 * Merges the option-type fields of several record definitions into one name-sorted list of filter
 * fields, and tracks which of them apply to the currently selected definitions. The constructor
 * fills AllFields once, while AvailableFields starts empty until RecalculateAvailable is called
 * with the selected definitions. Pending value selections are committed or cancelled across every
 * field in AllFields together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Helpers;

namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    public class FilterFieldsContainer
    {
        /// <summary>
        /// Scratch list used only while building; it is sorted, copied into AllFields and cleared
        /// again, so it is empty between calls.
        /// </summary>
        private List<FilterableField> _fieldHolder;

        public List<FilterableField> AllFields { get; set; }

        public ObservableCollection<FilterableField> AvailableFields { get; set; }

        public FilterFieldsContainer(IEnumerable<RecordDefinition> recordDefinitions)
        {
            AllFields = new List<FilterableField>();
            AvailableFields = new ObservableCollection<FilterableField>();
            _fieldHolder = new List<FilterableField>();
            BuildFromAllDefinitions(recordDefinitions);
        }

        private void BuildFromAllDefinitions(IEnumerable<RecordDefinition> recordDefinitions)
        {
            _fieldHolder.Clear();
            foreach (var definition in recordDefinitions)
                BuildFilterFields(definition);
            _fieldHolder = _fieldHolder.OrderBy(field => field.Name).ToList();
            AllFields.AddRange(_fieldHolder);
            _fieldHolder.Clear();
        }

        private void BuildFilterFields(RecordDefinition definition)
        {
            foreach (var field in definition.Fields.Where(field => field.Type == FieldType.Option))
            {
                // Fields merge when their names match ignoring case and they use the same option
                // group ID, so a "Status" field in two definitions sharing one group becomes a
                // single entry with two links. An entry is added only when no match exists, so at
                // most one match can be found and SingleOrDefault never meets duplicates.
                var found = _fieldHolder.SingleOrDefault(item => NameOrIndexKeyCrossMatches(item, field) && item.OptionGroup.OptionGroupID == field.OptionGroupID);
                if (found == null)
                {
                    _fieldHolder.Add(FilterableField.FromRecordFieldDefinition(field));
                }
                else
                {
                    found.AddAssociatedField(field);
                }
            }
        }

        private static bool NameOrIndexKeyCrossMatches(FilterableField item, RecordFieldDefinition field)
        {
            return item.Name.Equals(field.Name, StringComparison.OrdinalIgnoreCase);
        }

        public void RecalculateAvailable(IEnumerable<FilterRecordDefinition> selectedDefinitions)
        {
            // Copied to a list once so the nested Any calls below do not re-enumerate the caller's
            // sequence for every field.
            selectedDefinitions = selectedDefinitions.ToList();
            AvailableFields.Clear();
            // A field is available when at least one of its linked fields belongs to a selected
            // definition: one linked to definitions 3 and 7 is available when only 7 is selected.
            var available = AllFields.Where(item => item.LinkedDefinitionFields.Any(def => selectedDefinitions.Any(selectedDef => selectedDef.RecordDefinitionID == def.RecordDefinitionID))).OrderBy(field => field.Name).ToList();
            foreach (var field in AllFields.Where(item => !item.LinkedDefinitionFields.Any(def => selectedDefinitions.Any(selectedDef => selectedDef.RecordDefinitionID == def.RecordDefinitionID))).OrderBy(field => field.Name).ToList())
            {
                // Fields that drop out of view have their selected values toggled off, so choices
                // on hidden fields are not carried along.
                field.ToggleAllValuesToUnselected();
            }
            foreach (var field in AllFields)
                field.SetActiveRecordDefinitions(selectedDefinitions);
            AvailableFields.AddRange(available);
        }

        public void CancelPendingSelections()
        {
            foreach (var field in AllFields)
                field.CancelPending();
        }

        public void CommitPendingSelections()
        {
            foreach (var field in AllFields)
                field.CommitPending();
        }

        /// <summary>
        /// Looks only at AvailableFields, not AllFields.
        /// </summary>
        public List<FilterableField> FieldsWithSelectedValues => AvailableFields.Where(field => field.GetSelectedCount() > 0).ToList();

        public int FieldsWithSelectedValuesCount()
        {
            return AvailableFields.Count(field => field.GetSelectedCount() > 0);
        }
    }
}
