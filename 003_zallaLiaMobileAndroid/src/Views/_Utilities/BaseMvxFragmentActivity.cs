/*
 * Fragment-capable MvvmCross activity base that gives its subclasses the shared BaseActivitiy
 * behaviour: it creates the helper in OnCreate and forwards OnDestroy, OnResume and OnPause to it
 * after each base call.
 */
using Android.App;
using Android.OS;
using Cirrious.MvvmCross.Droid.Fragging;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    [Activity]
    public class BaseMvxFragmentActivity : MvxFragmentActivity
    {
        private BaseActivitiy _baseActivitiy;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Created after base.OnCreate, since the helper's constructor reads the action bar and
            // window manager.
            _baseActivitiy = new BaseActivitiy(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _baseActivitiy.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _baseActivitiy.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _baseActivitiy.OnPause();
        }
    }
}
