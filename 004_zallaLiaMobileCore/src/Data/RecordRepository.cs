/*
 * Stores records and their child rows (fields, plan links, frames with values, files and markups)
 * in the user SQLite database, mostly through raw SQL on the context's UserDatabaseConnection.
 * Save and DeletePlaceholder each wrap their work in one transaction and call the cache's
 * ProcessRecord before committing. RemoveFrames joins a transaction that is already open or opens
 * its own. SaveInternal chooses insert or update from a zero ID, and each child row gets its
 * parent's ID just before it is written. UpdateRecordRequiresSync sets the RequiresSync flag that
 * GetPendingRecords filters on.
 */
namespace zallaLia.Mobile.Core.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using Caching;
    using Database;
    using Plans;
    using Records;
    using Repositories;
    using Services;
    using Workflows;

    internal class RecordRepository : SqliteRepository<Record>, IRecordRepository
    {
        /// <summary>
        /// Supplies the raw connection used by every query here; the same context is also passed to
        /// the SqliteRepository base.
        /// </summary>
        private readonly IDataContext _context;
        private readonly ISessionContext _session;
        /// <summary>
        /// ProcessRecord is called on this cache after Save, after DeletePlaceholder, and after
        /// RemoveFrames when RemoveFrames began the transaction itself.
        /// </summary>
        private readonly IRecordCache _cache;

        public RecordRepository(IDataContext context, ISessionContext session, IRecordCache cache)
            : base(context)
        {
            this._context = context;
            this._session = session;
            this._cache = cache;
        }

        public IEnumerable<Record> GetPendingRecords(int? projectID = null)
        {   
            // A null projectID falls back to the session's current project, so CurrentProject must
            // be set whenever no ID is passed.
            var activeProjectID = projectID ?? this._session.CurrentProject.ID;
            
            // When the RecordData table is absent from this database, no query runs and an empty
            // list is returned.
            if (this.RecordDataTableExists("RecordData"))
            {
                // The join keeps records with at least one RecordData row flagged RequiresSync.
                // GROUP BY Record.ID lists each record once, so three flagged rows for record 7
                // still give a single result.
                return this._context.UserDatabaseConnection.Query<Record>(
                    @"
                SELECT Record.*
                FROM Record 
                JOIN RecordData ON RecordData.ObjectID = Record.ID AND RecordData.RequiresSync = 1
                WHERE Record.ProjectID = ?                
                GROUP BY Record.ID;", activeProjectID); 
            }

            return new List<Record>();
        }

        protected bool RecordDataTableExists(string tableName)
        {
            // Counts sqlite_master entries of type table with the given name; any count above zero
            // means the table exists.
            return this._context.UserDatabaseConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?;", tableName) > 0;
        }

        /// <summary>
        /// Removes a record and all of the dependent rows listed below inside one transaction.
        /// </summary>
        public void DeletePlaceholder(Record record)
        {
            var connection = this._context.UserDatabaseConnection;
            connection.BeginTransaction();

            // Runs while this method's transaction is already open, so RemoveFrames neither begins
            // a transaction nor calls the cache nor commits.
            this.RemoveFrames(record);
            connection.Execute("DELETE FROM PlanLink WHERE RecordID = ?;", record.ID);
            // MarkupFile rows are found through RecordFile, so they are deleted before the
            // RecordFile rows that the subquery reads.
            connection.Execute("DELETE FROM MarkupFile WHERE MarkupFile.RecordFileID IN (SELECT RecordFile.ID FROM RecordFile WHERE RecordFile.RecordID = ?);", record.ID);
            connection.Execute("DELETE FROM RecordFile WHERE RecordID = ?;", record.ID);
            connection.Execute("DELETE FROM Record WHERE ID = ?;", record.ID);
            connection.Execute("DELETE FROM RecordField WHERE RecordID = ?", record.ID);
            this._cache.ProcessRecord(record);

            connection.Commit();
        }

        public void RemoveFrames(Record record)
        {
            var connection = this._context.UserDatabaseConnection;
            // True when no transaction is open yet; in that case this call begins one here and
            // commits it at the end.
            var inTransaction = !connection.IsInTransaction;

            if (inTransaction)
            {
                connection.BeginTransaction();
            }

            // Each frame's value and signature value rows are deleted by frame ID before the frame
            // rows themselves; record.Frames supplies those IDs.
            foreach (var frame in record.Frames)
            {
                connection.Execute("DELETE FROM RecordFrameValue WHERE RecordFrameID = ?;", frame.ID);
                connection.Execute("DELETE FROM RecordFrameSignatureValue WHERE RecordFrameID = ?;", frame.ID);
            }

            connection.Execute("DELETE FROM RecordFrame WHERE RecordID = ?;", record.ID);

            // The cache call and commit happen only when this call began the transaction; a
            // caller's transaction, as in DeletePlaceholder, is left for that caller to finish.
            if (inTransaction)
            {
                this._cache.ProcessRecord(record);
                connection.Commit();
            }
        }

        public void ClearPlanLink(int recordID)
        {
            // Removes only the links whose SyncGuid is NULL; links that carry a SyncGuid stay.
            this._context.UserDatabaseConnection.Execute("DELETE FROM PlanLink WHERE SyncGuid is NULL AND RecordID = ?", recordID);
        }
        public void ClearUploadedFiles(Record record)
        {
            var connection = this._context.UserDatabaseConnection;
            // Removes this record's file and markup rows flagged RequireUpload = 1, outside any
            // transaction.
            connection.Execute("DELETE FROM RecordFile WHERE RequireUpload = 1 AND RecordFile.RecordID = ?", record.ID);
            connection.Execute("DELETE FROM MarkupFile WHERE RequireUpload = 1 AND MarkupFile.RecordFileID IN (SELECT RecordFile.ID FROM RecordFile WHERE RecordFile.RecordID = ?);", record.ID);
        }

        /// <summary>
        /// Saves the specified model.
        /// </summary>
        /// <param name="model">The model to save.</param>
        public override void Save(Record model)
        {
            var connection = this._context.UserDatabaseConnection;
            // Everything below, including the base save, runs in one transaction that commits only
            // after the cache has processed the record.
            connection.BeginTransaction();

            // Save record - including status field
            base.Save(model);

            // Save fields - if it's a placeholder, fields don't get anything set as the model doesn't have the data.
            if (model.IsPlaceholder)
            {
                // Fields are written only when IsPlaceholder is true.
                foreach (var recordField in model.Fields)
                {
                    // Children take model.ID after base.Save, so a new record's key must be
                    // assigned by then.
                    recordField.RecordID = model.ID;
                    this.SaveInternal(recordField);
                }
            }

            // Save plan links
            foreach (var planLink in model.PlanLinks)
            {
                planLink.RecordID = model.ID;
                this.SaveInternal(planLink);
            }

            // Save record data
            foreach (var frame in model.Frames)
            {
                frame.RecordID = model.ID;
                // frame.ID is read right after this write to link the frame's values, so a newly
                // inserted frame must already have its ID filled in by Insert.
                this.SaveInternal(frame);

                foreach (var value in frame.Values)
                {
                    value.RecordFrameID = frame.ID;
                    this.SaveInternal(value);
                }

                // SignatureValues and HyperlinkValues are skipped when null, while Values is
                // iterated with no such check.
                if (frame.SignatureValues != null && frame.SignatureValues.Any())
                {
                    foreach (var value in frame.SignatureValues)
                    {
                        value.RecordFrameID = frame.ID;
                        this.SaveInternal(value);
                    }
                }

                if (frame.HyperlinkValues != null && frame.HyperlinkValues.Any())
                {
                    foreach (var value in frame.HyperlinkValues)
                    {
                        value.RecordFrameID = frame.ID;
                        this.SaveInternal(value);
                    }
                }
            }

            // Save record files
            foreach (var recordFile in model.RecordFiles)
            {
                // First case: ID 0 is a file not yet stored, so it is inserted under this record.
                if (recordFile.ID == 0) //new file
                {
                    recordFile.RecordID = model.ID;
                    this.SaveInternal(recordFile);
                }
                else if (recordFile.RecordID != model.ID) // new record for existing file association
                {
                    // Second case: a stored file tied to another record is copied. Resetting ID to
                    // 0 makes SaveInternal insert a new row, so file 40 of record 5, saved with
                    // record 9, becomes a new row for record 9 while row 40 stays.
                    recordFile.ID = 0;
                    recordFile.RecordID = model.ID;
                    this.SaveInternal(recordFile);

                    // Also add new markups here to the new model
                    if (recordFile.Markups != null)
                    {
                        foreach (var markupFile in recordFile.Markups)
                        {
                            // The copied file's markups are also reset to 0 and inserted against
                            // the new file's ID.
                            markupFile.ID = 0;
                            markupFile.RecordFileID = recordFile.ID;
                            this.SaveInternal(markupFile);
                        }
                    }
                }               

                // For every file, markups with ID 0 are inserted; markups that are already stored
                // are not updated here.
                if (recordFile.Markups != null)
                {
                    foreach (var markupFile in recordFile.Markups)
                    {
                        if (markupFile.ID == 0)
                        {
                            markupFile.RecordFileID = recordFile.ID;
                            this.SaveInternal(markupFile);
                        }
                    }
                }
            }

            this._cache.ProcessRecord(model);
            
            connection.Commit();
        }

        /// <summary>
        /// This was added specifically for the record search page.
        /// </summary>
        /// <param name="recordId">The record id.</param>
        /// <returns></returns>
        public IEnumerable<FieldSearchData> GetFieldSearchValues(int recordId)
        {
            // Returns the non-empty frame values of fields whose definition Type is 0, each paired
            // with its definition ID through the form field; the value column is aliased
            // StringState.
            return this._context.UserDatabaseConnection.Query<FieldSearchData>(@"
                SELECT WorkflowFormField.RecordFieldDefinitionID, RecordFrameValue.Value AS StringState
                FROM RecordFrame
                JOIN RecordFrameValue ON RecordFrameValue.RecordFrameID = RecordFrame.ID
                JOIN WorkflowFormField ON WorkflowFormField.ID = RecordFrameValue.FormFieldID
                JOIN RecordFieldDefinition ON RecordFieldDefinition.ID = WorkflowFormField.RecordFieldDefinitionID
                WHERE RecordFrame.RecordID = ?
                AND RecordFieldDefinition.Type = 0
                AND RecordFrameValue.Value IS NOT NULL
                AND RecordFrameValue.Value <> ''
            ", recordId);
        }

        #region Record Field Associated Records

        /// <summary>
        /// Adds an association between the parent and child record for the given association field.
        /// </summary>
        /// <param name="parentRecordID">The parent record ID.</param>
        /// <param name="childRecordID">The child record ID.</param>
        /// <param name="workflowFormFieldID">The workflow form field ID representing the relationship.</param>
        /// <returns>The new RecordFieldAssociatedRecord.</returns>
        public RecordFieldAssociatedRecord AddAssociation(int parentRecordID, int childRecordID, int workflowFormFieldID)
        {
            // Single throws when the form field is missing or duplicated, and the same applies
            // below to the parent's field.
            var workflowFormField = this._context.UserDatabaseConnection.Query<WorkflowFormField>(
                "SELECT WorkflowFormField.* FROM WorkflowFormField WHERE WorkflowFormField.ID = ?",
                workflowFormFieldID).Single();

            // The parent's field is chosen by the definition that the form field points to; form
            // field 12 with definition 3 selects the parent's RecordField for definition 3.
            var recordField = this._context.UserDatabaseConnection.Query<RecordField>(
                "SELECT RecordField.* FROM RecordField WHERE RecordField.RecordID = ? AND RecordField.RecordFieldDefinitionID = ?",
                parentRecordID,workflowFormField.RecordFieldDefinitionID).Single();

            // The new link is marked IsPlaceholder and inserted directly, outside any transaction.
            var recordFieldAssociatedRecord = new RecordFieldAssociatedRecord
            {
                IsPlaceholder = true,
                RecordFieldID = recordField.ID,
                RecordID = childRecordID,
            };

            this._context.UserDatabaseConnection.Insert(recordFieldAssociatedRecord);
            return recordFieldAssociatedRecord;
        }

        public IEnumerable<RecordFieldAssociatedRecord> GetRecordFieldAssociatedRecordsForField(int recordFieldID)
        {
            // Lists the links that AddAssociation stored for one RecordField.
            return this._context.UserDatabaseConnection.Query<RecordFieldAssociatedRecord>(
                "SELECT RecordFieldAssociatedRecord.* FROM RecordFieldAssociatedRecord WHERE RecordFieldAssociatedRecord.RecordFieldID = ?",
                recordFieldID);
        }

        public void UpdateRecordRequiresSync(int recordID)
        {
            var markAsChangedQuery = @"UPDATE RecordData 
                          SET HasPendingChanges = 1 
                          WHERE RecordData.ObjectID = ? ";

            var markAsStateChangeQuery = @"UPDATE RecordData 
                          SET SyncState = 1 
                          WHERE RecordData.ObjectID = ?  ";

            var markAsChangedQueryParent = @"UPDATE RecordData 
                          SET RequiresSync = 1 
                          WHERE RecordData.ObjectID = ? ";

            // Sets all three flags to 1 on every RecordData row of the record, in three separate
            // statements with no transaction; a record without RecordData rows is left unchanged.
            // RequiresSync = 1 is the condition GetPendingRecords joins on.
            this._context.UserDatabaseConnection.Execute(markAsChangedQuery, recordID);
            this._context.UserDatabaseConnection.Execute(markAsStateChangeQuery, recordID);
            this._context.UserDatabaseConnection.Execute(markAsChangedQueryParent, recordID);
        }

        private void SaveInternal<TModel>(TModel model) where TModel : IRecord
        {
            // A zero ID means the row is not stored yet: ID 0 inserts, while ID 12 updates row 12.
            if (model.ID == 0)
            {
                this._context.UserDatabaseConnection.Insert(model);
            }
            else
            {
                this._context.UserDatabaseConnection.Update(model);
            }
        }
        #endregion
    }

    /// <summary>
    /// Plain holder of a field definition ID and a text value.
    /// </summary>
    internal class FieldSearchText
    {
        public int RecordFieldDefinitionID { get; set; }

        public string Value { get; set; }
    }
}
