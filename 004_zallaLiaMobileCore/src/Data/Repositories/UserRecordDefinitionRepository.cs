/*
 * Maintains the UserRecordDefinition table, which ties record definitions to the session's current
 * project. It creates the table when absent, clears the current project's rows, and inserts one
 * row per given sync ID.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    internal class UserRecordDefinitionRepository : SqliteRepository<UserRecordDefinition>, IUserRecordDefinitionRepository
    {
        private readonly IDataContext _dataContext;
        private readonly ISessionContext _sessionContext;

        public UserRecordDefinitionRepository(IDataContext context, ISessionContext sessionContext) : base(context)
        {
            _dataContext = context;
            _sessionContext = sessionContext;
        }

        public void CreateUserRecordDefinitionTable()
        {
            // The table has three integer columns, and IF NOT EXISTS lets this run again without
            // error.
            _dataContext.UserDatabaseConnection.Execute("CREATE TABLE IF NOT EXISTS UserRecordDefinition (SyncID INTEGER, RecordDefinitionID INTEGER, ProjectID INTEGER);");
        }

        public void ClearTable()
        {
            // Rows of other projects are left in place.
            _dataContext.UserDatabaseConnection.Execute("DELETE FROM UserRecordDefinition WHERE ProjectID = ?",
                                                        _sessionContext.CurrentProject.ID);
        }

        public void AddUserRecordDefinition(IEnumerable<int> ids)
        {
            // The project ID is read once, so every row inserted by the loop gets the same project
            // ID.
            var projectId = _sessionContext.CurrentProject.ID;

            foreach (var id in ids)
            {
                var statement = "INSERT INTO UserRecordDefinition (SyncID, RecordDefinitionID, ProjectID) " +
                                "VALUES (?, (SELECT ID FROM RecordDefinition WHERE SyncID = ?), ?)";

                // The id binds twice: once as SyncID and once inside the subquery that finds the
                // matching RecordDefinition ID. When nothing matches, RecordDefinitionID is stored
                // as NULL.
                _dataContext.UserDatabaseConnection.Execute(statement, id, id, projectId);
            }
        }
    }
}
