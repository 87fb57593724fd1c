// Stand-in for Google Analytics on Android (Android.Gms.Analytics): trackers keep every hit they send in GoogleAnalytics.Hits; nothing leaves the device.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        static readonly GoogleAnalytics Instance = new GoogleAnalytics();
        static readonly List<IDictionary<string, string>> SentHits = new List<IDictionary<string, string>>();

        GoogleAnalytics() { }

        /// <summary>Stand-in: every hit sent so far (Measurement Protocol parameters, e.g. &amp;t, &amp;ec, &amp;tid), oldest first.</summary>
        public static IReadOnlyList<IDictionary<string, string>> Hits { get { lock (SentHits) return SentHits.ToArray(); } }

        public int LocalDispatchPeriod { get; private set; }

        public static GoogleAnalytics GetInstance(Context context) => Instance;
        /// <summary>
        /// Only stored: this stub sends nothing, so the period has no effect, unlike Google
        /// Analytics, which dispatches queued hits on that interval.
        /// </summary>
        public void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) => LocalDispatchPeriod = dispatchPeriodInSeconds;
        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);

        internal static void Record(IDictionary<string, string> hit)
        {
            lock (SentHits) SentHits.Add(hit);
        }
    }

    public class Tracker : Java.Lang.Object
    {
        readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

        internal Tracker(string trackingId) => _fields["&tid"] = trackingId;

        public void Set(string key, string value) => _fields[key] = value;
        public void SetClientId(string clientId) => Set("&cid", clientId);
        public void SetScreenName(string screenName) => Set("&cd", screenName);

        /// <summary>Sends a hit: the tracker's fields with the hit's own on top.</summary>
        public void Send(IDictionary<string, string> @params)
        {
            var hit = new Dictionary<string, string>(_fields);
            foreach (var pair in @params) hit[pair.Key] = pair.Value;
            // Recorded at once and never sent; the real tracker queues the hit for dispatch to
            // Google Analytics.
            GoogleAnalytics.Record(hit);
        }
    }

    public class HitBuilders : Java.Lang.Object
    {
        public class HitBuilder<T> : Java.Lang.Object where T : HitBuilder<T>
        {
            readonly Dictionary<string, string> _params = new Dictionary<string, string>();
            protected HitBuilder(string hitType) => _params["&t"] = hitType;
            public T Set(string paramName, string paramValue) { _params[paramName] = paramValue; return (T)this; }
            public T SetCustomDimension(int index, string dimension) => Set("&cd" + index, dimension);
            public IDictionary<string, string> Build() => new Dictionary<string, string>(_params);
        }

        public class EventBuilder : HitBuilder<EventBuilder>
        {
            public EventBuilder() : base("event") { }
            public EventBuilder SetCategory(string category) => Set("&ec", category);
            public EventBuilder SetAction(string action) => Set("&ea", action);
            public EventBuilder SetLabel(string label) => Set("&el", label);
        }

        public class ExceptionBuilder : HitBuilder<ExceptionBuilder>
        {
            public ExceptionBuilder() : base("exception") { }
            public ExceptionBuilder SetDescription(string description) => Set("&exd", description);
            public ExceptionBuilder SetFatal(bool fatal) => Set("&exf", fatal ? "1" : "0");
        }

        public class ScreenViewBuilder : HitBuilder<ScreenViewBuilder>
        {
            public ScreenViewBuilder() : base("screenview") { }
        }
    }
}
