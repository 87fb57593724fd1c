using zallaLia.Mobile.Core.Services.Logging;

namespace zallaLia.Mobile.Android.Services.Logging
{
    /// <summary>
    /// The Android file logger, registered under its own name beside the core's IFileDeviceLogger.
    /// </summary>
    public interface IDroidFileDeviceLogger : IFileDeviceLogger
    {
    }
}
