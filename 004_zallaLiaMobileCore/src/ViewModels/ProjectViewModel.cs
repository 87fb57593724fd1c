/*
 * Backs a project's main screen. On construction it builds the field search store, rebuilds the
 * record cache if it is not loaded, and creates each child tab view model through the MvvmCross
 * IoC container. The dashboard's FilterUpdated event is wired so that a filter chosen there
 * switches the view to the record list tab, through the DisplayChange interaction, and applies
 * that filter to the record list. Sidebar menu selections are routed to navigation by section.
 * Closing first waits for a running attachment synchroniser to stop, and a lock-guarded flag makes
 * the close run at most once even if both close paths fire.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.ViewModels.Calendars;
using zallaLia.Mobile.Core.ViewModels.Workflows;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class ProjectViewModel : ViewModel
    {
        readonly IRecordCache _cache;
        private readonly IAppLoggerService _appLoggerService;

        public ProjectViewModel(ISessionContext session, IRecordCache cache, IFieldsSearchStore fieldsSearchStore, IAppLoggerService appLoggerService)
        {
            _cache = cache;
            // The search store build and the cache check both run before any child view model
            // below is constructed.
            fieldsSearchStore.Build();
            // The rebuild runs only when the cache reports it is not loaded, so reopening with a
            // loaded cache skips it.
            if (!_cache.IsLoaded) _cache.RebuildCache();
            _appLoggerService = appLoggerService;

            // session.CurrentProject must already be set when this view model is built; the name
            // is read once here and not refreshed afterwards.
            ProjectName = session.CurrentProject.Name;
            // Each child is built through the IoC container so that its constructor dependencies
            // are resolved, and each is kept as a property for the view to bind.
            RecordListViewModel = Mvx.IocConstruct<RecordListViewModel>();
            ProgressScheduleListViewModel = Mvx.IocConstruct<ProgressScheduleListViewModel>();
            PlanListViewModel = Mvx.IocConstruct<PlanListViewModel>();
            SyncViewModel = Mvx.IocConstruct<SyncViewModel>();
            NewRecordViewModel = Mvx.IocConstruct<NewRecordViewModel>();
            DashboardViewModel = Mvx.IocConstruct<DashboardViewModel>();
            CalendarViewModel = Mvx.IocConstruct<CalendarViewModel>();
            ProjectList = Mvx.IocConstruct<ProjectListViewModel>();
            QrScanViewModel = Mvx.IocConstruct<QrScanViewModel>();
            WorkflowListViewModel = Mvx.IocConstruct<WorkflowListViewModel>();
            ProjectResyncViewModel = Mvx.IocConstruct<ProjectResyncViewModel>();
            PlanGroupViewModel = Mvx.IocConstruct<PlanGroupViewModel>();

            // The collection starts empty; nothing in this class adds items to it.
            MenuItems = new ObservableCollection<MenuSelectorViewModel>();

            // The tab switch is raised before the filter is applied, so the view is told to show
            // the record list and then the list is refreshed with the dashboard's filter through
            // UpdateFilter.
            DashboardViewModel.FilterUpdated += filter =>
            {
                _display.Raise(ProjectPageTabs.RecordList);
                RecordListViewModel.UpdateFilter(filter);
            };
        }

        /// <summary>
        /// The view subscribes to DisplayChange, and each Raise sends it the tab to show.
        /// </summary>
        private readonly MvxInteraction<ProjectPageTabs> _display = new MvxInteraction<ProjectPageTabs>();
        public IMvxInteraction<ProjectPageTabs> DisplayChange => _display;


        private string _projectName;
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                _projectName = value;
                RaisePropertyChanged(() => ProjectName);
            }
        }

        public ProjectResyncViewModel ProjectResyncViewModel { get; set; }

        public RecordListViewModel RecordListViewModel { get; set; }

        public ProgressScheduleListViewModel ProgressScheduleListViewModel { get; set; }

        public PlanListViewModel PlanListViewModel { get; set; }

        public SyncViewModel SyncViewModel { get; set; }

        public NewRecordViewModel NewRecordViewModel { get; set; }

        public ObservableCollection<MenuSelectorViewModel> MenuItems { get; set; }

        public DashboardViewModel DashboardViewModel { get; set; }

        public CalendarViewModel CalendarViewModel { get; set; }

        public ProjectListViewModel ProjectList { get; set; }

        public QrScanViewModel QrScanViewModel { get; set; }

        public WorkflowListViewModel WorkflowListViewModel { get; set; }

        public PlanGroupViewModel PlanGroupViewModel { get; set; }

        public ICommand NewRecordCommand
        {
            get { return GetShowViewModelCommand<NewRecordViewModel>(); }
        }

        public ICommand ShowSyncPage => GetShowViewModelCommand<SyncViewModel>();

        /// <summary>
        /// A new MvxCommand is created on every read, unlike SelectMenuItemCommand, which is
        /// cached.
        /// </summary>
        public ICommand ShowProjectResyncView => new MvxCommand(ExecuteShowProjectResyncView);

        public ICommand ShowAttachmentSyncView => GetShowViewModelCommand<AttachmentSynchroniserViewModel>();

        /// <summary>
        /// If the attachment synchroniser is mid-download, closing is deferred. The handler is
        /// subscribed before ForceStop so that a DownloadFinished raised while stopping is not
        /// missed. Otherwise the view model closes at once.
        /// </summary>
        public void Close()
        {
            var attach = Mvx.Resolve<IAttachmentSynchroniser>();

            if (attach.IsProcessing)
            {

                attach.DownloadFinished += DownloadFinished;
                attach.ForceStop();
            }
            else
            {
                CloseViewModel();
            }
        }

        /// <summary>
        /// The handler unsubscribes itself before closing, so later downloads cannot trigger this
        /// close again.
        /// </summary>
        private void DownloadFinished(DownloadFinishedEventArgs args)
        {
            Mvx.Resolve<IAttachmentSynchroniser>().DownloadFinished -= DownloadFinished;
            CloseViewModel();
        }

        /// <summary>
        /// The lock and the _closing flag make CloseViewModel idempotent: once the flag is set, any
        /// later call returns without calling Close(this) a second time.
        /// </summary>
        private readonly object _theLock = new object();
        private bool _closing;
        private void CloseViewModel()
        {
            lock (_theLock)
            {
                if (_closing) return;
                _closing = true;
                Close(this);
            }
        }

        private MvxCommand<MenuSelectorViewModel> _selectMenuItemCommand;
        public ICommand SelectMenuItemCommand
        {
            // The command is created on first read and then reused.
            get { return _selectMenuItemCommand ?? (_selectMenuItemCommand = new MvxCommand<MenuSelectorViewModel>(ExecuteSelectMenuItemCommand)); }
        }

        /// <summary>
        /// Dashboards, records and calendars pass item.Id as projectID, progress schedules pass it
        /// as sheduleId, and plans pass it as planID to PlanGroupViewModel. Resync, switch user,
        /// project list and QR code navigate with no parameter. Any other section value does
        /// nothing.
        /// </summary>
        private void ExecuteSelectMenuItemCommand(MenuSelectorViewModel item)
        {
            switch (item.ProjectSideBarSections)
            {
                case ProjectSideBarSections.Dashboards:
                    ShowViewModel<DashboardViewModel>(new { projectID = item.Id });
                    break;
                case ProjectSideBarSections.Records:
                    ShowViewModel<RecordListViewModel>(new { projectID = item.Id });
                    break;
                case ProjectSideBarSections.ProgressSchedules:
                    ShowViewModel<ProgressScheduleListViewModel>(new { sheduleId = item.Id });
                    break;
                case ProjectSideBarSections.Plans:
                    ShowViewModel<PlanGroupViewModel>(new { planID = item.Id });
                    break;
                case ProjectSideBarSections.Calendars:
                    ShowViewModel<CalendarViewModel>(new { projectID = item.Id});
                    break;
                case ProjectSideBarSections.ProjectResync:
                    ShowViewModel<ProjectResyncViewModel>();
                    break;
                case ProjectSideBarSections.SwitchUser:
                    ShowViewModel<UserProfileListViewModel>();
                    break;
                case ProjectSideBarSections.ProjectList:
                    ShowViewModel<ProjectListViewModel>();
                    break;
                case ProjectSideBarSections.QrCode:
                    ShowViewModel<QrScanViewModel>();
                    break;
            }
        }

        public override void OnViewDidLoad()
        {
            // The null-conditional call skips logging when no logger service was injected.
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Record List View - Loaded");
        }

        public override void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Project View - Shown");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Project View - Hidden");
        }

        void ExecuteShowProjectResyncView()
        {
            ShowViewModel<ProjectResyncViewModel>();
        }
    }
}
