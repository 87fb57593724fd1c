/*
 * Builds the view model for one progress schedule grid: a header, info columns taken from
 * configured record fields, step columns, and one row per searched record, whose step cells are
 * coloured by completion rules. Get(id) first loads every definition, record, field, option value,
 * association and completion indicator it needs from the repository, in an order where each query
 * uses IDs from the ones before it. It then fills the model through the Populate methods in a
 * fixed order, and the rows step reads the sorted info column that the columns step set. The
 * colour helpers turn indicator offsets into dates around a step's planned finish date and check
 * the current local time against them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.ProgressScheduleViews;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Data.Steps;
using zallaLia.Mobile.Core.Data.Tasks;
using zallaLia.Mobile.Core.EntityModelMappers;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;
using MoreLinq;

namespace zallaLia.Mobile.Core.Services
{
    /// <summary>
    /// Holds no state but the repository, so each Get(id) call builds a new, independent view
    /// model.
    /// </summary>
    class ProgressScheduleService : IProgressScheduleService
    {
        /// <summary>
        /// Format used for the step cell dates only; in a .NET custom format the '/' is replaced by
        /// the current culture's date separator.
        /// </summary>
        const string _progressScheduleDateFormat = "dd/MM/yyyy";
        /// <summary>
        /// Returned only when a target-dated progress step matches no indicator whose time window
        /// holds the current time; the other fallbacks name Colour.Pink directly, so changing this
        /// constant changes only that case.
        /// </summary>
        const Colour _completionDefaultColor = Colour.Pink;

        readonly IProgressScheduleRepository _progressScheduleRepository;

        public ProgressScheduleService(IProgressScheduleRepository progressScheduleRepository)
        {
            _progressScheduleRepository = progressScheduleRepository;
        }

        /// <summary>
        /// Maps each repository list entry with the ToListItemViewModel mapper extension and keeps
        /// the repository's order.
        /// </summary>
        public List<ProgressScheduleListItemViewModel> Get()
        {
            return _progressScheduleRepository.Get().Select(psw => psw.ToListItemViewModel()).ToList();
        }

        /// <summary>
        /// Runs every data query first and only then builds the model, so the Populate methods work
        /// on in-memory lists and dictionaries and make no repository calls of their own.
        /// </summary>
        public ProgressScheduleViewModel Get(int id)
        {
            // Initialization
            var progressScheduleViewModel = new ProgressScheduleViewModel();

            // - Get Progress Schedule Definitions - 
            // -------------------------------------
            var progressScheduleView = _progressScheduleRepository.Get(id);
            // The position in this sorted list becomes each info column's Order (index + 1), so
            // SortOrder decides the left-to-right placement of field columns.
            var progressScheduleRecordFieldDefinitions = _progressScheduleRepository
                .GetProgressScheduleRecordFieldDefinitions(id)
                .OrderBy(psrfd => psrfd.SortOrder)
                .ToList();
            // These sync IDs are the ones stored through InsertProgressScheduleSearchedRecords for
            // this schedule's SyncID; they limit which records become rows.
            var progressScheduleSearchedRecordSyncIds = _progressScheduleRepository
                .GetProgressScheduleSearchedRecords(progressScheduleView.SyncID)
                .Select(pssr => pssr.RecordSyncID)
                .ToList();
            // Row records are the searched records of the schedule's own record definition.
            var rowRecords = _progressScheduleRepository.GetRecords(progressScheduleView.RecordDefinitionID, progressScheduleSearchedRecordSyncIds);
            // Loads only the fields whose definitions are configured as info columns, not every
            // field of each row record.
            var rowRecordFields = _progressScheduleRepository.GetRecordsFields(rowRecords.Select(rr => rr.ID).ToList(), progressScheduleRecordFieldDefinitions.Select(psrfd => psrfd.RecordFieldDefinitionID).ToList());
            // A record with none of those fields gets no key here, which is why the row builder
            // checks ContainsKey before reading.
            var rowRecordFieldsDictionary = rowRecordFields
                .GroupBy(rrf => rrf.RecordID)
                .ToDictionary(rrfg => rrfg.Key, rrfg => rrfg.ToList());
            // Option values are later matched to their field by RecordFieldID and used only for
            // Option-type fields.
            var rowRecordFieldsOptionValues = _progressScheduleRepository.GetRecordFieldsOptionValues(rowRecordFields.Select(rrf => rrf.ID).ToList());

            // Each step definition's index in this sorted list becomes both its step column Order
            // and the Order of the step cells that belong to it.
            var progressScheduleStepDefinitions = _progressScheduleRepository
                .GetProgressScheduleStepDefinitions(id)
                .OrderBy(pssd => pssd.SortOrder)
                .ToList();

            // Keyed by row record, each list holds that row's links to step records, with the
            // StepLinkID naming the step each one fulfils.
            var stepAssociationsDictionary = _progressScheduleRepository
                .GetStepAssociations(progressScheduleStepDefinitions.Select(pssd => pssd.StepLinkID).ToList())
                .GroupBy(sa => sa.RowRecordID)
                .ToDictionary(sag => sag.Key, sag => sag.ToList());

            // Later code finds these with Single by RecordDefinitionID, so exactly one entry must
            // come back for each fulfilling record definition, or building the step columns or
            // cells throws.
            var recordDefinitionCompletionInformations = _progressScheduleRepository.GetRecordDefinitionCompletionInformations(progressScheduleStepDefinitions.Select(pssd => pssd.StepLink.StepDefinition.FulfillingRecordDefinitionID).ToList());
            // Supplies the date field IDs for each fulfilling record definition; it is also looked
            // up with Single, so the same one-per-definition rule holds.
            var recordDefinitionViews = _progressScheduleRepository.GetRecordDefinitionViews(progressScheduleStepDefinitions.Select(pssd => pssd.StepLink.StepDefinition.FulfillingRecordDefinitionID).ToList());

            // Every row record gets a key, even with an empty list, so the later
            // stepRecordsDictionary[rr.ID] read cannot miss; this makes one repository call per
            // row record that has associations.
            var stepRecordsDictionary = new Dictionary<int, List<Record>>(rowRecords.Count);
            foreach (var rr in rowRecords)
            {
                // A row record with no step association yet has no step records.
                stepRecordsDictionary[rr.ID] = stepAssociationsDictionary.ContainsKey(rr.ID)
                    ? _progressScheduleRepository.GetRecords(stepAssociationsDictionary[rr.ID].Select(sa => sa.StepRecordID).ToList())
                    : new List<Record>();
            }

            // Flattened so that the fields of all step records can be fetched in one call.
            var stepRecords = stepRecordsDictionary.Values.SelectMany(srl => srl).ToList();
            var stepCompletionRecordFieldDefinitionsIds = recordDefinitionCompletionInformations
                .Select(rdci => rdci.CompletionFieldID)
                .ToList();
            // Fetches only completion fields and the date fields the views define; for example, a
            // view whose only set date ID is PlannedFinishDateFieldID 12 adds just 12, and Union
            // drops IDs shared with the completion field list.
            var stepRecordFields = _progressScheduleRepository
                .GetRecordsFields(
                    stepRecords.Select(sr => sr.ID).ToList(),
                    stepCompletionRecordFieldDefinitionsIds
                        .Union(
                            recordDefinitionViews
                                .SelectMany(
                                    rdv =>
                                        new List<int?>
                                        {
                                            rdv.ActualFinishDateFieldID,
                                            rdv.ActualStartDateFieldID,
                                            rdv.PlannedFinishDateFieldID,
                                            rdv.PlannedStartDateFieldID
                                        }
                                            .Where(dfi => dfi.HasValue)
                                            .Cast<int>()))
                        .ToList());
            // The step cell builder indexes this by step record ID without a check, so a step
            // record with none of the requested fields makes it throw KeyNotFoundException.
            var stepRecordFieldsDictionary = stepRecordFields
                .GroupBy(srf => srf.RecordID)
                .ToDictionary(srfg => srfg.Key, srfg => srfg.ToList());
            // Option values are loaded only for completion fields, because date fields are read
            // from DateState and need none.
            var stepCompletionRecordFieldsOptionValues = _progressScheduleRepository
                .GetRecordFieldsOptionValues(stepRecordFields
                    .Where(srf => stepCompletionRecordFieldDefinitionsIds.Contains(srf.RecordFieldDefinitionID))
                    .Select(srf => srf.ID)
                    .ToList());

            // Every completion information of each type supplies its indicators, and each step
            // is coloured by those of its own record definition.
            var progressTaskCompletionDefinitions = recordDefinitionCompletionInformations.Where(rdci => rdci.CompletionType == TaskCompletionType.Progress);
            var milestoneTaskCompletionDefinitions = recordDefinitionCompletionInformations.Where(rdci => rdci.CompletionType == TaskCompletionType.Milestone);

            // Makes one repository call per progress-type completion information, and the results
            // are merged into one list that later code filters by
            // RecordDefinitionCompletionInformationID.
            var progressTaskCompletionIndicators = progressTaskCompletionDefinitions
                .SelectMany(rdci => _progressScheduleRepository.GetProgressTaskCompletionIndicators(rdci.ID))
                .ToList();
            var milestoneTaskCompletionIndicators = milestoneTaskCompletionDefinitions
                .SelectMany(rdci => _progressScheduleRepository.GetMilestoneTaskCompletionIndicators(rdci.ID))
                .ToList();
            // The time range query runs only when there are milestone indicators; otherwise an
            // empty list stands in, so milestone lookups see no ranges.
            var milestoneCompletionTimeRanges = milestoneTaskCompletionIndicators.Any()
                ? _progressScheduleRepository.GetMilestoneCompletionTimeRanges(milestoneTaskCompletionIndicators.Select(mtci => mtci.ID).ToList())
                : Enumerable.Empty<MilestoneCompletionTimeRange>().ToList();

            // - Prepare ProgressScheduleViewModel -
            // -------------------------------------
            // -- ProgressSchedule --
            PopulateProgressSchedule(ref progressScheduleViewModel, progressScheduleView);

            // -- ProgressScheduleInfoColumns --
            PopulateProgressScheduleInfoColumns(ref progressScheduleViewModel, progressScheduleRecordFieldDefinitions);

            // -- ProgressScheduleStepColumns --
            PopulateProgressScheduleStepColumns(ref progressScheduleViewModel, progressScheduleStepDefinitions, recordDefinitionCompletionInformations);

            // -- ProgressScheduleRows --
            PopulateProgressScheduleRows(ref progressScheduleViewModel,
                progressScheduleView,
                progressScheduleRecordFieldDefinitions,
                rowRecords,
                rowRecordFieldsDictionary,
                rowRecordFieldsOptionValues,
                progressScheduleStepDefinitions,
                stepAssociationsDictionary,
                stepRecordsDictionary,
                stepRecordFieldsDictionary,
                stepCompletionRecordFieldsOptionValues,
                recordDefinitionCompletionInformations,
                recordDefinitionViews,
                progressTaskCompletionIndicators,
                milestoneTaskCompletionIndicators,
                milestoneCompletionTimeRanges);
            // -------------------------------------

            return progressScheduleViewModel;
        }

        /// <summary>
        /// Passes straight to the repository; Get(id) reads the searched records this removes to
        /// choose its rows.
        /// </summary>
        public void DeleteProgressSchedulesSearchedRecords()
        {
            _progressScheduleRepository.DeleteProgressSchedulesSearchedRecords();
        }

        /// <summary>
        /// Stores the record sync IDs that Get(id) later reads, under this schedule sync ID, to
        /// pick the row records.
        /// </summary>
        public void InsertProgressScheduleSearchedRecords(int progressScheduleSyncId, List<int> searchedRecordsSyncIds)
        {
            _progressScheduleRepository.InsertProgressScheduleSearchedRecords(progressScheduleSyncId, searchedRecordsSyncIds);
        }

        /// <summary>
        /// Copies only the schedule's ID and name into the model.
        /// </summary>
        void PopulateProgressSchedule(ref ProgressScheduleViewModel progressScheduleViewModel, ProgressScheduleView progressScheduleView)
        {
            progressScheduleViewModel.ObjectID = progressScheduleView.ID;
            progressScheduleViewModel.Name = progressScheduleView.Name; 
        }

        /// <summary>
        /// Field columns take Order index + 1 because Order 0 is kept for the Record ID column that
        /// is added at the front afterwards.
        /// </summary>
        void PopulateProgressScheduleInfoColumns(ref ProgressScheduleViewModel progressScheduleViewModel, List<ProgressScheduleRecordFieldDefinition> progressScheduleRecordFieldDefinitions)
        {
            progressScheduleViewModel.InfoColumns = progressScheduleRecordFieldDefinitions
                .Select(psrfd => new ProgressScheduleInfoColumnViewModel
                {
                    IsSorted = psrfd.IsSortField,
                    Name = psrfd.RecordFieldDefinition.Name,
                    Order = progressScheduleRecordFieldDefinitions.IndexOf(psrfd) + 1,
                    SortDirection = psrfd.OrderByDesc
                        ? ProgressScheduleInfoColumnSortDirection.Descending 
                        : ProgressScheduleInfoColumnSortDirection.Ascending
                })
                .ToList();

            // The Record ID column is the sorted one only when no field is a sort field; if two or
            // more fields are sort fields, the Single(IsSorted) in PopulateProgressScheduleRows
            // throws.
            var progressScheduleInfoColumnRecordID = new ProgressScheduleInfoColumnViewModel
            {
                IsSorted = !progressScheduleRecordFieldDefinitions.Exists(psrfd => psrfd.IsSortField),
                Name = "Record ID",
                Order = 0,
                SortDirection = ProgressScheduleInfoColumnSortDirection.Ascending
            };

            // Inserting at position 0 keeps each column's list index equal to its Order, which the
            // row sort relies on.
            progressScheduleViewModel.InfoColumns.Insert(0, progressScheduleInfoColumnRecordID);
        }

        /// <summary>
        /// Step columns are numbered from 0 with no reserved slot, unlike info columns.
        /// </summary>
        void PopulateProgressScheduleStepColumns(
            ref ProgressScheduleViewModel progressScheduleViewModel, 
            List<ProgressScheduleStepDefinition> progressScheduleStepDefinitions, 
            List<RecordDefinitionCompletionInformation> recordDefinitionCompletionInformations
        )
        {
            // Each column's completion type comes from its step's fulfilling record definition;
            // Single throws when that definition has no completion information or has more than
            // one.
            progressScheduleViewModel.StepColumns = progressScheduleStepDefinitions.Select(pssd =>
                (new ProgressScheduleStepColumnViewModel
                {
                    Name = pssd.StepLink.StepDefinition.Title,
                    Order = progressScheduleStepDefinitions.IndexOf(pssd),
                    TaskCompletionType = recordDefinitionCompletionInformations.Single(rdci => rdci.RecordDefinitionID == pssd.StepLink.StepDefinition.FulfillingRecordDefinitionID).CompletionType
                })).ToList();

        }

        /// <summary>
        /// Must run after PopulateProgressScheduleInfoColumns, because it reads the sorted column
        /// and its index from InfoColumns.
        /// </summary>
        void PopulateProgressScheduleRows(
            ref ProgressScheduleViewModel progressScheduleViewModel,
            ProgressScheduleView progressScheduleView,
            List<ProgressScheduleRecordFieldDefinition> progressScheduleRecordFieldDefinitions,
            List<Record> rowRecords,
            Dictionary<int, List<RecordField>> rowRecordFieldsDictionary,
            List<RecordFieldOptionValue> rowRecordFieldsOptionValues,
            List<ProgressScheduleStepDefinition> progressScheduleStepDefinitions,
            Dictionary<int, List<StepAssociation>> stepAssociationsDictionary,
            Dictionary<int, List<Record>> stepRecordsDictionary,
            Dictionary<int, List<RecordField>> stepRecordFieldsDictionary,
            List<RecordFieldOptionValue> stepCompletionRecordFieldsOptionValues,
            List<RecordDefinitionCompletionInformation> recordDefinitionCompletionInformations,
            List<RecordDefinitionView> recordDefinitionViews,
            List<ProgressTaskCompletionIndicator> progressTaskCompletionIndicators,
            List<MilestoneTaskCompletionIndicator> milestoneTaskCompletionIndicators,
            List<MilestoneCompletionTimeRange> milestoneCompletionTimeRanges)
        {
            // One timestamp, in local time, is shared by every step cell so that all colour checks
            // compare against the same moment.
            var now = DateTime.Now;

            // Exactly one column is marked sorted, either a field column or the Record ID column,
            // so Single finds it.
            var sortedInfoColumn = progressScheduleViewModel.InfoColumns.Single(psicvm => psicvm.IsSorted);
            // This index is also the index of the matching cell in each row, because both the
            // column list and each row's cells put Record ID at 0 and then follow Order.
            var sortedInfoColumnIndex = progressScheduleViewModel.InfoColumns.IndexOf(sortedInfoColumn);
            var sortedInfoColumnSortDirection = sortedInfoColumn.SortDirection;

            // Select is lazy: the rows are built only when the sorted sequence is read in the
            // ObservableCollection constructor at the end of this method.
            var progressScheduleRowViewModels = rowRecords
                .Select(rr =>
                {
                    // A row record with no matching fields still gets a row, holding its Record
                    // ID cell and an empty cell per field column.
                    var rowRecordFields = rowRecordFieldsDictionary.ContainsKey(rr.ID)
                        ? rowRecordFieldsDictionary[rr.ID]
                        : new List<RecordField>();

                    // RowRecordId carries the record's database ID, not the RecordID shown in the
                    // Record ID cell.
                    var psrvm = new ProgressScheduleRowViewModel
                    {
                        RowRecordId = rr.ID
                    };

                    // Builds cells only for the fields the record has; the gap filling below makes
                    // up the rest.
                    psrvm.InfoCells = rowRecordFields.Select(rrf =>
                    {
                        // Each field's definition ID must appear exactly once among the schedule's
                        // field definitions, or Single throws.
                        var psrfd = progressScheduleRecordFieldDefinitions.Single(
                            _ => _.RecordFieldDefinitionID == rrf.RecordFieldDefinitionID);
                        // There is at most one option value per field; for non-option fields this
                        // is usually null and GetRecordFieldValue ignores it.
                        var recordFieldOptionValue = rowRecordFieldsOptionValues.SingleOrDefault(
                            _ => _.RecordFieldID == rrf.ID);

                        // Example: with 3 field columns and fields only for Orders 1 and 3, the
                        // sorted cells are [1,3]; the loop below, at order 2, sees cells[1].Order
                        // is 3, inserts an empty cell, and gives [1,2,3].
                        return new ProgressScheduleInfoCellViewModel
                        {
                            Order = progressScheduleRecordFieldDefinitions.IndexOf(psrfd) + 1,
                            Value = GetRecordFieldValue(rrf, recordFieldOptionValue)
                        };
                    }).OrderBy(psicvm => psicvm.Order).ToList();
                    // A field the record lacks gets an empty cell, so each cell's index stays its
                    // column's Order.
                    for (var order = 1; order <= progressScheduleRecordFieldDefinitions.Count; order++)
                        if (psrvm.InfoCells.Count < order || psrvm.InfoCells[order - 1].Order != order)
                            psrvm.InfoCells.Insert(order - 1, new ProgressScheduleInfoCellViewModel { Order = order });

                    // With prefix "TSK" and RecordID 42 the value is "TSK-42";
                    // SortProgressScheduleRows parses the text after the last '-', so it must
                    // remain an integer.
                    var progressScheduleRecordIdInfoCell = new ProgressScheduleInfoCellViewModel
                    {
                        Order = 0,
                        Value = $"{progressScheduleView.RecordDefinition.FieldPrefix}-{rr.RecordID}"
                    };

                    // Added after the gap filling, so the field cells move to indices 1..n and
                    // each index still equals its Order.
                    psrvm.InfoCells.Insert(0, progressScheduleRecordIdInfoCell);

                    // Builds one cell per step record linked to this row; rows with no
                    // associations get an empty list here and are padded with nulls later.
                    psrvm.StepCells = stepRecordsDictionary[rr.ID].Select(
                        sr =>
                        {
                            // Finds the step through the row's association for this step record;
                            // Single requires each step record to be linked once in the row and
                            // each StepLinkID to match exactly one step definition.
                            var progressScheduleStepDefinition = progressScheduleStepDefinitions.Single(
                            _ => _.StepLinkID == stepAssociationsDictionary[rr.ID].Single(
                                    sa => sa.StepRecordID == sr.ID
                                ).StepLinkID
                            );
                            // Only the completion and date fields fetched above are here.
                            var stepRecordFields = stepRecordFieldsDictionary[sr.ID];
                            // Completion settings and date field IDs are chosen by the step
                            // record's own record definition.
                            var recordDefinitionCompletionInformation = recordDefinitionCompletionInformations.Single(
                                _ => _.RecordDefinitionID == sr.RecordDefinitionID
                            );
                            var recordDefinitionView = recordDefinitionViews.Single(
                                _ => _.RecordDefinitionID == sr.RecordDefinitionID
                            );
                            // The completion field must be present exactly once in the fetched
                            // fields, or Single throws.
                            var stepCompletionRecordField = stepRecordFields.Single(
                                _ => _.RecordFieldDefinitionID == recordDefinitionCompletionInformation.CompletionFieldID
                            );
                            // For milestone steps the colour depends on the selected option's
                            // OptionGroupValueID rather than on its text.
                            var stepCompletionRecordFieldOptionValue = stepCompletionRecordFieldsOptionValues
                                .SingleOrDefault(_ => _.RecordFieldID == stepCompletionRecordField.ID);
                            // For a progress step this text is parsed later as a percentage.
                            var stepCompletionStatus = GetRecordFieldValue(stepCompletionRecordField, stepCompletionRecordFieldOptionValue);

                            // The planned finish date is both shown and used as the reference
                            // point for the time windows of every colour rule.
                            var plannedFinishDateRecordField = stepRecordFields.SingleOrDefault(_ => _.RecordFieldDefinitionID == recordDefinitionView.PlannedFinishDateFieldID);
                            var plannedFinishDate = plannedFinishDateRecordField?.DateState;
                            // A missing date field or a null DateState leaves the matching date
                            // string null; any completion type other than Progress takes the
                            // milestone colour path.
                            var psscvm = new ProgressScheduleStepCellViewModel
                            {
                                ActualFinishDate =
                                    stepRecordFields.SingleOrDefault(_ => _.RecordFieldDefinitionID == recordDefinitionView.ActualFinishDateFieldID)?.DateState?.ToString(_progressScheduleDateFormat),
                                ActualStartDate =
                                    stepRecordFields.SingleOrDefault(_ => _.RecordFieldDefinitionID == recordDefinitionView.ActualStartDateFieldID)?.DateState?.ToString(_progressScheduleDateFormat),
                                CompletionColour = recordDefinitionCompletionInformation.CompletionType == TaskCompletionType.Progress
                                    ? GetProgressCompletionColour(stepCompletionStatus, recordDefinitionCompletionInformation.HasTargetDate, plannedFinishDate, now, progressTaskCompletionIndicators.Where(_ => _.RecordDefinitionCompletionInformationID == recordDefinitionCompletionInformation.ID).ToList())
                                    : GetMilestoneCompletionColour(stepCompletionRecordFieldOptionValue?.OptionGroupValueID, recordDefinitionCompletionInformation.HasTargetDate, plannedFinishDate, now, milestoneTaskCompletionIndicators.Where(_ => _.RecordDefinitionCompletionInformationID == recordDefinitionCompletionInformation.ID).ToList(), milestoneCompletionTimeRanges),
                                CompletionStatus = stepCompletionStatus,
                                Order = progressScheduleStepDefinitions.IndexOf(progressScheduleStepDefinition),
                                PlannedFinishDate = plannedFinishDate?.ToString(_progressScheduleDateFormat),
                                PlannedStartDate = stepRecordFields.SingleOrDefault(_ => _.RecordFieldDefinitionID == recordDefinitionView.PlannedStartDateFieldID)?.DateState?.ToString(_progressScheduleDateFormat),
                                StepRecordId = sr.ID
                            };

                            return psscvm;
                        }).OrderBy(psscvm => psscvm.Order).ToList();

                    // Pads the list with nulls so that index i always holds the cell for step
                    // column i.
                    psrvm.StepCells = AddMissingProgressScheduleStepCells(psrvm.StepCells, progressScheduleStepDefinitions.Count);

                    return psrvm;
                });

            // Enumerating the sorted sequence here is what actually builds the rows.
            progressScheduleViewModel.Rows = new ObservableCollection<ProgressScheduleRowViewModel>(SortProgressScheduleRows(progressScheduleRowViewModels, sortedInfoColumnIndex, sortedInfoColumnSortDirection));
        }

        /// <summary>
        /// Picks the stored value by the field's type; dates use DateState's default
        /// current-culture format, not the schedule format, and an Integer field with no value
        /// shows "0".
        /// </summary>
        string GetRecordFieldValue(RecordField recordField, RecordFieldOptionValue recordFieldOptionValue)
        {
            switch (recordField.FieldDefinition.Type)
            {
                case FieldType.Boolean:
                    return recordField.BoolState.ToString();
                case FieldType.Date:
                case FieldType.Time:
                case FieldType.DateTime:
                    return recordField.DateState?.ToString();
                case FieldType.Hyperlink:
                    return recordField.UrlState;
                case FieldType.Integer:
                    return recordField.IntState == null ? "0" : recordField.IntState.ToString();
                case FieldType.Option:
                    return recordFieldOptionValue?.StringRepresentation;
                case FieldType.Signature:
                    // Signature fields have no text form and show as an empty string.
                    return string.Empty;
                case FieldType.String:
                    return recordField.StringState;
                default:
                    // Any other type gives null, which leaves the cell blank.
                    return null;
            }
        }

        /// <summary>
        /// Chooses a colour for a percentage-complete step; indicators are read in list order and
        /// the first match wins.
        /// </summary>
        Colour GetProgressCompletionColour(string completionStatus, bool hasTargetDate, DateTime? plannedFinishDate, DateTime now, List<ProgressTaskCompletionIndicator> progressTaskCompletionIndicators)
        {
            int progressStatus;
            // A failed parse sets the out value to 0, so an empty, null or non-numeric status
            // counts as 0%.
            int.TryParse(completionStatus, out progressStatus);

            // Clamps to 0..100 before matching, for example "150" becomes 100 and "-5" becomes 0,
            // so such values still match the indicators at the ends of the range.
            progressStatus = NormalizeProgressStatus(progressStatus);

            if (hasTargetDate)
            {
                // A step that should have a target date but has no planned finish date cannot be
                // placed in any time window.
                if (!plannedFinishDate.HasValue)
                    return Colour.Pink;

                // An indicator applies only when the status falls in its bar range (both ends
                // inclusive) and now falls in its time window.
                foreach (var progressTaskCompletionIndicator in progressTaskCompletionIndicators)
                {
                    if (progressStatus >= progressTaskCompletionIndicator.BarStart && progressStatus <= progressTaskCompletionIndicator.BarEnd)
                    {
                        // Reading StartTimeValue.Value and EndTimeValue.Value throws if either is
                        // null. Example: status 40, bar 0–50, start 2 days Before, end 1 day
                        // After, planned finish on the 10th at noon gives a window from the 8th at
                        // noon to the 11th at noon.
                        var startTime = GetCompletionDate(progressTaskCompletionIndicator.StartRelationToTargetDate,
                            progressTaskCompletionIndicator.StartUnitsFromTargetDate,
                            progressTaskCompletionIndicator.StartTimeValue.Value,
                            plannedFinishDate.Value);
                        var endTime = GetCompletionDate(progressTaskCompletionIndicator.EndRelationToTargetDate,
                            progressTaskCompletionIndicator.EndUnitsFromTargetDate,
                            progressTaskCompletionIndicator.EndTimeValue.Value,
                            plannedFinishDate.Value);

                        if (now >= startTime && now <= endTime)
                            return progressTaskCompletionIndicator.BarColour;
                    }
                }

                // Reached when no indicator matches both the status and the current time.
                return _completionDefaultColor;
            }

            // Without a target date, time plays no part and only the first indicator whose bar
            // range holds the status counts.
            var pci = progressTaskCompletionIndicators.FirstOrDefault(ptci => (progressStatus >= ptci.BarStart && progressStatus <= ptci.BarEnd));

            if (pci == null)
                return Colour.Pink;

            return pci.BarColour;
        }

        /// <summary>
        /// Clamps the parsed status to the 0..100 percentage range, leaving values inside it
        /// unchanged.
        /// </summary>
        int NormalizeProgressStatus(int progressStatus)
        {
            if (progressStatus < 0)
                return 0;

            if (progressStatus > 100)
                return 100;

            return progressStatus;
        }

        /// <summary>
        /// Chooses a colour for an option-based step by matching the selected option value to each
        /// indicator's TargetValueID.
        /// </summary>
        Colour GetMilestoneCompletionColour(

            int? completionOptionValueId,
            bool hasTargetDate,
            DateTime? plannedFinishDate,
            DateTime now,
            List<MilestoneTaskCompletionIndicator> milestoneTaskCompletionIndicators,
            List<MilestoneCompletionTimeRange> milestoneCompletionTimeRanges)
        {
            // A step with no option chosen always gets Pink.
            if (!completionOptionValueId.HasValue)
                return Colour.Pink;

            if (hasTargetDate)
            {
                if (!plannedFinishDate.HasValue)
                {
                    // With no planned finish date there is no time window, so only the first
                    // matching indicator is used.
                    var milestoneTaskCompletionIndicator = milestoneTaskCompletionIndicators.FirstOrDefault(mtci => mtci.TargetValueID == completionOptionValueId);

                    if (milestoneTaskCompletionIndicator == null)
                        return Colour.Pink;

                    // Uses the colour of the first time range of that indicator; First throws if
                    // the indicator has no time ranges.
                    return milestoneCompletionTimeRanges.First(
                        mctr => mctr.MilestoneCompletionIndicatorID == milestoneTaskCompletionIndicator.ID).Colour;
                }

                // Checks every matching indicator and each of its time ranges in list order; the
                // first window that holds now supplies the colour.
                foreach (var milestoneTaskCompletionIndicator in milestoneTaskCompletionIndicators)
                {
                    if (milestoneTaskCompletionIndicator.TargetValueID == completionOptionValueId)
                    {
                        foreach (var milestoneCompletionTimeRange in milestoneCompletionTimeRanges.Where(
                            mctr => mctr.MilestoneCompletionIndicatorID == milestoneTaskCompletionIndicator.ID))
                        {
                            // Offsets are measured from the planned finish date in the same way as
                            // for progress indicators.
                            var startTime = GetCompletionDate(milestoneCompletionTimeRange.StartRelationToTargetDate,
                                milestoneCompletionTimeRange.StartUnitsFromTargetDate,
                                milestoneCompletionTimeRange.StartTimeValue,
                                plannedFinishDate.Value);
                            var endTime = GetCompletionDate(milestoneCompletionTimeRange.EndRelationToTargetDate,
                                milestoneCompletionTimeRange.EndUnitsFromTargetDate,
                                milestoneCompletionTimeRange.EndTimeValue,
                                plannedFinishDate.Value);

                            if (now >= startTime && now <= endTime)
                                return milestoneCompletionTimeRange.Colour;
                        }
                    }
                }

                // Reached when no time range of any matching indicator holds the current time.
                return Colour.Pink;
            }

            // Without a target date the indicator's own colour is used, and its time ranges are
            // ignored.
            var mti = milestoneTaskCompletionIndicators.FirstOrDefault(mtci => mtci.TargetValueID == completionOptionValueId);

            if (mti == null)
                return Colour.Pink;

            return mti.Colour;
        }

        /// <summary>
        /// Turns an offset into a date. Any relation other than After counts as before the target,
        /// for example Before, Weeks, 2 with a planned finish on the 15th gives the 1st.
        /// </summary>
        DateTime GetCompletionDate(TimeRelation relationToTargetDate, TimeRangeIndicator unitsFromTargetDate, int timeValue, DateTime plannedFinishDate)
        {
            var multiplier = relationToTargetDate == TimeRelation.After ? 1 : -1;
            var timeValueMultiplied = multiplier * timeValue;

            switch (unitsFromTargetDate)
            {
                case TimeRangeIndicator.Hours:
                    return plannedFinishDate.AddHours(timeValueMultiplied);
                case TimeRangeIndicator.Days:
                    return plannedFinishDate.AddDays(timeValueMultiplied);
                case TimeRangeIndicator.Weeks:
                    return plannedFinishDate.AddDays(7 * timeValueMultiplied);
                case TimeRangeIndicator.Months:
                    // AddMonths limits the day to the length of the target month, so January 31
                    // plus one month becomes the last day of February.
                    return plannedFinishDate.AddMonths(timeValueMultiplied);
                default:
                    // An unknown unit ignores the offset and returns the planned finish date
                    // itself.
                    return plannedFinishDate;
            }
        }
        
        /// <summary>
        /// Changes the list in place so it holds one slot per column. Example: 4 columns and cells
        /// with Orders [0,2] give [0,null,2] at step 1 and then [0,null,2,null] at step 3.
        /// </summary>
        List<ProgressScheduleStepCellViewModel> AddMissingProgressScheduleStepCells(List<ProgressScheduleStepCellViewModel> progressScheduleStepCellViewModels, int progressScheduleStepColumnsCount)
        {
            for(var stepColumnOrder = 0; stepColumnOrder < progressScheduleStepColumnsCount; stepColumnOrder++)
            {
                // The count check has to come first, because once the list is shorter than the
                // column count there is no element left to compare.
                if (stepColumnOrder == progressScheduleStepCellViewModels.Count) progressScheduleStepCellViewModels.Add(null);
                else if (progressScheduleStepCellViewModels.ElementAt(stepColumnOrder).Order != stepColumnOrder) progressScheduleStepCellViewModels.Insert(stepColumnOrder, null);
            }

            return progressScheduleStepCellViewModels;
        }

        /// <summary>
        /// Orders the rows by the sorted info column, using each row's cell at that column's index.
        /// </summary>
        IEnumerable<ProgressScheduleRowViewModel> SortProgressScheduleRows(
            IEnumerable<ProgressScheduleRowViewModel> progressScheduleRowViewModels,
            int sortedInfoColumnIndex,
            ProgressScheduleInfoColumnSortDirection sortedInfoColumnSortDirection)
        {
            // The Record ID column is always created with Ascending direction, so this branch does
            // not check the direction.
            if (sortedInfoColumnIndex == 0)
                return progressScheduleRowViewModels
                    .OrderBy(psrvm =>
                    {
                        var recordId = psrvm.InfoCells[0].Value;

                        // Cell 0 always holds "FieldPrefix-RecordID", so the text after the last
                        // '-' (a prefix may hold one too) is parsed as an integer. This makes the
                        // Record ID column sort numerically (9 before 10) rather than as text.
                        return int.Parse(recordId.Substring(recordId.LastIndexOf('-') + 1));
                    }); // Sorting by Record ID

            // Cells with no value pass a null Value to NaturalStringComparer.
            if (sortedInfoColumnSortDirection == ProgressScheduleInfoColumnSortDirection.Ascending)
                return progressScheduleRowViewModels.OrderBy(psrvm => psrvm.InfoCells.ElementAt(sortedInfoColumnIndex).Value, new NaturalStringComparer());

            // Uses the same key and comparer as the ascending branch, in reverse order.
            return progressScheduleRowViewModels.OrderByDescending(psrvm => psrvm.InfoCells.ElementAt(sortedInfoColumnIndex).Value, new NaturalStringComparer());
        }
    }
}
