using System.Collections.Generic;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
	/// <summary>
	/// Represents the complexities of uploading to the service,
	/// this is needed because a lot of flags need to be set prior to passing 
	/// this object into the UploadService
	/// </summary>
	public class UploadInformation
    {
	    /// <summary>
	    /// The authentication credentials for the user performing the upload
	    /// </summary>
		public Credentials Credentials { get; set; }

	    /// <summary>
	    /// The current type of syncing that needs to take place,
	    /// as per the SyncType enumeration
	    /// </summary>
		public SyncType SyncType { get; set; }

	    /// <summary>
	    /// A list of objects representing the objects within the
	    /// upload request, for example Frame, AttachmentFile etc
	    /// </summary>
		public List<UploadObject> Objects { get; set; }

	    /// <summary>
	    /// The zallaLia ProjectID of the data we are upload to
	    /// </summary>
		public int ProjectID { get; set; }
    }
}
