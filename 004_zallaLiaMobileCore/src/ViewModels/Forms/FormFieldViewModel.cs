/*
 * Holds the editable value of one form field and tells listeners when it changes. The typed value
 * setters raise property-change notifications for the value and any derived display properties,
 * and most of them call FireValuesAltered to raise FieldUpdated. Option-group values travel two
 * ways: SetAvailableOptionGroupValues prunes selections that are no longer allowed and raises
 * ValuesAltered, while SetSelectedOptionGroupValues replaces the selection and raises
 * SelectedValuesUpdated. The workflow service starts field workflows and reports whether linked
 * records exist; the search service supplies autocomplete suggestions.
 */
using System;
using zallaLia.Mobile.Core.Data.Records;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.Services;
using Cirrious.CrossCore;

namespace zallaLia.Mobile.Core.ViewModels.Forms
{
    public class FormFieldViewModel : ViewModel
    {
        public delegate void FormFieldUpdated(FormFieldViewModel sender, ObservableCollection<OptionGroupValueViewModel> values);

        public delegate void FormFieldValueUpdated();
        public event FormFieldUpdated SelectedValuesUpdated;

        public event FormFieldUpdated ValuesAltered;

        public event FormFieldValueUpdated FieldUpdated;

        public int ID { get; set; }

        public int RecordFieldDefinitionID { get; set; }
        public string Name { get; set; }

        public bool IsRequired { get; set; }

        public bool IsTimestamp { get; set; }

        private string _stringValue;

        private int? _integerValue;

        private bool _booleanValue;

        private DateTime? _dateTimeValue;

        private string _urlValue;
        private bool _hasLinkedRecords;

        /// <summary>
        /// Resolved only in the constructor and only for string fields. When it is null,
        /// AutoCompleteValues returns an empty list.
        /// </summary>
        private readonly IFieldSearchService _searchStore;

        private readonly IWorkflowService _workflowService;

        private bool _canStartWorkflow;
        
        private string _currentTextHint;

        private SignatureViewModel _signature;

        public bool CanStartWorkflow
        {
            get { return _canStartWorkflow; }
            set
            {
                _canStartWorkflow = value;
                RaisePropertyChanged(() => CanStartWorkflow);
                RaisePropertyChanged(() => CanStartWorkflowAndBoolEnabled);
            }
        }

        /// <summary>
        /// False for a boolean field whose value is false, even when CanStartWorkflow is true. Both
        /// CanStartWorkflow and BooleanValue raise a change for this property.
        /// </summary>
        public bool CanStartWorkflowAndBoolEnabled => CanStartWorkflow && (FieldType != FieldType.Boolean || BooleanValue);

        public FormFieldViewModel()
        {
            if(FieldType == FieldType.String)
            {
                _searchStore = Mvx.Resolve<IFieldSearchService>();
            }

            _workflowService = Mvx.Resolve<IWorkflowService>();
        }

        public bool HasLinkedRecords
        {
            get { return _hasLinkedRecords; }
            set
            {
                _hasLinkedRecords = value;
                RaisePropertyChanged(() => HasLinkedRecords);
            }
        }

        public string StringValue
        {
            get { return _stringValue; }
            set
            {
                _stringValue = value;
                RaisePropertyChanged(() => StringValue);
                // Suggestions are computed from the current text, so a change is raised for them
                // on every edit.
                RaisePropertyChanged(() => AutoCompleteValues);

                FireValuesAltered();
            }
        }

        public string CurrentTextHint
        {
            get { return _currentTextHint; }
            set
            {
                // Null or empty hints are ignored, so the previous hint stays in place.
                if(String.IsNullOrEmpty(value))
                {
                    return;
                }
                
                _currentTextHint = value;
                RaisePropertyChanged(() => CurrentTextHint);
            }
        }

