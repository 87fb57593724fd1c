/*
 * Lists three URL validation states, one of them for an empty string.
 */
namespace zallaLia.Mobile.Core.Services
{
    public enum ValidationState
    {
        UrlIsMissingProtocal,
        UrlContainsSpace,
        EmptyString
    }
}
