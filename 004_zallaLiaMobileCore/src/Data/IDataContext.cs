/*
 * Internal access to the SQLite connections: the active user database, the configuration database,
 * one chosen by model type, or an extra one by key and project.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Database;
using System;

namespace zallaLia.Mobile.Core.Data
{
	internal interface IDataContext
	{
		IDomeSqliteConnection GetExtraUserDatabaseConnectionForKey(string databaseKey, int projectID);
		IDomeSqliteConnection GetConnectionForType(Type type);
		IDomeSqliteConnection UserDatabaseConnection { get; }
		IDomeSqliteConnection ConfigurationDatabaseConnection { get; }
		void Init();
		IRecord GetRecordFromDatabase(Type recordType, Guid syncGuid);
		void SetActiveUserDatabaseConnection(UserProfile profile);
	}
}
