/*
 * Shows a choice screen as an activity that loads the ChoiceFragment layout once its view model is
 * set, puts the view model's title into a custom action bar header, and passes resume and pause on
 * to the view model's appear and disappear hooks. Selecting any options menu item closes the view
 * model before the default handling runs.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.UI;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using zallaLia.Mobile.Android;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using zallaLia.Mobile.Android.Services;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Forms;
using Android.Provider;
using Android.Graphics;
using Android.Media;
using Java.IO;
using Java.Lang;
using Android.Text;
using Android.Util;
using System.Timers;
using Android.Accounts;

namespace zallaLia.Mobile.Android.Views.Project.Form
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack, so once the user leaves it they cannot
    /// return to it with Back.
    /// </summary>
    [Activity(NoHistory = true)]
    public class ChoiceFragmentActivity : BaseMvxFragmentActivity
    {
        public new ChoiceViewModel ViewModel
        {
            get { return (ChoiceViewModel) base.ViewModel; }
        }

		protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();
			SetContentView(Resource.Layout.ChoiceFragment);
        }

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Runs for every item, not only a back or close item, so any menu selection ends the
			// screen.
			ViewModel.Close();

			return base.OnOptionsItemSelected(item);
		}


		/// <summary>
		/// method to set the title of the activity
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			this.ActionBar.SetDisplayShowCustomEnabled(true);
			this.ActionBar.SetCustomView(Resource.Layout.HeaderLayout);

			// Must follow SetCustomView, because title_view is looked up after the header layout
			// has been placed in the action bar.
			base.FindViewById<TextView>(Resource.Id.title_view).Text = ViewModel.Title;
		}

		protected override void OnResume()
		{
			base.OnResume();
			ViewModel?.OnViewDidAppear();
		}

		protected override void OnPause()
		{
			base.OnPause();
			ViewModel?.OnViewDidDisappear();
		}
	}
}
