/*
 * Performs the system migration and reports completion or error through the inherited events.
 */
namespace zallaLia.Mobile.Core.Data.Connections
{
	public interface ISystemMigrationService : INotifyMigrationStatus
	{
		void PerformSystemMigration();
	}
}
