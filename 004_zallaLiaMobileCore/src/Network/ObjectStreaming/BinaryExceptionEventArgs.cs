/*
 * Event data for a failed project binary download or handling step. It pairs the project ID with
 * an error message, and both are read-only once constructed.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class BinaryExceptionEventArgs : EventArgs
    {
        public int ProjectID { get; private set; }
        public string ErrorMessage { get; private set; }

        public BinaryExceptionEventArgs(int projectID, string errorMessage)
        {
            ProjectID = projectID;
            ErrorMessage = errorMessage;
        }
    }
}
