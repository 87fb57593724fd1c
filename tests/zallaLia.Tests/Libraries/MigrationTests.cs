/*
 * Checks that when a later migration in a chain fails, the migration service undoes the earlier
 * ones too, leaving no tables. A small connection wraps a temporary SQLite file, each step runs
 * one SQL statement, and a locator links steps by parent hash. The first step creates a table, and
 * the second alters a table that does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using Xunit;
using zallaLia.Mobile.Migration.Database.Connections;
using zallaLia.Mobile.Migration.Migrations;
using zallaLia.Mobile.Migration.Services;

namespace zallaLia.Tests.Libraries
{
    public class MigrationTests
    {
        /// <summary>
        /// Adapts a plain SQLiteConnection to the connection interface the migration service takes,
        /// and exposes it for the checks.
        /// </summary>
        private class Connection : ISQLiteDatabaseConnection
        {
            public readonly SQLiteConnection Sqlite;

            public Connection(string path)
            {
                Sqlite = new SQLiteConnection(path);
            }

            public int Execute(string query, params object[] args)
            {
                return Sqlite.Execute(query, args);
            }

            public IEnumerable<TModel> Query<TModel>(string query, params object[] args) where TModel : new()
            {
                return Sqlite.Query<TModel>(query, args);
            }
        }

        /// <summary>
        /// A migration defined by its parent's hash, its own hash and a single SQL statement.
        /// </summary>
        private class Step : DatabaseMigration
        {
            private readonly string _parent, _hash, _sql;

            public Step(string parent, string hash, string sql)
            {
                _parent = parent;
                _hash = hash;
                _sql = sql;
            }

            public override string ParentMigration { get { return _parent; } }

            public override string Hash { get { return _hash; } }

            public override void ApplyMigration()
            {
                // Runs through the Connection that the base class supplies.
                Connection.Execute(_sql);
            }
        }

        /// <summary>
        /// Holds migrations in a list and finds the next one by matching its parent to the last
        /// applied hash.
        /// </summary>
        private class Locator : IMigrationLocator
        {
            public List<DatabaseMigration> Migrations = new List<DatabaseMigration>();

            public bool MigrationsLoaded { get { return true; } }

            public void LoadMigrations()
            {
            }

            public DatabaseMigration GetNextMigrationToApply(string lastAppliedMigrationHash)
            {
                // Single throws unless exactly one migration names that hash as its parent.
                return Migrations.Single(m => m.ParentMigration == lastAppliedMigrationHash);
            }

            public IEnumerable<DatabaseMigration> GetAllMigrations()
            {
                return Migrations;
            }

            public bool AdditionalMigrationExists(string lastAppliedMigrationHash)
            {
                return Migrations.Any(m => m.ParentMigration == lastAppliedMigrationHash);
            }
        }

        [Fact]
        public void AFailingMigrationLeavesTheSchemaUntouched()
        {
            // A new file name for each run, so earlier runs leave no tables behind.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var locator = new Locator();
            locator.Migrations.Add(new Step("", "a", "CREATE TABLE Project (ID INTEGER)"));
            // Its parent is "a", so it runs after the table is created, and it fails because the
            // table it alters is missing.
            locator.Migrations.Add(new Step("a", "b", "ALTER TABLE Missing ADD COLUMN X TEXT"));
            var connection = new Connection(path);

            // ThrowsAny also accepts subclasses of SQLiteException.
            Assert.ThrowsAny<SQLiteException>(() => new SQLiteDatabaseMigrationService(locator).PerformOutstandingMigrationsOnDatabase(connection));

            // GetTableInfo is empty for a table that does not exist, so neither the first step's
            // table nor the record of applied migrations survived.
            Assert.Empty(connection.Sqlite.GetTableInfo("Project"));
            Assert.Empty(connection.Sqlite.GetTableInfo("AppliedMigrations"));
            // The connection is closed first so the file is released before it is deleted.
            connection.Sqlite.Close();
            File.Delete(path);
        }
    }
}
