/*
 * Runs system migrations, reporting completion or failure through the inherited events.
 */
using zallaLia.Mobile.Core.Data.Connections;

namespace zallaLia.Mobile.Core.Data
{
    public interface ISystemMigrator : INotifyMigrationStatus
    {
        void RunSystemMigrations();
    }
}
