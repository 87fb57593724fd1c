namespace zallaLia.Mobile.Core.Services.Logging
{
    /// <summary>
    /// A logger that writes on the device itself (console or file).
    /// </summary>
    public interface IDeviceLogger : IBaseDeviceLogger, IBaseAppLogger
    {
    }

    public interface IConsoleDeviceLogger : IDeviceLogger
    {
    }

    public interface IFileDeviceLogger : IDeviceLogger
    {
    }

    /// <summary>
    /// A logger that reports to a remote service.
    /// </summary>
    public interface ICloudLogger : IBaseAppLogger
    {
    }
}
