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

        private class Step : DatabaseMigration
        {
            private readonly string _parent, _hash, _sql;
            private readonly List<string> _log;

            public Step(string parent, string hash, string sql, List<string> log)
            {
                _parent = parent;
                _hash = hash;
                _sql = sql;
                _log = log;
            }

            public override string ParentMigration { get { return _parent; } }

            public override string Hash { get { return _hash; } }

            public override void ApplyMigration()
            {
                _log.Add(_hash);
                Connection.Execute(_sql);
            }
        }

        private class Locator : IMigrationLocator
        {
            public List<DatabaseMigration> Migrations = new List<DatabaseMigration>();

            public bool MigrationsLoaded { get { return true; } }

            public void LoadMigrations()
            {
            }

            public DatabaseMigration GetNextMigrationToApply(string lastAppliedMigrationHash)
            {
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
        public void OutstandingMigrationsAreAppliedInChainOrderOnceOnARealFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var log = new List<string>();
            var locator = new Locator();
            // Listed out of order: the chain, not the list, decides the order.
            locator.Migrations.Add(new Step("b", "c", "ALTER TABLE Project ADD COLUMN Name TEXT", log));
            locator.Migrations.Add(new Step("", "a", "CREATE TABLE Project (ID INTEGER)", log));
            locator.Migrations.Add(new Step("a", "b", "ALTER TABLE Project ADD COLUMN SyncDelta INTEGER", log));
            var connection = new Connection(path);
            var service = new SQLiteDatabaseMigrationService(locator);

            service.PerformOutstandingMigrationsOnDatabase(connection);
            service.PerformOutstandingMigrationsOnDatabase(connection);

            Assert.Equal(new[] { "a", "b", "c" }, log);
            Assert.Equal(new[] { "a", "b", "c" }, connection.Sqlite.Query<Applied>("SELECT Hash FROM AppliedMigrations ORDER BY ID").Select(x => x.Hash));
            Assert.Equal(3, connection.Sqlite.GetTableInfo("Project").Count);
            connection.Sqlite.Close();
            File.Delete(path);
        }

        [Fact]
        public void AFailingMigrationLeavesTheSchemaUntouched()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var locator = new Locator();
            locator.Migrations.Add(new Step("", "a", "CREATE TABLE Project (ID INTEGER)", new List<string>()));
            locator.Migrations.Add(new Step("a", "b", "ALTER TABLE Missing ADD COLUMN X TEXT", new List<string>()));
            var connection = new Connection(path);

            Assert.ThrowsAny<SQLiteException>(() => new SQLiteDatabaseMigrationService(locator).PerformOutstandingMigrationsOnDatabase(connection));

            Assert.Empty(connection.Sqlite.GetTableInfo("Project"));
            Assert.Empty(connection.Sqlite.GetTableInfo("AppliedMigrations"));
            connection.Sqlite.Close();
            File.Delete(path);
        }

        private class Applied
        {
            public string Hash { get; set; }
        }
    }
}
