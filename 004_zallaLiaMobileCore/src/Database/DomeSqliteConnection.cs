using SQLite;

namespace zallaLia.Mobile.Core.Database
{
    /// <summary>
    /// A sqlite-net connection to one database file; DateTime values are stored as ticks.
    /// </summary>
    public class DomeSqliteConnection : SQLiteConnection, IDomeSqliteConnection
    {
        public DomeSqliteConnection(string databasePath) : base(databasePath)
        {
        }
    }
}
