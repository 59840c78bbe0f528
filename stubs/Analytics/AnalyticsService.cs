// Stand-in for a game analytics SDK (design, error, progression and resource events). Plain: it
// keeps the events it is given, in order, and sends nothing.
using System.Collections.Generic;

namespace Analytics
{
    public class AnalyticsEvent
    {
        public string kind;
        public string id;
        public float? value;

        public AnalyticsEvent(string kind, string id, float? value)
        {
            this.kind = kind;
            this.id = id;
            this.value = value;
        }
    }

    public static class AnalyticsService
    {
        static readonly List<AnalyticsEvent> events = new List<AnalyticsEvent>();

        public static bool isInitialized { get; private set; }

        // Every event given so far, oldest first.
        public static List<AnalyticsEvent> sentEvents
        {
            get { return events; }
        }

        public static void Initialize()
        {
            isInitialized = true;
        }

        public static void SendDesignEvent(string eventId, float? value)
        {
            events.Add(new AnalyticsEvent("Design", eventId, value));
        }

        public static void SendErrorEvent(string message)
        {
            events.Add(new AnalyticsEvent("Error", message, null));
        }

        public static void SendProgressionEvent(string status, string progression, int? score)
        {
            events.Add(new AnalyticsEvent("Progression:" + status, progression, score));
        }

        public static void SendResourceEvent(string flow, string currency, float amount, string itemType, string itemId)
        {
            events.Add(new AnalyticsEvent("Resource:" + flow, currency + ":" + itemType + ":" + itemId, amount));
        }
    }
}
