/*
 * Lists sync outcomes; Unknown is 0, so an unset value reads as Unknown rather than Success.
 */
namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public enum SyncState
    {
        Unknown,
        Success,
        RevisionMismatch,
        InternalServerError,
        ProjectIsArchived,
        OptionGroupValueDeleted
    }
}
