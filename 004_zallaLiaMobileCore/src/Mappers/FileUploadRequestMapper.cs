/*
 * Builds upload requests for a record's files and their markups, and, one level deep, for the
 * files of its associated child records. Each request carries JSON-serialized metadata and an
 * in-memory copy of the stored file, read through the MvvmCross file store by storage key. A
 * record file is included only when it is flagged RequireUpload. Each markup is checked against
 * its own flag, so a changed markup is sent even when its parent file is not.
 */
using System.Collections.Generic;
using System.IO;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using zallaLia.Mobile.Core.RemoteApi.Uploading.Attachments;
using zallaLia.Mobile.Core.Services;
using Newtonsoft.Json;
using Cirrious.MvvmCross.Plugins.File;

namespace zallaLia.Mobile.Core.Mappers
{
    public class FileUploadRequestMapper
        : IFileUploadRequestMapper
    {
        private readonly IMvxFileStore _fileStore;

        public FileUploadRequestMapper(IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
        }

        /// <summary>
        /// Child records are walked with a null association list, so their own associations are not
        /// followed. For a record with two associations that each have one pending file, the result
        /// holds the parent's requests first, then one request per child, in association order.
        /// </summary>
        public List<FileUploadRequest> FileRequestsForRecord(Record record, List<RecordAssiciationViewModel> associatedRecords) {
            var requests = new List<FileUploadRequest>();

            foreach (var file in record.RecordFiles) {
                if (file.RequireUpload) {
                    BuildRequest(file, requests, record);
                }

                foreach (var markupFile in file.Markups) {
                    BuildRequest(markupFile, file, requests, record);
                }
            }

            associatedRecords = associatedRecords ?? new List<RecordAssiciationViewModel>();

            foreach (var associatedRecord in associatedRecords) {
                requests.AddRange(FileRequestsForRecord(associatedRecord.GetChildRecord(), null));
            }

            return requests;
        }

        private void BuildRequest(RecordFile file, List<FileUploadRequest> requests, Record record) {

            var request = new FileUploadRequest {
                Filename = file.Filename,
                AttachmentType = FileType.RecordFile,
                StorageKey = file.StorageKey,
                ClientRecordID = record.ID
            };

            var fileData = new RecordFileData {
                FileName = file.Filename,
                DateAdded = file.DateUploaded,
                StorageKey = file.StorageKey,
                RecordID  = record.SyncID // send up the SyncID of the record, not the persisted ID
            };

            request.FileData = JsonConvert.SerializeObject(fileData);
            request.Stream = GetFileStream(file.StorageKey);

            requests.Add(request);
        }

        private void BuildRequest(
            MarkupFile markupFile,
            RecordFile file,
            List<FileUploadRequest> requests,
            Record record ) {
            if (!markupFile.RequireUpload) return; // skip, not changed, no data to upload

            // Markup requests set no Filename; the metadata instead carries the parent file's
            // storage key next to the markup's own key.
            var request = new FileUploadRequest {
                AttachmentType = FileType.Markup,
                StorageKey = markupFile.StorageKey,
                ClientRecordID = record.ID
            };

            var fileData = new MarkupFileData {
                DateAdded = markupFile.DateUploaded,
                ParentRecordFileStorageKey = file.StorageKey,
                StorageKey = markupFile.StorageKey,
                RecordID = record.SyncID // send up the SyncID of the record, not the persisted ID
            };

            request.FileData = JsonConvert.SerializeObject(fileData);
            request.Stream = GetFileStream(request.StorageKey);

            requests.Add(request);
        }

        /// <summary>
        /// Copies the stored file into a new MemoryStream and rewinds it so the reader starts at
        /// byte 0. If the store never invokes the callback, the caller gets an empty stream at
        /// position 0. The stream is handed to the request and is not disposed here.
        /// </summary>
        private Stream GetFileStream(string storageKey) {
            Stream fileStream = new MemoryStream();

            _fileStore.TryReadBinaryFile(storageKey, stream => {
                stream.CopyTo(fileStream);
                fileStream.Position = 0;
                return true;
            });

            return fileStream;
        }
    }
}
