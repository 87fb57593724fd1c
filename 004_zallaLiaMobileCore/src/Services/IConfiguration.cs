/*
 * Reads and writes string configuration values by ConfigurationKey.
 */
namespace zallaLia.Mobile.Core.Services
{
    public interface IConfiguration
    {
        string GetValue(ConfigurationKey key);
        void SetValue(ConfigurationKey key, string value);
    }
}
