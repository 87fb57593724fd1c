using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Android.Views.Project.Plan;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Calendars;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Views.Project
{
    /// <summary>
    /// The project home: the side menu of ProjectViewModel and, beside it, the section chosen
    /// there. Dashboards, plan groups, calendars and the QR scanner are fragments shown here with
    /// the section view models ProjectViewModel made; the other sections open their own screens.
    /// </summary>
    [Activity(Label = "Project", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ProjectFragmentActivity : BaseMvxFragmentActivity, IFragmentHost
    {
        private static readonly Type[] FragmentViewModels =
        {
            typeof(DashboardViewModel), typeof(PlanGroupViewModel), typeof(CalendarViewModel), typeof(QrScanViewModel)
        };

        public new ProjectViewModel ViewModel
        {
            get { return (ProjectViewModel)DataContext; }
        }

        /// <summary>
        /// The section fragment on show; it is set before the fragment makes its view.
        /// </summary>
        public MvxFragment CurrentFragment { get; private set; }

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();

            if (!ViewModel.MenuItems.Any())
            {
                AddMenuItems();
            }
            this.SetContentView(Resource.Layout.ProjectView);
            Analytics.GetGasInstance().Initialize(this);
            this.ActionBar.Title = ViewModel.ProjectName;

            // The presenter hands requests for the fragment sections to this activity.
            var presenter = Mvx.Resolve<ICustomPresenter>();
            foreach (var viewModelType in FragmentViewModels)
            {
                presenter.Register(viewModelType, this);
            }
            ViewModel.DisplayChange.Requested += OnDisplayChange;

            Show(MvxViewModelRequest.GetDefaultRequest(typeof(DashboardViewModel)));
        }

        private void AddMenuItems()
        {
            var sections = new[]
            {
                Tuple.Create(ProjectSideBarSections.Dashboards, "Dashboards"),
                Tuple.Create(ProjectSideBarSections.Records, "Records"),
                Tuple.Create(ProjectSideBarSections.ProgressSchedules, "Progress Schedules"),
                Tuple.Create(ProjectSideBarSections.Plans, "Plans"),
                Tuple.Create(ProjectSideBarSections.Calendars, "Calendars"),
                Tuple.Create(ProjectSideBarSections.QrCode, "QR Code"),
                Tuple.Create(ProjectSideBarSections.ProjectResync, "Project Resync"),
                Tuple.Create(ProjectSideBarSections.SwitchUser, "Switch User"),
                Tuple.Create(ProjectSideBarSections.ProjectList, "Project List")
            };
            foreach (var section in sections)
            {
                ViewModel.MenuItems.Add(new MenuSelectorViewModel { ProjectSideBarSections = section.Item1, Title = section.Item2 });
            }
        }

        /// <summary>
        /// Shows a fragment section in the content area; false for any other view model, which
        /// the presenter then opens as its own screen.
        /// </summary>
        public bool Show(MvxViewModelRequest request)
        {
            MvxFragment fragment;
            IMvxViewModel sectionViewModel;
            if (request.ViewModelType == typeof(DashboardViewModel))
            {
                fragment = new DashboardFragment();
                sectionViewModel = ViewModel.DashboardViewModel;
            }
            else if (request.ViewModelType == typeof(PlanGroupViewModel))
            {
                fragment = new PlanGroupFragmentActivity();
                sectionViewModel = ViewModel.PlanGroupViewModel;
            }
            else if (request.ViewModelType == typeof(CalendarViewModel))
            {
                fragment = new CalendarFragment();
                sectionViewModel = ViewModel.CalendarViewModel;
            }
            else if (request.ViewModelType == typeof(QrScanViewModel))
            {
                fragment = new QrCodeScanerFragment();
                sectionViewModel = ViewModel.QrScanViewModel;
            }
            else
            {
                return false;
            }

            fragment.ViewModel = sectionViewModel;
            CurrentFragment = fragment;
            var section = MenuSelectorViewModel.GetSectionForViewModelType(request.ViewModelType);
            foreach (var item in ViewModel.MenuItems)
            {
                item.Selected = item.ProjectSideBarSections == section;
            }

            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.projectContent, fragment).Commit();
            Analytics.GetGasInstance().Track_App_Page(fragment.GetType().Name);
            return true;
        }

        /// <summary>
        /// The view model asks for a page, e.g. the record list after a dashboard widget chose a
        /// filter; the list and plan pages show the instances ProjectViewModel holds.
        /// </summary>
        private void OnDisplayChange(object sender, MvxValueEventArgs<ProjectPageTabs> args)
        {
            switch (args.Value)
            {
                case ProjectPageTabs.Dashboard:
                    Show(MvxViewModelRequest.GetDefaultRequest(typeof(DashboardViewModel)));
                    break;
                case ProjectPageTabs.RecordList:
                    Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelInstanceRequest(ViewModel.RecordListViewModel));
                    break;
                case ProjectPageTabs.PlanList:
                    Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelInstanceRequest(ViewModel.PlanListViewModel));
                    break;
            }
        }

        private readonly Dictionary<IMenuItem, Action> _menuItems = new Dictionary<IMenuItem, Action>();

        /// <summary>
        /// Sync shows the project's own sync view model, the one that follows the uploads;
        /// Download Attachments lists the files not on the device yet.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            _menuItems.Add(menu.Add("Sync"), () => Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelInstanceRequest(ViewModel.SyncViewModel)));
            _menuItems.Add(menu.Add("Download Attachments"), () => ViewModel.ShowAttachmentSyncView.Execute(null));
            _menuItems.Add(menu.Add("New Record"), () => ViewModel.NewRecordCommand.Execute(null));
            _menuItems.Add(menu.Add("Service Menu"), () => Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(MvxViewModelRequest.GetDefaultRequest(typeof(ServiceMenuViewModel))));
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (_menuItems.TryGetValue(item, out var action))
            {
                action();
                return true;
            }
            return base.OnMenuItemSelected(featureId, item);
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

        /// <summary>
        /// Leaving the project closes its view model, which waits for a running attachment
        /// download to stop before the screen goes.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.Close();
        }

        protected override void OnDestroy()
        {
            ViewModel.DisplayChange.Requested -= OnDisplayChange;
            base.OnDestroy();
        }
    }
}
