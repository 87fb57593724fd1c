/*
 * Fills a form view model with values taken from stored records, plans and hotspots, so a form can
 * be opened for editing, duplicated from a plan link, or given preset option choices. Record-based
 * paths load a record with its fields, frames and their values through parameterised SQL on the
 * user database. Record fields are applied to the form first, then form frames in ascending Order,
 * so frame values override field values for the same definition. Plan and hotspot paths map
 * option-group value mappings onto option fields of the current workflow node and lock them. Frame
 * application keeps per-instance state in a list of already-cleared option fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Services
{
    internal class DuplicationService : IDuplicationService
    {
        /// <summary>
        /// Repositories and data context supplied by the constructor; GetRecord and the query
        /// helpers read through the data context's user database connection rather than a
        /// repository.
        /// </summary>
        private readonly IRepository<PlanHotspot> _hotspotRepository;
        private readonly IRepository<Plan> _planRepository;
        private readonly IDataContext _dataContext;
        private readonly IRecordRepository _recordRepository;
        /// <summary>
        /// IDs of form field view models whose option values have already been cleared during the
        /// current ApplyFrameToForm call; shared instance state, so frame application on one
        /// instance is not reentrant.
        /// </summary>
        private readonly List<Int32> _clearedOptionFields = new List<Int32>();

        public DuplicationService(IRepository<PlanHotspot> hotspotRepository, IRepository<Plan> planRepository, IDataContext dataContext, IRecordRepository recordRepository)
        {
            _hotspotRepository = hotspotRepository;
            _planRepository = planRepository;
            _dataContext = dataContext;
            _recordRepository = recordRepository;
        }

        /// <summary>
        /// Does nothing when the form has no hotspot or hotspot ID 0; otherwise the hotspot's
        /// option-group value mappings are applied and every touched option field is locked.
        /// </summary>
        public void ApplyHotspotInformation(FormViewModel model)
        {
            if (model.AssociatedHotspot == null || model.AssociatedHotspot == 0)
            {
                return;
            }

            var hotspot = _hotspotRepository.Get(model.AssociatedHotspot.Value);
            TryApplyOptionGroupValueToForm(hotspot.OptionGroupValueMappings, model, true);
        }

        /// <summary>
        /// Same flow as ApplyHotspotInformation, but the mappings come from the form's plan.
        /// </summary>
        public void ApplyPlanInformation(FormViewModel model)
        {
            if (model.PlanID == null || model.PlanID == 0)
            {
                return;
            }

            var plan = _planRepository.Get(model.PlanID.Value);
            TryApplyOptionGroupValueToForm(plan.OptionGroupValueMappings, model, true);
        }

        /// <summary>
        /// Returns early only when PlanLinkToDuplicate is null or 0, yet GetRecord still prefers a
        /// nonzero RecordId, so that record is the one copied in that case.
        /// </summary>
        public void DuplicatePlanLink(FormViewModel form)
        {
            if (form.PlanLinkToDuplicate == null || form.PlanLinkToDuplicate == 0)
            {
                return;
            }

            var record = GetRecord(form);

            // Fields are applied unlocked; frames follow so their values overwrite matching
            // fields.
            foreach (var field in record.Fields)
            {
                TryApplyFieldToForm(field, form, false);
            }

            // Only form frames are copied, and sorting by Order makes a later frame win when two
            // frames set the same field.
            foreach (var frame in record.Frames.Where(frame => frame.FrameType == FrameType.FormFrame).OrderBy(frame => frame.Order).ToList())
            {
                ApplyFrameToForm(frame, form);
            }
        }

        /// <summary>
        /// Loads the record and attaches Fields, Frames, field option values, frame values and
        /// hyperlink values, in that order; the value loaders need Fields and Frames to be set
        /// first.
        /// </summary>
        private Record GetRecord(FormViewModel form)
        {
            Record record;
            // A nonzero RecordId selects the record directly; otherwise the record is reached
            // through the plan link. Single throws when the query returns no row or more than one.
            if (form.RecordId != 0)
            {
                record = _dataContext.UserDatabaseConnection.Query<Record>(@"
                                            SELECT Record.*
                                            FROM Record
                                            WHERE Record.ID = ? ", form.RecordId).Single();
            }
            else
            {
                record = (_dataContext.UserDatabaseConnection.Query<Record>(@"
                               SELECT Record.*
                                FROM PlanLink
                                JOIN Record ON Record.ID = PlanLink.RecordID
                                WHERE PlanLink.ID = ? ", form.PlanLinkToDuplicate).Single());
            }

            record.Fields = _dataContext.UserDatabaseConnection.Query<RecordField>(@"
                                        SELECT RecordField.*
                                        FROM Record
                                        JOIN RecordField ON RecordField.RecordID = Record.ID
                                        WHERE Record.ID = ? ", record.ID);

            record.Frames = _dataContext.UserDatabaseConnection.Query<RecordFrame>(@"
                                        SELECT RecordFrame.*
                                        FROM Record
                                        JOIN RecordFrame ON RecordFrame.RecordID = Record.ID
                                        WHERE Record.ID = ? ", record.ID);
            
            // The {0} in each of these queries is replaced with one "?" placeholder per field or
            // frame ID by the helper it is passed to.
            SetFieldValues(record, @"
                                      SELECT RecordFieldOptionValue.*
                                        FROM RecordField
                                        JOIN RecordFieldOptionValue ON RecordFieldOptionValue.RecordFieldID = RecordField.ID
                                        WHERE RecordField.ID IN ({0})
                                        ");

            SetFrameValues(record, @"
                                        SELECT RecordFrameValue.*
                                        FROM RecordFrame
                                        JOIN RecordFrameValue ON RecordFrameValue.RecordFrameID = RecordFrame.ID
                                        WHERE RecordFrame.ID IN ({0})
                                        ");

            SetHyperlinkValues(record, @"
                                        SELECT RecordFrameHyperlinkValue.*
                                        FROM RecordFrame
                                        JOIN RecordFrameHyperlinkValue ON RecordFrameHyperlinkValue.RecordFrameID = RecordFrame.ID
                                        WHERE RecordFrame.ID IN ({0})
                                        ");

            return record;
        }

        /// <summary>
        /// Attaches hyperlink values to frames by grouping rows on RecordFrameID; a frame with no
        /// rows keeps whatever HyperlinkValues it already had.
        /// </summary>
        private void SetHyperlinkValues(Record record, string hyperlinkValueQuery)
        {
            // For frames with IDs 7, 9 and 12 this builds "?, ?, ?" and the boxed arguments 7, 9,
            // 12, which are bound to the IN list in the same order.
            var propertyNamesCommaSeperated = String.Join(", ", record.Frames.Select(fld => "?"));
            var propertyValues = record.Frames.Select(fld => fld.ID).OfType<Object>();

            hyperlinkValueQuery = String.Format(hyperlinkValueQuery, propertyNamesCommaSeperated);

            var valueGroupings = _dataContext.UserDatabaseConnection.Query<RecordFrameHyperlinkValue>(hyperlinkValueQuery, propertyValues.ToArray()).GroupBy(val => val.RecordFrameID);
            foreach (var valueGrouping in valueGroupings)
            {
                var values = valueGrouping.ToList();
                // Single throws if a returned row names a frame ID not present in the record or
                // present twice.
                record.Frames.Single(frm => frm.ID == valueGrouping.Key).HyperlinkValues = values;
            }
        }

        /// <summary>
        /// Same pattern as SetHyperlinkValues for plain frame values; a frame without rows keeps
        /// its existing Values, which ApplyFrameToForm treats as nothing to apply when null.
        /// </summary>
        private void SetFrameValues(Record record, string recordFrameValuesQuery)
        {
            var propertyNamesCommaSeperated = String.Join(", ", record.Frames.Select(fld => "?"));
            var propertyValues = record.Frames.Select(fld => fld.ID).OfType<Object>();

            recordFrameValuesQuery = String.Format(recordFrameValuesQuery, propertyNamesCommaSeperated);

            var valueGroupings = _dataContext.UserDatabaseConnection.Query<RecordFrameValue>(recordFrameValuesQuery, propertyValues.ToArray()).GroupBy(val => val.RecordFrameID);
            foreach (var valueGrouping in valueGroupings)
            {
                var values = valueGrouping.ToList();
                record.Frames.Single(frm => frm.ID == valueGrouping.Key).Values = values;
            }
        }

        /// <summary>
        /// Unlike the frame loaders, every field first gets empty OptionValues and Signatures
        /// lists, so a field without option rows ends with an empty list rather than a stale or
        /// null one.
        /// </summary>
        private void SetFieldValues(Record record, string optionValuesQuery)
        {
            var propertyNamesCommaSeperated = String.Join(", ", record.Fields.Select(fld => "?"));
            var propertyValues = record.Fields.Select(fld => fld.ID).OfType<Object>();

            optionValuesQuery = String.Format(optionValuesQuery, propertyNamesCommaSeperated);

            var optionValueGroupings = _dataContext.UserDatabaseConnection
                                           .Query<RecordFieldOptionValue>(optionValuesQuery, propertyValues.ToArray())
                                           .GroupBy(val => val.RecordFieldID);

            foreach (var field in record.Fields)
            {
                field.OptionValues = new List<RecordFieldOptionValue>();
                field.Signatures = new List<RecordFieldSignature>();
            }

            // Each group replaces the empty list created above for its field.
            foreach (var recordFieldOptionValues in optionValueGroupings)
            {
                var values = recordFieldOptionValues.ToList();
                record.Fields.Single(fld => fld.ID == recordFieldOptionValues.Key).OptionValues = values;
            }
        }

        public void ApplyFrameToForm(RecordFrame recordFrame, FormViewModel form)
        {
            // Cleared per frame, so the first option value of a field within this frame replaces
            // what the field held, and later values in the same frame add to it. A later frame
            // clears the field again and replaces it.
            _clearedOptionFields.Clear();

            if (recordFrame.Values == null)
            {
                return;
            }

            // Loads the workflow form field definitions for all values in one query, keyed by ID,
            // so each value below is resolved without a further query.
            var workflowFormFields = GetAllItemsByID<WorkflowFormField>(recordFrame.Values.Select(val => Convert.ToInt32(val.FormFieldID)).ToList());

            foreach (var value in recordFrame.Values)
            {
                int formFieldID;
                // Values with no FormFieldID are skipped; the indexer throws if an ID has no
                // matching WorkflowFormField row.
                if (value.FormFieldID != null)
                {
                    formFieldID = value.FormFieldID.Value;
                    TryApplyValueToForm(workflowFormFields[formFieldID], value, form);
                }
            }
        }

        /// <summary>
        /// Same field-then-frame sequence as DuplicatePlanLink, with no early return, followed by
        /// replacing the form's files with those attached to the record through the record
        /// repository.
        /// </summary>
        public void SetInfoForEdit(FormViewModel form)
        {
            var record = GetRecord(form);

            var recordFiles = _recordRepository.Get(record.ID).RecordFiles;

            foreach (var field in record.Fields)
            {
                TryApplyFieldToForm(field, form, false);
            }

            foreach (var frame in record.Frames.Where(frame => frame.FrameType == FrameType.FormFrame).OrderBy(frame => frame.Order).ToList())
            {
                ApplyFrameToForm(frame, form);
            }
            
            SetRecordFiles(recordFiles, form);
        }

        /// <summary>
        /// Materialised once so the three filters below enumerate the same list; a file that
        /// matches more than one flag is added to each matching collection.
        /// </summary>
        public void SetRecordFiles(IEnumerable<RecordFile> recordFiles, FormViewModel form)
        {
            recordFiles = recordFiles.ToList();

            form.Images.Clear();
            form.Images.AddRange(FileViewModelConverter.FromDbModels(recordFiles.Where(file => file.IsImage)));

            form.Videos.Clear();
            form.Videos.AddRange(FileViewModelConverter.FromDbModels(recordFiles.Where(file => file.IsVideo)));

            form.Documents.Clear();
            form.Documents.AddRange(FileViewModelConverter.FromDbModels(recordFiles.Where(file => file.IsDocument)));
        }

        /// <summary>
        /// A value reaches every form field that shares its workflow field's
        /// RecordFieldDefinitionID, and each such field takes the value's Locked flag.
        /// </summary>
        private void TryApplyValueToForm(WorkflowFormField valueWorkflowFormField, RecordFrameValue value, FormViewModel form)
        {
            foreach (var formFieldViewModel in form.Sections.SelectMany(section => section.Fields).Where(fld => fld.RecordFieldDefinitionID == valueWorkflowFormField.RecordFieldDefinitionID))
            {
                CopyValueToField(formFieldViewModel, value);
                formFieldViewModel.Locked = value.Locked;
            }
        }

        private void CopyValueToField(FormFieldViewModel formFieldViewModel, RecordFrameValue value)
        {
            // Empty values leave non-option fields untouched; option fields still go on so the
            // field can be cleared for this frame.
            if (string.IsNullOrEmpty(value.Value) && formFieldViewModel.FieldType != FieldType.Option)
            {
                return;
            }

            switch (formFieldViewModel.FieldType)
            {
                case FieldType.Boolean:
                    // bool.Parse accepts "True" or "False" in any letter case and throws on
                    // anything else, as do the int and DateTime parses below.
                    formFieldViewModel.BooleanValue = bool.Parse(value.Value);
                    break;
                case FieldType.String:
                    formFieldViewModel.StringValue = value.Value;
                    formFieldViewModel.SelectedAutoCompleteValue = value.Value;
                    break;
                case FieldType.Integer:
                    // The text "none" becomes 0; the stored value object itself is rewritten, not
                    // just the form field.
                    if (value.Value == "none")
                    {
                        value.Value = "0";
                    }
                    formFieldViewModel.IntegerValue = int.Parse(value.Value);
                    break;
                case FieldType.Date:
                case FieldType.Time:
                case FieldType.DateTime:
                    // Date, Time and DateTime all share one parsed DateTime; the parse follows the
                    // current culture.
                    formFieldViewModel.DateTimeValue = DateTime.Parse(value.Value);
                    break;
                case FieldType.Option:
                    AddOptionGroupValueFromFrame(value, formFieldViewModel);
                    break;
                case FieldType.Hyperlink:
                    formFieldViewModel.UrlValue = value.Value;
                    break;
                case FieldType.Signature:
                    break;
            }
        }

        /// <summary>
        /// The first option value seen for a field within a frame clears it; later ones append.
        /// Matching entries come from the option group's ViewModelValues by ObjectID, so an
        /// ObjectID with no match adds nothing.
        /// </summary>
        private void AddOptionGroupValueFromFrame(RecordFrameValue value, FormFieldViewModel formFieldViewModel)
        {
            if (!_clearedOptionFields.Contains(formFieldViewModel.ID))
            {
                formFieldViewModel.OptionValues.Clear();
                _clearedOptionFields.Add(formFieldViewModel.ID);
            }

            formFieldViewModel.OptionValues.AddRange(formFieldViewModel.OptionGroupViewModel.OptionGroup.ViewModelValues.Where(val => val.ObjectID == value.ObjectID));
        }

        /// <summary>
        /// The form field type is not used here; the copy is chosen by the stored field
        /// definition's Type.
        /// </summary>
        private void TryApplyFieldToForm(IField field, FormViewModel model, bool shouldLock)
        {
            var records = model.Sections.SelectMany(section => section.Fields).Where(fld => fld.RecordFieldDefinitionID == field.RecordFieldDefinitionID).ToList();
            // The list holds the same definition ID once per matching form field, e.g. two fields
            // sharing definition 4 give IDs 4, 4; the dictionary still has a single key 4, which
            // is the one looked up below.
            var recordFields = GetAllItemsByID<RecordFieldDefinition>(records.Select(fld => fld.RecordFieldDefinitionID).ToList());

            foreach (var formFieldViewModel in records)
            {
                CopyFieldDataToIField(recordFields[field.RecordFieldDefinitionID], field, formFieldViewModel);
                if (shouldLock)
                {
                    formFieldViewModel.Locked = true;
                }

            }
        }

        /// <summary>
        /// Selects rows from the table named exactly as TModel's type name, so that name must match
        /// a table; the result is keyed by the ID each row exposes through IRecord.
        /// </summary>
        private Dictionary<int, TModel> GetAllItemsByID<TModel>(List<int> modelIds) where TModel : IRecord, new()
        {
            var name = typeof(TModel).Name;

            var propertyNamesCommaSeperated = string.Join(", ", modelIds.Select(def => "?"));
            // Each ID is boxed into the argument array in the same order as the "?" placeholders.
            var propertyValues = modelIds.Select(val => val).ToList().OfType<Object>();

            var query = @"SELECT {0}.* FROM {0} WHERE {0}.ID IN ({1})";
            var queryFormatted = String.Format(query, name, propertyNamesCommaSeperated);

            var allFieldValues = _dataContext.UserDatabaseConnection.Query<TModel>(queryFormatted, propertyValues.ToArray());
            return allFieldValues.ToDictionary(field => field.ID);
        }

        /// <summary>
        /// Only option fields whose ID is among the workflow form field IDs found by
        /// GetRelevantFieldIDs are changed; each of them has its option values replaced and, when
        /// shouldLock is set, is locked.
        /// </summary>
        private void TryApplyOptionGroupValueToForm(IEnumerable<IOptionGroupValueMapping> mappings, FormViewModel model, bool shouldLock)
        {
            // Materialised because the mappings are enumerated again in GetRelevantFieldIDs and in
            // SetOptionGroupValues for every field.
            mappings = mappings.ToList();
            var fieldIDs = GetRelevantFieldIDs(mappings, model);
            foreach (var fld in model.Sections.SelectMany(section => section.Fields).ToList().Where(fld => fld.FieldType == FieldType.Option && fieldIDs.Contains(fld.ID)).ToList())
            {
                SetOptionGroupValues(mappings, fld);
                if (shouldLock)
                {
                    fld.Locked = true;
                }
            }
        }

        /// <summary>
        /// Copies the typed state from a record field; Hyperlink fills both the display string and
        /// the URL, and Signature fields are left unchanged.
        /// </summary>
        private void CopyFieldDataToIField(RecordFieldDefinition fieldDefinition, IField field, FormFieldViewModel formFieldViewModel)
        {
            switch (fieldDefinition.Type)
            {
                case FieldType.Boolean:
                    formFieldViewModel.BooleanValue = field.BoolState;
                    break;
                case FieldType.Date:
                case FieldType.Time:
                case FieldType.DateTime:
                    formFieldViewModel.DateTimeValue = field.DateState;
                    break;
                case FieldType.Integer:
                    formFieldViewModel.IntegerValue = field.IntState;
                    break;
                case FieldType.String:
                    formFieldViewModel.StringValue = field.StringState;
                    break;
                case FieldType.Option:
                    AddOptionGroupValues(field, formFieldViewModel);
                    break;
                case FieldType.Hyperlink:
                    formFieldViewModel.StringValue = field.StringState;
                    formFieldViewModel.UrlValue = field.UrlState;
                    break;
                case FieldType.Signature:
                    break;
            }
        }

        /// <summary>
        /// Replaces the field's options with the view-model values whose ObjectID matches each
        /// stored option value; the option group is refreshed only when its Values list is empty,
        /// and only if there is at least one stored value.
        /// </summary>
        private void AddOptionGroupValues(IField field, FormFieldViewModel formFieldViewModel)
        {
            formFieldViewModel.OptionValues.Clear();
            foreach (var localValue in field.OptionValues)
            {
                if (!formFieldViewModel.OptionGroupViewModel.Values.Any())
                {
                    formFieldViewModel.OptionGroupViewModel.RefreshData();
                }

                // A stored value matching several view-model entries adds all of them, and
                // duplicate stored values add the same entry again.
                var viewModelGroupBecauseOfClosure = formFieldViewModel.OptionGroupViewModel.Values.Where(val => val.ObjectID == localValue.ObjectID).ToList();
                formFieldViewModel.OptionValues.AddRange(viewModelGroupBecauseOfClosure);
            }
        }

        /// <summary>
        /// Every mapping is applied to this field, but only values present in its own option group
        /// can match, so mappings for other groups have no effect here.
        /// </summary>
        private void SetOptionGroupValues(IEnumerable<IOptionGroupValueMapping> mappings, FormFieldViewModel formFieldViewModel)
        {
            mappings = mappings.ToList();

            formFieldViewModel.OptionValues.Clear();

            if (!formFieldViewModel.OptionGroupViewModel.Values.Any())
            {
                formFieldViewModel.OptionGroupViewModel.RefreshData();
            }

            var query = @"
                                SELECT  OptionGroupValue.SyncID                                
                                FROM    OptionGroupValue
                                WHERE   OptionGroupValue.ID IN ({0})
                            ";
            var idsCommaSeperated = String.Join(", ", mappings.Select(map => "?"));
            query = String.Format(query, idsCommaSeperated);
            // Mapping IDs are turned into OptionGroupValue SyncIDs, which are then compared with
            // each view-model value's ObjectID.
            var optionGroupValueIds = _dataContext.UserDatabaseConnection.Query<SyncIdHolder>(query, mappings.Select(map => (Object) map.OptionGroupValueID).ToArray()).Select(holder => holder.SyncID).ToList();
            formFieldViewModel.OptionValues.AddRange(formFieldViewModel.OptionGroupViewModel.Values.Where(val => optionGroupValueIds.Contains(val.ObjectID)));
        }

        /// <summary>
        /// Result shape for the SyncID query; the column name must match this property.
        /// </summary>
        private class SyncIdHolder
        {
            public int SyncID { get; set; }
        }

        /// <summary>
        /// Two queries: first the option groups owning the mapped values, then the workflow form
        /// fields on the form's current workflow node whose record field definition has Type 6 and
        /// uses one of those groups.
        /// </summary>
        public IEnumerable<Int32> GetRelevantFieldIDs(IEnumerable<IOptionGroupValueMapping> mappings, FormViewModel model)
        {
            mappings = mappings.ToList();

            var query = @"
                                            SELECT  OptionGroup.ID
                                            FROM    OptionGroupValue
                                            JOIN    OptionGroup ON OptionGroup.ID = OptionGroupValue.OptionGroupID
                                            WHERE   OptionGroupValue.ID IN ({0})
                                        ";
            var optionGroupValuePropertyNamesCommaSeperated = String.Join(", ", mappings.Select(map => "?"));

            query = String.Format(query, optionGroupValuePropertyNamesCommaSeperated);

            var relevantOptionGroupIds = _dataContext.UserDatabaseConnection.Query<IdHolder>(query, mappings.Select(map => (Object) map.OptionGroupValueID).ToArray()).Select(grp => grp.ID).ToList();

            var query2 = @"
                                                    SELECT  WorkflowFormField.ID AS ID
                                                    FROM    WorkflowNode
                                                    JOIN    WorkFlowForm ON WorkflowForm.ID = WorkflowNode.WorkflowFormID
                                                    JOIN    WorkflowFormSection ON WorkflowFormSection.WorkflowFormID = WorkflowForm.ID
                                                    JOIN    WorkflowFormField ON WorkflowFormField.WorkflowFormSectionID = WorkflowFormSection.ID
                                                    JOIN    RecordFieldDefinition ON (RecordFieldDefinition.ID = WorkflowFormField.RecordFieldDefinitionID AND RecordFieldDefinition.Type = 6)
                                                    JOIN    OptionGroup ON (OptionGroup.ID = RecordFieldDefinition.OptionGroupID AND OptionGroup.ID IN ({0}))
                                                    WHERE   WorkflowNode.ID = ?
                                                ";

            // Argument order follows placeholder order in the SQL: group IDs fill the IN list
            // before the final "?" that takes the current node ID.
            var allArgs = new List<Object>();
            var relevantIdPropertyNames = String.Join(", ", relevantOptionGroupIds.Select(id => "?"));
            allArgs.AddRange(relevantOptionGroupIds.Select(id => (Object) id));
            allArgs.Add(model.WorkflowContext.CurrentNode.ID);

            query2 = String.Format(query2, relevantIdPropertyNames);
            var fieldIdList = _dataContext.UserDatabaseConnection.Query<IdHolder>(query2, allArgs.OfType<Object>().ToArray());
            // Returns WorkflowFormField IDs, which TryApplyOptionGroupValueToForm compares with
            // the form field view models' IDs.
            return fieldIdList.Select(holder => holder.ID);
        }

        /// <summary>
        /// Result shape for both ID queries above, filled from the column named ID.
        /// </summary>
        private class IdHolder
        {
            public int ID { get; set; }
        }
    }
}
