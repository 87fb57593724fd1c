/*
 * Builds the list of file upload requests for one record, given that record together with its
 * associated records as RecordAssiciationViewModel items.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Mappers
{
    public interface IFileUploadRequestMapper
    {
        List<FileUploadRequest> FileRequestsForRecord(Record record, List<RecordAssiciationViewModel> associatedRecords);
    }
}
