/*
 * Picks a sync strategy: Optimal (0, the default) or Resilient (1).
 */
namespace zallaLia.Mobile.Core.RemoteApi
{
    public enum SyncMode
    {
        Optimal,
        Resilient
    }
}
