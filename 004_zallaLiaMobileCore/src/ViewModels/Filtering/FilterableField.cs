/*
 * Represents one merged option field in the filter: its values come from the option group of the
 * first field definition seen, and LinkedDefinitionFields records every record definition field
 * merged into it. Value selections go through the inherited pending and commit lists. The active
 * definitions set by the container decide the display label, and GetSelectedValues expands each
 * selected value into one map per linked field.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    public class FilterableField : CancellableSelectionContainer<OptionGroupValueViewModel>
    {
        /// <summary>
        /// Snapshot of the definitions selected in the filter, replaced wholesale by
        /// SetActiveRecordDefinitions; it may include definitions this field is not linked to.
        /// </summary>
        private readonly List<FilterRecordDefinition> _activeDefinitions = new List<FilterRecordDefinition>();

        public static FilterableField FromRecordFieldDefinition(RecordFieldDefinition definition)
        {
            var field = new FilterableField
            {
                Name = definition.Name,
                LinkedDefinitionFields = new List<LinkedRecordDefinitionField>(),
                Items = new ObservableCollection<OptionGroupValueViewModel>(GetOptionValueShallowCloneToAvoidUsingSameInstanceValueForFieldsSharingAnOptionGroup(definition.OptionGroup)),
                OptionGroup = FilterOptionGroup.FromOptionGroup(definition.OptionGroup),
                PendingForSelection = new List<OptionGroupValueViewModel>(),
                PendingForDeselection = new List<OptionGroupValueViewModel>(),
                IndexKey = definition.IndexKey
            };
            // The creating field becomes the first link; later matches are appended by
            // AddAssociatedField.
            field.LinkedDefinitionFields.Add(new LinkedRecordDefinitionField(definition.RecordDefinition.NameSingular, definition.RecordDefinitionID, definition.ID));
            return field;
        }

        /// <summary>
        /// Builds a new view model per value, copying Selected as well, so selecting a value in one
        /// field does not mark it in another field sharing the same option group.
        /// </summary>
        private static IEnumerable<OptionGroupValueViewModel> GetOptionValueShallowCloneToAvoidUsingSameInstanceValueForFieldsSharingAnOptionGroup(OptionGroup optionGroup)
        {
            return optionGroup.ViewModelValues.Select(value => new OptionGroupValueViewModel
            {
                Description = value.Description,
                OptionGroupID = value.OptionGroupID,
                ObjectID = value.ObjectID,
                Selected = value.Selected
            });
        }

        public List<OptionGroupValueViewModel> SelectedValues => GetAllSelectedItems.ToList();

        public int GetSelectedCount()
        {
            return GetAllSelectedItems.Count();
        }

        public void AddAssociatedField(RecordFieldDefinition field)
        {
            LinkedDefinitionFields.Add(new LinkedRecordDefinitionField(field.RecordDefinition.NameSingular, field.RecordDefinitionID, field.ID));
        }

        public List<LinkedRecordDefinitionField> LinkedDefinitionFields { get; set; }

        public string Name { get; set; }

        public string DisplayName
        {
            get
            {
                if (_activeDefinitions.Count == 0 || _activeDefinitions.Count == 1)
                {
                    return Name;
                }
                // Lists the names of linked definitions that are active: Name "Status" linked to
                // Task (ID 2) and Defect (ID 5), with definitions 2, 5 and 9 active, gives "Status
                // (Task, Defect)", while 2 and 9 active gives "Status (Task)".
                return $"{Name} ({string.Join(", ", from field in LinkedDefinitionFields where _activeDefinitions.Any(def => def.RecordDefinitionID == field.RecordDefinitionID) select field.RecordDefinitionName)})";
            }
        }

        public string IndexKey { get; set; }

        public bool Selected => Items.Any(val => val.Selected);

        public FilterOptionGroup OptionGroup { get; set; }

        /// <summary>
        /// Lazy; two selected values on a field with two links yield four maps, one for each
        /// pairing of value and linked field.
        /// </summary>
        public IEnumerable<OptionGroupValueMap> GetSelectedValues()
        {
            foreach (var value in Items.Where(val => val.Selected))
            {
                foreach (var field in LinkedDefinitionFields)
                    yield return new OptionGroupValueMap(value, OptionGroup, field.RecordFieldDefinitionID, field.RecordDefinitionID);
            }
        }

        public void ToggleAllValuesToUnselected()
        {
            foreach (var val in GetAllSelectedItems)
            {
                ToggleSelection(val);
            }
        }

        public void SetActiveRecordDefinitions(IEnumerable<FilterRecordDefinition> selectedDefinitions)
        {
            _activeDefinitions.Clear();
            foreach (var def in selectedDefinitions)
                _activeDefinitions.Add(def);
        }
    }
}
