/*
 * Runs a timed cycle through a list of tagged events, with the state saved through JEDataAccess.
 * The store holds the current event's tag idx and its UTC due time, both keyed by
 * eventSystemTag.idx. OnEnable loads this state and starts the first free event if none was
 * stored. Check then runs every frame: before the due time it fires onWaiting and shows the
 * countdown. At the due time it marks the event active, and once the event's tag is set it
 * completes the event and starts the next free one.
 */
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;
using System;
using System.Collections.Generic;
using UnityEngine;



public class JEEventSystem : MonoBehaviour
{
    const string identifier = "ervrernrt";
    const string identifierDate = identifier + "drartrer";

    [System.Serializable]
    public class EventTag
    {
        public JETag.JETagSimple tag;
        public JEDeviceNotification deviceNotification;

        public bool onlyOnce;

    }
    public JETag.JETagSimple eventSystemTag; 

    public bool resetOnGoingNotificaitonOnStartup;

    public List<EventTag> events = new List<EventTag>();

    public bool randomStartEvent;

    public bool autoCompleteEventWhenFinished;

    public int hours;
    public int minutes;
    public int seconds; 
    [ShowOnly]
    public int totalTime;

    [ShowOnly]
    public int timeUntilNextEvent = 0;

    public UILabel[] timeLeft;

    public OnTriggerInteraction onActive, onWaiting, onCompleted;

    EventTag current;
    DateTime nextEvent;

    int tagIdSet;

    void OnValidate()
    {
        // Converts the inspector fields to seconds, for example 1 hour, 2 minutes and 3 seconds
        // give 3723.
        totalTime = (3600 * hours) + (minutes * 60) + seconds;

        foreach (EventTag et in events)
        {
            if (et.deviceNotification == null)
                continue;

            // Events with a device notification take their tag from that notification's tag
            // through Copy.
            et.tag.Copy(et.deviceNotification.notificationTag);
        }
    }

    void OnEnable()
    {
        tagIdSet = JEDataAccess.GetInt(identifier + eventSystemTag.idx, -1);
        nextEvent = JEDataAccess.GetDateTime(identifierDate + eventSystemTag.idx, DateTime.MinValue);
        // Indexing events[0] needs at least one event in the list.
        current = events[0];
        int startPosition = 0;
        if (randomStartEvent)
        {
            startPosition = UnityEngine.Random.Range(0, events.Count);
        }

        if (tagIdSet == -1)
        {
            SetNewEventStart(GetNextFreeId(startPosition));
        }
        else
        {
            Check();

            if (resetOnGoingNotificaitonOnStartup)
            {
                // Finds the stored event and completes it without firing onCompleted, which clears
                // its tag. A fresh event then starts, so an event left running is dropped.
                GetCurrentEvent();
                CompleteCurrent(false);
                SetNewEventStart(GetNextFreeId(startPosition));
            }
        }
    }

    int GetCurrentEvent()
    {
        int i = 0;
        foreach (EventTag et in events)
        {
            if (et.tag.idx == tagIdSet)
            {
                current = et;
                return i;
            }
            i++;
        }

        // Returns events.Count when no event matches tagIdSet. In Check, prevIdx + 1 then wraps to
        // 0 in GetNextFreeId.
        return i;
    }

    void CompleteCurrent(bool run)
    {
        if (current.deviceNotification != null)
        {
            current.deviceNotification.Cancel();
        }
        current.tag.SetNotification(false);

        if (run)
        {
            // Tags of one-time events stay set, so GetNextFreeId skips them from then on.
            // Repeatable tags are cleared.
            if (!current.onlyOnce)
            {
                current.tag.Set(false);
            }

            OnTriggerExtensions.Trigger(onCompleted);
        }
        else
        {
            current.tag.Set(false);
        }
    }

    void Check()
    {
        if (DateTime.UtcNow >= nextEvent)
        {
            int prevIdx = GetCurrentEvent();

            // The tag is set outside this class, or by auto-complete on the frame before. Until
            // then the event keeps its notification and fires onActive every frame.
            if (current.tag.IsSet)
            {
                CompleteCurrent(true);

                SetNewEventStart(GetNextFreeId(prevIdx + 1));
            }
            else
            {
                current.tag.SetNotification(true);
                OnTriggerExtensions.Trigger(onActive);

                if (autoCompleteEventWhenFinished)
                {
                    current.tag.Set(true);
                }

            }
        }
        else
        {
            OnTriggerExtensions.Trigger(onWaiting);
            timeLeft.SafeSetUILabels(Globals.TimeLeftToString((int)(nextEvent - DateTime.UtcNow).TotalSeconds));
        }
    }

    int GetNextFreeId(int start)
    {

        // Starting past the end wraps to 0, for example after the last event has completed.
        if (start >= events.Count)
        {
            start = 0;
        }

        // Scans from start round to the one before it, and clears repeatable tags on the way.
        // Returns -1 when none is free, and SetNewEventStart then does nothing.
        for (int n = 0; n < events.Count; n++)
        {
            // With 4 events and start 2, the scan visits 2, 3, 0 and 1.
            int i = (start + n) % events.Count;
            EventTag et = events[i];
            if (!et.onlyOnce)
            {
                et.tag.Set(false); 
            }

            if (!et.tag.IsSet)
            {
                return i;
            }
        }

        return -1;
    }

    void Update()
    {
        Check();
    }

    void SetNewEventStart(int i)
    {
        if (i < 0)
            return;

        JEDataAccess.SetInt(identifier + eventSystemTag.idx, events[i].tag.idx);

        var dt = DateTime.UtcNow.AddSeconds(totalTime);
        JEDataAccess.SetDateTime(identifierDate + eventSystemTag.idx, dt);

        // Reads back the idx just stored rather than the local value, so the field matches what
        // OnEnable would load.
        tagIdSet = JEDataAccess.GetInt(identifier + eventSystemTag.idx, -1);
        nextEvent = dt;

        if (events[i].deviceNotification != null)
        {
            // All pending device notifications are cancelled before the new one is sent. This
            // happens only when the chosen event has a notification, and that notification is
            // scheduled 5 seconds after the due time.
            for (int j = 0; j < events.Count; j++)
            {
                if (events[j].deviceNotification == null)
                    continue;

                events[j].deviceNotification.Cancel(); 

            }

            events[i].deviceNotification.SendNotification(totalTime + 5, false);
        }

        OnTriggerExtensions.Trigger(onWaiting);

    }
}
