/*
 * Contract for checking the installed app version against the latest one, and for opening the
 * app's store listing.
 */
using System.Threading.Tasks;

namespace zallaLia.Mobile.Android.Services
{
    public interface ILatestVersion
    {

        string CountryCode { get; set; }

        string InstalledVersionNumber { get; }

        Task<bool> IsUsingLatestVersion();

        Task<string> GetLatestVersionNumber();

        Task OpenAppInStore();
    }
}
