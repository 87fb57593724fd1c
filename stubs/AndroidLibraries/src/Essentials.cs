// Stand-in for Xamarin.Essentials' MainThread: actions run through the host's UI dispatcher (Android.App.Application.UiThreadHook), or on the calling thread when there is none.
using System;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Application.UiThreadHook != null) Application.UiThreadHook(action);
            else action();
        }

        /// <summary>Completes when the action has run (or failed) on the main thread.</summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
