/*
 * Internal contract with one call that imports all data from an older database.
 */
namespace zallaLia.Mobile.Core.Data.Connections
{
    interface IOldDatabaseImporter
    {
        void ImportAllOldData();
    }
}
