/*
 * One project as returned by the API: its identifier, name, account name and archive flag.
 */
namespace zallaLia.Mobile.Core.RemoteApi.Projects
{
    public class ApiProject
    {
        public int ProjectID { get; set; }

        public string Name { get; set; }

        public string AccountName { get; set; }

        public bool IsArchived { get; set; }
    }
}
