/*
 * Response wrapper that holds the list of projects returned by the API.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.RemoteApi.Projects
{
    public class ProjectListResponse
    {
        public List<ApiProject> Projects { get; set; }
    }
}
