/*
 * Declares a throttle that takes an action to call when it is at its trigger point.
 */
using System;

namespace zallaLia.Mobile.Core.Throttling
{
    public interface IThrottle
    {
        void InvokeActionIfAtTriggerPoint(Action actionToCallIfAtTrigger);
    }
}
