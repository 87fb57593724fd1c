/*
 * Keeps cache tables in the user SQLite database that list the records the current user may see in
 * the current project. Each record gets derived display, sync, attachment, due-date and workflow
 * columns, and a separate table holds the option values of each record field. RebuildCache drops
 * the tables and rebuilds them in order: OpenRecords (records not in a closed status), RecordRoles
 * (records the user's roles grant), RecordData (the two joined with UserRecord, then an UPDATE for
 * role-dependent columns) and RecordAttributeData. It then stores the project's SyncDelta in
 * RecordCacheInfo. ProcessRecord and ProcessRecords refresh one record by deleting its cached rows
 * and re-running the same builders filtered to its ID, which expects the tables to exist already.
 */
using System;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services;
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Roles;
using System.Text;

namespace zallaLia.Mobile.Core.Caching
{
    internal class RecordCache : IRecordCache
    {
        private readonly ISessionContext _session;
        private readonly IDataContext _dataContext;

        public RecordCache(ISessionContext session, IDataContext dataContext)
        {
            // The session is read at each call rather than copied here, so later builds use
            // whatever project and user it holds at that moment.
            _session = session;
            _dataContext = dataContext;
        }

        private bool TableExists(string tableName)
        {
            // Counts sqlite_master rows of type 'table' with exactly this name, so a view or index
            // of the same name does not count; the builders use the result to choose between
            // INSERT INTO and CREATE TABLE AS.
            return _dataContext.UserDatabaseConnection.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?;", tableName) > 0;
        }

