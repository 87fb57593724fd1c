/*
 * Shows the plan picker for a form-field workflow and closes itself once that workflow is no
 * longer the one it was opened for. The constructor captures the form field ID from the session's
 * workflow information. OnResumeFragments compares it with the current value on every return and
 * closes the view model if the information is gone or names another field. The options menu offers
 * a skip entry that starts without a plan; any other item ends the workflow for its parent before
 * closing.
 */
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Cirrious.CrossCore;

namespace zallaLia.Mobile.Android.Views.Project.Form
{
    [Activity]
    public class FormFieldWorkflowPlansFragmentActivity : BaseMvxFragmentActivity
    {
        /// <summary>
        /// Menu item ID for the skip entry; any other ID reaching OnMenuItemSelected is treated as
        /// leaving the picker.
        /// </summary>
        private const int SkipPlanSelectionId = 1;

        private readonly ISessionContext _sessionContext;
        private readonly int _formFieldProgressID;

        public new FormFieldWorkflowPlansViewModel ViewModel => (FormFieldWorkflowPlansViewModel)DataContext;

        public FormFieldWorkflowPlansFragmentActivity()
        {
            // Runs at construction, so the session must already hold workflow information; the
            // captured ID is the reference that OnResumeFragments checks against.
            _sessionContext = Mvx.Resolve<ISessionContext>();
            _formFieldProgressID = _sessionContext.FormFieldWorkflowInformation.FormFieldID;
        }

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();

            this.SetContentView(Resource.Layout.PlanGroupsFragment);

            Title = "Plan Selector";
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

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var result = base.OnCreateOptionsMenu(menu);

            menu.Add(0, SkipPlanSelectionId, 0, "Skip Plan Selection");

            return result;
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == SkipPlanSelectionId)
            {
                ViewModel.StartWithoutPlan.Execute(null);
            }
            else
            {
                FormFieldWorkflowInformation info = _sessionContext.FormFieldWorkflowInformation;
                if (info != null)
                {
                    _sessionContext.SetFormFieldWorkflowEnded(info.ParentIdentifier);
                }

                ViewModel.Close();
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();

            if (_sessionContext.FormFieldWorkflowInformation == null)
            {
                ViewModel.Close();
            }
            else if (_formFieldProgressID != _sessionContext.FormFieldWorkflowInformation.FormFieldID)
            {
                ViewModel.Close();
            }
        }
    }
}
