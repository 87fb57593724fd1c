/*
 * Contract for uploading a record's files: two methods build the RecordFile and MarkupFile entries
 * for a Record, one uploads a record with its markups, and two upload single files from bytes.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Network.Uploading;
using zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated;
using zallaLia.Mobile.Core.Services.Sync;

namespace zallaLia.Mobile.Core.Network
{
    public interface IFileUploader
    {
        IEnumerable<RecordFile> GenerateRecordFiles(Record record);
        IEnumerable<MarkupFile> GenerateMarkupFiles(Record record);

        void UploadRecordAndMarkups(Record record);
        void UploadRecordFile(RecordFile file, byte[] bytes, Record parentRecord);
        void UploadMarkupFile(MarkupFile file, byte[] bytes, Record parentRecord);
    }
}