        /// <summary>
        /// Writes the backing field directly, so picking a suggestion updates StringValue but
        /// neither refreshes the suggestions nor raises FieldUpdated.
        /// </summary>
        public string SelectedAutoCompleteValue
        {
            set
            {
                _stringValue = value;
                RaisePropertyChanged(() => StringValue);
            }
        }

        public List<string> AutoCompleteValues
        {
            get
            {
                // The field definition ID and the current text are passed to the search service on
                // every read.
                return _searchStore != null  ? _searchStore.Search(RecordFieldDefinitionID, _stringValue, 3) : new List<string>();
            }
        }

        public string UrlValue
        {
            get { return _urlValue; }
            set
            {
                _urlValue = value;
                RaisePropertyChanged(() => UrlValue);
                FireValuesAltered();
            }
        }

        public int? IntegerValue
        {
            get { return _integerValue; }
            // Unlike the other value setters, this one does not call FireValuesAltered.
            set
            {
                _integerValue = value;
                RaisePropertyChanged(() => IntegerValue);
            }

        }

        public bool BooleanValue
        {
            get { return _booleanValue; }
            set
            {
                _booleanValue = value;

                RaisePropertyChanged(() => BooleanValue);
                RaisePropertyChanged(() => CanStartWorkflowAndBoolEnabled);

                FireValuesAltered();
            }
        }

        public DateTime? DateTimeValue
        {
            get { return _dateTimeValue; }
            set
            {
                _dateTimeValue = value;
                RaisePropertyChanged(() => DateTimeValue);
                RaisePropertyChanged(() => Date);
                RaisePropertyChanged(() => Time);

                FireValuesAltered();
            }
        }

        /// <summary>
        /// Raises FieldUpdated, not ValuesAltered; ValuesAltered is raised only by
        /// SetAvailableOptionGroupValues.
        /// </summary>
        private void FireValuesAltered()
        {
            if(FieldUpdated != null)
            {
                FieldUpdated();
            }
        }

        public SignatureViewModel Signature
        {
            get { return _signature; }

            set
            {
                _signature = value;
                RaisePropertyChanged(() => Signature);
            }
        }

        /// <summary>
        /// Uses the current culture's short date pattern ("d"), or an empty string when no date is
        /// set. Time below does the same with the short time pattern ("t").
        /// </summary>
        public string Date
        {
            get
            {
                if(_dateTimeValue.HasValue)
                {
                    return _dateTimeValue.Value.ToString("d");
                }

                return "";
            }
        }

        public string Time
        {
            get
            {
                if(_dateTimeValue.HasValue)
                {
                    return _dateTimeValue.Value.ToString("t");
                }

                return "";
            }
        }

        /// <summary>
        /// A new command is built on each read, and it captures ID and WorkflowContextIdentifier
        /// only when it runs.
        /// </summary>
        public ICommand StartFormFieldWorkflow
        {
            get
            {
                return new MvxCommand(() => _workflowService.StartFormFieldWorkflow(ID, WorkflowContextIdentifier));
            }
        }

        public ICommand ShowLinkedRecords
        {
            get
            {
                return new MvxCommand(
                    () =>
                        ShowViewModel<RecordFieldAssociatedRecordsViewModel>(new RecordFieldAssociatedRecordParameters
                                                                             {
                                                                                 WorkflowFormFieldID = ID,
                                                                                 WorkflowContextIdentifier =
                                                                                     WorkflowContextIdentifier
                                                                             }));
            }
        }

        public ObservableCollection<OptionGroupValueViewModel> OptionValues { get; set; }

        public ObservableCollection<OptionGroupValueViewModel> AvailableOptionValues { get; set; }

        public string GetOptionValuesDisplay()
        {
            return (string.Join(", ", OptionValues.Select(value => value.Description)));
        }

        public string OptionValueDisplay
        {
            get
            {
                return GetOptionValuesDisplay();
            }
        }

        public OptionGroupViewModel OptionGroupViewModel { get; set; }

