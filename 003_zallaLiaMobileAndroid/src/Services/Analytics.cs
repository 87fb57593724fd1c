/*
 * Sends screen, event and exception hits to Google Analytics through one static tracker.
 * GetGasInstance lazily builds a single instance, which reads profile, user and project data from
 * the session context resolved from the Mvx container. Initialize must run before any Track_
 * method, because it creates the tracker they send through, picks its tracking ID from the
 * profile's server name and ties hits to the current user ID.
 */
using Android.Content;
using Android.Gms.Analytics;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Services;
using HitBuilders = Android.Gms.Analytics.HitBuilders;

namespace zallaLia.Mobile.Android.Services
{
	public class Analytics
	{

		private static GoogleAnalytics _gaInstance;
		private static Tracker _gaTracker;
		private readonly ISessionContext _sessionContext;
		private static Analytics _analytics;

		private Analytics()
		{
			_sessionContext = Mvx.Resolve<ISessionContext>();
		}

		public static Analytics GetGasInstance()
		{
			// Creates the instance on the first call and returns that same instance afterwards.
			return _analytics ?? (_analytics = new Analytics());
		}

		public void Initialize(Context appContext)
		{
			_gaInstance = GoogleAnalytics.GetInstance(appContext.ApplicationContext);
			// Queued hits are dispatched every 10 seconds.
			_gaInstance.SetLocalDispatchPeriod(10);

			_gaTracker = _gaInstance.NewTracker(TrackingId);

			// The same user ID becomes both the client ID and, through SetActiveUser, the "&uid"
			// field.
			_gaTracker.SetClientId(_sessionContext.CurrentProfile.UserID.ToString());
			SetActiveUser(_sessionContext.CurrentProfile.UserID.ToString());
		}

		/// <summary>
		///Track the app page.
		/// </summary>
		/// <param name="pageNameToTrack">View to track, such as Activity.SimpleName.</param>
		public void Track_App_Page(string pageNameToTrack)
		{
			// For example, project "Site A" and page "Home" give "Site A - Home", and the name
			// stays on the tracker for later hits.
			_gaTracker.SetScreenName(_sessionContext.CurrentProject.Name + " - " + pageNameToTrack);
			// Dimension 1 carries the user's company and dimension 2 the project name.
			_gaTracker.Send(new HitBuilders.ScreenViewBuilder().SetCustomDimension(1, _sessionContext.CurrentUser.CompanyName)
				.SetCustomDimension(2, _sessionContext.CurrentProject.Name).Build());
		}

		/// <summary>
		///Track an Event.
		/// </summary>
		public void Track_App_Event(string gaEventCategory, string eventToTrack)
		{
			var builder = new HitBuilders.EventBuilder();
			builder.SetCategory(gaEventCategory);
			builder.SetAction(eventToTrack);
			builder.SetLabel("AppEvent");
			_gaTracker.Send(builder.Build());
		}

		/// <summary>
		///Track an Exception.
		/// </summary>
		public void Track_App_Exception(string exceptionMessageToTrack, bool isFatalException)
		{
			var builder = new HitBuilders.ExceptionBuilder();
			builder.SetDescription(exceptionMessageToTrack);
			builder.SetFatal(isFatalException);
			_gaTracker.Send(builder.Build());
		}

		private string TrackingId
		{
			get
			{
				var servername = _sessionContext.CurrentProfile.ServerName;
				// Lowercasing and trimming let " API.Service.Example " match production, and any
				// unlisted host gets the beta ID.
				switch (servername.ToLower().Trim())
				{
					case "api.service.example":
					case "api-event.service.example":
						var prodGa = "GA_TRACKING_ID_PROD";
						return prodGa;
					case "api.alpha.service.example":
						var alphaGa = "GA_TRACKING_ID_ALPHA";
						return alphaGa;
					default:
						var betaGa = "GA_TRACKING_ID_BETA";
						return betaGa;
				}
			}
		}

		private void SetActiveUser(string userName)
		{
			_gaTracker.Set("&uid", userName);
		}
	}
}
