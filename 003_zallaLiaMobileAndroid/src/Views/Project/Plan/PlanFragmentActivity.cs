/*
 * Hosts the plan drawing surface, a PlanSurfaceView built once the view model is set, and drives
 * it from the options menu. The toggle items flip the view model's pin or hotspot visibility and
 * ask the surface to redraw. The filter item opens a dialog whose callback reloads pins and hands
 * the surface the IDs still visible. If a form-field workflow was in progress when the activity
 * was constructed, each OnResumeFragments checks that it still is, for the same field, and closes
 * the view model otherwise.
 */
using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Plans;
using Android.Content.PM;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.CrossCore;
using System.Linq;
using Java.Interop;

namespace zallaLia.Mobile.Android.Views.Project.Plan
{
    /// <summary>
    /// Orientation and screen-size changes are declared as handled here, so Android does not
    /// recreate the activity, and with it the surface view, on rotation.
    /// </summary>
    [Activity(
        HardwareAccelerated = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class PlanFragmentActivity : BaseMvxFragmentActivity
    {
        public new PlanViewModel ViewModel => (PlanViewModel)base.ViewModel;

        private PlanSurfaceView _glView;

        private readonly ISessionContext _sessionContext;
        /// <summary>
        /// Null when no workflow was running at construction, which turns off the close checks in
        /// OnResumeFragments; CloseViewModel sets it back to null.
        /// </summary>
        private int? _formFieldInProgressID;

        const int FilterButtonId = 0;
        const int TogglePinsId = 1;
        const int ToggleHotspotsId = 2;

        public PlanFragmentActivity()
        {
            _sessionContext = Mvx.Resolve<ISessionContext>();
            if (_sessionContext.FormFieldWorkflowInformation != null)
                _formFieldInProgressID = _sessionContext.FormFieldWorkflowInformation.FormFieldID;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var result = base.OnCreateOptionsMenu(menu);

            menu.Add(0, FilterButtonId, 0, "Filter").SetIcon(Resource.Drawable.Filter_Light).SetShowAsAction(ShowAsAction.IfRoom);
            menu.Add(0, TogglePinsId, 0, "Toggle Pins");
            menu.Add(0, ToggleHotspotsId, 0, "Toggle Hotspots");

            return result;
        }

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();

            // The surface is given the view model and the fragment manager, and is kept in a field
            // because the menu actions and OptionSelected call into it.
            _glView = new PlanSurfaceView(this, ViewModel, SupportFragmentManager);

            SetContentView(_glView);
            ActionBar.Title = ViewModel.Name;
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

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == FilterButtonId)
            {
                this.FilterPins();
            }
            else if (item.ItemId == TogglePinsId)
            {
                this.TogglePins();
            }
            else if (item.ItemId == ToggleHotspotsId)
            {
                this.ToggleHotspots();
            }
            else
            {
                ViewModel.Close();
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void TogglePins()
        {
            ViewModel.PinsVisible = !ViewModel.PinsVisible;

            _glView.RequestRender();
        }

        private void ToggleHotspots()
        {
            ViewModel.HotspotsVisible = !ViewModel.HotspotsVisible;

            _glView.RequestRender();
        }

        private void FilterPins()
        {
            var dialog = new FilterDialog(this, ViewModel.FilterViewModel, () => {

                ViewModel.ReloadPins.Execute(null);

                // Deferred LINQ query: the Visible filter runs when UpdateVisiblePins enumerates
                // it, which is after ReloadPins has executed.
                var visiblePins = ViewModel.Pins.Where(pin => pin.Visible).Select(pin => pin.PinID);
                _glView.UpdateVisiblePins(visiblePins);

            });
            dialog.Show();
        }

        /// <summary>
        /// Exported so a layout's onClick attribute can reach it by name; the clicked view's ID is
        /// passed to the surface as the chosen option.
        /// </summary>
        [Export]
        public void OptionSelected(View view)
        {
            _glView.OnRecordClick(view.Id);
        }

        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();

            if (_formFieldInProgressID != null)
            {
                if (_sessionContext.FormFieldWorkflowInformation == null)
                {
                    CloseViewModel();
                }
                else if (_formFieldInProgressID != _sessionContext.FormFieldWorkflowInformation.FormFieldID)
                {
                    CloseViewModel();
                }
            }
        }

        private void CloseViewModel()
        {
            // Cleared before closing, so a later OnResumeFragments that runs while the close is
            // pending does not close again.
            _formFieldInProgressID = null;
            ViewModel.Close();
        }
    }
}
