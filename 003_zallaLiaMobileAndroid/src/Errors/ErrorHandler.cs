/*
 * Routes the app's error reporting. A view-model construction failure becomes an alert: the
 * message builder writes the text, and an alert dispatcher resolved from the Mvx container at call
 * time shows it. User identity, exceptions, file-sync failures and sync errors go to the app
 * logger service.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Android.Errors
{
    public class ErrorHandler : IErrorHandler
    {
        private readonly IErrorMessageBuilder _messageBuilder;
        /// <summary>
        /// May be null. Every logging method calls it with the null-conditional operator, so
        /// reports are silently dropped when no logger was supplied.
        /// </summary>
        private readonly IAppLoggerService _appLoggerService;

        public ErrorHandler(IErrorMessageBuilder messageBuilder, IAppLoggerService appLoggerService)
        {
            _messageBuilder = messageBuilder;
            _appLoggerService = appLoggerService;
        }

        public void HandleViewModelConstructionException(List<string> logMessages)
        {
            // Resolved on each call rather than injected, so the dispatcher has to be registered
            // before the first construction failure is handled.
            var alertDispatcher = Mvx.Resolve<IAlertDispatcher>();
            var message = _messageBuilder.ErrorMessageForViewModelConstruction(logMessages);

            alertDispatcher.DisplayAlert(message, _messageBuilder.ErrorDialogTitle);
        }

        public void SetUserLoggedInForRaygun(UserProfile userProfile)
        {
            _appLoggerService?.SetAppLoggerUserInfo(userProfile);
        }

        public void SetNoUserForRaygun()
        {
            // Passing null clears the user info attached to later logged errors.
            _appLoggerService?.SetAppLoggerUserInfo(null);
        }

        public void ReportExceptionToRaygun(Exception exception)
        {
            _appLoggerService?.TrackAppError(exception);
        }

        public void FileSyncFail(List<string> failedMessages)
        {
            _appLoggerService?.TrackAppError(failedMessages);
        }

        public void HandleSyncError(string message, Exception exception, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null)
        {
            // An exception takes precedence. When one is present the message string is not sent at
            // all; the message text is tracked only when exception is null.
            if (exception != null)
            {
                _appLoggerService?.TrackAppError(exception, customErrorData, tagData, breadcrumbGroups);
            }
            else
            {
                _appLoggerService?.TrackAppError(message, customErrorData, tagData, breadcrumbGroups);
            }
        }
    }
}
