/*
 * Gathers the app's error paths: view-model construction failures, file sync and sync failures,
 * and exception reporting to an error service with the current user set or cleared.
 */
using System;
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Errors
{
    public interface IErrorHandler
    {
        void HandleViewModelConstructionException(List<string> exceptionMessages);
		void SetUserLoggedInForRaygun(UserProfile userProfile);
		void SetNoUserForRaygun();
		void ReportExceptionToRaygun(Exception exception);
		void FileSyncFail(List<string> failedMessages);
		/// <summary>
		/// customErrorData, tagData and breadcrumbGroups default to null, so callers may pass only
		/// a message and an exception.
		/// </summary>
		void HandleSyncError(string message, Exception exception, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null);
    }
}
