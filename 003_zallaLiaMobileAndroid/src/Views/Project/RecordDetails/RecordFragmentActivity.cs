/*
 * Shows one record's details and attachments in one of two ways: as two tabs over a paging view,
 * or, when ScreenUtilities reports a landscape tablet or attachments are disabled, as fragments
 * found in the layout and handed the same view model. The options menu is rebuilt from the
 * record's state each time. Unsynced files, workflow continuation, pin-to-plan, rollback and
 * linked records each add an item whose action is stored in a dictionary keyed by that item.
 * OnMenuItemSelected looks the item up there and closes the view model for anything unknown.
 * Picture, video and document actions are delegated to a MediaHandler, which also receives
 * activity results.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Android.Services.Adapters;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using Cirrious.CrossCore;
using Java.Interop;

namespace zallaLia.Mobile.Android.Views.Project.RecordDetails
{
    [Activity(NoHistory = false)]
    public class RecordFragmentActivity 
        : BaseMvxFragmentActivity, ActionBar.ITabListener
    {
        public new DetailedRecordViewModel ViewModel => (DetailedRecordViewModel)DataContext;

        private DetailsTabsPagerAdapter _adapter;
        private NestingViewPager _pager;
        private MediaHandler _mediaHandler;
        /// <summary>
        /// Maps each menu item added in OnCreateOptionsMenu to the action it runs; RunClickedAction
        /// falls back to closing the view model for items that are not in it.
        /// </summary>
        private readonly Dictionary<IMenuItem, System.Action> _menuItems = new Dictionary<IMenuItem, System.Action>();

        private readonly string[] _tabNames =
        {
            "DETAILS", "ATTACHMENTS"
        };

        /// <summary>
        /// First menu handed to OnCreateOptionsMenu, kept so that OnResume can rebuild it in place.
        /// </summary>
        private IMenu _menu;
        private RecordDetailsFragment _recordDetails;
        private RecordAttachmentsFragment _recordAttachments;
        /// <summary>
        /// Guards the attachment-refresh Updated handler so it is subscribed at most once, however
        /// often the menu is rebuilt.
        /// </summary>
        private bool _updatedHandlerAttached;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewModel?.OnViewDidLoad();

            // An ObjectID of 0 is reported in a dialog whose OK button does nothing; the setup
            // below still runs with this view model.
            if (ViewModel.ObjectID == 0) {
                var builder = new DialogBuilder(this);
                builder.SetTitle("Error");
                builder.SetMessage("Error navigating to the Detailed Record. Please report this to support.");
                builder.SetPositiveButton("OK", (sender, args) => { });
                builder.Create().Show();
            }

            // The layout chosen here must contain the views looked up below: the pager for the
            // tabbed case, and the fragment IDs for the other case.
            if (ViewModel.DisableAttachments)
                SetContentView(Resource.Layout.RecordDetailsPageFragment);
            else
                SetContentView(Resource.Layout.RecordDetailsPage);
            ActionBar.SetHomeButtonEnabled(true);

            // Tabs and a pager are used only off landscape tablets with attachments enabled; the
            // pager's adapter supplies the pages, so no attachments fragment is held directly.
            if (!ScreenUtilities.IsTabletDeviceAndLandscape(this) && !ViewModel.DisableAttachments)
            {
                ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;

                _recordAttachments = null;

                _pager = FindViewById<NestingViewPager>(Resource.Id.pager);
                
                _adapter = new DetailsTabsPagerAdapter(SupportFragmentManager, this);
                _pager.Adapter = _adapter;
                
                // Tab positions 0 and 1 follow the order of _tabNames and double as pager
                // positions in both directions: PageSelected selects the tab, and OnTabSelected
                // sets the page.
                foreach (var tabName in _tabNames)
                    ActionBar.AddTab(ActionBar.NewTab().SetText(tabName).SetTabListener(this));

                _pager.PageSelected += (sender, args) => ActionBar.SetSelectedNavigationItem(args.Position);
            }
            else
            {
                _recordDetails = (RecordDetailsFragment)SupportFragmentManager.FindFragmentById(Resource.Id.record_details_page);
                // The fragments come from the layout, so this activity's view model is assigned to
                // them directly.
                _recordDetails.ViewModel = ViewModel;

                if (!ViewModel.DisableAttachments)
                {
                    _recordAttachments = (RecordAttachmentsFragment)SupportFragmentManager.FindFragmentById(Resource.Id.record_details_attachments_page);
                    _recordAttachments.ViewModel = ViewModel;
                }
            }

            ActionBar.Title = ViewModel.RecordDefinitionName + ": " + ViewModel.RecordDisplayID;

            _mediaHandler = new MediaHandler(this, ViewModel);

            // Rebuilds the menu after an action changed the record (rollback, removed files).
            ViewModel.Updated += (sender, args) => InvalidateOptionsMenu();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            SupportFragmentManager.Fragments.Clear();
            base.OnSaveInstanceState(outState);
        }

        protected override void OnPause()
        {
            base.OnPause();

            ViewModel?.OnViewDidDisappear();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            //Global menu that will exist regardless of what tab or record page we are viewing. Needed onResume.
            if (_menu == null)
                _menu = menu;

            //Clear out old menu items and action bar items -> https://stackoverflow.com/a/7578621
            menu.Clear();

            // A video or image still marked RequireUpload enables the remove option; with none,
            // neither this item nor the attachment-refresh handler is added.
            if (ViewModel.Videos.Any(x => x.RequireUpload) || ViewModel.Images.Any(x => x.RequireUpload))
            {
                IMenuItem trashButton = menu.Add("Remove Unsynced Files");
                trashButton.SetShowAsAction(ShowAsAction.Never);

                // The Updated handler is attached once, on the first rebuild while unsynced files
                // exist.
                if (!_updatedHandlerAttached)
                {
                    _updatedHandlerAttached = true;
                    // When the record changes after an action, the attachments adapter and pagers
                    // are refreshed before the view model rebinds, the same sequence that OnResume
                    // runs.
                    ViewModel.Updated += (sender, args) =>
                    {
                        //This magically causes binding in the RecordAttachmentList View to refresh i guess
                        _adapter?.Refresh();

                        if (_recordAttachments != null && !ViewModel.DisableAttachments)
                            _recordAttachments.CreatePagers();

                        //Updates the binding on the ViewModel
                        ViewModel.UpdateAfterAction();
                    };
                }

                this._menuItems.Add(trashButton, () => ViewModel.DisplayDeleteFilesConfirmation.Execute(null));
            }

            // Continue Workflow needs a record in the Normal sync state and a workflow that can
            // continue.
            if (ViewModel.SyncState == RecordSyncState.Normal && ViewModel.CanContinueWorkflow)
            {
                var actionItem = menu.Add("Continue Workflow");
                actionItem.SetShowAsAction(ShowAsAction.Never);
                this._menuItems.Add(actionItem, () =>
                {
                    FragmentManager.PopBackStack();
                    ViewModel.ContinueWorkflow.Execute(null);
                });
            }

            // Add Pin to Plan appears only for a Normal, continuable record with no plan links;
            // null PlanLinks counts as none because the comparison with true then fails.
            if (!(ViewModel?.PlanLinks?.Any() == true) && ViewModel.SyncState == RecordSyncState.Normal && ViewModel.CanContinueWorkflow)
            {
                var workflowService = Mvx.Resolve<IWorkflowService>();

                if (workflowService != null)
                {
                    // Both a pin workflow for this record's definition and a plan-applicable workflow
                    // must exist, or the pin option is not shown.
                    var pinWorkflow = workflowService.GetAvailableWorkflows(false)
                        .FirstOrDefault(x => x.RecordDefinitionID == ViewModel.GetRecord().RecordDefinitionID);
                    var planWorkflow = workflowService.GetAvailableWorkflows(true).FirstOrDefault(x => x.PlanApplicable);

                    if (pinWorkflow != null && planWorkflow != null)
                    {
                        IMenuItem actionItem = menu.Add("Add Pin to Plan");
                        actionItem.SetShowAsAction(ShowAsAction.Never);
                        this._menuItems.Add(actionItem, () =>
                        {
                            FragmentManager.PopBackStack();
                            ViewModel.AddPinToPlan.Execute(null);
                        });
                    }
                }
            }

            // Cannot appear together with the Normal-state items above, since SyncState holds a
            // single value.
            if (ViewModel.SyncState == RecordSyncState.PendingChanges)
            {
                IMenuItem rollbackButton = menu.Add("Rollback Changes");
                rollbackButton.SetShowAsAction(ShowAsAction.Never);
                this._menuItems.Add(rollbackButton, () => ViewModel.DisplayRollbackConfirmation.Execute(null));
            }


            // The linked records item is inflated from a menu resource with a custom action view
            // showing the count; its title also carries the count for when it is shown as text in
            // the overflow menu.
            if (ViewModel.HasLinkedRecords)
            {
                MenuInflater.Inflate(Resource.Menu.RecordLinkedItemsAction, menu);
                RelativeLayout linkedItemsRelativeLayout = (RelativeLayout)menu.FindItem(Resource.Id.LinkedRecordsMenuButton).ActionView;
                linkedItemsRelativeLayout.FindViewById<TextView>(Resource.Id.linkedRecordsTextActionView).SetText(ViewModel.NumberOfLinkedRecords.ToString(), TextView.BufferType.Normal);

                IMenuItem linkedItemsButton = menu.FindItem(Resource.Id.LinkedRecordsMenuButton);
                linkedItemsButton.SetTitle($"Linked Records ({ViewModel.NumberOfLinkedRecords})");
                linkedItemsButton.SetShowAsAction(ShowAsAction.IfRoom);

                Button btnMenuLayout = linkedItemsRelativeLayout.FindViewById<Button>(Resource.Id.linkedRecordsOverlayActionView);

                // Taps on a custom action view's logo and overlay button do not raise
                // OnMenuItemSelected, so both run the item's dictionary action directly.
                linkedItemsRelativeLayout.FindViewById<ImageView>(Resource.Id.itemLogo).Click += (sender, args) =>
                {
                    this.RunClickedAction(linkedItemsButton);
                };

                btnMenuLayout.Click += (sender, args) =>
                {
                    this.RunClickedAction(linkedItemsButton);
                };

                this._menuItems.Add(linkedItemsButton, () => {
                    ViewModel.ShowLinkedItemsCommand.Execute(null);
                });
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            this.RunClickedAction(item);
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Always returns true. Example: the linked records item runs ShowLinkedItemsCommand, while
        /// the home button, never added to the dictionary, closes the view model.
        /// </summary>
        bool RunClickedAction(IMenuItem item)
        {
            if (this._menuItems.ContainsKey(item))
            {
                this._menuItems[item]();
                return true;
            }

            ViewModel.Close();
            return true;
        }

        protected override void OnResume()
        {
            base.OnResume();

            ViewModel?.OnViewDidAppear();

            //Updates the binding on the ViewModel
            ViewModel.UpdateAfterAction();

            //This magically causes binding in the RecordAttachmentList View to refresh i guess
            _adapter?.Refresh();

            if (_recordAttachments != null && !ViewModel.DisableAttachments)
                _recordAttachments.CreatePagers();

            //Refresh Action/Options Menu
            if (_menu != null)
            {
                this.OnCreateOptionsMenu(_menu);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwarded after the base handling, whatever the request code.
            _mediaHandler.OnActivity(requestCode, resultCode, data);
        }

        #region Page Layout Actions

        /// <summary>
        /// Exported so that menu resources can reach these by name; each delegates to MediaHandler
        /// and returns its result.
        /// </summary>
        [Export]
        public bool TakeAPicture(IMenuItem item)
        {
            return _mediaHandler.TakeAPicture(item);
        }

        [Export]
        public bool TakeAVideo(IMenuItem item)
        {
            return _mediaHandler.TakeAVideo(item);
        }

        [Export]
        public bool AddAPicture(IMenuItem item)
        {
            return _mediaHandler.AddAPicture(item);
        }

        [Export]
        public bool AddAVideo(IMenuItem item)
        {
            return _mediaHandler.AddAVideo(item);
        }

        [Export]
        public bool AddDocument(IMenuItem item)
        {
            return _mediaHandler.AddDocument(item);
        }

        #endregion

        #region Button Pops

        /// <summary>
        /// Each popup is anchored to the tapped view and shows one attachment menu resource.
        /// </summary>
        [Export]
        public void ShowAddVideoPopup(View v)
        {
            var popup = new PopupMenu(this, v);
            popup.Inflate(Resource.Menu.RecordAttachmentVideoMenu);
            
            popup.Show();
        }

        [Export]
        public void ShowAddPhotoPopup(View v)
        {
            var popup = new PopupMenu(this, v);
            popup.Inflate(Resource.Menu.RecordAttachmentPhotoMenu);

            popup.Show();
        }

        [Export]
        public void ShowAddDocumentPopup(View v)
        {
            var popup = new PopupMenu(this, v);
            popup.Inflate(Resource.Menu.RecordAttachmentDocumentsMenu);

            popup.Show();
        }

        #endregion

        #region Tab Clicked from Action Menu in Action Bar

        public void OnTabReselected(ActionBar.Tab tab, FragmentTransaction ft)
        {
        }

        /// <summary>
        /// A tab click moves the pager with smooth scrolling; the pager's PageSelected handler then
        /// keeps the tab in step.
        /// </summary>
        public void OnTabSelected(ActionBar.Tab tab, FragmentTransaction ft)
        {
            _pager.SetCurrentItem(tab.Position, true);
        }

        public void OnTabUnselected(ActionBar.Tab tab, FragmentTransaction ft)
        {
        }

        #endregion

    }
}
