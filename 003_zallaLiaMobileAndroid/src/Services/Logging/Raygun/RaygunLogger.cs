/*
 * Sends app errors, events and metrics to Raygun through the shared RaygunClient.Current instance,
 * as the platform's CloudLogger. The string overloads wrap their input in a one-item list and pass
 * it to the list overloads. Errors are sent with Send, carry a handled-error tag in first place
 * and take extra data from the app logger service. Events and metrics go through SendInBackground
 * with a type tag and a single entry keyed by the UTC time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cirrious.CrossCore;
using zallaLia.Mobile.Android.Services.Logging.Raygun;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Services.Logging.Raygun;
using zallaLia.Mobile.Core.Services.Logging;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Messages;

namespace zallaLia.Mobile.Android.Services.Logging.Raygun
{
    public class RaygunLogger : CloudLogger, IRaygunLogger
    {
        public RaygunLogger(IAppLoggerService appLoggerService) : base(appLoggerService)
        {
            // The base logger is told that the crash and analytics reports apply.
            LoggerSetup.Reports = new List<LoggerReport>() { LoggerReport.Crash, LoggerReport.Analytics };
        }

        public override void SetLoggerUserInfo(UserProfile userProfile)
        {
            // A null profile replaces the client's user with an empty identifier, so the previous
            // user's details are no longer set on the client.
            if (userProfile == null)
            {
                RaygunClient.Current.UserInfo = new RaygunIdentifierMessage(string.Empty);
            }
            else
            {
                // The constructor takes the email, but the initializer then sets Identifier to the
                // user id in invariant culture, so 42 gives "42".
                RaygunClient.Current.UserInfo = new RaygunIdentifierMessage(userProfile.EmailAddress)
                {
                    Email = userProfile.EmailAddress,
                    FirstName = userProfile.FirstName,
                    Identifier = userProfile.UserID.ToString(CultureInfo.InvariantCulture),
                    FullName = $"{userProfile.FirstName} {userProfile.LastName}"
                };
            }
        }

        /// <summary>
        /// Returns false and sends nothing for a null exception.
        /// </summary>
        public override bool TrackError(Exception ex, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null)
        {
            if (ex != null)
            {
                if (tagData == null)
                {
                    tagData = new List<string>();
                }

                // The handled-exception tag is put first and never duplicated; a list passed in by
                // the caller is changed in place.
                if (!tagData.Contains("Error (Handled/Exception)"))
                {
                    tagData.Insert(0, "Error (Handled/Exception)");
                }

                // With no app logger service, errorData is null and the exception is sent without
                // custom data.
                var errorData = AppLoggerSvc?.TrackAppCreateErrorData(customErrorData, breadcrumbGroups);
                Mindscape.Raygun4Net.RaygunClient.Current.Send(ex, tagData, errorData);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Null text returns false; any other string, even an empty one, goes on as a one-item
        /// list.
        /// </summary>
        public override bool TrackError(string errorData, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null)
        {
            if (errorData != null)
            {
                var errorMessages = new List<string> { errorData };
                return TrackError(errorMessages, customErrorData, tagData, breadcrumbGroups);
            }
            return false;
        }

        /// <summary>
        /// A null or empty list returns false; otherwise the messages are joined, so ["a", "b"]
        /// becomes "a, b", and sent as one error that has only a message set.
        /// </summary>
        public override bool TrackError(List<string> errorData, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null)
        {
            if (errorData != null && errorData.Any())
            {
                if (tagData == null)
                {
                    tagData = new List<string>();
                }

                // Like the exception overload, but with the app-error tag put first.
                if (!tagData.Contains("Error (Handled/App)"))
                {
                    tagData.Insert(0, "Error (Handled/App)");
                }

                var errorData2 = AppLoggerSvc?.TrackAppCreateErrorData(customErrorData, breadcrumbGroups);
                var message = string.Join(", ", errorData);
                var raygunMessage = new RaygunMessage
                {
                    Details = new RaygunMessageDetails
                    {
                        Error = new RaygunErrorMessage
                        {
                            Message = message
                        },
                        Tags = tagData,
                        UserCustomData = errorData2
                    }
                };

                Mindscape.Raygun4Net.RaygunClient.Current.Send(raygunMessage);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Null eventData is still wrapped as [null], which passes the Any check and is sent as an
        /// empty message, because Join treats null as empty.
        /// </summary>
        public override bool TrackEvent(string eventData, LoggerLevel loggerLevel = LoggerLevel.Info)
        {
            var eventMessages = new List<string> { eventData };
            return TrackEvent(eventMessages, loggerLevel);
        }

        public override bool TrackEvent(List<string> eventData, LoggerLevel loggerLevel = LoggerLevel.Info)
        {
            // Level Info with ["x", "y"] gives the value "Info : x, y" under the current UTC time.
            if (eventData != null && eventData.Any())
            {
                var message = string.Join(", ", eventData);
                var raygunMessage = new RaygunMessage
                {
                    Details = new RaygunMessageDetails
                    {
                        Tags = new List<string> { LoggerReportType.Event.ToString() },
                        UserCustomData = new Dictionary<string, object>
                        {
                            { DateTime.UtcNow.ToString(LoggerConstants.LogDateTimeFormat), $"{loggerLevel} : {message}" }
                        }
                    }
                };

                // True means a message was built and handed to the client, not that it arrived.
                Mindscape.Raygun4Net.RaygunClient.Current.SendInBackground(raygunMessage);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps the text as TrackEvent does, so null is sent as an empty metric.
        /// </summary>
        public override bool TrackMetric(string metricData, LoggerLevel loggerLevel = LoggerLevel.Info)
        {
            var eventMessages = new List<string> { metricData };
            return TrackMetric(eventMessages, loggerLevel);
        }

        /// <summary>
        /// Has the same shape as TrackEvent but is tagged with the Metric report type.
        /// </summary>
        public override bool TrackMetric(List<string> metricData, LoggerLevel loggerLevel = LoggerLevel.Info)
        {
            if (metricData != null && metricData.Any())
            {
                var message = string.Join(", ", metricData);

                var raygunMessage = new RaygunMessage
                {
                    Details = new RaygunMessageDetails
                    {
                        Tags = new List<string> { LoggerReportType.Metric.ToString() },
                        UserCustomData = new Dictionary<string, object>
                        {
                            { DateTime.UtcNow.ToString(LoggerConstants.LogDateTimeFormat), $"{loggerLevel} : {message}" }
                        }
                    }
                };

                RaygunClient.Current.SendInBackground(raygunMessage);

                return true;
            }

            return false;
        }
    }
}
