// Stand-in for Unity Analytics (UnityEngine.Analytics): records the events it is sent in a static list; sends nothing.
using System.Collections.Generic;

namespace UnityEngine.Analytics {
    public enum AnalyticsResult {
        Ok,
    }

    public static class Analytics {
        /// <summary>Stand-in only, for tests: every custom event sent, in order, with a copy of its data.</summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> StandInSentEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
            Dictionary<string, object> copy = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            StandInSentEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, copy));
            return AnalyticsResult.Ok;
        }
    }
}
