/*
 * Hosts the workflow selector for one form field and keeps it tied to the session's current form
 * field workflow. The session context is resolved once at construction, and the form field ID in
 * force at that moment is recorded. Each time fragments resume, the screen closes itself if the
 * session no longer holds workflow information or now points at a different form field. Choosing a
 * menu item first marks the session's workflow as ended for its parent identifier, then closes the
 * view model.
 */
using Android.App;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using zallaLia.Mobile.Android;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;

namespace zallaLia.Mobile.Android.Views.Project.Form
{
    using global::Android.Content;
    using global::Android.Graphics;
    using global::Android.OS;
    using global::Android.Views;
    using global::Android.Widget;
    using global::Android.Webkit;

    using Cirrious.CrossCore;

    using zallaLia.Mobile.Android.Services;
    using zallaLia.Mobile.Core;
    using zallaLia.Mobile.Core.Services;
    using zallaLia.Mobile.Core.ViewModels.Forms;
        
    [Activity]
    public class FormFieldWorkflowsFragmentActivity : BaseMvxFragmentActivity
    {
        private readonly ISessionContext _sessionContext;
        /// <summary>
        /// Form field ID captured at construction and compared on every fragment resume to detect
        /// that the session has moved to another field; for example, captured 7 with the session
        /// now at 9 closes the screen.
        /// </summary>
        private int _formFieldProgressID;

        public new FormFieldWorkflowsViewModel ViewModel
        {
            get { return (FormFieldWorkflowsViewModel) DataContext; }
        }

        public FormFieldWorkflowsFragmentActivity()
        {
            _sessionContext = Mvx.Resolve<ISessionContext>();
            _formFieldProgressID = _sessionContext.FormFieldWorkflowInformation.FormFieldID;
        }

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();
            SetContentView(Resource.Layout.BaseFragmentLayout);

            Title = "Workflow Selector";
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
            var workflow = _sessionContext.FormFieldWorkflowInformation;
            // Workflow information may be absent; then the ended flag is skipped, but the screen
            // is still closed.
            if (workflow != null)
                _sessionContext.SetFormFieldWorkflowEnded(workflow.ParentIdentifier);
            ViewModel.Close();
            return base.OnMenuItemSelected(featureId, item);
        }

        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();
            if (_sessionContext.FormFieldWorkflowInformation == null)
            {
                ViewModel.Close();
                return;
            }
            if (_formFieldProgressID != _sessionContext.FormFieldWorkflowInformation.FormFieldID)
            {
                ViewModel.Close();
            }
        }
    }
}
