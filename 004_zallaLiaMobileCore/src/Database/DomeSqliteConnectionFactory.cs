using System.IO;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Core.IO;

namespace zallaLia.Mobile.Core.Database
{
    /// <summary>
    /// Opens (creating if needed) the database file named by the key: in the file store's root,
    /// where the app's other files live, or in the side-load folder.
    /// </summary>
    public class DomeSqliteConnectionFactory : IDomeSqliteConnectionFactory
    {
        private readonly IMvxFileStore _fileStore;
        private readonly IBaseStoragePathProvider _storagePaths;

        public DomeSqliteConnectionFactory(IMvxFileStore fileStore, IBaseStoragePathProvider storagePaths)
        {
            _fileStore = fileStore;
            _storagePaths = storagePaths;
        }

        public IDomeSqliteConnection Create(string databaseKey)
        {
            return Create(databaseKey, false);
        }

        public IDomeSqliteConnection Create(string databaseKey, bool useSideLoadFolder)
        {
            var databasePath = GetFullDatabasePath(databaseKey, useSideLoadFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
            return new DomeSqliteConnection(databasePath);
        }

        /// <summary>
        /// The file name is the key itself, so an empty name gives the folder.
        /// </summary>
        public string GetFullDatabasePath(string databaseName, bool useSideLoadFolder)
        {
            var folder = useSideLoadFolder ? _storagePaths.GetSideLoadStoragePath() : _fileStore.NativePath("");
            return Path.Combine(folder, databaseName);
        }
    }
}
