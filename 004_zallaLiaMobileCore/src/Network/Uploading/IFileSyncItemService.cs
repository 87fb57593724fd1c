/*
 * Declares two UploadFile overloads, one taking an upload model and one a FileUploadRequest with a
 * string, each given a parent IUploadAgent, plus an awaitable UploadSyncItems.
 */
using System.Threading.Tasks;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated;
using zallaLia.Mobile.Core.Services.Sync;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    /// <summary>
    /// Encapsulation of network upload logic.
    /// </summary>
    internal interface IFileSyncItemService
    {
        void UploadFile(IUploadModel item, IUploadAgent parentAgent);
        void UploadFile(FileUploadRequest request, string stream, IUploadAgent parentAgent);
        Task UploadSyncItems();
    }
}
