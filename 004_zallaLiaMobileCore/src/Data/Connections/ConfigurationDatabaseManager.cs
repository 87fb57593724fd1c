/*
 * Keeps one connection to the configuration database, opening it in the constructor and raising a
 * DatabaseConnectionOpened event each time one is created. EnsureConfigurationDatabaseSetup
 * reopens the connection if CloseConnection has released it. It then creates the
 * ConfigurationVariable and UserProfile tables and the Key index, but only when UserProfile is
 * missing. The shared base class does that existence check by formatting the table name into
 * TableInfo.TableExistsQuery and testing whether any row comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Tables;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.DomainEvents.Database;

namespace zallaLia.Mobile.Core.Data.Connections
{
    internal class ConfigurationDatabaseManager : DatabaseManagerBase, IConfigurationDatabaseManager, IDisposable
    {
        private IDomeSqliteConnection _connection;
        private readonly IDomeSqliteConnectionFactory _connectionFactory;

        private readonly IEventDispatcher _eventDispatcher;

        /// <summary>
        /// A new two-element list is built on every read, so a caller that changes the list does
        /// not affect later reads.
        /// </summary>
        public IEnumerable<Type> ContainedTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof (UserProfile),
                    typeof (ConfigurationVariable)
                };
            }
        }

        public IDomeSqliteConnection Connection => _connection;

        public ConfigurationDatabaseManager(IDomeSqliteConnectionFactory connectionFactory, IEventDispatcher eventDispatcher)
        {
            _connectionFactory = connectionFactory;
            _eventDispatcher = eventDispatcher;
            // Opening here lets Connection be used as soon as the object exists, without calling
            // EnsureConfigurationDatabaseSetup first.
            AttachDatabase();
        }

        public void EnsureConfigurationDatabaseSetup()
        {
            // CloseConnection leaves the field null. This reattaches the database, raising another
            // opened event, before the table check needs a live connection.
            if (_connection == null)
            {
                AttachDatabase();
            }

            // Only the UserProfile table decides. If it exists, no CREATE statement runs; a fresh
            // file gets all three statements.
            if (ConfigurationDatabaseHasTables())
            {
                return;
            }

            CreateDatabaseSchema();
        }

        public void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection.Dispose();
                // Nulling the field is what lets EnsureConfigurationDatabaseSetup notice the
                // closed state and open a new connection.
                _connection = null;
            }
        }

        private void AttachDatabase()
        {
            _connection = _connectionFactory.Create(DatabaseConstants.ConfigurationDatabaseName);
            // The event is raised after Create returns, so listeners hear about each new
            // connection, including reopenings after CloseConnection.
            _eventDispatcher.Raise(new DatabaseConnectionOpened
            {
                DatabaseKey = DatabaseConstants.ConfigurationDatabaseName, 
                DatabaseType = DatabaseType.Configuration
            });
        }

        private void CreateDatabaseSchema()
        {
            _connection.Execute(@"CREATE TABLE 'ConfigurationVariable'(
                            'ID' integer primary key autoincrement not null ,
                            'Key' varchar(140) ,
                            'Value' varchar(140) );");
            _connection.Execute(@"CREATE TABLE 'UserProfile'(
                            'ID' integer primary key autoincrement not null ,
                            'FirstName' varchar(140) ,
                            'LastName' varchar(140) ,
                            'EmailAddress' varchar(140) ,
                            'ServerName' varchar(140) ,
                            'Pin' varchar(140) ,
                            'AuthenticationToken' varchar(140) ,
                            'UserID' integer );");

            // Indexes Key so that lookups of a configuration variable by its key can use the
            // index.
            _connection.Execute(@"CREATE INDEX 'ConfigurationVariable_Key' on 'ConfigurationVariable'('Key');");
        }

        private bool ConfigurationDatabaseHasTables()
        {
            return TableExistsInDatabase(_connection, "UserProfile");
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection.Dispose();
            }
        }
    }


    internal abstract class DatabaseManagerBase
    {
        protected bool TableExistsInDatabase(IDomeSqliteConnection connection, string tableName)
        {
            // The table name is inserted with string.Format, so it should be a fixed name from
            // code. Any() gives true as soon as one row is returned.
            return connection.Query<TableInfo>(string.Format(TableInfo.TableExistsQuery, tableName)).Any();
        }
    }
}
