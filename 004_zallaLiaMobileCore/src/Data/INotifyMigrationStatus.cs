/*
 * Events for a migration finishing or failing, the failure carrying a MigrationReport.
 */
using zallaLia.Mobile.Core.Data.Connections;

namespace zallaLia.Mobile.Core.Data
{
    public interface INotifyMigrationStatus
    {
        event MigrationComplete MigrationCompleted;
        event MigrationError MigrationError;
    }
}
