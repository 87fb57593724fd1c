/*
 * Stores one LastSyncInfo row in a SQLite table on the user database connection. Save creates the
 * table when missing and replaces any earlier row, while Get returns null when no table exists;
 * either method drops the table if its query throws.
 */
using zallaLia.Mobile.Core.Data.Local;
using System.Linq;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    internal class LastSyncInfoRepository : ILastSyncInfoRepository
    {
        private readonly IDataContext _context;

        public LastSyncInfoRepository(IDataContext context)
        {
            _context = context;
        }

        public LastSyncInfo Get()
        {
            if (!TableExists)
                return null;

            try
            {
                return _context.UserDatabaseConnection.Query<LastSyncInfo>($"SELECT * FROM {nameof(LastSyncInfo)};").FirstOrDefault();
            }
            catch
            {
                // Dropping the table after a failed read makes later Get calls return null until
                // Save recreates it.
                DeleteTableIfExists();
            }

            return null;
        }

        public void Save(LastSyncInfo lastSyncInfo)
        {
            if (!TableExists)
                _context.UserDatabaseConnection.CreateTable<LastSyncInfo>();
            try
            {
                // Deleting every row before inserting keeps at most one row, so Get's
                // FirstOrDefault reads the latest save.
                _context.UserDatabaseConnection.Execute($"DELETE FROM {nameof(LastSyncInfo)}");
                _context.UserDatabaseConnection.Insert(lastSyncInfo);
            }
            catch
            {
                DeleteTableIfExists();
            }
        }

        /// <summary>
        /// Counts sqlite_master entries of type table whose name matches, with the name bound as a
        /// parameter.
        /// </summary>
        public bool TableExists => _context.UserDatabaseConnection.ExecuteScalar<int>($"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?;", nameof(LastSyncInfo)) > 0;

        public void DeleteTableIfExists()
        {
            _context.UserDatabaseConnection.Execute($"DROP TABLE IF EXISTS {nameof(LastSyncInfo)}");
        }
    }
}
