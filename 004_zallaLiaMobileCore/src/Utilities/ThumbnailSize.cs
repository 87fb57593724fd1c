/*
 * Lists the two thumbnail sizes, Standard at 0 and Large at 1.
 */
namespace zallaLia.Mobile.Core.Utilities
{
    public enum ThumbnailSize
    {
        Standard = 0,
        Large = 1
    }
}
