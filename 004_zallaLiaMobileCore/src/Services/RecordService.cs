/*
 * Builds record view models for the current project. It starts from rows returned by the record
 * cache query service, then adds data read directly from the user database through the data
 * context's connection. The detailed path fills field values, sections, files, links and comments
 * in a fixed order, while the simple path fills at most five list fields and image thumbnails.
 * Both paths read field values from RecordField rows and then let values stored in record frames
 * override or extend them, sharing the merge and date-reformatting helpers. The service also
 * answers section and row counts for the overdue list view, gathers attachments still to sync, and
 * rolls back local record state through the record repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Core.Annotations;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.Extensions;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Services
{
    internal class RecordService : IRecordService
    {
        /// <summary>
        /// Caches the FieldInfo found for a backing-field name such as "_description", including a
        /// null result, so reflection runs only once per name for the life of this service. The key
        /// is the name alone, so both TrySetPrivateField overloads read and write the same entries.
        /// </summary>
        private readonly Dictionary<string, FieldInfo> _privateFieldSetters = new Dictionary<string, FieldInfo>(); 
        private readonly ISessionContext _session;
        private readonly IRecordRepository _recordRepo;
        private readonly IRepository<RecordDefinition> _recordDefinitionRepo;
        private readonly IDataContext _dataContext;
        private readonly IMvxFileStore _fileStore;
        private readonly IAttachmentRepository _attachmentRepository;
        private readonly IRecordCache _cache;
        private readonly IRecordCacheQueryService _cacheQueryService;
        private readonly IPlanLinkService _planLinkService;
        private readonly IOptionGroupCacheService _optionGroupCacheService;
        private readonly IErrorHandler _errorHandler;
        private readonly IWorkflowRepository _workflowRepository;
        private readonly IRepository<ProjectUser> _projectUseRepository;



        /// <summary>
        /// Only stores its collaborators; no query runs until a public method is called. The
        /// current project is read from the session at each call rather than captured here.
        /// </summary>
        public RecordService(ISessionContext session, IRecordRepository recordRepo,
            IRepository<RecordDefinition> recordDefinitionRepo, IDataContext dataContext, IMvxFileStore fileStore,
            IAttachmentRepository attachmentRepository, IRecordCache cache, IRecordCacheQueryService cacheQueryService,
            IPlanLinkService planLinkService, IOptionGroupCacheService optionGroupCacheService,
            IErrorHandler errorHandler, IWorkflowRepository workflowRepository, IRepository<ProjectUser> projectUseRepository)
        {
            _session = session;
            _recordRepo = recordRepo;
            _recordDefinitionRepo = recordDefinitionRepo;
            _dataContext = dataContext;
            _fileStore = fileStore;
            _attachmentRepository = attachmentRepository;
            _cache = cache;
            _cacheQueryService = cacheQueryService;
            _planLinkService = planLinkService;
            _optionGroupCacheService = optionGroupCacheService;
            _errorHandler = errorHandler;
            _workflowRepository = workflowRepository;
            _projectUseRepository = projectUseRepository;

        }

        public IEnumerable<RecordDefinition> AvailableRecordDefinitions
        {
            get
            {
                // Where is deferred, so the current project ID is read each time the sequence is
                // enumerated, not when the property is read. A caller that keeps the sequence
                // across a project change sees the new project's definitions.
                return _recordDefinitionRepo.All.Where(
                    definition => definition.ProjectID == _session.CurrentProject.ID);
            }
        }

        /// <summary>
        /// Runs the full detailed pipeline for a single-ID search and returns null when the cache
        /// query yields no record with that ID.
        /// </summary>
        public DetailedRecordViewModel GetRecordViewModel(int id)
        {
            var options = new RecordSearchOptions
            {
                IDs = new[] { id }
            };
            return GetRecordViewModelsInternal(options).FirstOrDefault();
        }

		public RecordViewModel GetSimpleRecordViewModel(int id)
		{
			// Same single-ID lookup through the lighter simple pipeline, which loads at most five
			// list fields and images only; null when not found.
			var options = new RecordSearchOptions
			{
				IDs = new[] { id }
			};
			return GetSimpleRecordViewModelsInternal(options).FirstOrDefault();
		}


        /// <summary>
        /// Unlike GetRecordViewModel, this never returns null: a missing record yields an empty
        /// DetailedRecordViewModel. A found record is copied property by property into a new
        /// instance, and plan links are attached only when at least one PlanLink row exists for the
        /// ID.
        /// </summary>
        public DetailedRecordViewModel GetDetailedRecordViewModel(int id)
        {
            var options = new RecordSearchOptions
            {
                IDs = new[] { id }
            };
            var baseRecord = GetRecordViewModelsInternal(options).FirstOrDefault();

            if (baseRecord == null)
            {
                return new DetailedRecordViewModel();
            }

            var detailedRecord = new DetailedRecordViewModel
            {
                ObjectID = baseRecord.ObjectID,
                Description = baseRecord.Description,
                AllFields = baseRecord.AllFields,
                CanContinueWorkflow = baseRecord.CanContinueWorkflow,
                Images = baseRecord.Images,
                Videos = baseRecord.Videos,
                Documents = baseRecord.Documents,
                RecordDefinitionName = baseRecord.RecordDefinitionName,
                RecordDefinitionID = baseRecord.RecordDefinitionID,
                LinkedFrom = baseRecord.LinkedFrom,
                LinkedTo = baseRecord.LinkedTo,
                Sections = baseRecord.Sections,
                ListFields = baseRecord.ListFields,
                RecordDisplayID = baseRecord.RecordDisplayID,
                Status = baseRecord.Status,
                StepName = baseRecord.StepName,
                Summary = baseRecord.Summary,
                SyncState = baseRecord.SyncState,
            };

            if(DoesRecordHavePlanLinks(id))
            {
                AddPlanLinkPreview(detailedRecord);
            }           

            return detailedRecord;
        }



        private bool DoesRecordHavePlanLinks(int id)
        {
            // The record ID is an int formatted straight into the SQL text, and any count above
            // zero makes the method return true.
            var query = string.Format("SELECT COUNT(*) FROM PlanLink WHERE RecordID ={0}", id);
            _dataContext.UserDatabaseConnection.ExecuteScalar<int>(query);

            return _dataContext.UserDatabaseConnection.ExecuteScalar<int>(query) > 0;
        }


        public IEnumerable<DetailedRecordViewModel> GetRecordViewModels(
            RecordSearchOptions options)
        {
            // Full detailed pipeline: fields, files, links and comments for every record the
            // search options match.
            return GetRecordViewModelsInternal(options);
        }


        public IEnumerable<RecordViewModel> GetSimpleRecordViewModels(
            RecordSearchOptions options)
        {
            // Simple pipeline: list fields and image thumbnails only.
            return GetSimpleRecordViewModelsInternal(options);
        }

        private void AddPlanLinkPreview(DetailedRecordViewModel detailedRecord)
        {

            // Replaces PlanLinks with whatever the plan link service returns for the record's
            // ObjectID.
            detailedRecord.PlanLinks = _planLinkService.GetPlanLinks(detailedRecord.ObjectID);

        }



        public IEnumerable<DetailedRecordViewModel> GetAllRecordViewModels()
        {
            // Default search options are passed, so the result is whatever the cache query service
            // returns for them in the current project, with every enrichment step applied.
            return GetRecordViewModels(new RecordSearchOptions());
        }

        public IEnumerable<int> GetRecordIDs(RecordSearchOptions options)
        {
            // Uses the simple pipeline, so list fields and thumbnails are still loaded for each
            // record even though only the IDs are returned.
            return GetSimpleBaseModels(options).Select(x => x.ObjectID);
        }


        private IEnumerable<DetailedRecordViewModel> GetRecordViewModelsInternal(RecordSearchOptions options)
        {                                              
                
            
            // The steps must run in this order. AddFieldsToViewModels replaces Sections with a new
            // collection, so a comment section added before it would be discarded. Every step
            // mutates the same list in place, and that list is returned as is.
            var recordViewModels = GetBaseModels(options);
            AddFieldsToViewModels(recordViewModels);
            AddFilesToViewModels(recordViewModels);
            AddLinkedRecords(recordViewModels);
            AddCommentsToViewModel(recordViewModels);

            return recordViewModels; 
        }

        private void AddCommentsToViewModel(List<DetailedRecordViewModel> recordViewModels)
        {
            // Comments appear as one extra section titled "Record comments", appended after the
            // view's own sections; a record with no comment rows gets no such section.
            foreach (var detailedRecordViewModel in recordViewModels)
            {
                var recordComments = GetRecordComments(detailedRecordViewModel);

                if (recordComments.Any())
                {
                    // Each comment becomes a string field whose Name joins the author's first and
                    // last name and the local time of AddedAt with a comma. When the author is
                    // unknown, the name starts with the comma.
                    detailedRecordViewModel.Sections.Add(new RecordSectionViewModel
                    {
                        Title = "Record comments",

                        Fields = new ObservableCollection<RecordFieldViewModel>(recordComments.Select(rc => new RecordFieldViewModel
                        {
                            FieldType = FieldType.String,
                            ID = rc.ID,
                            StringValue = rc.Comments,
                            Name = GetUserName(rc.UserID) + "," + rc.AddedAt.ToLocalTime(),
                            Value = rc.Comments
                        }))
                    });
                }
            }
        }

        private string GetUserName(int userID)
        {
            // Matches the comment's UserID against ProjectUser.UserSyncID across all users in the
            // repository. It returns "" when none match, otherwise the first and last name joined
            // by a space.
            var user = _projectUseRepository.All.FirstOrDefault(x => x.UserSyncID == userID);
            if (user == null)
            {
                return "";
            }
            else
            {
                return user.FirstName + " " + user.LastName;
            }
        }


        private List<RecordComment> GetRecordComments(DetailedRecordViewModel detailedRecordViewModel)
        {
            // ObjectID is an int formatted into the SQL text, so no parameters are bound here.
            var query = string.Format("SELECT RecordComment.* FROM RecordComment WHERE RecordComment.RecordID = {0} ", detailedRecordViewModel.ObjectID);

            var comments = _dataContext.UserDatabaseConnection.Query<RecordComment>(query);

            return comments;
        }

        private IEnumerable<RecordViewModel> GetSimpleRecordViewModelsInternal(RecordSearchOptions options)
		{
			// Simple pipeline: the first five list fields, summary, title, status, creator and
			// status colour, plus images. It loads no sections, AllFields, links, videos,
			// documents or comments.
			var recordViewModels = GetSimpleBaseModels(options);
			AddListFieldsOnlyToViewModels(recordViewModels);
			AddThumbnailToViewModels(recordViewModels);
			return recordViewModels;
		}


        private void AddLinkedRecords(List<DetailedRecordViewModel> recordViewModels)
        {
            // Both link collections are replaced with empty ones first. The two helpers return
            // early when no link rows are found, so without this step a record with no RecordLink
            // rows would keep whatever collections it had.
            recordViewModels.ForEach(vm => vm.LinkedTo = new ObservableCollection<RecordLinkListItemViewModel>());
            recordViewModels.ForEach(vm => vm.LinkedFrom = new ObservableCollection<RecordLinkListItemViewModel>());

            this.AddLinkedToRecords(recordViewModels);
            this.AddLinkedFromRecords(recordViewModels);
        }


        private void AddLinkedFromRecords(List<DetailedRecordViewModel> recordViewModels)
        {
            // "Linked from" rows are those whose LinkedToRecordID is one of these records. They
            // are grouped by that column, so each group key is the record being viewed and the
            // group's LinkedFromRecordID values name the records that point at it.
            var query = GetLinkQuery(recordViewModels, "LinkedToRecordID");
            // One boxed ID for each "?" produced by GetLinkQuery, in the same order as the view
            // models.
            var recordIDs = new List<object>(recordViewModels.Select(rec => (object)rec.ObjectID));

            var links = _dataContext.UserDatabaseConnection.Query<RecordLink>(query, recordIDs.OfType<object>().ToArray())
                                                           .GroupBy(link => link.LinkedToRecordID).ToList();

            if (!links.Any())
            {
                return;
            }

            // Fetches base models for every distinct source record in one batch. These are not
            // enriched further; only their ID, definition name and display ID are copied into link
            // items.
            var baseViewModels = GetRecordViewModels(links, link => link.LinkedFromRecordID);
            AddLinks(recordViewModels, links, baseViewModels, link => link.LinkedFromRecordID, record => record.LinkedFrom);
        }

        private void AddLinkedToRecords(List<DetailedRecordViewModel> recordViewModels)
        {
            // Mirror of AddLinkedFromRecords: rows whose LinkedFromRecordID is one of these
            // records, grouped by it, with the link targets in LinkedToRecordID.
            var query = GetLinkQuery(recordViewModels, "LinkedFromRecordID");
            var recordIDs = new List<object>(recordViewModels.Select(rec => (object)rec.ObjectID));

            var links = _dataContext.UserDatabaseConnection.Query<RecordLink>(query, recordIDs.OfType<object>().ToArray())
                                                           .GroupBy(link => link.LinkedFromRecordID).ToList();

            if (!links.Any())
            {
                return;
            }

            var baseViewModels = GetRecordViewModels(links, link => link.LinkedToRecordID);
            AddLinks(recordViewModels, links, baseViewModels, link => link.LinkedToRecordID, record => record.LinkedTo);
        }

        /// <summary>
        /// For each view model, finds the link group keyed by its ObjectID and appends one list
        /// item per link. recordIDSelector picks the other end of each link and
        /// collectionToAddToSelector chooses LinkedTo or LinkedFrom. GroupBy keys are unique, which
        /// is what lets Single succeed once the All check has ruled out a missing group.
        /// </summary>
        private static void AddLinks(IEnumerable<DetailedRecordViewModel> recordViewModels,
                                     List<IGrouping<int, RecordLink>> links,
                                     Dictionary<int, DetailedRecordViewModel> baseViewModels,
                                     Func<RecordLink, int> recordIDSelector,
                                     Func<DetailedRecordViewModel, ObservableCollection<RecordLinkListItemViewModel>> collectionToAddToSelector)
        {
            foreach (var viewModel in recordViewModels)
            {
                var existingLinks = collectionToAddToSelector(viewModel);
                if (links.All(link => link.Key != viewModel.ObjectID))
                {
                    continue;
                }
                foreach (var link in links.Single(link => link.Key == viewModel.ObjectID))
                {
                    // A linked record that GetBaseModels did not return is skipped rather than
                    // throwing on the dictionary indexer.
                    if (!baseViewModels.ContainsKey(recordIDSelector(link)))
                    {
                        continue;
                    }
                    var linkedRecord = baseViewModels[recordIDSelector(link)];
                    existingLinks.Add(new RecordLinkListItemViewModel
                    {
                        RecordID = linkedRecord.ObjectID,
                        RecordDefinitionName = linkedRecord.RecordDefinitionName,
                        RecordDisplayID = linkedRecord.RecordDisplayID
                    });
                }
            }
        }

        /// <summary>
        /// Collects each distinct ID picked by recordIdSelector across all groups, loads those
        /// records once and indexes them by ObjectID. For example, links 1→5, 2→5 and 2→6 with the
        /// linked-to selector give [5, 6]. ToDictionary needs the returned ObjectIDs to be unique.
        /// </summary>
        private Dictionary<int, DetailedRecordViewModel> GetRecordViewModels(
            IEnumerable<IGrouping<int, RecordLink>> links,
            Func<RecordLink, int> recordIdSelector)
        {
            var linkedToIDs = new List<int>();
            foreach (var pair in links)
            {
                foreach (var link in pair)
                {
                    if (linkedToIDs.Contains(recordIdSelector(link)))
                    {
                        continue;
                    }
                    linkedToIDs.Add(recordIdSelector(link));
                }
            }

            var linkedToRecords = GetBaseModels(new RecordSearchOptions { IDs = linkedToIDs });
            return linkedToRecords.ToDictionary(rec => rec.ObjectID);
        }

        private static string GetLinkQuery(IEnumerable<DetailedRecordViewModel> recordViewModels, string columnName)
        {
            // One "?" per view model, so three records give "RecordLink.LinkedToRecordID IN (?, ?,
            // ?)". columnName is inserted as raw text; both callers pass a literal column name.
            var items = string.Join(", ", recordViewModels.Select(item => "?"));
            return string.Format("SELECT RecordLink.* FROM RecordLink WHERE RecordLink.{0} IN ({1})", columnName, items);
        }

        private List<DetailedRecordViewModel> GetBaseModels(
            RecordSearchOptions options)
        {
            // Base detailed models come from the cache query service for the current project. They
            // are materialized to a List because every later step mutates them and several steps
            // enumerate them more than once.
            return _cacheQueryService.GetRecordViewModels(options, _session.CurrentProject).ToList();
        }

       
        private List<RecordViewModel> GetSimpleBaseModels(
            RecordSearchOptions options)
        {
            // Same as GetBaseModels for the simple RecordViewModel type.
            return _cacheQueryService.GetSimpleRecordViewModels(options, _session.CurrentProject).ToList();
        }


        

        /// <summary>
        /// Row shape shared by the detailed field query, the simple field query and the frame
        /// query. Properties are filled by matching column aliases. Each query sets only some of
        /// them, so the rest keep their defaults (0, null, false).
        /// </summary>
        private class RecordFieldInfo
        {
            [UsedImplicitly]
            public int RecordFieldID { get; set; }

            [UsedImplicitly]
            public int RecordID { get; set; }

            [UsedImplicitly]
            public int FieldDefinitionID { get; set; }

            [UsedImplicitly]
            public string Value { get; set; }  

            [UsedImplicitly]
            public int OptionGroupValueID { get; set; }

            [UsedImplicitly]
            public int RecordFieldOptionValueObjectID { get; set; }

            [UsedImplicitly]
            public FieldType FieldDefinitionType { get; set; }

            [UsedImplicitly]
            public int OptionGroupID { get; set; }

            [UsedImplicitly]
            public string StorageKey { get; set; }

            [UsedImplicitly]
            public string HyperlinkText { get; set; }

            [UsedImplicitly]
            public Colour Colour { get; set; }


            [UsedImplicitly]
            public bool HasLinks { get; set; }
        }

        private IEnumerable<RecordFieldInfo> GetRecordFieldData(
            List<DetailedRecordViewModel> viewModels)
        {
            // Value is rendered as display text by a CASE on the definition type. Type 2 gives
            // 'Yes' or 'No'; types 3 to 5 give dates and times; option values are joined with
            // GROUP_CONCAT, using a newline for string groups and ", " for users and roles. The
            // signature type gives the signer's name and company. Type 8 takes UrlState as the
            // value and StringState as HyperlinkText. HasLinks is 1 when any
            // RecordFieldAssociatedRecord row points at the field.
            var query = @"SELECT
                                RecordField.RecordID,
                                RecordField.RecordFieldDefinitionID AS FieldDefinitionID,
                                CASE
                                    WHEN RecordFieldDefinition.Type = 0 THEN RecordField.StringState
                                    WHEN RecordFieldDefinition.Type = 1 THEN RecordField.IntState
                                    WHEN RecordFieldDefinition.Type = 2 THEN
                                        CASE WHEN RecordField.BoolState = 1 THEN 'Yes' ELSE 'No' END
                                    WHEN RecordFieldDefinition.Type = 3 THEN
                                        STRFTIME('%d/%m/', {0}, 'unixepoch') || SUBSTR(STRFTIME('%Y', {0}, 'unixepoch'), 3, 2)
                                    WHEN RecordFieldDefinition.Type = 4 THEN
                                        STRFTIME('%H:%M:%S', {0}, 'unixepoch')
                                    WHEN RecordFieldDefinition.Type = 5 THEN
                                        STRFTIME('%d/%m/', {0}, 'unixepoch') || SUBSTR(STRFTIME('%Y', {0}, 'unixepoch'), 3, 2) || ' ' || STRFTIME('%H:%M:%S', {0}, 'unixepoch')
                                    WHEN RecordFieldDefinition.Type = 6 THEN
                                        CASE WHEN OptionGroup.OptionGroupTypeID = 1 THEN
                                            GROUP_CONCAT(OptionGroupValue.StringValue, '\n')
                                        WHEN OptionGroup.OptionGroupTypeID = 2 THEN
                                            GROUP_CONCAT(ProjectUser.FirstName || ' ' || ProjectUser.LastName, ', ')
                                        WHEN OptionGroup.OptionGroupTypeID = 3 THEN
                                            GROUP_CONCAT(Role.Name, ', ')
                                        ELSE 
                                            '(unknown)'
                                        END
                                    WHEN RecordFieldDefinition.Type = 7 THEN
                                        RecordFieldSignatureUser.FirstName || ' ' || RecordFieldSignatureUser.LastName || ', ' || RecordFieldSignatureUser.CompanyName   
                                     WHEN RecordFieldDefinition.Type = 8 THEN RecordField.UrlState                              
                                    ELSE 
                                        '(unknown)'
                                END AS Value,
                                CASE WHEN RecordFieldDefinition.Type = 8 THEN RecordField.StringState END AS HyperlinkText,
                                RecordFieldSignature.StorageKey,
                                OptionGroupValue.Colour as Colour,
                                CASE WHEN ((SELECT COUNT(ID) FROM RecordFieldAssociatedRecord WHERE RecordFieldAssociatedRecord.RecordFieldID = RecordField.ID) > 0) THEN 1 ELSE 0 END AS HasLinks,                           
                                RecordField.ID AS RecordFieldID
                            FROM RecordField 
                            LEFT JOIN Record ON Record.ID = RecordField.RecordID
                            LEFT JOIN RecordFieldSignature ON RecordField.ID = RecordFieldSignature.FieldID
                            LEFT JOIN ProjectUser AS RecordFieldSignatureUser ON RecordFieldSignature.UserSyncID = RecordFieldSignatureUser.UserSyncID
                            LEFT JOIN RecordFieldDefinition ON RecordFieldDefinition.ID = RecordField.RecordFieldDefinitionID
                            LEFT JOIN RecordFieldOptionValue ON RecordFieldOptionValue.RecordFieldID = RecordField.ID
                            LEFT JOIN OptionGroup ON RecordFieldDefinition.OptionGroupID = OptionGroup.ID
                            LEFT JOIN OptionGroupValue ON RecordFieldOptionValue.OptionGroupValueID = OptionGroupValue.ID
                            LEFT JOIN ProjectUser ON
                            (
                                OptionGroup.OptionGroupTypeID = 2
                                AND RecordFieldOptionValue.ObjectID = ProjectUser.UserSyncID
                                AND ProjectUser.ProjectID = ?
                            )
                            LEFT JOIN Role ON
                            (
                                OptionGroup.OptionGroupTypeID = 3
                                AND RecordFieldOptionValue.ObjectID = Role.SyncID
                            )
                            WHERE RecordField.RecordID IN ";
            // {0} appears in every date branch and is replaced with
            // ServiceConstants.RecordFieldSecondsFrom1970Epoch before parameters are bound. Dates
            // come out as day/month/two-digit year, because SUBSTR(year, 3, 2) keeps the last two
            // digits of a four-digit year.
            query = string.Format(query, ServiceConstants.RecordFieldSecondsFrom1970Epoch);
            var args = new List<object>();
            // Parameters bind in placeholder order. The "?" in the ProjectUser join comes before
            // the IN list, so the project ID goes first and the record IDs follow.
            args.Add(_session.CurrentProject.ID);
            args.AddRange(viewModels.Select(vm => (object)vm.ObjectID));
            // Appends "(?, ?, ...)" with one placeholder per record, then a GROUP BY that makes
            // each record and definition pair appear once. The later ToDictionary calls keyed by
            // FieldDefinitionID rely on that uniqueness.
            query += string.Format("({0})", string.Join(", ", viewModels.Select(vm => "?")));
            query += "GROUP BY FieldDefinitionID, RecordField.RecordID;";
            var subModels = _dataContext.UserDatabaseConnection.Query<RecordFieldInfo>(query, args.ToArray());
            // Frame values are merged in before the rows are returned, so callers see frame data
            // wherever it exists.
            return FillFrames(viewModels, subModels);
        }

        private IEnumerable<RecordFieldInfo> GetSimpleRecordFieldData(
            List<RecordViewModel> viewModels)
        {
            // Lighter variant without the user, role and signature joins, so types 6 and 7 fall to
            // '---' in SQL. The raw OptionGroupID, type, OptionGroupValueID and ObjectID columns
            // are selected so that FillFieldsValues can resolve option fields from the option
            // group cache. Because of the GROUP BY, a field with several option values keeps a
            // single row here.
            var query = @"SELECT
                           RecordField.RecordID,
                           RecordField.RecordFieldDefinitionID AS FieldDefinitionID,
                            CASE
                                    WHEN RecordFieldDefinition.Type = 0 THEN RecordField.StringState
                                    WHEN RecordFieldDefinition.Type = 1 THEN RecordField.IntState
                                    WHEN RecordFieldDefinition.Type = 2 THEN
                                        CASE WHEN RecordField.BoolState = 1 THEN 'Yes' ELSE 'No' END
                                    WHEN RecordFieldDefinition.Type = 3 THEN
                                        STRFTIME('%d/%m/', {0}, 'unixepoch') || SUBSTR(STRFTIME('%Y', {0}, 'unixepoch'), 3, 2)
                                    WHEN RecordFieldDefinition.Type = 4 THEN
                                        STRFTIME('%H:%M:%S', {0}, 'unixepoch')
                                    WHEN RecordFieldDefinition.Type = 5 THEN
                                        STRFTIME('%d/%m/', {0}, 'unixepoch') || SUBSTR(STRFTIME('%Y', {0}, 'unixepoch'), 3, 2) || ' ' || STRFTIME('%H:%M:%S', {0}, 'unixepoch')
                                    WHEN RecordFieldDefinition.Type = 8 THEN RecordField.UrlState                              
                                    ELSE 
                                        '---'
                           END AS Value,
                           CASE WHEN RecordFieldDefinition.Type = 8 THEN RecordField.StringState END AS HyperlinkText,
                           RecordFieldDefinition.OptionGroupID AS OptionGroupID,
                           RecordFieldDefinition.Type AS FieldDefinitionType, 
                           RecordFieldOptionValue.OptionGroupValueID AS OptionGroupValueID,
                           RecordFieldOptionValue.ObjectID AS RecordFieldOptionValueObjectID                           
                            FROM RecordField 
                            LEFT JOIN Record ON Record.ID = RecordField.RecordID
                            LEFT JOIN RecordFieldDefinition ON RecordFieldDefinition.ID = RecordField.RecordFieldDefinitionID
                            LEFT JOIN RecordFieldOptionValue ON RecordFieldOptionValue.RecordFieldID = RecordField.ID
                            WHERE RecordField.RecordID IN ";
            query = string.Format(query, ServiceConstants.RecordFieldSecondsFrom1970Epoch);
            var args = new List<object>();
            // No project parameter is bound here because no join in this query filters by project;
            // only the record IDs are bound.
            args.AddRange(viewModels.Select(vm => (object)vm.ObjectID));
            query += string.Format("({0})", string.Join(", ", viewModels.Select(vm => "?")));
            query += "GROUP BY FieldDefinitionID, RecordField.RecordID;";
            var subModels = _dataContext.UserDatabaseConnection.Query<RecordFieldInfo>(query, args.ToArray());
            // Option text and colour are filled in before the frame merge, so a frame value for
            // the same field still replaces them.
            FillFieldsValues(subModels);
            return FillFrames(viewModels, subModels);
        }
	    /// <summary>
	    /// Only rows with a nonzero OptionGroupID and the Option field type are changed. For a
	    /// string-typed group, a matching OptionGroupValueID supplies both Colour and text, and no
	    /// match leaves the value from SQL. For other group types, ObjectID is looked up in
	    /// ViewModelValues, and a missing match or a zero ObjectID gives "---".
	    /// </summary>
	    private void FillFieldsValues(List<RecordFieldInfo> fields )
	    {
	        foreach(var field in fields)
	        {
                
	            if(field.OptionGroupID!= 0)
	            {
	                // The returned group's Values are read without a null check, so every
	                // OptionGroupID that reaches this line must be known to the option group
	                // cache.
	                var optionGroup = _optionGroupCacheService.GetOptionGroup(field.OptionGroupID);
                    var optionGroupValues = optionGroup.Values;

	                if (field.FieldDefinitionType == FieldType.Option)
	                {

	                    if (optionGroup.OptionGroupTypeID == OptionGroupType.String.ID)
	                    {

	                        if (field.OptionGroupValueID != 0)
	                        {
	                            
	                            var colorValue = optionGroupValues.FirstOrDefault((v) => v.ID == field.OptionGroupValueID);
	                            if (colorValue != null)
	                            {
	                                field.Colour = colorValue.Colour;
	                                field.Value = colorValue.StringValue;
	                                
                                }
	                           
	                            

                            }
	                    }else if(field.RecordFieldOptionValueObjectID != 0)
	                    {
	                        var value = optionGroup.ViewModelValues.FirstOrDefault((v) => v.ObjectID == field.RecordFieldOptionValueObjectID);
                            if (value != null)
	                        {
	                            field.Value = value.Description;
	                        }else{
	                            field.Value = "---";
                            }
	                        

	                    }
	                    else
	                    {
                            field.Value = "---";
	                    }

                    }

	                

	            }
	            
	            


	        }

        }


        /// <summary>
        /// The innermost union gathers plain, option-resolved, signature and hyperlink values for
        /// each frame. The middle query joins one frame's values for a field with newlines, and the
        /// outer query keeps one row per record and field definition. These rows then override
        /// matching field values or are appended as new ones.
        /// </summary>
        private IEnumerable<RecordFieldInfo> FillFrames(IEnumerable<DetailedRecordViewModel> viewModels, List<RecordFieldInfo> fields)
        {
            // Record IDs are ints and are joined straight into the SQL text rather than bound as
            // parameters.
            var recordIdString = string.Join(", ", viewModels.Select(recordViewModel => recordViewModel.ObjectID));
            var framesQuery = string.Format(@"
                SELECT RecordID, FieldDefinitionID, Value, StorageKey, HyperlinkText
                FROM
                (
                    SELECT RecordFrameID AS RecordFrameID, RecordID, FieldDefinitionID, GROUP_CONCAT(Value, '\n') AS Value, StorageKey,HyperlinkText, SortOrder
                    FROM
                    (
                        SELECT
                            RecordFrame.ID AS RecordFrameID,
                            RecordFrame.RecordID,
                            WorkflowFormField.RecordFieldDefinitionID AS FieldDefinitionID,
                            CASE WHEN RecordFieldDefinition.Type = 6 THEN
                                CASE WHEN OptionGroup.OptionGroupTypeID = 1 THEN
                                    OptionGroupValue.StringValue
                                WHEN OptionGroup.OptionGroupTypeID = 2 THEN
                                    ProjectUser.FirstName || ' ' || ProjectUser.LastName
                                WHEN OptionGroup.OptionGroupTypeID = 3 THEN
                                    Role.Name
                                ELSE
                                    '(unknown)'
                                END
                            ELSE
                                RecordFrameValue.Value
                            END AS Value,
                            RecordFrame.""Order"" AS SortOrder,
                            NULL AS StorageKey,
                            NULL AS HyperLinktext
                        FROM RecordFrame
                        JOIN RecordFrameValue ON RecordFrame.ID = RecordFrameValue.RecordFrameID
                        JOIN WorkflowFormField ON
                        (
                            RecordFrameValue.FormFieldID = WorkflowFormField.ID
                        )
                        JOIN RecordFieldDefinition ON WorkflowFormField.RecordFieldDefinitionID = RecordFieldDefinition.ID
                        LEFT JOIN OptionGroup ON RecordFieldDefinition.OptionGroupID = OptionGroup.ID
                        LEFT JOIN OptionGroupValue ON RecordFrameValue.ObjectID = OptionGroupValue.SyncID
                        LEFT JOIN ProjectUser ON
                        (
                            OptionGroup.OptionGroupTypeID = 2
                            AND RecordFrameValue.ObjectID = ProjectUser.UserSyncID
                        )
                        LEFT JOIN Role ON
                        (
                            OptionGroup.OptionGroupTypeID = 3
                            AND RecordFrameValue.ObjectID = Role.SyncID
                        )
                        WHERE RecordFrame.RecordID IN ({0})
                        UNION SELECT
                            RecordFrame.ID AS RecordFrameID,
                            RecordFrame.RecordID,
                            WorkflowFormField.RecordFieldDefinitionID AS FieldDefinitionID,
                            RecordFrameSignatureValue.SignatureUser,
                            RecordFrame.""Order"" AS SortOrder,
                            RecordFrameSignatureValue.StorageKey,
                            NULL AS HyperLinktext
                        FROM RecordFrame
                        JOIN RecordFrameSignatureValue ON RecordFrame.ID = RecordFrameSignatureValue.RecordFrameID
                        JOIN WorkflowFormField ON
                        (
                            RecordFrameSignatureValue.FormFieldID = WorkflowFormField.ID
                        )
                        UNION SELECT
                            RecordFrame.ID AS RecordFrameID,
                            RecordFrame.RecordID,
                            WorkflowFormField.RecordFieldDefinitionID AS FieldDefinitionID,
                            RecordFrameHyperlinkValue.Value,                            
                            RecordFrame.'Order' AS SortOrder,                            
                            NULL AS StorageKey,
                            RecordFrameHyperlinkValue.HyperlinkText AS HyperlinkText
                        FROM RecordFrame
                        JOIN RecordFrameHyperlinkValue ON RecordFrame.ID = RecordFrameHyperlinkValue.RecordFrameID                        
                        JOIN WorkflowFormField ON
                        (
                            RecordFrameHyperlinkValue.FormFieldID = WorkflowFormField.ID
                        )
                    )
                    GROUP BY RecordFrameID, RecordID, FieldDefinitionID
                    ORDER BY SortOrder
                )                   
                GROUP BY RecordID, FieldDefinitionID", recordIdString);

            var overrides = _dataContext.UserDatabaseConnection.Query<RecordFieldInfo>(framesQuery);
            // With no frame rows, the field list is returned unchanged.
            if (!overrides.Any())
            {
                return fields;
            }
            // Definitions are loaded only for fields that have frame values, so GetFrameValue can
            // tell which values are dates or times.
            var fieldDefinitionIDs = overrides.Select(field => field.FieldDefinitionID).Distinct().ToArray();
            var fieldDefinitionQuery = string.Format("SELECT * FROM RecordFieldDefinition WHERE ID IN ({0});", 
                                                     string.Join(", ", fieldDefinitionIDs));
            var fieldDefinitions = _dataContext.UserDatabaseConnection
                                               .Query<RecordFieldDefinition>(fieldDefinitionQuery)
                                               .ToDictionary(fieldDefinition => fieldDefinition.ID);

            // Override the values that currently exist
            var fieldIndex = overrides.ToDictionary(field => string.Format("{0}-{1}", field.RecordID, field.FieldDefinitionID));
            // Tracks every key present in fields, matched or not, so the second pass appends only
            // frame values that have no field row.
            var seenFields = new HashSet<string>();
            foreach (var field in fields)
            {
                // Keys take the form "RecordID-FieldDefinitionID", so record 12, field 7 gives
                // "12-7". The outer GROUP BY yields one frame row per key, which the fieldIndex
                // ToDictionary requires.
                var uniqueIdentifier = string.Format("{0}-{1}", field.RecordID, field.FieldDefinitionID);
                seenFields.Add(uniqueIdentifier);
                RecordFieldInfo frameOverride;
                if (!fieldIndex.TryGetValue(uniqueIdentifier, out frameOverride))
                {
                    continue;
                }
                // A frame value replaces the field value. StorageKey and HyperlinkText are
                // replaced too, even with null when the frame row has none.
                field.Value = GetFrameValue(frameOverride, fieldDefinitions.GetValueOrNull(field.FieldDefinitionID));
                field.StorageKey = frameOverride.StorageKey;
                field.HyperlinkText = frameOverride.HyperlinkText;
            }

            // Add any values that are not currently in the fields list (the fields list may be empty if we are overriding from a schema)
            var notSeenFields = fieldIndex.Where(kvp => !seenFields.Contains(kvp.Key))
                                          .Select(kvp => kvp.Value)
                                          .ToList();                             
            foreach (var field in notSeenFields)
            {
                var definition = fieldDefinitions.GetValueOrNull(field.FieldDefinitionID);
                // Appended rows come straight from the frame query, so only RecordID,
                // FieldDefinitionID, Value, StorageKey and HyperlinkText are set. RecordFieldID,
                // Colour and HasLinks keep their defaults.
                field.Value = GetFrameValue(field, definition);
            }

            // fields is mutated and then returned, so the caller's list contains the appended
            // rows.
            fields.AddRange(notSeenFields);
            return fields;
        }

        /// <summary>
        /// The same merge for the simple pipeline. Only the view model type differs; the SQL and
        /// the override logic match the detailed overload.
        /// </summary>
        private IEnumerable<RecordFieldInfo> FillFrames(IEnumerable<RecordViewModel> viewModels, List<RecordFieldInfo> fields)
        {
            var recordIdString = string.Join(", ", viewModels.Select(recordViewModel => recordViewModel.ObjectID));
            var framesQuery = string.Format(@"
                SELECT RecordID, FieldDefinitionID, Value, StorageKey, HyperlinkText
                FROM
                (
                    SELECT RecordFrameID AS RecordFrameID, RecordID, FieldDefinitionID, GROUP_CONCAT(Value, '\n') AS Value, StorageKey,HyperlinkText, SortOrder
                    FROM
                    (
                        SELECT
                            RecordFrame.ID AS RecordFrameID,
                            RecordFrame.RecordID,
                            WorkflowFormField.RecordFieldDefinitionID AS FieldDefinitionID,
                            CASE WHEN RecordFieldDefinition.Type = 6 THEN
                                CASE WHEN OptionGroup.OptionGroupTypeID = 1 THEN
                                    OptionGroupValue.StringValue
                                WHEN OptionGroup.OptionGroupTypeID = 2 THEN
                                    ProjectUser.FirstName || ' ' || ProjectUser.LastName
                                WHEN OptionGroup.OptionGroupTypeID = 3 THEN
                                    Role.Name
                                ELSE
                                    '(unknown)'
                                END
                            ELSE
                                RecordFrameValue.Value
                            END AS Value,
                            RecordFrame.""Order"" AS SortOrder,
                            NULL AS StorageKey,
                            NULL AS HyperLinktext
                        FROM RecordFrame
                        JOIN RecordFrameValue ON RecordFrame.ID = RecordFrameValue.RecordFrameID
                        JOIN WorkflowFormField ON
                        (
                            RecordFrameValue.FormFieldID = WorkflowFormField.ID
                        )
                        JOIN RecordFieldDefinition ON WorkflowFormField.RecordFieldDefinitionID = RecordFieldDefinition.ID
                        LEFT JOIN OptionGroup ON RecordFieldDefinition.OptionGroupID = OptionGroup.ID
                        LEFT JOIN OptionGroupValue ON RecordFrameValue.ObjectID = OptionGroupValue.SyncID
                        LEFT JOIN ProjectUser ON
                        (
                            OptionGroup.OptionGroupTypeID = 2
                            AND RecordFrameValue.ObjectID = ProjectUser.UserSyncID
                        )
                        LEFT JOIN Role ON
                        (
                            OptionGroup.OptionGroupTypeID = 3
                            AND RecordFrameValue.ObjectID = Role.SyncID
                        )
                        WHERE RecordFrame.RecordID IN ({0})
                        UNION SELECT
                            RecordFrame.ID AS RecordFrameID,
                            RecordFrame.RecordID,
                            WorkflowFormField.RecordFieldDefinitionID AS FieldDefinitionID,
                            RecordFrameSignatureValue.SignatureUser,
                            RecordFrame.""Order"" AS SortOrder,
                            RecordFrameSignatureValue.StorageKey,
                            NULL AS HyperLinktext
                        FROM RecordFrame
                        JOIN RecordFrameSignatureValue ON RecordFrame.ID = RecordFrameSignatureValue.RecordFrameID
                        JOIN WorkflowFormField ON
                        (
                            RecordFrameSignatureValue.FormFieldID = WorkflowFormField.ID
                        )
                        UNION SELECT
                            RecordFrame.ID AS RecordFrameID,
                            RecordFrame.RecordID,
                            WorkflowFormField.RecordFieldDefinitionID AS FieldDefinitionID,
                            RecordFrameHyperlinkValue.Value,                            
                            RecordFrame.'Order' AS SortOrder,                            
                            NULL AS StorageKey,
                            RecordFrameHyperlinkValue.HyperlinkText AS HyperlinkText
                        FROM RecordFrame
                        JOIN RecordFrameHyperlinkValue ON RecordFrame.ID = RecordFrameHyperlinkValue.RecordFrameID                        
                        JOIN WorkflowFormField ON
                        (
                            RecordFrameHyperlinkValue.FormFieldID = WorkflowFormField.ID
                        )
                    )
                    GROUP BY RecordFrameID, RecordID, FieldDefinitionID
                    ORDER BY SortOrder
                )                   
                GROUP BY RecordID, FieldDefinitionID", recordIdString);

            var overrides = _dataContext.UserDatabaseConnection.Query<RecordFieldInfo>(framesQuery);
            if (!overrides.Any())
            {
                return fields;
            }
            var fieldDefinitionIDs = overrides.Select(field => field.FieldDefinitionID).Distinct().ToArray();
            var fieldDefinitionQuery = string.Format("SELECT * FROM RecordFieldDefinition WHERE ID IN ({0});",
                                                     string.Join(", ", fieldDefinitionIDs));
            var fieldDefinitions = _dataContext.UserDatabaseConnection
                                               .Query<RecordFieldDefinition>(fieldDefinitionQuery)
                                               .ToDictionary(fieldDefinition => fieldDefinition.ID);

            // Override the values that currently exist
            var fieldIndex = overrides.ToDictionary(field => string.Format("{0}-{1}", field.RecordID, field.FieldDefinitionID));
            var seenFields = new HashSet<string>();
            foreach (var field in fields)
            {
                var uniqueIdentifier = string.Format("{0}-{1}", field.RecordID, field.FieldDefinitionID);
                seenFields.Add(uniqueIdentifier);
                RecordFieldInfo frameOverride;
                if (!fieldIndex.TryGetValue(uniqueIdentifier, out frameOverride))
                {
                    continue;
                }
                field.Value = GetFrameValue(frameOverride, fieldDefinitions.GetValueOrNull(field.FieldDefinitionID));
                field.StorageKey = frameOverride.StorageKey;
                field.HyperlinkText = frameOverride.HyperlinkText;
            }

            // Add any values that are not currently in the fields list (the fields list may be empty if we are overriding from a schema)
            var notSeenFields = fieldIndex.Where(kvp => !seenFields.Contains(kvp.Key))
                                          .Select(kvp => kvp.Value)
                                          .ToList();
            foreach (var field in notSeenFields)
            {
                var definition = fieldDefinitions.GetValueOrNull(field.FieldDefinitionID);
                field.Value = GetFrameValue(field, definition);
            }

            fields.AddRange(notSeenFields);
            return fields;
        }

        /// <summary>
        /// Frame values store dates as text in the "yyyy-MM-ddTHH:mm:ss" layout. For Date, DateTime
        /// and Time definitions they are reparsed and rewritten in the layouts the field SQL
        /// produces (dd/MM/yy, dd/MM/yy HH:mm:ss, HH:mm:ss), so both sources display alike. Any
        /// other type, an empty value, a null definition or a value that does not parse is returned
        /// unchanged.
        /// </summary>
        private static string GetFrameValue(RecordFieldInfo frameOverride, RecordFieldDefinition fieldDefinition)
        {
            if (fieldDefinition == null || string.IsNullOrEmpty(frameOverride.Value))
            {
                return frameOverride.Value;
            }

            var definitionsToReformat = new[] { FieldType.DateTime, FieldType.Date, FieldType.Time };
            if (!definitionsToReformat.Contains(fieldDefinition.Type))
            {
                return frameOverride.Value;
            }

            DateTime date;
            try
            {
                // ParseExact with the invariant culture requires the exact layout, so a value with
                // fractional seconds or a zone suffix throws FormatException and is passed through
                // as stored.
                date = DateTime.ParseExact(frameOverride.Value, "yyyy-MM-dd\\THH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return frameOverride.Value;
            }

            switch (fieldDefinition.Type)
            {
                case FieldType.Date:
                    // In a .NET custom format string, "/" stands for the current culture's date
                    // separator and ":" for its time separator.
                    return date.ToString("dd/MM/yy");
                case FieldType.DateTime:
                    return date.ToString("dd/MM/yy HH:mm:ss");
                case FieldType.Time:
                    return date.ToString("HH:mm:ss");
                default:
                    return frameOverride.Value;
            }
        }

        /// <summary>
        /// Loads everything needed for all records in a handful of batch queries keyed by the
        /// distinct record definition IDs. It then builds each record's list fields, all fields,
        /// header texts, status colour and sections from in-memory dictionaries.
        /// </summary>
        private void AddFieldsToViewModels(List<DetailedRecordViewModel> viewModels)
        {
            var valuesByRecordID = GetRecordFieldData(viewModels).GroupBy(field => field.RecordID)
                                                                 .ToDictionary(group => group.Key, group => group.ToArray());

            var recordDefinitionIds = viewModels.Select(viewModel => viewModel.RecordDefinitionID).Distinct().ToArray();
            var recordDefinitionIdString = string.Join(", ", recordDefinitionIds);
            var fieldsByID = _dataContext.UserDatabaseConnection
                                         .Query<RecordFieldDefinition>(string.Format("SELECT RecordFieldDefinition.* FROM RecordFieldDefinition WHERE RecordDefinitionID IN ({0});",
                                                                                     recordDefinitionIdString))
                                         .ToDictionary(field => field.ID);
            // Keyed by RecordDefinitionID, so there can be only one view per record definition; a
            // second view for the same definition makes ToDictionary throw ArgumentException.
            var viewsByRecordDefinitionID = _dataContext.UserDatabaseConnection
                                                        .Query<RecordDefinitionView>(string.Format("SELECT RecordDefinitionView.* FROM RecordDefinitionView WHERE RecordDefinitionID IN ({0});",
                                                                                                   recordDefinitionIdString))
                                                        .ToDictionary(view => view.RecordDefinitionID);
            var recordDefinitionsByDefinitionID = _dataContext.UserDatabaseConnection
                                                              .Query<RecordDefinition>(string.Format("SELECT RecordDefinition.* FROM RecordDefinition WHERE ID IN ({0});",
                                                                                                     recordDefinitionIdString))
                                                              .ToDictionary(defintion => defintion.ID);
            // Rows are ordered by SortOrder before grouping, and GroupBy keeps source order within
            // each group, so list fields appear in sort order.
            var listFieldsByViewId = _dataContext.UserDatabaseConnection.Query<RecordDefinitionViewOtherField>(
@"
                    SELECT RecordDefinitionViewOtherField.*
                    FROM RecordDefinitionViewOtherField 
                    JOIN RecordDefinitionView ON RecordDefinitionViewOtherField.RecordDefinitionViewID = RecordDefinitionView.ID
                    WHERE RecordDefinitionView.RecordDefinitionID IN (" + recordDefinitionIdString + @")
                    ORDER BY RecordDefinitionViewOtherField.SortOrder;")
                                                 .GroupBy(otherField => otherField.RecordDefinitionViewID)
                                                 .ToDictionary(otherField => otherField.Key, otherField => otherField.ToList());
            var sectionsById = _dataContext.UserDatabaseConnection.Query<RecordDefinitionViewSection>(@"
                    SELECT RecordDefinitionViewSection.*
                    FROM RecordDefinitionViewSection
                    JOIN RecordDefinitionView ON RecordDefinitionViewSection.RecordDefinitionViewID = RecordDefinitionView.ID
                    WHERE RecordDefinitionView.RecordDefinitionID IN (" + recordDefinitionIdString + ");")
                                                .GroupBy(section => section.RecordDefinitionViewID)
                                                .ToDictionary(group => group.Key, group => group.ToList());
            var fieldsBySectionId = _dataContext.UserDatabaseConnection.Query<RecordDefinitionViewSectionField>(@"
                    SELECT RecordDefinitionViewSectionField.*
                    FROM RecordDefinitionViewSectionField
                    JOIN RecordDefinitionViewSection ON RecordDefinitionViewSectionField.RecordDefinitionViewSectionID = RecordDefinitionViewSection.ID
                    JOIN RecordDefinitionView ON RecordDefinitionViewSection.RecordDefinitionViewID = RecordDefinitionView.ID
                    WHERE RecordDefinitionVIew.RecordDefinitionID IN (" + recordDefinitionIdString + ");")
                                            .GroupBy(field => field.RecordDefinitionViewSectionID)
                                            .ToDictionary(group => group.Key, group => group.ToList());

            foreach (var viewModel in viewModels)
            {
                // The three collections are replaced on every call, discarding anything set
                // earlier.
                viewModel.ListFields = new ObservableCollection<RecordFieldViewModel>();
                viewModel.AllFields = new ObservableCollection<RecordFieldViewModel>();
                viewModel.Sections = new ObservableCollection<RecordSectionViewModel>();
                
                RecordFieldInfo[] fieldValues;
                if (!valuesByRecordID.TryGetValue(viewModel.ObjectID, out fieldValues))
                {
                    fieldValues = new RecordFieldInfo[0];
                }
                // Keyed by definition ID. The field query's GROUP BY and the FillFrames merge keep
                // one row per definition for each record; a duplicate would make ToDictionary
                // throw.
                var fieldDefinitionToField = fieldValues.ToDictionary(field => field.FieldDefinitionID);
                // These indexers throw KeyNotFoundException when a record's definition has no view
                // or no definition row, so every record must have both.
                var view = viewsByRecordDefinitionID[viewModel.RecordDefinitionID];
                var definition = recordDefinitionsByDefinitionID[viewModel.RecordDefinitionID];

                List<RecordDefinitionViewOtherField> fields;
                if (listFieldsByViewId.TryGetValue(view.ID, out fields))
                {
                    foreach (var otherField in fields)
                    {
                        var field = GetFieldViewModel(fieldDefinitionToField, fieldsByID, otherField.RecordFieldDefinitionID);
                        viewModel.ListFields.Add(field);
                    }
                }
                // AllFields is built from every definition in fieldsByID that belongs to the
                // record's definition, with "" for a definition that has no value.
                foreach (var fieldDefinition in fieldsByID.Values.Where(d => d.RecordDefinitionID == viewModel.RecordDefinitionID))
                {
                    var field = GetFieldViewModel(fieldDefinitionToField, fieldsByID, fieldDefinition.ID);
                    viewModel.AllFields.Add(field);
                }

                viewModel.Summary = GetTextValue(fieldDefinitionToField, view.SummaryFieldID);
                // Title and status are written to the "_description" and "_status" backing fields
                // when the view model type has them, which skips the property setters; otherwise
                // the properties are assigned. Summary and CreatedBy always go through their
                // properties.
                if (!TrySetFieldValue(viewModel, "Description", GetTextValue(fieldDefinitionToField, view.TitleFieldID)))
                {
                    viewModel.Description = GetTextValue(fieldDefinitionToField, view.TitleFieldID);
                }
                if (!TrySetFieldValue(viewModel, "Status", GetTextValue(fieldDefinitionToField, view.StatusFieldID)))
                {
                    viewModel.Status = GetTextValue(fieldDefinitionToField, view.StatusFieldID);
                }
                // CreatedBy is set only when the definition names a created-by field; otherwise it
                // keeps its current value.
                if (definition.CreatedByFieldID.HasValue)
                {
                    viewModel.CreatedBy = GetTextValue(fieldDefinitionToField, definition.CreatedByFieldID.Value);
                }
                // Status colour comes from the same field as status and falls back to Colour.None
                // when the record has no value for that field.
                viewModel.StatusColour = GetColourValue(fieldDefinitionToField, view.StatusFieldID);

                List<RecordDefinitionViewSection> sectionDefinitions;
                // Sections follow the order the query returns them, and fields within a section
                // follow the order of their RecordDefinitionViewSectionField rows; neither query
                // has an ORDER BY.
                if (sectionsById.TryGetValue(view.ID, out sectionDefinitions))
                {
                    foreach (var sectionDefinition in sectionDefinitions)
                    {
                        var sectionVm = new RecordSectionViewModel
                        {
                            Title = sectionDefinition.Title,
                            Fields = new ObservableCollection<RecordFieldViewModel>()
                        };
                        List<RecordDefinitionViewSectionField> sectionFields;
                        if (fieldsBySectionId.TryGetValue(sectionDefinition.ID, out sectionFields))
                        {
                            foreach (var sectionField in sectionFields)
                            {
                                var fieldVm = GetFieldViewModel(fieldDefinitionToField, fieldsByID,
                                                                sectionField.RecordFieldDefinitionID);
                                sectionVm.Fields.Add(fieldVm);
                            }
                        }
                        viewModel.Sections.Add(sectionVm);
                    }
                }
            }
        }

        /// <summary>
        /// Simple counterpart of AddFieldsToViewModels. It loads field definitions, views, record
        /// definitions and list-field order, but no sections or section fields, and it builds no
        /// AllFields.
        /// </summary>
        private void AddListFieldsOnlyToViewModels(List<RecordViewModel> viewModels)
		{
			var valuesByRecordID = GetSimpleRecordFieldData(viewModels).GroupBy(
				field => field.RecordID).ToDictionary(group => group.Key, group => group.ToArray());

		    var recordDefinitionIds = viewModels.Select(viewModel => viewModel.RecordDefinitionID).Distinct().ToArray();
		    var recordDefinitionIdString = string.Join(", ", recordDefinitionIds);


            var allFieldsByID = _dataContext.UserDatabaseConnection
                .Query<RecordFieldDefinition>(
                    string.Format(
                        "SELECT RecordFieldDefinition.* FROM RecordFieldDefinition WHERE RecordDefinitionID IN ({0});",
                        recordDefinitionIdString))
                .ToDictionary(field => field.ID);

            var viewsByRecordDefinitionID = _dataContext.UserDatabaseConnection
                    .Query<RecordDefinitionView>(string.Format("SELECT RecordDefinitionView.* FROM RecordDefinitionView WHERE RecordDefinitionID IN ({0});", recordDefinitionIdString))
				    .ToDictionary(view => view.RecordDefinitionID);

            var recordDefinitionsByDefinitionID = _dataContext.UserDatabaseConnection
                .Query<RecordDefinition>(string.Format("SELECT RecordDefinition.* FROM RecordDefinition WHERE ID IN ({0});", recordDefinitionIdString))
                .ToDictionary(defintion => defintion.ID);

            var listFieldsByViewId = _dataContext.UserDatabaseConnection.Query<RecordDefinitionViewOtherField>(@"
                    SELECT RecordDefinitionViewOtherField.*
                    FROM RecordDefinitionViewOtherField 
                    JOIN RecordDefinitionView ON RecordDefinitionViewOtherField.RecordDefinitionViewID = RecordDefinitionView.ID
                    WHERE RecordDefinitionView.RecordDefinitionID IN (" + recordDefinitionIdString + @")
                    ORDER BY RecordDefinitionViewOtherField.SortOrder;")
                .GroupBy(otherField => otherField.RecordDefinitionViewID)
                .ToDictionary(otherField =>otherField.Key, otherField => otherField.ToList());

            
			foreach (var viewModel in viewModels)
			{
				viewModel.ListFields = new ObservableCollection<RecordFieldViewModel>();
                
				RecordFieldInfo[] fieldValues;
				if (!valuesByRecordID.TryGetValue(viewModel.ObjectID, out fieldValues))
				{
				    fieldValues = new RecordFieldInfo[0];
				}
			    // Same one-row-per-definition rule as the detailed builder; a duplicate definition
			    // ID would make ToDictionary throw.
			    var fieldDefinitionToField = fieldValues.ToDictionary(field => field.FieldDefinitionID);
			    // As in the detailed builder, every record's definition must have one view and one
			    // definition row, or the indexers throw.
			    var view = viewsByRecordDefinitionID[viewModel.RecordDefinitionID];
				var definition = recordDefinitionsByDefinitionID[viewModel.RecordDefinitionID];

				List<RecordDefinitionViewOtherField> fields;
				if (listFieldsByViewId.TryGetValue(view.ID, out fields))
				{
				    var fieldArray = fields.ToArray();
				    var lastIndex = fields.Count - 1;
				    // Caps list fields at five. With three configured, lastIndex is 2 and indexes
				    // 0 to 2 are added; with eight configured, only indexes 0 to 4 are added.
				    for (var i = 0; i <= 4; i++)
				    {
				        if (i <= lastIndex)
				        {
				            var field = GetFieldViewModel(fieldDefinitionToField, allFieldsByID,
				                                          fieldArray[i].RecordFieldDefinitionID); 
                            viewModel.ListFields.Add(field);
				        }
					}
				}

				// Header texts and status colour are set exactly as in the detailed builder.
				viewModel.Summary = GetTextValue(fieldDefinitionToField, view.SummaryFieldID);
				if (!TrySetFieldValue(viewModel, "Description", GetTextValue(fieldDefinitionToField, view.TitleFieldID)))
                {
                    viewModel.Description = GetTextValue(fieldDefinitionToField, view.TitleFieldID);
                }
				if (!TrySetFieldValue(viewModel, "Status", GetTextValue(fieldDefinitionToField, view.StatusFieldID)))
                {
					viewModel.Status = GetTextValue(fieldDefinitionToField, view.StatusFieldID);
                }
				if (definition.CreatedByFieldID.HasValue)
				{
					viewModel.CreatedBy = GetTextValue(fieldDefinitionToField, definition.CreatedByFieldID.Value);
				}
				viewModel.StatusColour = GetColourValue(fieldDefinitionToField, view.StatusFieldID);
			}
		}

        private bool TrySetFieldValue(DetailedRecordViewModel recordViewModel, string propertyName, object value)
        {
            // Derives the backing-field name by lower-casing the first letter and adding an
            // underscore prefix, so "Description" becomes "_description" and "Status" becomes
            // "_status". propertyName must not be empty, since its first character is read.
            var fieldName = "_" + char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1);
            return TrySetPrivateField(recordViewModel, fieldName, value);
        }
        
         private bool TrySetFieldValue(RecordViewModel recordViewModel, string propertyName, object value)
         {
		    // Same name derivation for the simple view model type.
		    var fieldName = "_" + char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1);
		    return TrySetPrivateField(recordViewModel, fieldName, value);
		}

		private bool TrySetPrivateField(DetailedRecordViewModel recordViewModel, string fieldName, object value)
        {
            // Looks the name up in _privateFieldSetters first. On a miss it asks the runtime type
            // for the field and stores the result even when that is null, so a type without the
            // field is not searched again. Returns false only when no field was found.
            FieldInfo privateField;
            if (_privateFieldSetters.ContainsKey(fieldName))
            {
                privateField = _privateFieldSetters[fieldName];
            }
            else
            {
                privateField = recordViewModel.GetType().GetField(fieldName, Cirrious.CrossCore.BindingFlags.Instance);
                _privateFieldSetters.Add(fieldName, privateField);
            }
            if (privateField == null)
            {
                return false;
            }
            
            privateField.SetValue(recordViewModel, value);
            return true;
        }
        
          private bool TrySetPrivateField(RecordViewModel recordViewModel, string fieldName, object value)
          {
            // Same lookup and caching for RecordViewModel instances, sharing _privateFieldSetters
            // with the other overload.
            FieldInfo privateField;
            if (_privateFieldSetters.ContainsKey(fieldName))
            {
                privateField = _privateFieldSetters[fieldName];
            }
            else
            {
                privateField = recordViewModel.GetType().GetField(fieldName, Cirrious.CrossCore.BindingFlags.Instance);
                _privateFieldSetters.Add(fieldName, privateField);
            }
            if (privateField == null)
            {
                return false;
            }
            
            privateField.SetValue(recordViewModel, value);
            return true;
        }
        
        private string GetTextValue(Dictionary<int, RecordFieldInfo> fieldDefinitionToField, int summaryFieldID)
        {
            // A record with no row for the field gives "", but a row whose Value is null returns
            // null.
            RecordFieldInfo recordField;

            if (fieldDefinitionToField.TryGetValue(summaryFieldID, out recordField))
            {
                return recordField.Value;
            }

            return "";
        }

        private Colour GetColourValue(Dictionary<int, RecordFieldInfo> fieldDefinitionToField, int summaryFieldID)
        {
            // Returns Colour.None when the record has no row for the field.
            RecordFieldInfo recordField;

            if (fieldDefinitionToField.TryGetValue(summaryFieldID, out recordField))
            {
                return recordField.Colour;
            }


            return Colour.None;
        }

        private RecordFieldViewModel GetFieldViewModel(
        Dictionary<int, RecordFieldInfo> fieldDefinitionToField,
            Dictionary<int, RecordFieldDefinition> fieldDefinitions, int recordFieldDefinitionID)
        {
            // Builds one display field. The name is the definition's name, or "(unknown)" when the
            // ID has no definition. When the record has no value, the field gets "", RecordFieldID
            // 0, null StorageKey and HyperlinkText, and HasLinks false.
            var fieldDefinition = fieldDefinitions.GetValueOrNull(recordFieldDefinitionID);
            string value;
            string storageKey = null;
            string hyperlinkText = null;
            string fieldName = fieldDefinition == null ? "(unknown)" : fieldDefinition.Name;
            var recordFieldID = 0;
            var hasLinks = false;
            RecordFieldInfo recordField;

            if (fieldDefinitionToField.TryGetValue(recordFieldDefinitionID, out recordField))
            {
                recordFieldID = recordField.RecordFieldID;
                value = recordField.Value ?? "";
                storageKey = recordField.StorageKey;
                hyperlinkText = recordField.HyperlinkText;
                hasLinks = recordField.HasLinks;
            }
            else
            {
                value = "";
            }
            return new RecordFieldViewModel(recordFieldID, fieldName, value, storageKey, hyperlinkText, hasLinks);
        }
        
		public IEnumerable<DetailedRecordViewModel> GetPendingRecordViewModels()
		{
			// Select is deferred, so each pending record runs the full single-record pipeline only
			// when it is enumerated, and again on every re-enumeration. A record the cache query
			// does not return yields null.
			return _recordRepo.GetPendingRecords().Select(record => GetRecordViewModel(record.ID));
		}

		private void AddFilesToViewModels(IEnumerable<DetailedRecordViewModel> recordViewModels)
		{
			// ToDictionary requires distinct ObjectIDs across the list; its keys also supply the
			// record IDs joined into the IN list.
			var viewModelsByRecordId = recordViewModels.ToDictionary(viewModel => viewModel.ObjectID);
			foreach (var viewModel in viewModelsByRecordId.Values)
			{
				viewModel.Images = new ObservableCollection<RecordFileViewModel>();
				viewModel.Videos = new ObservableCollection<RecordFileViewModel>();
                viewModel.Documents = new ObservableCollection<RecordFileViewModel>();
			}

		    // Only files that are downloaded or awaiting upload are returned. A thumbnail key is
		    // built by prefixing the storage key, and only when the matching URL column is not
		    // null.
		    var query = String.Format(@"
                SELECT
                    RecordFile.*,
                    CASE WHEN RecordFile.ThumbnailUrl IS NOT NULL THEN '{0}' || RecordFile.StorageKey ELSE NULL END AS ThumbnailKey,
                    CASE WHEN RecordFile.LargeThumbnailUrl IS NOT NULL THEN '{1}' || RecordFile.StorageKey ELSE NULL END AS LargeThumbnailKey
                FROM RecordFile
                WHERE RecordID IN ({2}) AND (RecordFile.IsDownloaded OR RecordFile.RequireUpload);",
                RecordFile.ThumbnailUrlPrefix,
                RecordFile.LargeThumbnailUrlPrefix,
                string.Join(", ", viewModelsByRecordId.Keys));

			var files = _dataContext.UserDatabaseConnection.Query<RecordFileViewModel>(query);

			foreach (var file in files)
			{
				// The IN filter means every returned file belongs to one of these records, so the
				// indexer finds it.
				var viewModel = viewModelsByRecordId[file.RecordID];
				// The three type tests are independent, so a storage key that matches more than
				// one category is added to each matching collection.
				if (FileUtilities.IsImage(file.StorageKey))
				{
					viewModel.Images.Add(file);
                    // Markups are loaded only for images, with one query per image.
                    AddMarkups(file);
				}
				if (FileUtilities.IsVideo(file.StorageKey))
				{
					viewModel.Videos.Add(file);
				}
			    if (FileUtilities.IsDocument(file.StorageKey))
			    {
			        viewModel.Documents.Add(file);
			    }
			}
		}


        private void AddThumbnailToViewModels(IEnumerable<RecordViewModel> recordViewModels)
        {
            // Simple variant: images only, with the same file filter and thumbnail keys as
            // AddFilesToViewModels.
            var viewModelsByRecordId = recordViewModels.ToDictionary(viewModel => viewModel.ObjectID);
            foreach (var viewModel in viewModelsByRecordId.Values)
            {
                viewModel.Images = new ObservableCollection<RecordFileViewModel>();
            }

            var query = String.Format(@"
                SELECT
                    RecordFile.*,
                    CASE WHEN RecordFile.ThumbnailUrl IS NOT NULL THEN '{0}' || RecordFile.StorageKey ELSE NULL END AS ThumbnailKey,
                    CASE WHEN RecordFile.LargeThumbnailUrl IS NOT NULL THEN '{1}' || RecordFile.StorageKey ELSE NULL END AS LargeThumbnailKey
                FROM RecordFile
                WHERE RecordID IN ({2}) AND (RecordFile.IsDownloaded OR RecordFile.RequireUpload);",
                RecordFile.ThumbnailUrlPrefix,
                RecordFile.LargeThumbnailUrlPrefix,
                string.Join(", ", viewModelsByRecordId.Keys));

           var files = _dataContext.UserDatabaseConnection.Query<RecordFileViewModel>(query);

            foreach (var file in files)
            {
                var viewModel = viewModelsByRecordId[file.RecordID];
                if (FileUtilities.IsImage(file.StorageKey))
                {
                    viewModel.Images.Add(file);
                    AddMarkups(file);
                }
            }
        }


        /// <summary>
        /// Replaces Markups with a new collection holding the file's markup rows that are
        /// downloaded or awaiting upload; an image with none gets an empty collection.
        /// </summary>
        private void AddMarkups(RecordFileViewModel file)
        {
            // String.Format with no arguments returns the text unchanged; the file ID is bound to
            // the single "?".
            var query = String.Format(@"Select MarkupFile.* FROM MarkupFile WHERE RecordFileID = ? AND (MarkupFile.IsDownloaded OR MarkupFile.RequireUpload);");
            List<MarkupFileViewModel> markups =  _dataContext.UserDatabaseConnection.Query<MarkupFileViewModel>(query, file.ID);

            file.Markups = new ObservableCollection<MarkupFileViewModel>();
            foreach (var markup in markups)
            {
                file.Markups.Add(markup);    
            }
        }

        /// <summary>
        /// A null record is a no-op. A placeholder record is deleted outright; a non-placeholder
        /// record keeps its row and only its frames are removed through the repository.
        /// </summary>
        public void Rollback(Record record)
		{
            if (record == null)
            {
                return;
            }
		
            if (record.IsPlaceholder)
            {
				_recordRepo.DeletePlaceholder(record);
            }
            else
            {
                _recordRepo.RemoveFrames(record);
            }
		}

        public void RollbackPlanLink(int recordID) 
        {
            // Clearing the record's plan link is left to the repository.
            _recordRepo.ClearPlanLink(recordID);

        }



        public int GetCount(RecordSearchOptions options)
        {
            // The count comes from the cache query service for the current project, not from the
            // user database.
            return _cacheQueryService.GetRecordCount(options, _session.CurrentProject);
        }
        public int GetSectionCount(RecordServiceOptions options, RecordListDisplayType displayType)
        {
            // Only the overdue view has sections: one per non-overdue date header, plus one
            // leading section when overdue records exist. Three date headers and some overdue
            // records give 4; any other display type reports 0.
            if (displayType == RecordListDisplayType.OverdueView)
            {
                
                var nonOverdueCount = _cacheQueryService.GetNonOverdueSectionCount(options, _session.CurrentProject);
                if (_cacheQueryService.OverdueRecordsExist(options, _session.CurrentProject))
                {
                    nonOverdueCount++;
                }

                return nonOverdueCount;

            }
            return 0; // no support for other section types.
        }

        public int GetRowCount(int sectionId, RecordSearchOptions options, RecordListDisplayType displayType)
        {
            if (displayType == RecordListDisplayType.OverdueView)
            {

                // In the overdue view a section maps to a date range. The overdue section starts
                // at DateTime.MinValue and ends one day before now, while a date section uses its
                // own date as both start and end. Other display types count every record matching
                // the options.
                var startDate = GetStartDateTimeForOverdueViewAtSection(sectionId, options);

				// Only Filter and OnlyThatNeedAttachmentDownload are carried over from the
				// caller's options; other settings are not passed to the count.
				RecordSearchOptions recordsOptions = new RecordSearchOptions
				{
					StartDate = startDate,
					EndDate = (startDate == DateTime.MinValue ? DateTime.Now.AddDays(-1) : startDate),
                    Filter = options.Filter,
                    OnlyThatNeedAttachmentDownload = options.OnlyThatNeedAttachmentDownload
				    
				};

				return _cacheQueryService.GetRecordCount(recordsOptions, _session.CurrentProject);
				  
            }
            else
            {
                return GetCount(options);
            }
        }

        /// <summary>
        /// When overdue records exist, section 0 is the overdue section, so the index is shifted
        /// down by one. Section 0 then becomes -1 and gives MinValue, and section 2 becomes
        /// position 1, reading the second date header. Without overdue records, section 0 is the
        /// first date.
        /// </summary>
        private DateTime GetStartDateTimeForOverdueViewAtSection(int sectionId, RecordServiceOptions options)
        {
            if (_cacheQueryService.OverdueRecordsExist(options, _session.CurrentProject))
            {
                //Overdue records are stored in section 0 which we dont care about in this case
                sectionId = sectionId -1;
            }
            DateTime startDateOfSection = DateTime.MinValue; // no display of Overdue records or date is set this way.
            if (sectionId >= 0)
            {
                startDateOfSection = GetDateAtPosition(sectionId, options.Filter);
            }
            return startDateOfSection;
        }

        public string GetSectionHeader(int sectionId, RecordSearchOptions options, RecordListDisplayType displayType)
        {
            if (displayType == RecordListDisplayType.OverdueView)
            {
                
                // Section 0 with overdue records gets MinValue, which is earlier than yesterday
                // and so returns "Overdue Records"; any section date older than yesterday returns
                // it too. Other dates are formatted as day, full month name and year in the
                // current culture.
                var startDateOfSection = GetStartDateTimeForOverdueViewAtSection(sectionId, options);

				DateTime today = DateTime.Now.Date;
                if(today.AddDays(-1) > startDateOfSection)
                {
                    return "Overdue Records";
                }
                return startDateOfSection.ToString("dd MMMM yyyy");
            }
            else
            {
                return "";
            }
        }

        public Record GetRecord(int recordId)
        {
            // Null when the repository finds no record. Otherwise RecordFiles is narrowed to
            // downloaded or awaiting-upload files; Where is deferred, so the filter runs each time
            // RecordFiles is enumerated.
            var record = _recordRepo.Get(recordId);

            if (record != null)
            {
                record.RecordFiles = record.RecordFiles.Where(file => file.IsDownloaded || file.RequireUpload);
            }

            return record;
        }

        public void DeleteAllAssociatedFilesForRecord(Record record)
        {
            // Both lists keep only rows awaiting upload, filtered in memory after the query.
            // Markups are found through the RecordID of their parent RecordFile.
            var recordFiles = _dataContext.UserDatabaseConnection.Query<RecordFile>(@"SELECT RecordFile.* FROM RecordFile WHERE RecordFile.RecordID = ?", record.ID).Where(x=>x.RequireUpload).ToList();
            var markupFiles = _dataContext.UserDatabaseConnection.Query<MarkupFile>(@"SELECT MarkupFile.* FROM MarkupFile LEFT JOIN RecordFile ON RecordFile.ID = MarkupFile.RecordFileID WHERE RecordFile.RecordID = ?", record.ID).Where(x => x.RequireUpload).ToList(); ;

            var markupAndRecordFileList = new List<IFileAttachment>();

            markupAndRecordFileList.AddRange(recordFiles);
            markupAndRecordFileList.AddRange(markupFiles);

            
            // Although not technically correct, we are marking these files a not downloaded which will prevent any files with unsynced records from being worried about.
            _attachmentRepository.MarkNotDownloadedInAllUserDatabases(markupAndRecordFileList);

            // We delete the files here because we want the delete to our databases reflected before we attempt to sync the record (the
            // delete API uses the same rows as the local record retrieval code to determine info about the files). If we go the other away around, the 
            // "all files of parent record must be downloaded to require sync" condition means that this can never happen.
            foreach (var markupandRecordFile in markupAndRecordFileList)
            {
                // Removes the local copy stored under each StorageKey from the file store.
                _fileStore.DeleteFile(markupandRecordFile.StorageKey);
            }
            
            // The record is passed to the cache last, after its attachment rows and local files
            // have been changed.
            _cache.ProcessRecord(record);
        }

        public RecordLinkViewModel GetRecordLinkViewModel(int recordID)
        {
            // Expects recordID to resolve to a record, because the view model is dereferenced
            // without a null check. Linked records are reloaded through the full detailed
            // pipeline, so each one carries its own fields, files and links. Without links, both
            // collections stay empty.
            var recordViewModel = this.GetRecordViewModel(recordID);

            var recordLink = new RecordLinkViewModel
                                {
                                    RecordViewModel = recordViewModel,
                                    RecordID = recordViewModel.ObjectID,
                                    LinkedTo = new ObservableCollection<DetailedRecordViewModel>(),
                                    LinkedFrom = new ObservableCollection<DetailedRecordViewModel>()
                                };

            if (recordViewModel.LinkedTo.Any())
            {
                var linkedToIDs = recordViewModel.LinkedTo.Select(link => link.RecordID);

                var linkedTos = this.GetRecordViewModels(new RecordSearchOptions { IDs = linkedToIDs });
                recordLink.LinkedTo = new ObservableCollection<DetailedRecordViewModel>(linkedTos);
            }

            if (recordViewModel.LinkedFrom.Any())
            {
                var linkedFrom = recordViewModel.LinkedFrom.Select(link => link.RecordID);

                var linkedFroms = this.GetRecordViewModels(new RecordSearchOptions{ IDs =  linkedFrom });
                recordLink.LinkedFrom = new ObservableCollection<DetailedRecordViewModel>(linkedFroms);
            }

            return recordLink;
        }

		private DateTime GetDateAtPosition(int position, RecordFilter filter)
        {
            // Reads the header at the given offset with Limit 1 and parses it as three
            // dash-separated integers: year, month and day. A null header gives MinValue; any
            // other layout throws from int.Parse or the DateTime constructor.
            string dateComponents = _cacheQueryService.GetNonOverdueSectionHeader(new RecordSearchOptions { Limit = 1, Offset = position, Filter = filter }, _session.CurrentProject);

            if (dateComponents != null)
            {
                int[] dateParts = dateComponents.Split('-').Select(int.Parse).ToArray();
                return new DateTime(dateParts[0], dateParts[1], dateParts[2]);
            }

            return DateTime.MinValue;
        }

        public long GetRecordAttachmentSize(RecordSearchOptions recordSearchOptions)
        {
            // Sets OnlyThatNeedAttachmentDownload on the caller's own options object, where it
            // stays set after the call, before asking the cache service for the download size.
            recordSearchOptions.OnlyThatNeedAttachmentDownload = true;
            return _cacheQueryService.GetSizeOfRequiredDownload(recordSearchOptions,_session.CurrentProject);
        }

        public int GetAssociatedRecordsCountForField(WorkflowFormField formField, int recordID)
        {
            
            // A definition ID of zero or below returns 0 without loading the record. Otherwise the
            // record must exist and have exactly one field for that definition, or Single throws.
            if(formField.RecordFieldDefinitionID <= 0)
            {
                return 0;
            }
            var record = _recordRepo.Get(recordID);
            var recordField = record.Fields.Single(f => f.RecordFieldDefinitionID == formField.RecordFieldDefinitionID);

            return recordField.AssociatedRecords.Count();
        }

        public IEnumerable<DetailedRecordViewModel> GetRecordFieldAssociatedRecords(RecordFieldAssociatedRecordParameters parameters)
        {
            // Gathers record IDs from up to three sources: related records held in the remote
            // workflow context for this form field, stored associations of the context record's
            // matching field, and associations of parameters.RecordFieldID. IDs are not
            // de-duplicated before the search.
            var recordIDs = new List<int>();

            if (!string.IsNullOrWhiteSpace(parameters.WorkflowContextIdentifier))
            {
                var workflowContext = _session.GetRemoteWorkflowContext(parameters.WorkflowContextIdentifier);
                recordIDs.AddRange(workflowContext.RelatedRecords.Where(l => l.WorkflowFormFieldID == parameters.WorkflowFormFieldID).Select(l => l.RecordID));

                // A zero record ID skips the stored-association lookup. Otherwise Single needs the
                // record to have exactly one field for the form field's definition.
                if (workflowContext.Record.ID != 0)
                {
                    var formField = _workflowRepository.GetWorkflowFormField(parameters.WorkflowFormFieldID);
                    var recordField = workflowContext.Record.Fields.Single(f => f.RecordFieldDefinitionID == formField.RecordFieldDefinitionID);
                    var associatedRecords = _recordRepo.GetRecordFieldAssociatedRecordsForField(recordField.ID);

                    recordIDs.AddRange(associatedRecords.Select(r => r.RecordID)); 
                }

            }

            if (parameters.RecordFieldID != 0)
            {
                var associatedRecords = _recordRepo.GetRecordFieldAssociatedRecordsForField(parameters.RecordFieldID);
                recordIDs.AddRange(associatedRecords.Select(a => a.RecordID));

            }



            // An empty ID list returns an empty sequence instead of running the pipeline.
            if (recordIDs.None())
            {
                return Enumerable.Empty<DetailedRecordViewModel>();
            }



            return GetRecordViewModels(new RecordSearchOptions { IDs = recordIDs });
        }


        public IEnumerable<RecordAssiciationViewModel> GetPendingRecordAssociationViewModels(int projectId)
        {
            // Returns placeholder associations whose child record is also a placeholder in the
            // given project. The join to RecordFrame repeats each association once per frame of
            // the parent record, and drops it when the parent has no frames.
            return _dataContext.UserDatabaseConnection.Query<RecordAssiciationViewModel>(@"

                select RecordFieldAssociatedRecord.ID as RecordFieldAssociatedRecordID, RecordFrame.ID as RecordFrameID, Record.ID as ChildRecordID, ParentRecord.ID as ParentRecordID, RecordFieldDefinition.ID as RecordFieldDefinitionID from  RecordFieldAssociatedRecord
                JOIN Record on Record.ID = RecordFieldAssociatedRecord.RecordID
                JOIN RecordField on RecordFieldAssociatedRecord.RecordFieldID = RecordField.ID
                JOIN RecordFieldDefinition on RecordField.RecordFieldDefinitionID = RecordFieldDefinition.ID
                JOIN Record as ParentRecord on RecordField.RecordID = ParentRecord.ID
                JOIN RecordFrame on RecordFrame.RecordID = ParentRecord.ID
                JOIN RecordDefinition on Record.RecordDefinitionID = RecordDefinition.ID
                WHERE RecordFieldAssociatedRecord.IsPlaceHolder = 1
                AND Record.ProjectID = ?
                AND Record.IsPlaceholder = 1

            ", projectId);
        }


        public IEnumerable<int> GetRecordForOptionGroupValue(int optionGroupValue)
        {
            // Returns the IDs of records with any field that selected the given option value; a
            // record appears once per matching option row.
            var query = @"SELECT Record.ID FROM Record
                                        JOIN RecordField ON RecordField.RecordID = Record.ID
                                        JOIN RecordFieldOptionValue ON RecordFieldOptionValue.RecordFieldID = RecordField.ID
                                        WHERE RecordFieldOptionValue.OptionGroupValueID = ?";

            return _dataContext.UserDatabaseConnection.Query<RecordIDs>(query, optionGroupValue).Select(x => x.ID);


        }

        private List<int> GetRecordIds(RecordSearchOptions recordSearchOptions)
        {
            // Materialized so that the IDs can be checked for emptiness and then iterated twice.
            var results = _cacheQueryService
                .GetRecordIds(recordSearchOptions, _session.CurrentProject).ToList();

            return results;
        }


        public IEnumerable<RecordAttachmentSyncViewModel> GetRecordAttachmentSyncItems(RecordSearchOptions recordSearchOptions)
        {
            // This is an iterator, so nothing runs, including setting the flag on the caller's
            // options, until the result is enumerated. It yields one entry per record ID in the
            // order the cache returned them. Each entry lists files and markups not yet
            // downloaded, and a record with none still yields an entry with empty lists.
            recordSearchOptions.OnlyThatNeedAttachmentDownload = true;
            var recordIds = GetRecordIds(recordSearchOptions);


            if (!recordIds.Any())
            {
                yield break;
            }

            var recordFileQuery = @"
                                    SELECT RecordFile.*

                                    FROM RecordFile

                                    WHERE
                                    (RecordFile.IsDownloaded = 0)
                                    AND
                                    RecordFile.RecordID IN ({0})
                                    GROUP BY RecordFile.ID
                                 ";

            var markupFileQuery = @"
                                    SELECT  MarkupFile.*,
                                            RecordFile.RecordID AS RecordID

                                    FROM MarkupFile

                                    LEFT JOIN RecordFile ON RecordFile.ID = MarkupFile.RecordFileID

                                    WHERE
                                    (MarkupFile.IsDownloaded = 0)
                                    AND
                                    RecordFile.RecordID IN ({0})
                                    GROUP BY MarkupFile.ID
                                 ";

            // One "?" per record ID; both queries use the same placeholder list and bind the same
            // ID array.
            var recordIdJoin = string.Join(", ", recordIds.Select(item => "?"));
            recordFileQuery = string.Format(recordFileQuery, recordIdJoin);
            markupFileQuery = string.Format(markupFileQuery, recordIdJoin);

            var idArray = recordIds.OfType<object>().ToArray();

            // Grouped by RecordID; the grouping itself is stored as the record's file list.
            var recordFile = _dataContext.UserDatabaseConnection
                .Query<RecordFile>(recordFileQuery, idArray).GroupBy(items => items.RecordID)
                .ToDictionary(item => item.Key);

            // Markup rows are read into MarkupFileToRecord because the joined RecordID column is
            // needed for grouping. The Select that converts them to MarkupFile is deferred, so
            // conversion happens when MarkupsToSync is enumerated.
            var markupFile =  _dataContext.UserDatabaseConnection
              .Query<MarkupFileToRecord>(markupFileQuery, idArray).GroupBy(items => items.RecordID)
              .ToDictionary(item => item.Key);



            foreach (var recordID in recordIds)
            {
                var recordSyncViewModel = new RecordAttachmentSyncViewModel { ID = recordID, FilesToSync = new List<RecordFile>(), MarkupsToSync = new List<MarkupFile>() };
                if (recordFile.ContainsKey(recordID))
                {
                    recordSyncViewModel.FilesToSync = recordFile[recordID];
                }
                if (markupFile.ContainsKey(recordID))
                {
                    recordSyncViewModel.MarkupsToSync = markupFile[recordID].Select(item => item.ToMarkupFile());
                }

                yield return recordSyncViewModel;
            }
        }

        /// <summary>
        /// Row shape for MarkupFile.* plus the joined RecordID; ToMarkupFile copies every column
        /// except RecordID into a new MarkupFile.
        /// </summary>
        private class MarkupFileToRecord : IFileAttachment
        {
            public int RecordID { get; set; }

            [UsedImplicitly]
            public int ID { get; set; }
            public string Url { get; set; }
            public string StorageKey { get; set; }
            public long FileSize { get; set; }
            public bool IsDownloaded { get; set; }

            [UsedImplicitly]
            public bool RequireUpload { get; set; }

            [UsedImplicitly]
            public int RecordFileID { get; set; }

            [UsedImplicitly]
            public string SyncGuid { get; set; }
            public string ThumbnailUrl { get; set; }
            public string LargeThumbnailUrl { get; set; }

            [UsedImplicitly]
            public int? AttachmentSizeVersion { get; set; }

            [UsedImplicitly]
            public DateTime DateUploaded { get; set; }

            [UsedImplicitly]
            public int SyncID { get; set; }

            public MarkupFile ToMarkupFile()
            {
                return new MarkupFile
                {
                    ID = ID,
                    DateUploaded = DateUploaded,
                    SyncGuid = SyncGuid,
                    SyncID = SyncID,
                    IsDownloaded = IsDownloaded,
                    StorageKey = StorageKey,
                    RequireUpload = RequireUpload,
                    LargeThumbnailUrl = LargeThumbnailUrl,
                    AttachmentSizeVersion = AttachmentSizeVersion,
                    RecordFileID = RecordFileID,
                    ThumbnailUrl = ThumbnailUrl,
                    Url = Url,
                    FileSize = FileSize
                };
            }

        }
    }
}
