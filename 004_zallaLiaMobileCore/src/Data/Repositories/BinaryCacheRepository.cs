/*
 * Manages a folder of cached zip files in the device file store. The folder sits under either the
 * side-load or the base storage path. Its listing drives three kinds of delete: every file, one
 * project's zips, or files with a .tmp extension.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Core.IO;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    public class BinaryCacheRepository : IBinaryCacheRepository
    {
        private readonly IMvxFileStore _fileStore;
        private readonly IBaseStoragePathProvider _storagePaths;
        public readonly string BinaryCacheFolderName = "_binary-zips";

        /// <summary>
        /// This is read on each access of BinaryCacheFolderPath, so changing it moves every later
        /// call to the other root folder.
        /// </summary>
        public bool UseSideLoadFolder { get; set; }

        public BinaryCacheRepository(IMvxFileStore fileStore, IBaseStoragePathProvider storagePaths)
        {
            _fileStore = fileStore;
            _storagePaths = storagePaths;
        }

        public string BinaryCacheFolderPath
        {
            get
            {
                if (UseSideLoadFolder)
                {
                    return Path.Combine(_storagePaths.GetSideLoadStoragePath(), BinaryCacheFolderName);
                }

                return Path.Combine(_storagePaths.GetBaseStoragePath(), BinaryCacheFolderName);
            }
        }

        public void ClearBinaryCache()
        {
            foreach (var filePath in _fileStore.GetFilesIn(BinaryCacheFolderPath))
            {
                _fileStore.DeleteFile(filePath);
            }
        }

        public void DeleteProjectBinary(int projectID)
        {
            // For project 42 the pattern is p42_.*\.zip, which matches a file such as
            // p42_data.zip.
            var projectBinaryRegEx = new Regex("p" + projectID + @"_.*\.zip");

            var filesForTargetProject =
                _fileStore.GetFilesIn(BinaryCacheFolderPath)
                    .Where(filePath => projectBinaryRegEx.IsMatch(filePath));

            foreach (var filePath in filesForTargetProject)
            {
                _fileStore.DeleteFile(filePath);
            }
        }

        public void DeleteTempFiles()
        {
            var tempFiles =
                _fileStore.GetFilesIn(BinaryCacheFolderPath)
                    .Where(filePath => Path.GetExtension(filePath) == ".tmp");

            foreach (var filePath in tempFiles)
            {
                _fileStore.DeleteFile(filePath);
            }
        }
    }
}
