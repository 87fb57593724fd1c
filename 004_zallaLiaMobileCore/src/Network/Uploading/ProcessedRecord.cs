/*
 * Outcome of uploading one record. It holds the record ID if known, the sync state and a server
 * error token, and turns them into a message the user can read.
 */
using zallaLia.Mobile.Core.RemoteApi.Uploading;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    public class ProcessedRecord
    {
        public int? RecordID { get; set; }
        public SyncState State { get; set; }
        public string ErrorToken { get; set; }
        /// <summary>
        /// The message is chosen by State, and a missing RecordID is shown as "(unknown)". A State
        /// outside the listed cases throws ArgumentOutOfRangeException, so any new SyncState member
        /// needs its own case here before it can be shown.
        /// </summary>
        public string Description
        {
            get
            {
                // A nullable int that has a value prints as its number, so RecordID 42 with
                // Success gives "Record 42 uploaded successfully".
                string recordID = (!RecordID.HasValue) ? "(unknown)" : RecordID.ToString();
                switch (State)
                {
                    case SyncState.Unknown:
                        return $"An unknown error occurred while uploading Record {recordID}";
                    case SyncState.ProjectIsArchived:
                        return "Project is archived and records cannot be synced anymore";
                    case SyncState.Success:
                        return $"Record {recordID} uploaded successfully";
                    case SyncState.RevisionMismatch:
                        return $"Record {recordID} has been updated since you last synced it. Your changes have been reverted.";
                    case SyncState.InternalServerError:
                        // ErrorToken appears only in this message, so other states do not show the
                        // server's error ID.
                        return $"An internal server error has occurred while syncing record {recordID}. Please report error ID {ErrorToken} when reporting this error.";
                    case SyncState.OptionGroupValueDeleted:
                        return "Records contain deleted option group values, please edit these record before syncing";
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }
    }
}
