/*
 * Sends the app's calls to the server's Remote.svc endpoints and reports each outcome through a
 * callback instead of a return value. Most calls set the shared Server property from the current
 * profile and then go through MakeRequest. MakeRequest sends the request as a JSON body, logs the
 * verb and URL, and turns the reply into an ApiResult. Upload calls instead build a multipart body
 * that is written straight into the request stream. The object stream call hands back the raw
 * response stream. Failures reported by the REST clients become a ConnectionState and message on
 * the result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Cirrious.MvvmCross.Plugins.Network.Rest;
using Newtonsoft.Json;
using zallaLia.Mobile.Core.RemoteApi;
using zallaLia.Mobile.Core.RemoteApi.Enrolement;
using zallaLia.Mobile.Core.RemoteApi.Projects;
using zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated;
using zallaLia.Mobile.Core.RemoteApi.ProgressSchedules;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.Network.Shared;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using FileUploadRequest = zallaLia.Mobile.Core.RemoteApi.Uploading.FileUploadRequest;
using FrameUploadRequest = zallaLia.Mobile.Core.Network.Uploading.FrameUploadRequest;

namespace zallaLia.Mobile.Core.Network
{
	internal class RemoteApiClient : IRemoteApi
	{
		private readonly IMvxJsonRestClient _jsonRestClient;
		private readonly ISessionContext _session;
		private readonly IMvxRestClient _restClient;
		private readonly IAppLoggerService _appLoggerService;
		/// <summary>
		/// GetUrl reads this host when each URL is built, so each method assigns it before building
		/// its request. RegisterAccountAsync is the exception and relies on whatever value was set
		/// last.
		/// </summary>
		public string Server { get; set; }

		public RemoteApiClient(IMvxJsonRestClient jsonRestClient, ISessionContext session, IMvxRestClient restClient, IAppLoggerService appLoggerService)
		{
            _jsonRestClient = jsonRestClient;
            _session = session;
            _restClient = restClient;
            _appLoggerService = appLoggerService;
        }
		
		/// <summary>
		/// Server is not set here, so the host from the previous call is used. If Server was never
		/// set, GetUrl fails on a null Server.
		/// </summary>
		public void RegisterAccountAsync(UserRegistrationRequest request, Action<ApiResult<UserRegistrationResponse>> completeAction)
		{
			MakeRequest<UserRegistrationRequest, UserRegistrationResponse>("/v1/RegisterUser", "POST", request, completeAction);
		}


		/// <summary>
		/// The body is only the current profile's credentials. Building them before Server is set
		/// makes no difference, because GetCredentials does not read Server.
		/// </summary>
		public void GetProjects(Action<ApiResult<ProjectListResponse>> completeAction)
		{
			var credentials = GetCredentials();
			Server = _session.CurrentProfile.ServerName;
			MakeRequest<Credentials, ProjectListResponse>("/v1/Projects", "POST", credentials, completeAction);
		}

		/// <summary>
		/// Built fresh from the session on every call, so a changed profile or token applies to the
		/// next request. AppType is sent as its integer value.
		/// </summary>
		private Credentials GetCredentials()
		{
			return new Credentials
			{
				AuthenticationToken = _session.CurrentProfile.AuthenticationToken, DeviceToken = _session.DeviceToken, AppType = (int)_session.AppType
			};
		}
		
		public void GetSyncStateAsync(SyncStateRequest request, Action<ApiResult<SyncStateResult>> completeAction)
		{
			Server = _session.CurrentProfile.ServerName;
			MakeRequest<SyncStateRequest, SyncStateResult>("/v1/SyncState", "POST", request, completeAction);
		}
		
		public void GetMatchingPlans(SyncStateRequest request, Action<ApiResult<IEnumerable<int>>> completeAction)
		{
			Server = _session.CurrentProfile.ServerName;
			MakeRequest<SyncStateRequest, IEnumerable<int>>("/v1/GetMatchingPlans", "POST", request, completeAction);
		}
		
		public void GetMatchingRecords(SyncStateRequest request, Action<ApiResult<IEnumerable<int>>> completeAction)
		{
			Server = _session.CurrentProfile.ServerName;
			MakeRequest<SyncStateRequest, IEnumerable<int>>("/v1/GetMatchingRecords", "POST", request, completeAction);
		}

		public void GetProgressSchedulesSearchedRecords(SyncStateRequest request, Action<ApiResult<ProgressSchedulesSearchedRecordsResponse>> completeAction)
		{
			Server = _session.CurrentProfile.ServerName;
			MakeRequest<SyncStateRequest, ProgressSchedulesSearchedRecordsResponse>("/v1/GetProgressSchedulesSearchedRecords", "POST", request, completeAction);
		}
		
		public void GetMatchingRecordDefinition(SyncStateRequest request, Action<ApiResult<IEnumerable<int>>> completeAction)
		{
			Server = _session.CurrentProfile.ServerName;
			MakeRequest<SyncStateRequest, IEnumerable<int>>("/v1/GetMatchingRecordDefinition", "POST", request, completeAction);
		}
		
		/// <summary>
		/// Takes the host from serverAddress rather than from the current profile. The host then
		/// stays in Server for later calls that don't set it themselves.
		/// </summary>
		public void AuthenticateUser(UserAuthenticationRequest request, string serverAddress, Action<ApiResult<UserRegistrationResponse>> completeAction)
		{
			Server = serverAddress;
			MakeRequest<UserAuthenticationRequest, UserRegistrationResponse>("/v1/AuthenticateUser", "POST", request, completeAction);
		}

		/// <summary>
		/// Unlike MakeRequest, the reply is not parsed. On success the raw response stream goes to
		/// the caller inside StreamResult. On error the result has no stream, only the
		/// ConnectionState and message set by FillResponse.
		/// </summary>
		public void BeginObjectStream(ObjectStreamRequest request, Action<StreamResult> completeAction)
		{
			Server = _session.CurrentProfile.ServerName;

			var restRequest = new MvxJsonRestRequest<ObjectStreamRequest>(GetUrl("/v1/ObjectStream"), "POST")
			{
				Body = request
			};

			_appLoggerService?.TrackAppEventAndLeaveBreadcrumb(new List<string>
                {
                    $"HTTP request to server: {restRequest?.Verb} {restRequest?.Uri}"
                }, LoggerLevel.Info, "System");

			_restClient.MakeRequest(restRequest, response => {
				
				var streamResult = new StreamResult {Stream = response.Stream };
				
				completeAction(streamResult);
				
			}, error => {
				var streamResult = new StreamResult();
				FillResponse(streamResult, error);
				
				completeAction(streamResult);
			});
		}

		/// <summary>
		/// Wraps the project ID together with fresh credentials; GetDebugState below sends the
		/// credentials alone.
		/// </summary>
		public void GetProjectBinaryState(int projectID, Action<ApiResult<ProjectBinaryStateResult>> completeAction)
		{
			Server = _session.CurrentProfile.ServerName;

			var request = new ProjectBinaryStateRequest
			{
				Credentials = GetCredentials(),
				ProjectID = projectID
			};

			MakeRequest<ProjectBinaryStateRequest, ProjectBinaryStateResult>("/v1/GetProjectBinaryState", "POST", request, completeAction);
		}

		public void GetDebugState(Action<ApiResult<DebugStateResponse>> completeAction)
		{
			var request = new DebugStateRequest
			{
				Credentials = GetCredentials()
			};

			Server = _session.CurrentProfile.ServerName;

			MakeRequest<DebugStateRequest, DebugStateResponse>("/v1/GetDebugState", "POST", request, completeAction);
		}
		
		/// <summary>
		/// Puts the current project's ID, the credentials, the optional frame and each file request
		/// into one builder, in that order. The body is written only when the REST client invokes
		/// the stream callback. The builder's ContentType is copied onto the request so it names
		/// the multipart body. Failures go through HandleException.
		/// </summary>
		public void UploadSyncItems(Action<ApiResult<SyncResponse>> completeAction, IEnumerable<FileUploadRequest> fileRequests, FrameUploadRequest frameRequest = null)
		{
			Server = _session.CurrentProfile.ServerName;
			var requestBuilder = new UploadRequestStreamBuilder();

			requestBuilder
				.ForProjectID(_session.CurrentProject.ProjectID)
				.WithCredentials(GetCredentials());

			if (frameRequest != null)
				requestBuilder.WithFrame(frameRequest);

			foreach (var fileRequest in fileRequests)
				requestBuilder.WithFile(fileRequest);

			var request = new MvxStreamRestRequest(GetUrl("/v1/SubmitFramesAndFiles"), stream => requestBuilder.WriteToRequestStream(stream), "POST")
			{
				ContentType = requestBuilder.ContentType
			};

			_appLoggerService?.TrackAppEventAndLeaveBreadcrumb(new List<string>
                {
                    $"HTTP request to server: {request?.Verb} {request?.Uri}"
                }, LoggerLevel.Info, "System");

			_jsonRestClient.MakeRequestFor<SyncResponse>(request, successResponse => completeAction(new ApiResult<SyncResponse> { Response = successResponse.Result }), 
				errorResponse => completeAction(HandleException<SyncResponse>(errorResponse)));
		}

		/// <summary>
		/// Sends one file with its request as a multipart POST to /v1/SyncAttachment: the request
		/// as JSON in the "FileRequest" part, then the file data named after FileData's file name.
		/// Any failure is reported as an unsuccessful upload.
		/// </summary>
		public void SyncAttachment(Stream attachment, FileRequest requestData, Action<FileUploadResponse> completed)
		{
			Server = _session.CurrentProfile.ServerName;
			var builder = new UploadStreamBuilder();
			// FileData holds JSON. A null FileData is parsed as an empty object, and a missing
			// Filename falls back to "attachment". For example, a Filename of a.jpg names the part
			// a.jpg, and a null FileData names it attachment.
			var fileName = JsonConvert.DeserializeObject<DebugFileData>(requestData.FileData ?? "{}")?.Filename ?? "attachment";

			// The three writes keep this order: the request part, then the file part, then the
			// closing boundary that ends the multipart body.
			var request = new MvxStreamRestRequest(GetUrl("/v1/SyncAttachment"), stream =>
			{
				builder.WriteInfo(stream, requestData, "FileRequest");
				builder.WriteFileData(stream, attachment, fileName);
				builder.WriteEndBoundary(stream);
			}, "POST")
			{
				ContentType = builder.ContentType
			};

			_appLoggerService?.TrackAppEventAndLeaveBreadcrumb(new List<string>
                {
                    $"HTTP request to server: {request?.Verb} {request?.Uri}"
                }, LoggerLevel.Info, "System");

			// A transport error becomes UploadSuccessful false carrying the exception's message. A
			// reply is handed to GetFileUploadResponse.
			_restClient.MakeRequest(request, response => completed(GetFileUploadResponse(response)),
				error => completed(new FileUploadResponse { UploadSuccessful = false, ErrorMessage = error.Message }));
		}

		/// <summary>
		/// Reads the whole response body as text and parses it as JSON. Any exception while reading
		/// or parsing becomes an unsuccessful response with a fixed message, so the caller never
		/// receives the exception.
		/// </summary>
		private static FileUploadResponse GetFileUploadResponse(MvxStreamRestResponse response)
		{
			try
			{
				return JsonConvert.DeserializeObject<FileUploadResponse>(new StreamReader(response.Stream).ReadToEnd());
			}
			catch (Exception)
			{
				return new FileUploadResponse { UploadSuccessful = false, ErrorMessage = "Failed to deserialize response from server. Cannot verify upload was successful." };
			}
		}

		/// <summary>
		/// Shared path for the JSON calls. Success passes the parsed Result to completeAction. An
		/// error passes the ApiResult built by HandleException.
		/// </summary>
		private void MakeRequest<TRequest, TResponse>(string requestUrl, string verb, TRequest request, Action<ApiResult<TResponse>> completeAction) where TRequest : class
		{
			var url = GetUrl(requestUrl);

			var restRequest = new MvxJsonRestRequest<TRequest>(url, verb)
			{
				Body = request
			};

			_appLoggerService?.TrackAppEventAndLeaveBreadcrumb(new List<string>
                {
                    $"HTTP request to server: {verb} {url}"
                }, LoggerLevel.Info, "System");

			_jsonRestClient.MakeRequestFor<TResponse>(restRequest,
				successResponse => completeAction(new ApiResult<TResponse> { Response = successResponse.Result }),
				errorResponse => completeAction(HandleException<TResponse>(errorResponse)));
		}

		private string GetUrl(string requestUrl)
		{
			// The check is a case-sensitive suffix match, and matching hosts get https while all
			// others get http. For example, Server "host.fieldapp.example" with "/v1/Projects"
			// gives https, and "localhost:8080" gives http. Both are followed by
			// /Remote.svc/v1/Projects.
			return Server.EndsWith("fieldapp.example") ? $"https://{Server}/Remote.svc{requestUrl}" : $"http://{Server}/Remote.svc{requestUrl}";
		}

		private static ApiResult<TResponse> HandleException<TResponse>(Exception errorResponse)
		{
			var response = new ApiResult<TResponse>();
			FillResponse(response, errorResponse);
			
			return response;
		}

		/// <summary>
		/// A WebException maps to NetworkError and any other exception to OtherError. The
		/// exception's message is copied in both cases.
		/// </summary>
		private static void FillResponse(IApiResult response, Exception errorResponse)
		{
			if (errorResponse is WebException)
			{
				response.ConnectionState = ConnectionState.NetworkError;
				response.ErrorMessage = errorResponse.Message;
			}
			else
			{
				response.ConnectionState = ConnectionState.OtherError;
				response.ErrorMessage = errorResponse.Message;
			}
		}

	}
}
