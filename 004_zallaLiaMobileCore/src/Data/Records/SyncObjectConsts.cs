namespace zallaLia.Mobile.Core.Data.Records
{
    /// <summary>
    /// Sizes shared by the sync object columns; a GUID in its text form is 36 characters.
    /// </summary>
    public static class SyncObjectConsts
    {
        public const int RECORD_GUID_LENGTH = 36;
    }
}
