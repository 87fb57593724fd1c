/*
 * Holds a project's ID and name together with its sync delta text.
 */
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels.ServiceMenu
{
    public class ProjectServiceInfo
    {
        public int ProjectID { get; set; }
        public string ProjectName { get; set; }
        public string SyncDelta { get; set; }
    }
}
