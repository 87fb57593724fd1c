/*
 * Declares one method that passes a user profile to the Raygun logger.
 */
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services.Logging.Raygun
{
    public interface IRaygunLogger
    {
        void SetLoggerUserInfo(UserProfile userProfile);
    }
}
