/*
 * Looks up whether a server-side archive exists for a project and downloads it into a local cache
 * folder. CheckForProjectBinary asks the remote API and hands the answer to a callback as a
 * ProjectBinary. StartAsync then uses that object on a background task: it reuses a cached zip if
 * present, or else fetches a stream in up to three attempts. It copies the stream to a temporary
 * file with progress reports, checks the byte count and moves the file into place. Results go out
 * through the DownloadProgress, Downloaded and Exception events rather than through the returned
 * task.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.File;
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.DomainEvents.FileSystem;
using zallaLia.Mobile.Core.Network.Shared;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class ProjectBinaryDownloader : IProjectBinaryDownloader
    {
        private readonly IBinaryCacheRepository _binaryCacheRepository;
        private readonly IRemoteApi _remoteApi;
        private readonly IMvxFileStore _fileStore;
        private readonly IFileDownloader _fileDownloader;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly string _binaryCacheFolderPath;
        private const int ChunkSize = 4096;
        private const int RetryCount = 3;
        public event EventHandler<BinaryProgressEventArgs> DownloadProgress;
        public event EventHandler<BinaryDownloadedEventArgs> Downloaded;
        public event EventHandler<BinaryExceptionEventArgs> Exception;

        public bool BinaryAvailable { get; set; }
        public long SyncDelta { get; set; }

        public ProjectBinaryDownloader(IBinaryCacheRepository binaryCacheRepository, IRemoteApi remoteApi, IMvxFileStore fileStore,
                                       IFileDownloader fileDownloader, IEventDispatcher eventDispatcher)
        {
            _binaryCacheRepository = binaryCacheRepository;
            _binaryCacheFolderPath = _binaryCacheRepository.BinaryCacheFolderPath;
            _remoteApi = remoteApi;
            _fileStore = fileStore;
            _fileDownloader = fileDownloader;
            _eventDispatcher = eventDispatcher;
            // The cache folder is created up front, and its path is read once here and not
            // refreshed.
            _fileStore.EnsureFolderExists(_binaryCacheFolderPath);
        }

        public void CheckForProjectBinary(int projectID, Action<ProjectBinary> completeAction)
        {
            // Leftover temporary downloads are cleared before each check.
            _deleteAnyTempFiles();

            _remoteApi.GetProjectBinaryState(projectID, result =>
                {
                    // A failed call is reported only when an Exception subscriber is attached; the
                    // response is never read.
                    if (result.ConnectionState != ApiConnectionState.Completed)
                    {
                        if (Exception != null)
                            Exception(this, new BinaryExceptionEventArgs(projectID, result.ErrorMessage));
                    }
                    else
                    {
                        // completeAction runs only on success, so a caller waiting on it gets no
                        // call when the request fails.
                        var binary = new ProjectBinary
                            {
                                IsAvailable = result.Response.IsAvailable,
                                ProjectID = projectID,
                                ProjectName = result.Response.ProjectName,
                                StorageKey = result.Response.StorageKey,
                                StorageUrl = result.Response.StorageUrl,
                                FileSizeBytes = result.Response.FileSizeBytes
                            };
                        
                        completeAction(binary);
                    }
                });
        }

        public Task StartAsync(ProjectBinary projectBinary)
        {
            // The work runs on a pool thread, so every event below is raised on that thread;
            // exceptions are caught inside, so the task itself completes normally.
            return Task.Run(() =>
                {
                    try
                    {
                        // The cache file is named by the last segment of the storage key; for
                        // example, a key of projects/7/data.zip gives data.zip in the cache
                        // folder.
                        projectBinary.ZipFilename = Path.GetFileName(projectBinary.StorageKey);
                        projectBinary.ZipFilePath = _fileStore.PathCombine(_binaryCacheFolderPath, projectBinary.ZipFilename);

                        // An existing file is taken as a finished earlier download and is neither
                        // fetched nor checked again.
                        if (!_fileStore.Exists(projectBinary.ZipFilePath))
                        {
                            using (var stream = TryGetBinaryFileStream(projectBinary.ProjectName, projectBinary.StorageUrl))
                            {
                                WriteStreamToStorageKey(stream, projectBinary);
                            }
                        }

                        // Full progress is reported on both paths, so a cache hit also reaches 100
                        // percent.
                        UpdateDownloadProgress(projectBinary.FileSizeBytes, projectBinary.FileSizeBytes, projectBinary.StorageKey);

                        // Fire off the Downloaded event even though there is no extraction required
                        DownloadComplete(projectBinary.ProjectID, projectBinary.ZipFilePath, projectBinary.FileSizeBytes);
                        // Set only after the Downloaded event, so handlers still see the earlier
                        // value.
                        projectBinary.IsAvailable = true;
                    }
                    catch (Exception e)
                    {
                        // Temporary files are cleared through the repository before the failure is
                        // reported, by message only.
                        _deleteAnyTempFiles();

                        if (Exception != null)
                            Exception(this, new BinaryExceptionEventArgs(projectBinary.ProjectID, e.Message));
                    }
                });
        }

        private Stream TryGetBinaryFileStream(string projectName, string url)
        {
            Stream stream = null;
            int count = 0;

            // For example, two failures and then a success return the third stream, while three
            // failures throw; each retry follows the previous failure at once.
            while (stream == null)
            {
                count++;

                try
                {
                    stream = _fileDownloader.GetResponseStream(url);
                }
                catch (Exception e)
                {
                    // The WebException wraps the last error as its inner exception.
                    if (count >= RetryCount)
                    {
                        _deleteAnyTempFiles();

                        throw new WebException(
                            string.Format("Failed to download binary for project {0} after {1} tries.",
                                          projectName, RetryCount), e);
                    }
                }
            }

            return stream;
        }

        private void WriteStreamToStorageKey(Stream stream, ProjectBinary projectBinary)
        {
            // Zips download to .tmp and are moved only on success
            var tempZipFilePath = Path.ChangeExtension(projectBinary.ZipFilePath, "tmp");
            var targetPath = projectBinary.ZipFilePath;
            long totalBytesReadSoFar = 0;

            _fileStore.WriteFile(tempZipFilePath, fileStream =>
                {
                    var data = new byte[ChunkSize];
                    int bytesRead;

                    // The final pass reads 0 bytes, writes nothing and reports progress again with
                    // the same total.
                    do
                    {
                        bytesRead = stream.Read(data, 0, ChunkSize);
                        fileStream.Write(data, 0, bytesRead);

                        totalBytesReadSoFar += bytesRead;
                        UpdateDownloadProgress(totalBytesReadSoFar, projectBinary.FileSizeBytes, projectBinary.StorageKey);
                    }
                    while (bytesRead > 0);
                });

            // The byte total must equal the size the server announced; any mismatch skips the
            // move, and StartAsync's catch turns it into the Exception event.
            if (totalBytesReadSoFar != projectBinary.FileSizeBytes)
                throw new Exception("Zip download interrupted before completion.");

            // Passing true lets the move overwrite a file already at the target path.
            if (!_fileStore.TryMove(tempZipFilePath, targetPath, true))
                throw new IOException("Zip download could not be moved into the cache folder.");

            // FileWritten is raised only after the zip is in its final place.
            _eventDispatcher.Raise(new FileWritten
                {
                    StorageKey = projectBinary.StorageKey
                });
        }

        private void _deleteAnyTempFiles()
        {
            _binaryCacheRepository.DeleteTempFiles();
        }

        private void UpdateDownloadProgress(long bytesRead, long bytesTotal, string storageKey)
        {
            if (DownloadProgress != null)
                DownloadProgress(this, new BinaryProgressEventArgs(bytesRead, bytesTotal, storageKey));
        }

        private void DownloadComplete(int projectID, string zipFilePath, long bytesTotal)
        {
            if (Downloaded != null)
                Downloaded(this, new BinaryDownloadedEventArgs(projectID, zipFilePath, bytesTotal));
        }
    }
}
