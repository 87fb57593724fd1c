/*
 * Hands out a new Throttle that fires once every 51 calls.
 */
namespace zallaLia.Mobile.Core.Throttling
{
	public class ThrottleFactory : IThrottleFactory
	{
		public IThrottle GetThrottle(){
			return new Throttle (50);
		}
	}
}
