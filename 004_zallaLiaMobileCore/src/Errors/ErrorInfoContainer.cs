using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Errors
{
    /// <summary>
    /// Holds onto error context of the running application, so that we can send it to Raygun.
    /// </summary>
    public static class ErrorInfoContainer
    {
        public static Project CurrentProject
        {
            get;
            set;
        }
    }
}
