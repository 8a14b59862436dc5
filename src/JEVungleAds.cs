/*
 * Acts as the one persistent gateway to rewarded video ads. The first instance becomes adSystem
 * and configures AdColony and, if initializeVungle is set, Vungle; static members let any code
 * poll for an ad, play one and receive the outcome. Other code can take over by assigning
 * playWindowsVungle and windowsVungleAdAvailable. Results from every ad source end in
 * completedSuccessFully, and lastView blocks ads and repeat rewards for a few seconds after a
 * rewarded view.
 */
using UnityEngine;
using System;

public class JEVungleAds : MonoBehaviour 
{
	public static Action playWindowsVungle;
	public static Func<bool> windowsVungleAdAvailable;
	public static JEVungleAds adSystem = null;
	public static Action<bool> completedSuccessFully;
	
	public bool initializeVungle = true;
	public string androidId = "YOUR_VUNGLE_ANDROID_APP_ID";
	public string iosVungleID = "YOUR_VUNGLE_IOS_APP_ID";
	public string adColonyAppID = "YOUR_ADCOLONY_APP_ID";
	public string adColonyAppIDIOS = "YOUR_ADCOLONY_IOS_APP_ID";
	public string zoneIDCoinsIOS = "YOUR_ADCOLONY_IOS_COINS_ZONE_ID";
	public string zoneIDApsIOS = "YOUR_ADCOLONY_IOS_APS_ZONE_ID";
	
	public string zoneIDCoins = "YOUR_ADCOLONY_COINS_ZONE_ID";
	public string zoneIDAps = "YOUR_ADCOLONY_APS_ZONE_ID";
	
	public static DateTime lastChecked = DateTime.MinValue;
	public static bool lastState = false;
	private static DateTime lastView = DateTime.MinValue;
	/// <summary>
	/// Returns false for 10 seconds after a rewarded view. Otherwise it polls the sources at most
	/// every 2 seconds, preferring the assigned hook, then AdColony, then Vungle, and caches the
	/// answer in lastState. If no source applies, the previous cached value is kept.
	/// </summary>
	public static bool isAdAvailable
	{
		get
		{
			if (DateTime.UtcNow > lastView.AddSeconds(10))
			{
				if (DateTime.UtcNow > lastChecked.AddSeconds(2))
				{
					lastChecked = DateTime.UtcNow;
					if (windowsVungleAdAvailable != null)
					{
						lastState = windowsVungleAdAvailable();
					}
					else if (AdColony.IsV4VCAvailable() == true)
					{
						lastState = true;
					}
					else if (adSystem != null && adSystem.initializeVungle == true)
					{
						lastState = Vungle.isAdvertAvailable();
					}
				}
				return lastState;
			}
			else
			{
				return false;
			}
		}
	}
	
	float oldVolume; 
	
	public static void PlayAd(bool incentivized, JEVungleAd.typeOfAd adType)
	{
		// Clearing the cache makes isAdAvailable report false until the next poll.
		lastState = false;
		
		if (playWindowsVungle != null)
		{
			playWindowsVungle();	
		}
		else
		{
			if (adSystem == null)
				return;
			
			string zone = adSystem.zoneIDCoins;
			// Coins uses the coins zone; every other ad type uses the Aps zone.
			switch(adType)
			{
			case JEVungleAd.typeOfAd.Coins:
				break;
			default:
				zone = adSystem.zoneIDAps;
				break;
			}
			
			if (AdColony.IsV4VCAvailable(zone) == true)
			{
				AdColony.ShowV4VC(false, zone);
			}
			else if (adSystem != null && adSystem.initializeVungle == true)
			{
				Vungle.setSoundEnabled(false);
				Vungle.playAd(incentivized);
			}
		}
	}
	void Awake()
	{
		if (adSystem != null)
		{
			// Only this component is removed, not its GameObject.
			Destroy(this);
			return;
		}
		
		adSystem = this;
		
		// DontDestroyOnLoad applies only to root objects, so the object is detached first.
		transform.parent = null;
		
		DontDestroyOnLoad(gameObject);
		
		// Both zone IDs are passed together as one comma-joined string.
		AdColony.Configure("1.0", adColonyAppID, new string[]{zoneIDCoins + "," + zoneIDAps});
		
		if (initializeVungle == true)
		{
			Vungle.init(androidId, iosVungleID);
		}
	}
	
	void OnVideoStarted()
	{
	}
	
	void OnVideoFinished(bool ad_shown)
	{
	}
	
	void OnAdAvailabilityChange(bool available, string zone_id) 
	{
	}
	
	public static void WindowsVungleAdFinished()
	{
		if (adSystem != null)
		{
			adSystem.onAdEndedEvent();
		}
	}
	
	public static void WindowsVungleAdViewed(float watched, float length)
	{
		if (adSystem != null)
		{
			adSystem.onAdViewedEvent(watched, length);
		}
	}
	
	void OnV4VCResult(bool success, string name, int amount)
	{
		// A success within 5 seconds of the last rewarded view is reported as a failure, so one
		// view cannot reward twice.
		if (DateTime.UtcNow > lastView.AddSeconds(5) && success == true)
		{
			lastView = DateTime.UtcNow;
			if (completedSuccessFully != null)
			{
				completedSuccessFully(true);
			}
		}
		else
		{
			if (completedSuccessFully != null)
			{
				completedSuccessFully(false);
			}
		}
	}
	
	void OnEnable()
	{
		Vungle.onAdStartedEvent += onAdStartedEvent;
		Vungle.onAdEndedEvent += onAdEndedEvent;
		Vungle.onAdViewedEvent += onAdViewedEvent;
		Vungle.onCachedAdAvailableEvent += onCachedAdAvailableEvent;
		// AdColony callbacks are plain assignments, replacing any handler set earlier.
		AdColony.OnVideoStarted = OnVideoStarted;
		AdColony.OnVideoFinished = OnVideoFinished;
		AdColony.OnV4VCResult = OnV4VCResult;
	}
	
	private void OnDisable() 
	{
		Vungle.onAdStartedEvent -= onAdStartedEvent;
		Vungle.onAdEndedEvent -= onAdEndedEvent;
		Vungle.onAdViewedEvent -= onAdViewedEvent;
		Vungle.onCachedAdAvailableEvent -= onCachedAdAvailableEvent;
	}
	
	
	private void onAdStartedEvent()
	{
		Debug.Log("onAdStartedEvent");
	}
	
	private void onAdEndedEvent()
	{
		Debug.Log("onAdEndedEvent");
		
		// Any end of a Vungle ad counts as a success and starts the view cooldown.
		lastView = DateTime.UtcNow;
		if (completedSuccessFully != null)
		{
			completedSuccessFully(true);
		}
	}

	private void onAdViewedEvent(double watched, double length)
	{
		Debug.Log("onAdViewedEvent. watched: " + watched + ", length: " + length);
		
		// A view counts only if more than 80 percent was watched. For example, 25 of 30 seconds
		// (0.83) succeeds, while 20 of 30 (0.67) fails.
		if (DateTime.UtcNow > lastView.AddSeconds(5) && length > 0 && (watched / length) > 0.80f)
		{
			lastView = DateTime.UtcNow;
			if (completedSuccessFully != null)
			{
				completedSuccessFully(true);
			}
		}
		else
		{
			if (completedSuccessFully != null)
			{
				completedSuccessFully(false);
			}
		}
	}
	
	private void onCachedAdAvailableEvent()
	{
		Debug.Log("onCachedAdAvailableEvent");
	}
}
