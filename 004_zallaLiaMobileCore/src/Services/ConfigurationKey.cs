/*
 * Keys for stored configuration values; DeviceToken is the only key, with value 0.
 */
namespace zallaLia.Mobile.Core.Services
{
    public enum ConfigurationKey
    {
        DeviceToken
    }
}
