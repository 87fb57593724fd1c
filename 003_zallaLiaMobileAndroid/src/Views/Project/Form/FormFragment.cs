/*
 * Supplies the form screen as a fragment whose view is inflated with MvvmCross bindings and whose
 * instance survives configuration changes.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Java.Util;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Android.Views.Project.Form
{
	public class FormFragment : MvxFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			RetainInstance = true;

			base.OnCreateView(inflater, container, savedInstanceState);

			// The base result is discarded; the bound view is inflated without a parent and
			// returned for the host to attach.
			return this.BindingInflate(Resource.Layout.FormFragment, null);
		}
	}
}
