/*
 * Tags an uploaded file as a record file (0), markup (1) or debug data (2).
 */
namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public enum FileType
    {
        RecordFile = 0,
        Markup,
        DebugData
    }
}
