/*
 * Declares a factory with one method returning an IThrottle.
 */
namespace zallaLia.Mobile.Core.Throttling
{
    public interface IThrottleFactory
    {
        IThrottle GetThrottle();
    }
}
