/*
 * Migrates the user database when required, reporting through the inherited migration events.
 */
namespace zallaLia.Mobile.Core.Data.Connections
{
	public interface IUserDatabaseMigrate : INotifyMigrationStatus
	{
		void MigrateUserDatabaseIfRequired();
	}
}
