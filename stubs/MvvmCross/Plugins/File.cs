// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Plugins.File): the file store over System.IO, rooted at the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.File
{
    /// <summary>
    /// Unlike MvvmCross's IMvxFileStore, this interface has no TryReadTextFile, so text files can
    /// only be read here as bytes or through a stream.
    /// </summary>
    public interface IMvxFileStore
    {
        bool TryReadBinaryFile(string path, out byte[] contents);
        bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod);
        void WriteFile(string path, string contents);
        void WriteFile(string path, IEnumerable<byte> contents);
        void WriteFile(string path, Action<Stream> writeMethod);
        bool TryMove(string from, string to, bool deleteExistingTo);
        bool Exists(string path);
        bool FolderExists(string folderPath);
        string PathCombine(string items0, string items1);
        string NativePath(string path);
        void EnsureFolderExists(string folderPath);
        IEnumerable<string> GetFilesIn(string folderPath);
        void DeleteFile(string path);
        void DeleteFolder(string folderPath, bool recursive);
        Stream OpenRead(string path);
        Stream OpenWrite(string path);
    }

    /// <summary>
    /// Paths are relative to BasePath (an absolute path is used as it is); GetFilesIn answers
    /// full paths, as the platform stores do.
    /// </summary>
    public class MvxFileStore : IMvxFileStore
    {
        /// <summary>The app's data folder (Android's "Personal" folder); hosts and tests set it.</summary>
        public static string BasePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "zallaLia");

        protected virtual string FullPath(string path) => Path.Combine(BasePath, path ?? "");

        public bool TryReadBinaryFile(string path, out byte[] contents)
        {
            byte[] bytes = null;
            var result = TryReadBinaryFile(path, stream =>
            {
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    bytes = memory.ToArray();
                }
                return true;
            });
            contents = bytes;
            return result;
        }

        public bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod)
        {
            var fullPath = FullPath(path);
            if (!System.IO.File.Exists(fullPath))
                return false;
            using (var stream = System.IO.File.OpenRead(fullPath))
                return readMethod(stream);
        }

        public void WriteFile(string path, string contents)
        {
            WriteFile(path, stream =>
            {
                using (var writer = new StreamWriter(stream))
                    writer.Write(contents);
            });
        }

        public void WriteFile(string path, IEnumerable<byte> contents)
        {
            WriteFile(path, stream =>
            {
                var bytes = contents as byte[] ?? contents.ToArray();
                stream.Write(bytes, 0, bytes.Length);
            });
        }

        public void WriteFile(string path, Action<Stream> writeMethod)
        {
            using (var stream = OpenWrite(path))
                writeMethod(stream);
        }

        public bool TryMove(string from, string to, bool deleteExistingTo)
        {
            try
            {
                var fullFrom = FullPath(from);
                var fullTo = FullPath(to);
                if (!System.IO.File.Exists(fullFrom))
                    return false;
                if (System.IO.File.Exists(fullTo))
                {
                    if (!deleteExistingTo)
                        return false;
                    System.IO.File.Delete(fullTo);
                }
                System.IO.File.Move(fullFrom, fullTo);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool Exists(string path) => System.IO.File.Exists(FullPath(path));

        public bool FolderExists(string folderPath) => Directory.Exists(FullPath(folderPath));

        public string PathCombine(string items0, string items1) => Path.Combine(items0, items1);

        public string NativePath(string path) => FullPath(path);

        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(FullPath(folderPath));

        public IEnumerable<string> GetFilesIn(string folderPath) => Directory.GetFiles(FullPath(folderPath));

        public void DeleteFile(string path) => System.IO.File.Delete(FullPath(path));

        public void DeleteFolder(string folderPath, bool recursive) => Directory.Delete(FullPath(folderPath), recursive);

        public Stream OpenRead(string path) => System.IO.File.OpenRead(FullPath(path));

        /// <summary>Creates the file (and its folder), replacing any earlier content.</summary>
        public Stream OpenWrite(string path)
        {
            var fullPath = FullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return new FileStream(fullPath, FileMode.Create, FileAccess.Write);
        }
    }

    public class PluginLoader : MvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        protected override void Load()
        {
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
        }
    }
}
