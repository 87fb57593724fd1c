/*
 * Keeps a UserRecord table in the user database that lists which Record rows, by SyncID and local
 * ID, belong to each project. CreateUserRecordTable must run before the insert and delete calls.
 * The inserts look up the local Record ID from its SyncID, and ClearRecordDataTable prunes
 * RecordData against this list.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Data.Records
{
    internal class UserRecordRepository : IUserRecordRepository
    {
        private readonly IDataContext _dataContext;
        private readonly ISessionContext _sessionContext;

        public UserRecordRepository(IDataContext dataContext, ISessionContext sessionContext)
        {
            _dataContext = dataContext;
            _sessionContext = sessionContext;
        }

        public void CreateUserRecordTable()
        {
            // The table has no key or unique constraint, so adding the same SyncID twice stores
            // two rows.
            var ddl = "CREATE TABLE IF NOT EXISTS UserRecord (SyncID INTEGER, RecordID INTEGER, ProjectID INTEGER);";
            _dataContext.UserDatabaseConnection.Execute(ddl);
        }

        public void AddUserRecord(int syncID)
        {
            var projId = _sessionContext.CurrentProject.ID;
            // The scalar subquery finds the local Record.ID for the SyncID. If no Record matches,
            // SQLite stores NULL in RecordID and still inserts the row. ProjectID comes from the
            // session.
            var dml = "INSERT INTO UserRecord (SyncId, RecordID, ProjectID) " + 
                    string.Format("VALUES ({0}, (SELECT ID FROM Record WHERE SyncID = {1}), {2})", syncID, syncID, projId);
            _dataContext.UserDatabaseConnection.Execute(dml);
        }

		public void AddUserRecord(IEnumerable<int> ids)
        {
            var projId = _sessionContext.CurrentProject.ID;

            foreach (var id in ids)
            {
                var dml = "INSERT INTO UserRecord (SyncId, RecordID, ProjectID) " +
                    string.Format("VALUES ({0}, (SELECT ID FROM Record WHERE SyncID = {1}), {2})", id, id, projId);

                _dataContext.UserDatabaseConnection.Execute(dml);
            }
        }

        public void AddAllUserRecords(IEnumerable<int> ids)
        {
            var idList = ids.ToList();
            if (idList.Count == 0)
            {
                return;
            }
            // The insert has no column list, so the SELECT's column order must match SyncID,
            // RecordID, ProjectID. Unlike AddUserRecord, an id with no Record adds no row, and
            // ProjectID comes from the Record itself.
            var dml =
                string.Format("INSERT INTO UserRecord " +
                            "SELECT SyncID as SyncID, ID as RecordID, ProjectID as ProjectID " +
                            "FROM Record WHERE SyncID = {0} ", idList[0]);

            foreach (int id in idList.Skip(1))
            {
                dml += string.Format(" UNION ALL " +
                    "Select SyncID, ID, ProjectID FROM Record WHERE SyncID = {0}", id);
            }

            _dataContext.UserDatabaseConnection.Execute(dml);
        }

        public void Clear()
        {
            _dataContext.UserDatabaseConnection.Execute("Delete from UserRecord where ProjectID = " + _sessionContext.CurrentProject.ID);
        }

        public void ClearRecordDataTable()
        {
            // Deletes every RecordData row whose ObjectID is not listed for the current project,
            // so running this right after Clear empties RecordData. If any listed RecordID is
            // NULL, NOT IN never matches and nothing is deleted.
            _dataContext.UserDatabaseConnection.Execute("Delete from RecordData where ObjectID not in (Select RecordID from UserRecord where ProjectID = " + _sessionContext.CurrentProject.ID + ")");
        }

        public void AddLocalRecords()
        {
            // Copies placeholder Records from all projects, each with its own ProjectID.
            var dml = "INSERT INTO UserRecord (RecordID, SyncID, ProjectID) " +
                    "SELECT ID as RecordID, SyncID, ProjectID FROM Record where IsPlaceHolder = 1";
            _dataContext.UserDatabaseConnection.Execute(dml);
        }

        public bool IsUserRecordExistent(int recordId)
        {
            const string query = @"
                SELECT 1 FROM UserRecord
                WHERE RecordID = ?;
            ";
            // Matches on RecordID alone, across all projects.
            return _dataContext.UserDatabaseConnection.Query<int>(query, recordId).Any();
        }
    }
}
