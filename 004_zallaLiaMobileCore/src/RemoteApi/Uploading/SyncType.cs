namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    /// <summary>
    /// Values are FrameAndFiles 0, Frame 1, Files 2, NoFrameData 3; BypassingFrames is NoFrameData.
    /// </summary>
    public enum SyncType
    {
        FrameAndFiles = 0,
        Frame,
        Files,
        NoFrameData = 3,
        BypassingFrames = NoFrameData
    }
}
