/*
 * Activity shown while a cache is built. It shows the view model's loading message, disables the
 * idle timer and runs the view model's load work on a background task. Lifecycle events are
 * forwarded to the view model, and pausing turns the idle timer back on.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Util;

using Cirrious.CrossCore;

using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.DeviceInteraction;
using zallaLia.Mobile.Core.ViewModels;

using System.Threading.Tasks;

namespace zallaLia.Mobile.Android.Views
{
    [Activity(
        Label = "Cache Construction",
        NoHistory = true,
        ConfigurationChanges = ConfigChanges.Orientation
    )]
    public class CacheConstructionView : BaseMvxActivity
    {
        IIdleTimer _idleTimer;

        public new CacheConstructionViewModel ViewModel => (CacheConstructionViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();

            base.OnViewModelSet();

            _idleTimer = Mvx.Resolve<IIdleTimer>();
            // Stays disabled for the whole construction so the idle timer does not fire during
            // long work; OnPause enables it again.
            _idleTimer.Disable();

            SetContentView(Resource.Layout.CacheConstructionView);

            var txtLoadingMsg = FindViewById<TextView>(Resource.Id.txtLoadingMessage);

            txtLoadingMsg.Text = ViewModel.LoadingMsg;

            // OnViewLoaded runs on a thread-pool task, so the UI thread is not blocked while the
            // work runs.
            Task.Factory.StartNew(ThreadSafeWorker);
        }

        protected override void OnResume()
        {
            base.OnResume();
            
            ViewModel?.OnViewDidAppear();
        }

        private readonly object locka = new object();
        void ThreadSafeWorker()
        {
            // The lock serializes workers. A second task started by another view-model set waits
            // here instead of running OnViewLoaded at the same time.
            lock (locka)
            {
                var vm = ViewModel;

                if (vm == null)
                {
                    return;
                }

                vm.OnViewLoaded();
            }            
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void OnPause()
        {
            base.OnPause();

            ViewModel?.OnViewDidDisappear();

            _idleTimer.Enable();
        }

        /// <summary>
        /// Empty override that ignores Back, so the user cannot leave this screen that way.
        /// </summary>
        public override void OnBackPressed()
        {
            
        }
    }
}
