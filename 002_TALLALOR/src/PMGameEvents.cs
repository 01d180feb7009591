using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static queue of server events with a record of the ones already viewed.
/// </summary>
public class PMGameEvents : PMComponent
{
    // event queue
    public static List<PMNetworkCore.EventData> eventQueue = new List<PMNetworkCore.EventData>();
    // event ids which has already been viewed
    public static Dictionary<long, bool> eventsViewed = new Dictionary<long, bool>();
    // handlers
    static List<Func<PMNetworkCore.EventData, bool>> eventHandlers = new List<Func<PMNetworkCore.EventData, bool>>();
    // called from eventHandlers to process event by itself or call HandleEvent to process it by default
    public static bool HandleEvent(PMNetworkCore.EventData evt)
    {
        MarkAsViewed(evt);
        return true;
    }
    // traverse event queue in search of recent events; the rest wait while a modal dialog is up
    public static void ProcessEvents()
    {
        DateTime now = PMCore.UTCNow();
        foreach (var evt in eventQueue)
            if (!PMComponent.ModalExists && !eventsViewed.ContainsKey(evt.created_time) && now >= PMNetworkCore.ServerTimeToDateTime(evt.created_time))
            {
                bool usedByHandler = false;
                foreach (var handler in eventHandlers)
                    if (handler(evt)) // event processed by custom handler
                    {
                        usedByHandler = true;
                        break;
                    }
                if (!usedByHandler)
                    HandleEvent(evt);
            }
    }
    /// <summary>
    /// Viewed event ids joined by commas, such as "101,205"; empty when none.
    /// </summary>
    public static string BuildEventsString()
    {
        if (eventsViewed.Count <= 0)
            return string.Empty;
        string eventIds = string.Empty;
        foreach (var kv in eventsViewed)
        {
            if (eventIds != string.Empty)
                eventIds += ",";
            eventIds += kv.Key;
        }
        return eventIds;
    }
    public static void RegisterHandler(Func<PMNetworkCore.EventData, bool> handler)
    {
        if (!eventHandlers.Contains(handler))
            eventHandlers.Add(handler);
    }
    public static void MarkAsViewed(PMNetworkCore.EventData evt)
    {
        if (evt != null)
            eventsViewed[evt.created_time] = true;
    }
}
