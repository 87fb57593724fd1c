/*
 * Runs the initial data sync screen. When the view model is attached, it loads the layout and
 * registers SynchronousThreadQueue as the IThreadQueue implementation. It then mirrors the view
 * model's property changes into a progress bar and a notice label. When the view model raises
 * SyncFinished, BackgroundThreadQueue is registered instead, so IThreadQueue resolutions from then
 * on get the background implementation. OnResume and OnPause forward to the view model's appear
 * and disappear hooks, and the back key does nothing.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Droid.Views.Attributes;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.Threading;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views
{
    [Activity(Label = "Sync Data", NoHistory = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class InitialSyncView : BaseMvxActivity
    {
        public new InitialSyncViewModel ViewModel
        {
            get
            {
                return (InitialSyncViewModel) base.ViewModel;
            }
        }

        protected override void OnViewModelSet()
        {
            if (ViewModel != null)
            {
                ViewModel.OnViewDidLoad();
            }

            SetContentView(Resource.Layout.InitialSyncView);
            // Registered before OnViewLoaded at the end of this method, so IThreadQueue
            // resolutions made from here on get the synchronous queue until SyncFinished swaps it.
            Mvx.RegisterType<IThreadQueue, SynchronousThreadQueue>();

            ProgressBar progressBar = FindViewById<ProgressBar>(Resource.Id.simpleProgressBar);
            TextView accuracyLost = FindViewById<TextView>(Resource.Id.accuracyLost);


            // The generic registration method itself is the handler, so every SyncFinished raise
            // registers BackgroundThreadQueue again.
            ViewModel.SyncFinished += Mvx.RegisterType<IThreadQueue, BackgroundThreadQueue>;
            ViewModel.PropertyChanged += (sender, args) =>
                                             {
                                                 if (args.PropertyName == "PercentageComplete")
                                                 {
                                                     // The cast truncates, so 42.9 percent shows as 42.
                                                     progressBar.Progress = (int)ViewModel.PercentageComplete;
                                                 }
                                                 // Matched by exact string against the raised
                                                 // property name; the label only ever receives this
                                                 // one fixed message.
                                                 if (args.PropertyName == "AccuracyLostDetecte")
                                                 {
                                                     accuracyLost.Text = "Whilst synchronizing, additional sync transactions have been found.  Please wait whilst we continue to synchronize";
                                                 }
                                             };

            if (ViewModel != null)
                ViewModel.OnViewLoaded();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (ViewModel != null)
            {
                ViewModel.OnViewDidAppear();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (ViewModel != null)
            {
                ViewModel.OnViewDidDisappear();
            }
        }

        /// <summary>
        /// The empty body means the back key does not leave this screen.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        public override void OnLowMemory()
        {
			base.OnLowMemory();
			GC.Collect();
        }
	}
}
