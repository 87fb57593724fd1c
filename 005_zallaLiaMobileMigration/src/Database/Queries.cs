/*
 * SQL text the migration service uses for its transaction and for the AppliedMigrations table,
 * which holds one row per applied migration hash.
 */
namespace zallaLia.Mobile.Migration.Database
{
    internal static class Queries
    {
        public const string BeginTransaction = "BEGIN";

        public const string CommitTransaction = "COMMIT";

        public const string RollbackTransaction = "ROLLBACK";

        public const string GetAllMigrationHashes = "SELECT * FROM AppliedMigrations";

        /// <summary>
        /// Passing null for the INTEGER PRIMARY KEY column makes SQLite assign the next ID, so IDs
        /// rise in insertion order.
        /// </summary>
        public const string AddMigrationToAppliedMigrationsTable = "INSERT INTO AppliedMigrations (ID, Hash) VALUES (null, ?)";

        /// <summary>
        /// The highest ID is the most recently inserted hash.
        /// </summary>
        public const string GetLastAppliedMigrationHash = "SELECT * FROM AppliedMigrations WHERE ID = (SELECT MAX(ID) FROM AppliedMigrations);";

        public const string GetTableInformation = "SELECT tbl_name AS TableName FROM sqlite_master WHERE type='table' AND name='AppliedMigrations'";

        public const string CreateMigrationTablesQuery = " CREATE TABLE AppliedMigrations(\r\n                                                    ID INTEGER PRIMARY KEY,\r\n                                                    Hash TEXT\r\n                                                    );";
    }
}