        public FieldType FieldType { get; set; }

        public bool MultiSelect { get; set; }

        public bool Locked { get; set; }

        public string WorkflowContextIdentifier { get; set; }

        /// <summary>
        /// Each assignment goes through its property setter, so copying a record raises change
        /// notifications and can call FireValuesAltered several times.
        /// </summary>
        public void CopyValuesFromRecordField(RecordField recordField)
        {
            StringValue = recordField.StringState;
            IntegerValue = recordField.IntState;
            BooleanValue = recordField.BoolState;
            DateTimeValue = recordField.DateState;
            UrlValue = recordField.UrlState;

            var optionValues = recordField.OptionValues.Select(val => new OptionGroupValueViewModel
            {
                ObjectID = val.GetOptionID(),
                Description = val.StringRepresentation,
            });

            // Replaces the collection instance without raising a property change for OptionValues.
            OptionValues = new ObservableCollection<OptionGroupValueViewModel>(optionValues);
        }

        /// <summary>
        /// Refills AvailableOptionValues in place, then drops any selected value whose ObjectID is
        /// not among the new available values. For example, with selected IDs {1, 4} and available
        /// {1, 2, 3}, entry 4 is removed and ValuesAltered is raised with {1}. Nothing is raised
        /// when no entry is removed.
        /// </summary>
        public void SetAvailableOptionGroupValues(OptionGroupValueViewModel[] availableValues)
        {
            var valuesRemoved = false;
            AvailableOptionValues.Clear();
            AvailableOptionValues.AddRange(availableValues);

            // Lazy query over AvailableOptionValues; it is evaluated inside the ToList below,
            // after the refill.
            var allowedValueIds = AvailableOptionValues.Select(value => value.ObjectID);

            var removedValueIds = OptionValues.Where(value => !allowedValueIds.Contains(value.ObjectID)).ToList();
            
            // Walks from the end so RemoveAt does not shift the indices of entries still to be
            // visited.
            for (int i = OptionValues.Count - 1; i > -1; i--)
            {
                var value = OptionValues[i];
                if (removedValueIds.Contains(value))
                {
                    valuesRemoved = true;
                    OptionValues.RemoveAt(i);
                }
            }

            if (valuesRemoved)
            {
                if (ValuesAltered != null)
                {
                    ValuesAltered(this, OptionValues);
                }
            }
        }

        public void SetSelectedOptionGroupValues(OptionGroupValueViewModel[] selectedValues)
        {
            // Don't want to merge the current values in to the newly selected values
            var itemsToRemove = new List<int>();
            if (!MultiSelect)
            {
                var selectedIds = selectedValues.Select(value => value.ObjectID);
                itemsToRemove = OptionValues.Where(value => selectedIds.Contains(value.ObjectID)).Select(value => value.ObjectID).ToList();
            }

            // Cleared and refilled in place, so bindings to this same collection receive the
            // updates.
            OptionValues.Clear();
            foreach (OptionGroupValueViewModel value in selectedValues.Where(value => !itemsToRemove.Any(val => itemsToRemove.Contains(value.ObjectID))))
            {
                OptionValues.Add(value);
            }

            // Subscribers get the live OptionValues collection, followed by a refresh of the
            // joined description text and FieldUpdated.
            if (SelectedValuesUpdated != null)
            {
                SelectedValuesUpdated(this, OptionValues);
            }

            RaisePropertyChanged(() => OptionValueDisplay);
            FireValuesAltered();
        }

        /// <summary>
        /// Resolves the workflow service again on each call, and assigns through HasLinkedRecords
        /// so a change notification is raised.
        /// </summary>
        public void UpdateState()
        {
            var existForFormField = Mvx.Resolve<IWorkflowService>().LinkedRecordsExistForFormField(ID, WorkflowContextIdentifier);
            HasLinkedRecords = existForFormField;
        }
    }
}
