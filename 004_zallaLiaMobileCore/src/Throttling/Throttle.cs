/*
 * Calls the action on the first call and then once every numberToSkip + 1 calls; with 50, calls 1,
 * 52 and 103 fire.
 */
using System;

namespace zallaLia.Mobile.Core.Throttling
{
    public class Throttle : IThrottle
	{
		readonly int _numberToSkip;
		int _progressCounter;
		const int FireProgressPoint = 0; 

		public Throttle (int numberToSkip)
		{
			_numberToSkip = numberToSkip;
		}

		public void InvokeActionIfAtTriggerPoint (Action actionToCallIfAtTrigger)
		{
			if (_progressCounter == FireProgressPoint) {
				_progressCounter++;
				actionToCallIfAtTrigger.Invoke();
			} else if (_progressCounter >= _numberToSkip) {
				_progressCounter = FireProgressPoint;
			} else {
				_progressCounter++;
			}
		}
	}
}
