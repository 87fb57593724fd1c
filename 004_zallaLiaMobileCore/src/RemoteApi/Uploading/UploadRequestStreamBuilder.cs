using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    /// <summary>
    /// Fluent builder that writes the upload as multipart: info part, optional frame part, each
    /// file's info and data, then the end boundary.
    /// </summary>
    public class UploadRequestStreamBuilder : UploadStreamBuilder
    {
	    /// <summary>
	    /// A list of files that need to be included in the upload request
	    /// </summary>
        private readonly List<FileUploadRequest> _fileRequests = new List<FileUploadRequest>();

	    /// <summary>
	    /// Used when the frame needs to be ignored by the API
	    /// </summary>
        private bool _bypassFrames;

	    /// <summary>
	    /// The ProjectID of the data we are trying to upload
	    /// </summary>
        private int? ProjectID { get; set; }

	    /// <summary>
	    /// Supplied if old Frame data should be sent to the API, accounting modules
	    /// will use this flag to send things like Purchase Orders etc
	    /// </summary>
        private IFrameRequest FrameRequest { get; set; }

	    /// <summary>
	    /// User credentials required to perform the upload
	    /// </summary>
        private Credentials Credentials { get; set; }

	    /// <summary>
	    /// The type of sync being performed, this is used to determine what data to send,
	    /// this is also determined by the FrameRequest and the _fileRequests
	    /// </summary>
        private SyncType SyncType { get; set; }

	    /// <summary>
	    /// Set the project ID in the request
	    /// </summary>
	    /// <param name="id"></param>
	    /// <returns></returns>
        public UploadRequestStreamBuilder ForProjectID(int id)
        {
            // Stored as nullable so validation can tell an unset id from any int value.
            ProjectID = id;
            return this;
        }

	    /// <summary>
	    /// Sets the credentials of the user completing the request,
	    /// this is required to perform a valid upload
	    /// </summary>
	    /// <param name="credentials"> User secure credentials </param>
	    /// <returns></returns>
        public UploadRequestStreamBuilder WithCredentials(Credentials credentials)
        {
            Credentials = credentials;
            return this;
        }

	    /// <summary>
	    /// Add in a frame object to the request,
	    /// used when supporting meta data in the form of sent frame requests
	    /// </summary>
	    /// <param name="frameRequest"> The frame request to add to the upload request </param>
	    /// <returns></returns>
        public UploadRequestStreamBuilder WithFrame(IFrameRequest frameRequest)
        {
            FrameRequest = frameRequest;
            // A null frame clears the bypass flag.
            _bypassFrames = frameRequest?.BypassFrames ?? false;
            return this;
        }

	    /// <summary>
	    /// Add in an attachment to be uploaded
	    /// </summary>
	    /// <param name="request"></param>
	    /// <returns></returns>
        public UploadRequestStreamBuilder WithFile(FileUploadRequest request)
        {
            // Both checks run when the file is added, so a bad file fails here and not partway
            // through writing the stream.
            if (request.Stream == null)
                throw new InvalidOperationException("Cannot add a file without a stream for the data");

            if (string.IsNullOrWhiteSpace(request.StorageKey))
                throw new InvalidOperationException("Cannot add a file without a storage key");

            _fileRequests.Add(request);

            return this;
        }

	    /// <summary>
	    /// Ensures that the request has a valid state and that we have all the relevant information
	    /// to upload
	    /// </summary>
        private void ThrowIfStateNotValid()
        {
            // Each failure throws before anything is written to the stream.
            if (ProjectID == null)
                throw new InvalidOperationException("Cannot build a request without a Project ID being set");

            if (Credentials == null)
                throw new InvalidOperationException("Cannot build a request without credentials");

            // Nothing to upload is only allowed when the sync type is NoFrameData; that value has
            // to be set elsewhere, because DetermineUploadType never assigns it.
            if (FrameRequest == null && !_fileRequests.Any() && SyncType != SyncType.NoFrameData)
                throw new InvalidOperationException("Nothing set to upload");
        }

        public Stream WriteToRequestStream(Stream requestStream)
        {
            // Must run before validation, because the "nothing to upload" check reads the SyncType
            // set here.
            DetermineUploadType();
            ThrowIfStateNotValid();

            var objects = GetUploadList();

            var info = new UploadInformation
            {
                Credentials = Credentials,
                SyncType = SyncType,
                Objects = objects,
                ProjectID = Convert.ToInt32(ProjectID)
            };

            WriteInfo(requestStream, info, SyncConstants.UploadInfoKey);

            if (FrameRequest != null)
                WriteInfo(requestStream, FrameRequest, SyncConstants.FrameRequestKey);

            // Part names follow list order, so FileInfo-i matches the i-th FileInfo entry in the
            // info part's Objects.
            WriteFiles(requestStream, _fileRequests);

            WriteEndBoundary(requestStream);

            return requestStream;
        }

        private void WriteFiles(Stream requestStream, List<FileUploadRequest> fileRequests)
        {
            for (int i = 0; i < fileRequests.Count; i++)
            {
                var file = fileRequests[i];

                WriteInfo(requestStream, file, SyncConstants.FileRequestPrefix + i);

                WriteFileData(requestStream, file.Stream, file.StorageKey);
            }
        }

        /// <summary>
        /// With no frame and no files, SyncType keeps its previous value; validation then decides
        /// whether this is allowed.
        /// </summary>
        private void DetermineUploadType()
        {
            // false frame - true file = just files
            if (FrameRequest == null && _fileRequests.Any())
            {
                SyncType = SyncType.Files;
                return;
            }

            // true frame - false file = just frame
            if (FrameRequest != null && !_fileRequests.Any())
            {
	            SyncType = _bypassFrames
		            ? SyncType.BypassingFrames
		            : SyncType.Frame;

	            return;
            }

            // true frame - true file = frame and files
            if (FrameRequest != null && _fileRequests.Any())
            {
				SyncType = SyncType.FrameAndFiles;
            }
        }

        /// <summary>
        /// One Frame entry is added when a frame is present, then one FileInfo entry per file; for
        /// example one frame and two files give [Frame, FileInfo, FileInfo].
        /// </summary>
        private List<UploadObject> GetUploadList()
        {
            var objectsToUpload = new List<UploadObject>();

            if (FrameRequest != null)
                objectsToUpload.Add(UploadObject.Frame);

            if (_fileRequests.Any())
                objectsToUpload.AddRange(_fileRequests.Select(request => UploadObject.FileInfo));

            return objectsToUpload;
        }
    }
}
