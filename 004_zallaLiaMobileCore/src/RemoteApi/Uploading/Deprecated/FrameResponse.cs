/*
 * Server reply for one frame: its record identifier, sync state and error token.
 */
namespace zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated
{
    public class FrameResponse
    {
        public int RecordID { get; set; }

        public SyncState State { get; set; }

        public string ErrorToken { get; set; }
    }
}
