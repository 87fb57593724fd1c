/*
 * Wraps the server calls the app makes: registration and authentication, project listing, sync
 * state and matching-ID queries, object streaming, attachment and sync-item uploads, and debug
 * state. Every method returns void and delivers its outcome through a completion callback, so
 * callers must continue their work inside that callback. All callbacks receive an ApiResult<T>
 * except BeginObjectStream, which gets a StreamResult, and SyncAttachment, which gets a
 * FileUploadResponse. Server is a settable property, while AuthenticateUser takes its server
 * address as an argument instead.
 */
using System;
using System.Collections.Generic;

using zallaLia.Mobile.Core.Network.Shared;
using zallaLia.Mobile.Core.Network.Uploading;
using zallaLia.Mobile.Core.RemoteApi.Enrolement;
using zallaLia.Mobile.Core.RemoteApi.Projects;
using zallaLia.Mobile.Core.RemoteApi.ProgressSchedules;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated;

namespace zallaLia.Mobile.Core.Network
{
    public interface IRemoteApi
    {
        string Server { get; set; }
        
        void RegisterAccountAsync(UserRegistrationRequest request, Action<ApiResult<UserRegistrationResponse>> completeAction);

        void GetProjects(Action<ApiResult<ProjectListResponse>> completeAction);

        void BeginObjectStream(ObjectStreamRequest request, Action<StreamResult> completeAction);

        void GetSyncStateAsync(SyncStateRequest request, Action<ApiResult<SyncStateResult>> completeAction);

        void SyncAttachment(System.IO.Stream attachment, FileRequest requestData, Action<FileUploadResponse> completed);
        
        void GetDebugState(Action<ApiResult<DebugStateResponse>> completeAction);

        /// <summary>
        /// The callback comes first here; frameRequest defaults to null, so a call may send file
        /// requests alone.
        /// </summary>
        void UploadSyncItems(Action<ApiResult<SyncResponse>> completeAction, IEnumerable<FileUploadRequest> fileRequests, FrameUploadRequest frameRequest = null);

        void GetProjectBinaryState(int projectID, Action<ApiResult<ProjectBinaryStateResult>> completeAction);

        /// <summary>
        /// GetMatchingPlans, GetMatchingRecords and GetMatchingRecordDefinition share
        /// SyncStateRequest as input and return only integer IDs.
        /// </summary>
        void GetMatchingPlans(SyncStateRequest request, Action<ApiResult<IEnumerable<int>>> completeAction);

        void GetMatchingRecords(SyncStateRequest request, Action<ApiResult<IEnumerable<int>>> completeAction);

        void AuthenticateUser(UserAuthenticationRequest request, string serverAddress, Action<ApiResult<UserRegistrationResponse>> completeAction);

        void GetProgressSchedulesSearchedRecords(SyncStateRequest request, Action<ApiResult<ProgressSchedulesSearchedRecordsResponse>> completeAction);

        void GetMatchingRecordDefinition(SyncStateRequest request, Action<ApiResult<IEnumerable<int>>> completeAction);
    }
}
