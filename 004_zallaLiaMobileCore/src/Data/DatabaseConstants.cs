/*
 * File names of SQLite databases: the configuration database, an older database, and a renamed
 * name for it.
 */
namespace zallaLia.Mobile.Core.Data
{
    public static class DatabaseConstants
    {
        public static readonly string ConfigurationDatabaseName = "zallaLiaConfiguration.sqlite";
        public static readonly string OldDatabaseName = "zallaLia.sqlite";
        public static readonly string OldDatabaseRenamedName = "ImportediSnag.sqlite";
    }
}
