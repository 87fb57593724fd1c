/*
 * Raygun logger whose only member, the user-info setter, has an empty body.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Json;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services.Logging.Raygun
{
    public class RaygunLogger : IRaygunLogger
    {
        public void SetLoggerUserInfo(UserProfile userProfile)
        {
        }
    }
}