        /// <summary>
        /// Writes RecordData rows for one record, or for every visible record when the ID is null,
        /// in two passes: first an INSERT or CREATE TABLE AS of the columns computable per row,
        /// then an UPDATE of the columns that depend on the user's roles and on other RecordData
        /// columns.
        /// </summary>
        private void BuildRecordDataCache(int? recordId)
        {
            var sb = new StringBuilder();
            // Set to true only when this call creates RecordData, so the indexes below are made
            // once right after creation; on later inserts they already exist and a second CREATE
            // INDEX with the same name would fail.
            var exists = false;

            if (TableExists("RecordData"))
            {
                sb.Append("INSERT INTO RecordData ");
            }
            else
            {
                sb.Append("CREATE TABLE RecordData AS ");
                exists = true;
            }

            //Separate record role to avoid multiple subquery join tables
            SetupRecordRoleTable(recordId);

            // RecordRoles has just been filled and is joined below as Record. Parameters are
            // positional, so the project ID comes first for UserRecord.ProjectID = ? and the
            // record ID second for the filter spliced into {0}; record 42 gives the list
            // [projectId, 42].
            var recordWhere = "";
            var dataParameters = new List<object> { _session.CurrentProject.ID };
            if (recordId != null)
            {
                recordWhere = "AND Record.ID = ?";
                dataParameters.Add(recordId.Value);
            }

            // Rows start from OpenRecords, but the inner JOIN on RecordDefinition drops any open
            // record missing from the LEFT JOINed RecordRoles, and the JOIN on UserRecord keeps
            // only records listed for this project. GROUP BY Record.ID collapses repeats from
            // duplicate UserRecord or OpenRecords rows. RecordDisplayID joins FieldPrefix with the
            // server number: prefix PR and RecordID 17 give PR-17, and RecordID 0 gives PR-New.
            // CanContinueWorkflow, SyncState and DateState start as 0 and are set by the UPDATE
            // below.
            sb.AppendFormat(@"               
                SELECT
                    Record.ID AS ObjectID,
                    UserRecord.ProjectID AS ProjectId,
                    Record.IsPlaceholder AS IsPlaceholder,
                 

                    CASE WHEN WorkflowNode.Title IS NULL THEN '' ELSE WorkflowNode.Title END AS StepName,
                    CASE WHEN Record.RecordID = 0 THEN
                        RecordDefinition.FieldPrefix || '-New'
                    ELSE
                        RecordDefinition.FieldPrefix || '-' || Record.RecordID
                    END AS RecordDisplayID,
                    RecordDefinition.NameSingular AS RecordDefinitionName,
                    Record.RecordDefinitionID AS RecordDefinitionID,
                    Record.CreationDate AS CreationDate,
                    Record.LastUpdated AS LastUpdated,
                    CASE WHEN Record.IsPlaceholder = 1 THEN 1
                    ELSE
                        (SELECT CASE WHEN (COUNT(*) > 0) THEN 1 ELSE 0 END FROM RecordFrame WHERE RecordFrame.RecordID = Record.ID)
                    END AS HasPendingChanges,
                    0 AS CanContinueWorkflow,
                    0 AS SyncState,
	                Record.CurrentNodeID AS RecordCurrentNodeID,
	                WorkflowNode.NextNodeID AS WorkflowNextNodeID,
	                WorkflowNode.RecordFieldDefinitionID AS WorkflowFieldDefinitionID,	                
                    CASE WHEN 
                        ((SELECT COUNT(*) FROM RecordFile WHERE RecordFile.IsDownloaded = 0 AND RecordFile.RecordID = Record.ID) > 0)
                        OR
                        ((SELECT COUNT(*) FROM MarkupFile 
                            JOIN RecordFile ON RecordFile.ID = MarkupFile.RecordFileID AND RecordFile.RecordID = Record.ID
                            WHERE MarkupFile.IsDownloaded = 0) > 0)                         
                    THEN 1 
                    ELSE 0 END AS RequiresAttachmentDownload,
					(
                        Select sum(FS) 
                        From (
   
                            Select ((case when MarkupFile.IsDownloaded = 1 then 0 else ifnull(MarkupFile.FileSize,0) end) + (case when RecordFile.IsDownloaded = 1 then 0 else ifnull(RecordFile.FileSize,0) end)) as FS
							FROM RecordFile 
                            LEFT JOIN MarkupFile ON RecordFile.ID = MarkupFile.RecordFileID 
							WHERE RecordFile.RecordID = Record.ID
                            AND ( MarkupFile.IsDownloaded = 0 OR RecordFile.IsDownloaded = 0)
						)
                    ) as FileSize,
                    CASE WHEN (((SELECT COUNT(*) FROM MarkupFile JOIN RecordFile ON RecordFile.ID = MarkupFile.RecordFileID WHERE MarkupFile.RequireUpload = 1 AND RecordFile.RecordID = Record.ID) >0) OR ((SELECT COUNT(*) FROM RecordFile WHERE RecordFile.RequireUpload = 1 AND RecordFile.RecordID = Record.ID) > 0)) THEN 1 ELSE 0 END AS HasPendingAttachmentUploads,
                    CASE WHEN 
                        (((SELECT COUNT(*) FROM RecordFrame WHERE RecordFrame.RecordID = Record.ID) > 0)
                        OR
                        ((SELECT COUNT(*) FROM RecordFile WHERE RecordFile.RequireUpload = 1 AND RecordFile.RecordID = Record.ID) > 0)
                        OR
                        ((SELECT COUNT(*) FROM MarkupFile JOIN RecordFile ON RecordFile.ID = MarkupFile.RecordFileID AND RecordFile.RecordID = Record.ID WHERE MarkupFile.RequireUpload = 1) > 0))
                    THEN 1
                    ELSE 0 END AS RequiresSync,
                    (SELECT RecordField.DateState as DueDate From RecordField
                    where RecordField.RecordID = Record.ID
                    AND
                    RecordField.RecordFieldDefinitionID in (
                    Select RecordDefinitionView.PlannedFinishDateFieldID From Record
                    LEFT JOIN RecordDefinition on RecordDefinition.ID = Record.RecordDefinitionID
                    LEFT JOIN RecordDefinitionView on RecordDefinition.RecordDefinitionViewID = RecordDefinitionView.ID)
                    ) as DueDate,
                    0 as DateState                    
                FROM OpenRecords 
                LEFT JOIN RecordRoles as Record ON Record.ID = OpenRecords.ID
                JOIN RecordDefinition ON Record.RecordDefinitionID = RecordDefinition.ID
                LEFT JOIN WorkflowNode ON WorkflowNode.ID = Record.CurrentNodeID         
                JOIN UserRecord on UserRecord.RecordID = Record.ID
                WHERE UserRecord.ProjectID = ?
                {0} 
                GROUP BY Record.ID;", recordWhere);

            // FileSize sums only the sizes of files and markups not yet downloaded, counting a
            // missing size as 0: an undownloaded file of 500 with a downloaded markup of 40 gives
            // 500, and a record with nothing pending gets NULL from SUM. HasPendingChanges is 1
            // for placeholders or any RecordFrame row; RequiresSync is 1 for frames or any file or
            // markup flagged RequireUpload.
            _dataContext.UserDatabaseConnection.Execute(sb.ToString(), dataParameters.ToArray());

            // CREATE TABLE AS copies no indexes, so they are added here; one is on ObjectID, the
            // column the per-record deletes and lookups use, and one covers HasPendingChanges then
            // LastUpdated, both descending.
            if (exists)
            {
                _dataContext.UserDatabaseConnection.Execute(
                    "CREATE INDEX RecordData_ObjectID ON RecordData (ObjectID);",
                    new object[0]);

                _dataContext.UserDatabaseConnection.Execute(
                    "CREATE INDEX RecordData_DefaultOrder ON RecordData (HasPendingChanges DESC, LastUpdated DESC);",
                    new object[0]);
            }

            // The UPDATE has its own parameter list because the role SyncIDs are pasted into its
            // text as literals, leaving the optional ObjectID filter as its only placeholder; with
            // a null ID every RecordData row is updated.
            string filterWithRecordID = "";
            var updateParameters = new List<object>();

            if (recordId.HasValue)
            {
                filterWithRecordID = "WHERE RecordData.ObjectID = ?";
                updateParameters.Add(recordId.Value);
            }

            // SyncState takes the first matching case: 1 for a placeholder or a record with
            // frames; 2 when there is no current node or its NextNodeID is 0; 0 when the current
            // node lists no roles and no field definitions; 3 when none of the node's roles has a
            // SyncID among the user's roles and no option value in the node's fields matches them;
            // otherwise 0. CanContinueWorkflow is 1 only with a current node, no frames, a nonzero
            // next node, and a next node whose NodeTypeID is 2 or 3.
            var addSyncState = string.Format(@"


                UPDATE RecordData
                SET SyncState = CASE WHEN (RecordData.IsPlaceholder OR (SELECT COUNT(*) FROM RecordFrame WHERE RecordFrame.RecordID = RecordData.ObjectID) > 0) THEN 1
	                WHEN (RecordData.RecordCurrentNodeID IS NULL OR RecordData.WorkflowNextNodeID = 0) THEN 2
                    WHEN ((SELECT ( SELECT COUNT(*)
                    FROM WorkflowNodeRole       
                    WHERE WorkflowNodeRole.WorkflowNodeID = RecordCurrentNodeID
                    )
                    +
                    (
                   SELECT COUNT(*)
                   FROM WorkflowNodeFieldDefinition
                   WHERE WorkflowNodeFieldDefinition.WorkflowNodeID = RecordCurrentNodeID
                    )) = 0 ) THEN 0
	                WHEN (
	                (SELECT ( SELECT COUNT(*)
                    FROM WorkflowNodeRole 
                    JOIN Role ON Role.ID = WorkflowNodeRole.RoleID 
                    WHERE WorkflowNodeRole.WorkflowNodeID = RecordCurrentNodeID
                    AND Role.SyncID IN ({0})
                    )
                    +
                    (
                   SELECT COUNT(*)
                   FROM WorkflowNodeFieldDefinition
                   JOIN RecordField ON RecordField.RecordFieldDefinitionID = WorkflowNodeFieldDefinition.RecordFieldDefinitionID
                   JOIN RecordFieldOptionValue ON RecordFieldOptionValue.RecordFieldID = RecordField.ID
                   WHERE RecordField.RecordID = RecordData.ObjectID
                   AND WorkflowNodeFieldDefinition.WorkflowNodeID = RecordCurrentNodeID
                   AND RecordFieldOptionValue.ObjectID IN ({0})
                    )) = 0) THEN 3
	                ELSE 0 END,
                CanContinueWorkflow = CASE WHEN (
                        RecordData.RecordCurrentNodeID IS NOT NULL 
                        AND (SELECT COUNT(*) FROM RecordFrame WHERE RecordFrame.RecordID = RecordData.ObjectID) = 0
                        AND (SELECT COUNT(*) FROM WorkflowNode WHERE WorkflowNode.ID = RecordData.RecordCurrentNodeID AND RecordData.WorkflowNextNodeID != 0) > 0
                        AND ((SELECT WorkflowNode.NodeTypeID FROM WorkflowNode WHERE WorkflowNode.ID = RecordData.WorkflowNextNodeID) = 2
                            OR  (SELECT WorkflowNode.NodeTypeID FROM WorkflowNode WHERE WorkflowNode.ID = RecordData.WorkflowNextNodeID) = 3)
                    ) THEN 1 ELSE 0 END,
                DateState = (date(((DueDate - {2})/{3}), 'unixepoch', 'localtime'))
                {1}", GetUserRoleIDs(), filterWithRecordID, new DateTime(1970, 1, 1).Ticks, TimeSpan.TicksPerSecond);

            // DateState turns DueDate, held as .NET ticks, into a local date string: subtracting
            // the ticks of the Unix epoch and dividing by ticks per second (10,000,000) gives Unix
            // seconds, so a DueDate one day past the epoch gives 86400 and then that day's date in
            // local time. A null DueDate leaves DateState null.
            _dataContext.UserDatabaseConnection.Execute(String.Format(addSyncState), updateParameters.ToArray());
        }

        /// <summary>
        /// Makes a record visible and cached: it is added to OpenRecords unless already there,
        /// given a UserRecord row for the current project, and then its cache rows are rebuilt.
        /// Both additions must come first, since the RecordData query starts from OpenRecords and
        /// inner-joins UserRecord.
        /// </summary>
        public void ProcessRecord(Data.Records.Record record)
        {
            EnsureRecordIsInOpenRecordsCache(record.ID);
            AddRecordToTheViewableRecords(record.ID);
            RebuildCacheForRecord(record.ID);
        }

        /// <summary>
        /// Deleting before building matters because the builders insert into existing tables;
        /// without DropCache the record would get a second RecordData row and duplicate
        /// RecordAttributeData and RecordRoles rows.
        /// </summary>
        private void RebuildCacheForRecord(int id)
        {
            DropCache(id);
            BuildRecordDataCache(id);
            BuildRecordAttributeCache(id);
        }
        // Decouple so that incoming delta is processed before being cached.
        public void ProcessRecords(IEnumerable<int> recordIds)
        {
            // Unlike ProcessRecord, this adds nothing to OpenRecords or UserRecord, so a record
            // missing from either gets no RecordData row, though its RecordAttributeData rows,
            // which have no such filter, are still rebuilt. An empty sequence does nothing.
            foreach (var id in recordIds)
            {
                RebuildCacheForRecord(id);
            }
        }

        /// <summary>
        /// Produces one row per option value of each record field whose definition has an option
        /// group, with the group, its type and the value's ObjectID. A value from a RecordFrame,
        /// which holds pending edits, takes precedence over the stored RecordFieldOptionValue. It
        /// reads Record directly, not RecordRoles, OpenRecords or the current project.
        /// </summary>
        private void BuildRecordAttributeCache(int? id)
        {
            var sb = new StringBuilder();

            // True only when this call creates the table, which is when the four indexes below are
            // added.
            var exists = false;

            // dependent on option / option group state
            if (TableExists("RecordAttributeData"))
            {
                sb.Append("INSERT INTO RecordAttributeData ");
            }
            else
            {
                sb.Append("CREATE TABLE RecordAttributeData AS ");
                exists = true;
            }

            // FrameData maps each frame value's form field back to its record field definition so
            // it can be matched to the stored field. Because both joins are LEFT, a field with
            // neither a stored value nor a frame value still yields a row, with a null ObjectID.
            sb.Append(@"
                SELECT Record.ID AS RecordID, RecordFieldDefinition.ID AS RecordFieldDefinitionID,
                    OptionGroup.ID AS OptionGroupID, OptionGroup.OptionGroupTypeID,
                    CASE WHEN FrameData.ObjectID IS NULL THEN
                        RecordFieldOptionValue.ObjectID
                    ELSE
                        FrameData.ObjectID
                    END AS ObjectID
                FROM Record
                JOIN RecordField ON RecordField.RecordID = Record.ID
                JOIN RecordFieldDefinition ON RecordFieldDefinition.ID = RecordField.RecordFieldDefinitionID
                JOIN OptionGroup ON OptionGroup.ID = RecordFieldDefinition.OptionGroupID
                LEFT JOIN RecordFieldOptionValue ON RecordFieldOptionValue.RecordFieldID = RecordField.ID
                LEFT JOIN
                (
                    SELECT Record.ID AS RecordID, RecordFieldDefinition.ID AS RecordFieldDefinitionID, RecordFrameValue.ObjectID
                    FROM Record
                    JOIN RecordFrame ON RecordFrame.RecordID = Record.ID
                    JOIN RecordFrameValue ON RecordFrameValue.RecordFrameID = RecordFrame.ID
                    JOIN WorkflowFormField ON RecordFrameValue.FormFieldID = WorkflowFormField.ID
                    JOIN RecordFieldDefinition ON WorkflowFormField.RecordFieldDefinitionID = RecordFieldDefinition.ID
                )
                AS FrameData ON
                (
                    FrameData.RecordID = Record.ID
                    AND FrameData.RecordFieldDefinitionID = RecordFielddefinition.ID
                )
            ");

            var parameters = new List<object>();
            // The filter is appended after the FrameData join, so it restricts the outer Record
            // only; the subquery still reads all records. A null ID covers every record.
            if (id != null)
            {
                sb.Append("WHERE Record.ID = ?");
                parameters.Add(id.Value);
            }

            _dataContext.UserDatabaseConnection.Execute(sb.ToString(), parameters.ToArray());

            // Runs only after CREATE TABLE AS, one index per column the cached rows are looked up
            // by, since the created table carries none.
            if (exists)
            {
                _dataContext.UserDatabaseConnection.Execute(
                    "CREATE INDEX RecordAttributeData_Filter_ObjectID ON RecordAttributeData (ObjectID);");

                _dataContext.UserDatabaseConnection.Execute(
                    "CREATE INDEX RecordAttributeData_Filter_RecordFieldDefinitionID ON RecordAttributeData (RecordFieldDefinitionID);");

                _dataContext.UserDatabaseConnection.Execute(
                    "CREATE INDEX RecordAttributeData_Filter_OptionGroupID ON RecordAttributeData (OptionGroupID);");

                _dataContext.UserDatabaseConnection.Execute(
                    "CREATE INDEX RecordAttributeData_Filter_OptionGroupTypeID ON RecordAttributeData (OptionGroupTypeID);");
            }
        }

        /// <summary>
        /// Removes one record's rows from the three per-record cache tables. Each DELETE fails if
        /// its table does not exist, so a full RebuildCache must have run first.
        /// </summary>
        private void DropCache(int id)
        {
            _dataContext.UserDatabaseConnection.Execute("DELETE FROM RecordData WHERE ObjectID = ?;", id);
            _dataContext.UserDatabaseConnection.Execute("DELETE FROM RecordAttributeData WHERE RecordID = ?;", id);
            _dataContext.UserDatabaseConnection.Execute("DELETE FROM RecordRoles WHERE ID = ?", id);
        }

        /// <summary>
        /// Order matters: OpenRecords must exist before RecordData is built, and passing null makes
        /// SetupRecordRoleTable recreate RecordRoles from the user's roles. Clear has dropped
        /// RecordData and RecordAttributeData, so both are created fresh with their indexes.
        /// RecordCacheInfo is written last, so it exists only once a rebuild has got that far.
        /// </summary>
        public void RebuildCache()
        {
            Clear();
            BuildAllOpenRecords();
            // recordData deps on user, permission cache
            BuildRecordDataCache(null);
            // dependencies on GroupOption and GroupOptionValue
            BuildRecordAttributeCache(null);

            // Marks the dashboard stale; nothing in this class sets it back to true.
            IsDashboardUpToDate = false;

            SaveRecordCacheInfo();
        }

        public void Clear()
        {
            // OpenRecords is left in place because BuildAllOpenRecords drops and recreates it
            // itself. After Clear, IsLoaded is false and GetRecordCacheInfo returns null until
            // RebuildCache runs.
            _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS RecordCacheInfo");
            _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS RecordData;");
            _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS RecordAttributeData;");
            _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS RecordRoles;");
        }

        public bool IsLoaded
        {
            // True as soon as the RecordData table exists, even if it holds no rows.
            get { return TableExists("RecordData"); }
        }

        public void EnsureRecordIsInOpenRecordsCache(int recordId)
        {
            var countSql = @"
                SELECT COUNT(*)
                FROM OpenRecords
                WHERE ID = ?";
            // Checked first because OpenRecords, made by CREATE TABLE AS, has no unique
            // constraint, so a plain INSERT would add the ID a second time.
            if (_dataContext.UserDatabaseConnection.ExecuteScalar<int>(countSql, recordId) > 0) return;
            var sql = @"
                INSERT INTO OpenRecords(ID)
                VALUES(?)";
            _dataContext.UserDatabaseConnection.Execute(sql, recordId);
        }


        /// <summary>
        /// Inserts on every call with no existence check, so calling ProcessRecord twice adds two
        /// UserRecord rows; the GROUP BY in the RecordData query keeps that from producing two
        /// cache rows.
        /// </summary>
        public void AddRecordToTheViewableRecords(int recordID)
        {
            // SyncID : 0 because it is never synced to server
            var sql = "INSERT INTO UserRecord (SyncID, RecordID, ProjectID) VALUES (0, ?, ?)";
            _dataContext.UserDatabaseConnection.Execute(sql, recordID, _session.CurrentProject.ID);
        }


        public bool IsDashboardUpToDate { get; set; }

        /// <summary>
        /// Fills RecordRoles, the Record rows the user may see, which BuildRecordDataCache joins in
        /// place of Record. For one ID it copies that record's row into the existing table and
        /// returns. For null it recreates the table empty. System administrators, or users with any
        /// role marked AllRecords, then get every project record. Other users get placeholder and
        /// edited records, then records of definitions their roles list, then records whose option
        /// fields all match their option group rights.
        /// </summary>
        private void SetupRecordRoleTable(int? recordId = null)
        {
            if (recordId != null)
            {
                
                _dataContext.UserDatabaseConnection.Execute(@"									
															INSERT INTO RecordRoles
                                                            SELECT      Record.*
                                                            FROM        Record
                                                            WHERE       Record.ID = ?;

							", recordId.Value);
                return;            
            }

            _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS RecordRoles;");
            // CREATE TABLE AS with LIMIT 1 copies Record's column layout, and the DELETE then
            // empties it, so each later INSERT of SELECT Record.* lines up column for column.
            _dataContext.UserDatabaseConnection.Execute("CREATE TABLE RecordRoles AS SELECT Record.* FROM Record LIMIT 1");
            _dataContext.UserDatabaseConnection.Execute("DELETE FROM RecordRoles");
            if (_session.CurrentUser.IsSystemAdministrator)
            {
                SetAllRecordAccess();
                return;
            }

            const string userRolesQuery = @" SELECT  Role.* 
                                                                                FROM    ProjectUser
                                                                                JOIN    ProjectUserRole ON ProjectUserRole.ProjectUserID = ProjectUser.ID
                                                                                JOIN    Role ON Role.ID = ProjectUserRole.RoleID
                                                                                WHERE   ProjectUser.ID = ?
                                                                                GROUP BY Role.ID";
            // Roles are found by matching ProjectUser.ID to the current user's ID; GROUP BY
            // Role.ID removes repeats from several ProjectUserRole rows for the same role.
            var userRoles = _dataContext.UserDatabaseConnection.Query<Role>(userRolesQuery, _session.CurrentUser.ID);
            if (userRoles.Any(role => role.AllRecords))
            {
                SetAllRecordAccess();
                return;
            }

            // Each of these three steps skips IDs already in RecordRoles, so a record granted by
            // more than one path is inserted once.
            SetPlaceHolderOrEditedRecords();
            SetRecordDefinitionAccess(userRoles);
            SetOptionGroupAndOptionGroupValueAccess(userRoles);
        }


        /// <summary>
        /// Adds placeholders and records with at least one RecordFrame in the current project,
        /// whatever the user's roles. The LEFT JOIN yields a row per frame, and GROUP BY Record.ID
        /// reduces that to one row per record.
        /// </summary>
        private void SetPlaceHolderOrEditedRecords()
        {
            // Exceptions - Placeholder records, edited records
            _dataContext.UserDatabaseConnection.Execute(@"
                                                                INSERT INTO RecordRoles
                                                                SELECT Record.*
                                                                From Record
                                                                LEFT JOIN RecordFrame ON RecordFrame.RecordID = Record.ID                                                                
                                                                WHERE (Record.IsPlaceHolder = 1 OR RecordFrame.ID IS NOT NULL)
                                                                        AND Record.ID NOT IN (SELECT Record.ID FROM RecordRoles)
                                                                        AND Record.ProjectID = ?
                                                                GROUP BY Record.ID
                                                            ", _session.CurrentProject.ID);
        }

        /// <summary>
        /// Grants records whose option values are all covered by the roles. An option group that a
        /// role holds with ReadAll or WriteAll covers any value of that group. Otherwise a value
        /// counts if its ObjectID equals the SyncID of an OptionGroupValue, ProjectUser or Role,
        /// chosen by group type 1, 2 or 3, whose ID appears in the roles' RoleValue rows.
        /// </summary>
        private void SetOptionGroupAndOptionGroupValueAccess(List<Role> roles)
        {
            // RoleOptionGroup Releated Record Access
            var rolePlaceholders = string.Join(", ", roles.Select(r => "?"));
            // Role IDs are boxed to object so they can serve as the positional parameter array for
            // the IN list.
            object[] roleIds = roles.Select(r => (object)r.ID).ToArray();

            List<RoleOptionGroup> roleOptionGroups = _dataContext.UserDatabaseConnection.Query<RoleOptionGroup>(string.Format(@"
                                                    SELECT RoleOptionGroup.*
                                                    FROM RoleOptionGroup
                                                    WHERE (RoleOptionGroup.ReadAll = 1 OR RoleOptionGroup.WriteAll = 1) AND RoleOptionGroup.RoleID IN ({0})
                                                    GROUP BY RoleOptionGroup.ID
                                                "
            , rolePlaceholders), roleIds);

            List<RoleValue> roleValues = _dataContext.UserDatabaseConnection.Query<RoleValue>(string.Format(@"
                                                SELECT RoleValue.*
                                                FROM RoleValue
                                                JOIN RoleOptionGroup ON RoleOptionGroup.ID = RoleValue.RoleOptionGroupID
                                                WHERE RoleOptionGroup.RoleID IN ({0})
                                            ", rolePlaceholders), roleIds);



            // Each RoleValue contributes only its nonzero IDs to the three lists, and each list
            // gets one ? per entry for its IN clause.
            var roleOptionGroupOptionGroupIDs = roleOptionGroups.Select(r => r.OptionGroupID).Distinct().ToList();
            var groupPlaceholders = string.Join(", ", roleOptionGroupOptionGroupIDs.Select(grp => "?"));
            var roleValueOptionGroupValueIDs = roleValues.Where(val => val.OptionGroupValueID != 0).Select(val => val.OptionGroupValueID).ToList();
            var roleValueUserIDs = roleValues.Where(val => val.UserID != 0).Select(val => val.UserID).ToList();
            var roleValueRoleIDs = roleValues.Where(val => val.RoleID != 0).Select(val => val.RoleID).ToList();
            var optionGroupValuePlaceholders = string.Join(", ", roleValueOptionGroupValueIDs.Select(val => "?"));
            var userPlaceholders = string.Join(", ", roleValueUserIDs.Select(val => "?"));
            var rolesPlaceholders = string.Join(", ", roleValueRoleIDs.Select(val => "?"));

            // A record qualifies when the number of its Type 6 option values that are covered
            // equals the number of all its Type 6 option values, and it has at least one Type 6
            // field. A record with two such values, one in a ReadAll group and one matching a
            // role's user ID, gives 2 = 2 and is added; if the second matched nothing it would
            // give 1 against 2 and be skipped.
            var roleOptionGroupRecordAccessQuery = string.Format(@"
                    INSERT INTO RecordRoles
                    SELECT Record.*
                    FROM Record
                    WHERE Record.ID NOT IN 
                            (
		                        SELECT ID
		                        FROM RecordRoles
		                    )
                        AND Record.ProjectID = ?
	                    AND 
                        (
                            -- The Record has permission to the value / option group for every field of type option.
		                    (
			                    SELECT COUNT(*)
			                    FROM RecordField AS RecField
			                    JOIN RecordFieldDefinition AS RecFldDef ON 
                                        (
					                        RecFldDef.ID = RecField.RecordFieldDefinitionID
					                        AND RecFldDef.Type = 6
					                    )
			                    JOIN RecordFieldOptionValue AS RecFldOptVal1 ON RecFldOptVal1.RecordFieldID = RecField.ID
			                    WHERE RecField.RecordID = Record.ID
			                AND 
                                (
					                RecFldDef.OptionGroupID IN ({0})
					                OR 
                                    (
						                (
							                SELECT COUNT(*)
							                FROM RecordField AS RecFld2
							                -- Option Group Type stuff
							                JOIN RecordFieldOptionValue ON RecordFieldOptionValue.RecordFieldID = RecFld2.ID
							                JOIN RecordFieldDefinition AS RecFieldDef2 ON RecFieldDef2.ID = RecFld2.RecordFieldDefinitionID
							                JOIN OptionGroup ON OptionGroup.ID = RecFieldDef2.OptionGroupID
							                -- Value stuff
							                LEFT JOIN OptionGroupValue ON RecordFieldOptionValue.ObjectID = OptionGroupValue.SyncID
							                LEFT JOIN ProjectUser ON RecordFieldOptionValue.ObjectID = ProjectUser.UserSyncID
							                LEFT JOIN ROLE ON RecordFieldOptionValue.ObjectID = ROLE.SyncID
							                WHERE RecFld2.ID = RecField.ID
								                AND 
                                                (
									                (
										                OptionGroup.OptionGroupTypeID = 1
										                AND OptionGroupValue.SyncID IN ({1})
										            )
									                OR 
                                                    (
										                OptionGroup.OptionGroupTypeID = 2
										                AND ProjectUser.SyncID IN ({2})
										            )
									                OR 
                                                    (
										                OptionGroup.OptionGroupTypeID = 3
										                AND ROLE.SyncID IN ({3})
										                    
                                                    )
									            )
							            ) > 0
						            )
					            )
				            ) = 
                            (
				                    SELECT COUNT(*)
				                    FROM RecordField AS RecFld3
				                    JOIN RecordFieldDefinition AS RecFldDef3 ON 
                                        (
					                        RecFldDef3.ID = RecFld3.RecordFieldDefinitionID
					                        AND RecFldDef3.Type = 6
					                    )
				                    JOIN RecordFieldOptionValue AS RecFldOptVal2 ON RecFldOptVal2.RecordFieldID = RecFld3.ID
				                    WHERE RecFld3.RecordID = Record.ID
				            )
                            AND
                            -- The Record has at least one field of type option
                            (
                                (
                                    SELECT COUNT(*)
			                        FROM RecordField AS RecFld4
			                        JOIN RecordFieldDefinition AS RecFldDef4 ON 
                                            (
					                            RecFldDef4.ID = RecFld4.RecordFieldDefinitionID
					                            AND RecFldDef4.Type = 6
					                        )			                        
			                        WHERE RecFld4.RecordID = Record.ID
                                ) <> 0
                            )
		                )", groupPlaceholders, optionGroupValuePlaceholders, userPlaceholders, rolesPlaceholders);

            // Parameters follow placeholder order in the text: the project ID, then option group
            // IDs for {0}, value IDs for {1}, user IDs for {2} and role IDs for {3}.
            var roleGroupValueList = new List<object> { _session.CurrentProject.ID };
            roleGroupValueList.AddRange(roleOptionGroupOptionGroupIDs.Select(grp => (object)grp));
            roleGroupValueList.AddRange(roleValueOptionGroupValueIDs.Select(val => (object)val));
            roleGroupValueList.AddRange(roleValueUserIDs.Select(val => (object)val));
            roleGroupValueList.AddRange(roleValueRoleIDs.Select(val => (object)val));

            _dataContext.UserDatabaseConnection.Execute(roleOptionGroupRecordAccessQuery,
                roleGroupValueList.ToArray());
        }


        /// <summary>
        /// Copies every record of the current project into RecordRoles inside a savepoint, which is
        /// released after the insert returns.
        /// </summary>
        private void SetAllRecordAccess()
        {
            var savepoint = _dataContext.UserDatabaseConnection.SaveTransactionPoint();
            _dataContext.UserDatabaseConnection.Execute(@" 									
															INSERT INTO RecordRoles
                                                            SELECT      Record.*
                                                            FROM        Record
                                                            WHERE       Record.ProjectID = ?;

							", _session.CurrentProject.ID);
            _dataContext.UserDatabaseConnection.Release(savepoint);
        }

        /// <summary>
        /// Grants every record whose RecordDefinition is linked to one of the roles through
        /// RoleRecordDefinition; when no such link exists it returns before building an empty IN
        /// list.
        /// </summary>
        private void SetRecordDefinitionAccess(List<Role> roles)
        {

            var rolePlaceholders = string.Join(", ", roles.Select(r => "?"));

            const string recordDefinitionCommand = @"    
                                                SELECT  RoleRecordDefinition.*
                                                FROM    Role
                                                JOIN    RoleRecordDefinition ON RoleRecordDefinition.RoleID = Role.ID
                                                WHERE   Role.ID IN ({0})
                                                ";

            //https://bugzilla.xamarin.com/show_bug.cgi?id=36923
            var roleIds = roles.Select(role => role.ID).ToArray().ToArray();
            // The int IDs become an object array because the query takes its parameters as
            // objects, each ID filling one ? in the IN list.
            List<RoleRecordDefinition> roleRecords = _dataContext.UserDatabaseConnection.Query<RoleRecordDefinition>(string.Format(recordDefinitionCommand, rolePlaceholders), roleIds.OfType<object>().ToArray());


            if (!roleRecords.Any())
                return;

            // Distinct keeps a definition shared by several roles from appearing more than once in
            // the IN list.
            var roleRecordDefinitionIds = roleRecords.Select(def => def.RecordDefinitionID).Distinct().ToList();
            var rolePlaceholders2 = string.Join(", ", roleRecordDefinitionIds.Select(def => "?"));
            var recordCommand = string.Format(@"  
                        INSERT INTO RecordRoles 
                        SELECT  Record.* 
                        FROM    RecordDefinition
                        JOIN    Record ON Record.RecordDefinitionID = RecordDefinition.ID
                        WHERE   RecordDefinition.ID IN ({0})
                                AND Record.ID NOT IN (SELECT RecordRoles.ID FROM RecordRoles)
                    ", rolePlaceholders2);
            _dataContext.UserDatabaseConnection.Execute(recordCommand, roleRecordDefinitionIds.OfType<object>().ToArray());
        }


        /// <summary>
        /// Returns the SyncIDs of the user's roles as comma-separated literals; roles with SyncIDs
        /// 5 and 9 give "5, 9", which BuildRecordDataCache pastes into both IN lists of the
        /// SyncState update. Unlike SetupRecordRoleTable, it matches ProjectUserRole.ProjectUserID
        /// directly, without joining ProjectUser.
        /// </summary>
        private string GetUserRoleIDs()
        {
            var roles = _dataContext.UserDatabaseConnection.Query<Role>(@"
                SELECT Role.*
                FROM ProjectUserRole
                JOIN Role ON ProjectUserRole.RoleID = Role.ID
                WHERE ProjectUserRole.ProjectUserID = ?;",
                _session.CurrentUser.ID);
            return string.Join(", ", roles.Select(role => role.SyncID));
        }

 
        /// <summary>
        /// Returns null when the table is missing, when no row has this project ID, or when the
        /// query throws; in the last case the table is also dropped, and the next RebuildCache
        /// writes a new one.
        /// </summary>
        public RecordCacheInfo GetRecordCacheInfo(int projectID)
        {
            if (!TableExists("RecordCacheInfo"))
            {
                return null;
            }

            try
            {
                return _dataContext.UserDatabaseConnection.Query<RecordCacheInfo>("SELECT * FROM RecordCacheInfo WHERE ProjectID = ?", projectID).FirstOrDefault();
            }
            catch
            {
                _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS RecordCacheInfo");
                return null;
            }
        }

        /// <summary>
        /// Recreates RecordCacheInfo with untyped columns and a single row holding the current
        /// project's ProjectID and SyncDelta, so after each rebuild it holds exactly one row.
        /// </summary>
        private void SaveRecordCacheInfo()
        {
            _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS RecordCacheInfo");
            _dataContext.UserDatabaseConnection.Execute("CREATE TABLE RecordCacheInfo (ProjectID, SyncDelta);");

            var project = _session.CurrentProject;
            _dataContext.UserDatabaseConnection.Execute(
                    "INSERT INTO RecordCacheInfo (ProjectID, SyncDelta) VALUES (?, ?)",
                    project.ProjectID,
                    project.SyncDelta);
        }

        /// <summary>
        /// Recreates OpenRecords as the IDs of records that count as open: the view has no status
        /// field (StatusFieldID 0), the record is a placeholder, has a RecordFrame, has no fields
        /// at all, or has a status value outside the view's closed statuses. The inner JOIN on
        /// RecordDefinitionView leaves out records whose definition has no view, and a record
        /// matched through several views appears once per view.
        /// </summary>
        private void BuildAllOpenRecords()
        {
            _dataContext.UserDatabaseConnection.Execute("DROP TABLE IF EXISTS OpenRecords;");
            _dataContext.UserDatabaseConnection.Execute(@"
            CREATE TABLE OpenRecords AS
            SELECT Record.ID
            FROM Record
            JOIN RecordDefinition ON RecordDefinition.ID = Record.RecordDefinitionID
            JOIN RecordDefinitionView ON RecordDefinitionView.RecordDefinitionID = RecordDefinition.ID    
            WHERE RecordDefinitionView.StatusFieldID = 0
            OR Record.IsPlaceholder = 1

            OR EXISTS (
                SELECT *
                FROM RecordFrame
                WHERE RecordFrame.RecordID = Record.ID)

            OR NOT EXISTS (
                SELECT *
                FROM RecordField
                WHERE RecordField.RecordID = Record.ID)

            OR EXISTS (
                SELECT *
                FROM RecordField
                JOIN RecordFieldOptionValue ON RecordField.ID = RecordFieldOptionValue.RecordFieldID
                WHERE RecordField.RecordID = Record.ID
                AND RecordField.RecordFieldDefinitionID = RecordDefinitionView.StatusFieldID
                AND RecordFieldOptionValue.OptionGroupValueID NOT IN
                (
                    SELECT RecordDefinitionViewClosedStatus.OptionGroupValueID
                    FROM RecordDefinitionViewClosedStatus
                    WHERE RecordDefinitionViewClosedStatus.ViewID = RecordDefinitionView.ID
                )
            )");
        }
    }
}
