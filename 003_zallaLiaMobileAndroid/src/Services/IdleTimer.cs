using Android.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using zallaLia.Mobile.Core.DeviceInteraction;

namespace zallaLia.Mobile.Android.Services
{
    /// <summary>
    /// Disabling the idle timer keeps the screen on through the current activity's window, so a
    /// long sync or cache build is not cut short by the device sleeping.
    /// </summary>
    public class IdleTimer : IIdleTimer
    {
        public void Enable()
        {
            SetKeepScreenOn(false);
        }

        public void Disable()
        {
            SetKeepScreenOn(true);
        }

        private static void SetKeepScreenOn(bool keepScreenOn)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity == null)
            {
                return;
            }

            // Window flags may only be changed on the UI thread; callers include sync workers.
            activity.RunOnUiThread(() =>
            {
                if (keepScreenOn)
                {
                    activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }
            });
        }
    }
}
