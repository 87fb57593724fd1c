/*
 * Shared logging strings: error labels, the timestamp format and breadcrumb group names. It also
 * holds tag and breadcrumb lists for each app area: system, sync, progress schedule, workflow and
 * plans. Each breadcrumb list starts with the System group and adds that area's group names. The
 * tag lists use their own literals, such as "Sync", which differ from the group names. These lists
 * fit the List<string> tagData and breadcrumbGroups parameters of DeviceLogger.TrackError.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Services.Logging
{
    public class LoggerConstants
    {
        /// <summary>
        /// The three error labels tell unhandled exceptions apart from handled exceptions and
        /// handled app-level errors.
        /// </summary>
        public const string Error_Unhandled_Exception = "Error (Unhandled/Exception)";

        public const string Error_Handled_Exception = "Error (Handled/Exception)";

        public const string Error_Handled_App = "Error (Handled/App)";

        public const string Raygun_Error_UnHandled_Tag = "UnhandledException";

		/// <summary>
		/// Static but neither const nor readonly, so it can be reassigned at run time. A literal
		/// colon comes before the six fraction digits, giving times such as 12:30:45:123456.
		/// </summary>
		public static string LogDateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss':'ffffff";

        // sys breadcrumbs
        public const string System = "System"; // breadcrumb
        /// <summary>
        /// The lists below reuse these constants rather than copies, so changing a value changes
        /// every list that contains it.
        /// </summary>
        public const string DisplayAlert = "Display Alert"; // breadcrumb

        // ViewModelLocator breadcrumbs
        public const string ViewModelLocator = "ViewModelLocator"; // breadcrumb

        // Sync View and subviews breadcrumbs
        public const string SyncView = "Sync View"; // breadcrumb
        /// <summary>
        /// These three, together with System and SyncView, make up SyncBreadcrumbs.
        /// </summary>
        public const string DownloadSync = "Download Sync"; // breadcrumb
        public const string UploadSync = "Upload Sync"; // breadcrumb
        public const string AttachmentSync = "Attachment Sync"; // breadcrumb

        // Progress Schedule View and Service breadcrumbs
        public const string ProgressScheduleView = "Progress Schedule View"; // breadcrumb
        /// <summary>
        /// Together with System and ProgressScheduleView, this forms ProgressScheduleBreadcrumbs.
        /// </summary>
        public const string ProgressScheduleService = "Progress Schedule Service"; // breadcrumb

        // Diaries and forms breadcrumbs 
        public const string Forms = "Forms"; // breadcrumb
        /// <summary>
        /// Both appear in WorkflowBreadcrumbs, after System, ViewModelLocator and Forms.
        /// </summary>
        public const string WorkflowMapper = "Workflow Mapper"; // breadcrumb
        public const string RemoteWorkflowContext = "Remote Workflow Context"; // breadcrumb

        // Plans breadcrumbs
        public const string Plans = "Plans"; // breadcrumb


        // sys tags
        public static readonly List<string> SystemTags = new List<string>
        {
            System,
        };

        // sys breadcrumbs
        public static readonly List<string> SystemBreadcrumbs = new List<string>
        {
            System,
        };

        // sync tags
        public static readonly List<string> SyncTags = new List<string>
        {
            "Sync",
        };

        // sync breadcrumbs
        public static readonly List<string> SyncBreadcrumbs = new List<string>
        {
            System,
            SyncView,
            DownloadSync,
            UploadSync,
            AttachmentSync,
        };

        // progress schedule tags
        public static readonly List<string> ProgressScheduleTags = new List<string>
        {
            "Progress Schedule",
        };

        // progress schedule breadcrumbs
        public static readonly List<string> ProgressScheduleBreadcrumbs = new List<string>
        {
            System,
            ProgressScheduleView,
            ProgressScheduleService,
        };

        // workflow tags
        public static readonly List<string> WorkflowTags = new List<string>
        {
            "Workflow",
        };

        // workflow breadcrumbs
        public static readonly List<string> WorkflowBreadcrumbs = new List<string>
        {
            System,
            ViewModelLocator,
            Forms,
            WorkflowMapper,
            RemoteWorkflowContext,
        };

        // plan tags
        public static readonly List<string> PlanTags = new List<string>
        {
            "Plans",
        };

        // plan breadcrumbs
        public static readonly List<string> PlanBreadcrumbs = new List<string>
        {
            System,
            ViewModelLocator,
            Plans,
        };
    }
}
