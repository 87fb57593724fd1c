/*
 * Drives the filter screen: the user picks record definitions, and each change refreshes which
 * option fields are offered. Selection changes raise SelectionsChanged, whose handler rebuilds
 * SelectedItems and passes them to FilterFields.RecalculateAvailable. Commit and cancel cascade
 * from the definitions to every field, ToRecordFilter turns the committed state into a
 * RecordFilter, and CopyFromRecordFilter restores that state from one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Helpers;

namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    public class FilterViewModel : CancellableSelectionContainer<FilterRecordDefinition>
    {
        public ObservableCollection<FilterRecordDefinition> SelectedItems { get; set; }

        public event EventHandler ApplyFilter;

        public FilterFieldsContainer FilterFields { get; set; }

        public void TriggerFilterApplication()
        {
            ApplyFilter?.Invoke(this, EventArgs.Empty);
        }

        public FilterViewModel(IEnumerable<RecordDefinition> availableDefinition)
        {
            var defs = availableDefinition.ToList();
            Items = new ObservableCollection<FilterRecordDefinition>();
            PendingForSelection = new List<FilterRecordDefinition>();
            PendingForDeselection = new List<FilterRecordDefinition>();
            defs = defs.OrderBy(def => def.NameSingular).ToList();

            foreach (var definition in defs)
            {
                Items.Add(FilterRecordDefinition.FromRecordDefinition(definition));
            }
            // New FilterRecordDefinition instances start unselected, so this collection starts
            // empty.
            SelectedItems = new ObservableCollection<FilterRecordDefinition>(GetAllSelectedItems);

            // The handler uses FilterFields, which is assigned on the next line, so it must exist
            // before any selection change is raised.
            SelectionsChanged += UpdateAvailableItems;
            FilterFields = new FilterFieldsContainer(defs);
        }

        private void UpdateAvailableItems(object sender, EventArgs e)
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(GetAllSelectedItems);
            FilterFields.RecalculateAvailable(SelectedItems);
        }

        public override void CancelPending()
        {
            base.CancelPending();
            FilterFields.CancelPendingSelections();
        }

        public void ClearFilter()
        {
            // Pending changes are dropped first so the toggles below start from the committed
            // selection.
            CancelPending();
            foreach (var definition in Items.Where(def => def.Selected).ToList())
            {
                ToggleSelection(definition);
            }
            foreach (var field in FilterFields.AllFields)
            {
                // ToList copies the selected values before toggling, since each toggle changes the
                // set being filtered.
                foreach (var value in field.Items.Where(item => item.Selected).ToList())
                {
                    field.ToggleSelection(value);
                }
                field.CommitPending();
            }
            // The override also commits every field once more.
            CommitPending();
            SelectedItems.Clear();
        }

        public override void CommitPending()
        {
            base.CommitPending();
            FilterFields.CommitPendingSelections();
        }

        public RecordFilter ToRecordFilter()
        {
            var filter = new RecordFilter();
            foreach (var def in Items.Where(def => def.Selected))
            {
                filter.AddRecordDefinition(def);
            }
            foreach (var field in FilterFields.AvailableFields)
            {
                foreach (var value in field.GetSelectedValues())
                {
                    // GetSelectedValues yields one map per linked definition, and only maps for
                    // selected definitions are kept: a value on a field linked to definitions 3
                    // and 7, with only 7 selected, adds one map.
                    if (SelectedItems.Any(def => value.RecordDefinitionID == def.RecordDefinitionID))
                    {
                        filter.AddOptionGroupValue(value);
                    }
                }
            }
            return filter;
        }

        public void CopyFromRecordFilter(RecordFilter filter)
        {
            foreach (var definition in SelectedItems.ToList())
            {
                ToggleSelection(definition);
            }
            // The deselection is committed before reselecting, so definitions kept by the filter
            // are toggled from off to on.
            CommitPending();
            foreach (var def in filter.SelectedRecordDefinitions)
            {
                var recordDefinitionID = def;
                // Single throws if the filter names a definition ID not present in Items.
                var filterRecordDefinition = Items.Single(item => item.RecordDefinitionID == recordDefinitionID);
                ToggleSelection(filterRecordDefinition);
            }
            CommitPending();
            foreach (var selectedValue in filter.SelectedValues)
            {
                var field = FilterFields.AllFields.Single(item => item.LinkedDefinitionFields.Any(lnk => lnk.RecordFieldDefinitionID == selectedValue.FieldDefinitionID));
                var link = field.LinkedDefinitionFields.Single(item => item.RecordFieldDefinitionID == selectedValue.FieldDefinitionID);
                var recordDef = Items.Single(item => item.RecordDefinitionID == link.RecordDefinitionID);
                // A stored value whose definition is not yet selected selects that definition as
                // well, so its field can be found among AvailableFields below.
                if (!recordDef.Selected)
                {
                    ToggleSelection(recordDef);
                    CommitPending();
                }
                // This lookup relies on the commits above having refreshed AvailableFields through
                // SelectionsChanged.
                var filterField = FilterFields.AvailableFields.Single(item => item.LinkedDefinitionFields.Any(def => def.RecordFieldDefinitionID == selectedValue.FieldDefinitionID));
                var optionValue = filterField.Items.Single(item => item.ObjectID == selectedValue.ObjectID);
                // Skipped when already selected, since toggling would deselect it; this happens
                // when one value was stored once for each of several linked definitions.
                if (optionValue.Selected) continue;
                filterField.ToggleSelection(optionValue);
                filterField.CommitPending();
            }
        }
    }
}
