/*
 * Shows the full-screen record list layout, bound to a PlanRecordListViewModel, inside a plain
 * alert dialog.
 */
using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using zallaLia.Mobile.Android.ViewModels;
using Fragment = Cirrious.MvvmCross.Droid.Fragging.Fragments.MvxDialogFragment;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    class RecordListDialogFragment : Fragment
    {
        public new PlanRecordListViewModel ViewModel
        {
            get => (PlanRecordListViewModel)DataContext;
        }

        public override Dialog OnCreateDialog(Bundle savedState)
        {
            // The binding context must exist before BindingInflate, so that the layout's bindings
            // resolve against the fragment's view model.
            base.EnsureBindingContextSet(savedState);
            var view = this.BindingInflate(Resource.Layout.full_screen_record_list, null);
            var builder = new AlertDialog.Builder(Activity);
            builder.SetView(view);

            return builder.Create();
        }
    }
}
