/*
 * Runs a daily-reward chain. A stored day index and the time of the last claim decide whether the
 * next entry of firstTimeCompletedAwards is due; when it is, that entry is triggered once and the
 * index advances. Update and resuming from pause both call OnEnable, so the whole check reruns
 * every frame, and that also drives the countdown that delays the newest completedAwards entry.
 * When the chain ends it either restarts from day -1 or shows a final message and disables itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets.Scripts.System.Security;

public class JEDailyAwards : MonoBehaviour 
{
	public GameObject activeFlag;
	public string version = string.Empty;
	public float secondsBetween = 30.0f;
	public bool debugTime = false;
	public bool debugResetDaysOnStart = false;
	public bool resetOnCompleted = false;
	public List<OnTriggerInteraction> completedAwards = new List<OnTriggerInteraction>();
	public List<OnTriggerInteraction> firstTimeCompletedAwards = new List<OnTriggerInteraction>();
	public bool resetOnMoreThanADay = false;
	public float timeUntilComplete = 10.0f;
	
	public JEDeviceNotification notification;
	
	public OnTriggerInteraction newAward, noMoreAwards;
	
	float cTimeUntilComplete = 0;
	
	public UILabel[] timeUntilNextAward;
	
	public string identifierDate
	{
		get
		{
			return identifier + version + "adrartrer";
		}
	}
	
	public string identifier
	{
		get
		{
			return version + "aervrernrt";
		}
	}
	
	public DateTime lastDate = DateTime.MinValue;
	/// <summary>
	/// -1 means no chain has started; otherwise it indexes the next award in
	/// firstTimeCompletedAwards.
	/// </summary>
	int dayNbr = -1;
	
	void OnEnable()
	{
		if (debugResetDaysOnStart == true)
		{
			JEDataAccess.SetInt(identifier + "day", -1);
			debugResetDaysOnStart = false;
		}
		
		dayNbr = JEDataAccess.GetInt(identifier + "day", -1);
		// The date key includes the notification tag index, so each tag keeps its own last-claim
		// time.
		lastDate = JEDataAccess.GetDateTime(identifierDate + notification.notificationTag.idx, DateTime.MinValue);
		DateTime now = DateTime.UtcNow;
		
		// Storage gets 0 but the local value stays -1 for this pass; the next call reads the
		// stored 0.
		if (dayNbr == -1)
		{
			JEDataAccess.SetInt(identifier + "day", 0);
			lastDate = now;
			JEDataAccess.SetDateTime(identifierDate + notification.notificationTag.idx, lastDate);
		}
		
		DateTime comparingToTomorrow;
		if (debugTime == true)
		{
			comparingToTomorrow = lastDate.AddSeconds(secondsBetween);
		}
		else
		{
			comparingToTomorrow = lastDate.AddDays(1);
		}	
		
		
		if (firstTimeCompletedAwards.Count > dayNbr)
		{
			// With a one-day interval this restarts the chain once more than two days have passed
			// since the last claim. Only the local index is reset, until a claim stores it.
			if (resetOnMoreThanADay == true && now > comparingToTomorrow.AddDays(1))
			{
				dayNbr = 0;
			}	
			
			if (now > comparingToTomorrow)
			{
				newAward.Trigger();
			}
		}
		
		if (activeFlag.activeInHierarchy == true)
		{
			int idx = 0;
			foreach(OnTriggerInteraction item in completedAwards)
			{
				if (dayNbr > idx)
				{
					// Earlier days show at once, but the newest claimed day waits for the
					// countdown. With dayNbr 3, entries 0 and 1 trigger now and entry 2 triggers
					// after cTimeUntilComplete reaches zero.
					if (idx + 1 != dayNbr || idx + 1 == dayNbr && cTimeUntilComplete <= 0)
					{
						item.Trigger();
					}
				}
				idx++;
			}
			
			cTimeUntilComplete -= Time.deltaTime;
			
			if (firstTimeCompletedAwards.Count > dayNbr)
			{
				if (now > comparingToTomorrow)
				{
					newAward.Trigger();
					
					firstTimeCompletedAwards[dayNbr].Trigger();
					dayNbr++;
					JEDataAccess.SetInt(identifier + "day", dayNbr);
					
					lastDate = now;
					JEDataAccess.SetDateTime(identifierDate + notification.notificationTag.idx, lastDate);
					
					if (firstTimeCompletedAwards.Count > dayNbr)
					{
						if (debugTime == true)
						{
							comparingToTomorrow = lastDate.AddSeconds(secondsBetween);
						}
						else
						{
							comparingToTomorrow = lastDate.AddDays(1);
						}	
						// The reminder is scheduled for the seconds left until the next award,
						// which is a full interval because lastDate was just set to now.
						JEDeviceNotification.Send(notification.notificationTag, string.Empty, notification.messageText.ToString(), (int) (comparingToTomorrow - now).TotalSeconds);
					}
					cTimeUntilComplete = timeUntilComplete;
				}
				
				// For example, 90061 seconds left shows as 1.01:01:01.
				JEExtensions.SafeSetUILabels(timeUntilNextAward, new TimeSpan(0, 0, (int) (comparingToTomorrow - now).TotalSeconds).ToString());
			}
			else
			{
				if (resetOnCompleted == true)
				{
					JEDataAccess.SetInt(identifier + "day", -1);
					// Reruns the start-up path, so the chain begins again at day 0.
					OnEnable();
				}
				else
				{
					JEExtensions.SafeSetUILabels(timeUntilNextAward, "No more awards");
					noMoreAwards.Trigger();
					enabled = false;
				}
			}
		}
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus == false)
			OnEnable();
	}
	
	void Update() 
	{
		this.OnEnable();
	}
}
