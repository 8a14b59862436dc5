/*
 * Runs time-limited sales offers and fires their start and end interactions. At startup it either
 * restores a running offer or picks at most one eligible offer, judged by cooldowns, a random roll
 * or an explicit request. The id, end time and length are saved through JEDataAccess. Static state
 * is loaded lazily on the first query and shared with other components through GetActiveOffer,
 * GetOfferTimeLeftSeconds and GetFactor. Update watches the offer this instance holds and fires
 * onEnded once it stops being current, whether through expiry or failed conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Assets.Scripts.System.Security;

public class JEOfferManager : MonoBehaviour
{
	/// <summary>
	/// Price multiplier that applies only while the named offer is active; read through GetFactor.
	/// </summary>
	[System.Serializable]
	public class CoinOffer
	{
		public float factor;
		public Offers offer;
	}

	public enum Offers
	{
		None,
		CoinOffer1,
		HeroOffer1,
		HeroOffer2,
		HeroOffer3,
	}

	[System.Serializable]
	public class OfferFrequency
	{
		public Offers offer;
		public int offerLengthSeconds = 120;
		[Range(0f, 100f)]
		public float probability = 1f;
		/// <summary>
		/// If today's local weekday is listed in triggerDays, this returns 100, which always beats
		/// the roll in Start because the roll never exceeds 99.9. Otherwise it returns the
		/// configured probability.
		/// </summary>
		public float probabilityCalculated
		{
			get
			{
				if (triggerDays == null || triggerDays.Length == 0)
				{
					return probability;
				}
				foreach (DayOfWeek d in triggerDays)
				{
					if (DateTime.Now.DayOfWeek == d)
					{
						return 100f;
					}
				}
				return probability;
			}
		}
		/// <summary>
		/// Minimum number of days since this offer's own last end stamp before it may start again.
		/// Start compares against it with a strict greater-than.
		/// </summary>
		public float dayFreqLimit = 1f;
		[Header("Only starts if any are set or there are none")]
		public JETag[] required;
		[Header("Will not start if any are set")]
		public JETag[] disabled;
		public int requiredPlayerLevel;
		public DayOfWeek[] triggerDays;
		public OnTriggerInteraction onStarted;
		public OnTriggerInteraction onEnded;
		/// <summary>
		/// Passes only when every tag in required is set and no tag in disabled is set. Empty
		/// arrays pass.
		/// </summary>
		public virtual bool IsOfferOk()
		{
			foreach (JETag jETag in required)
			{
				if (!jETag.simple.IsSet)
				{
					return false;
				}
			}
			foreach (JETag jETag2 in disabled)
			{
				if (jETag2.simple.IsSet)
				{
					return false;
				}
			}
			return true;
		}
	}

	[System.Serializable]
	public class WeaponOffer : OfferFrequency
	{
		public GlobalStatistics.JEWeapon.Weapons[] weaponNotPurchased;
		public WeaponOffer()
		{
		}
		/// <summary>
		/// Replaces the tag checks entirely. The offer is allowed while at least one listed weapon
		/// is still unbought, or when no list is assigned. An empty list yields false.
		/// </summary>
		public override bool IsOfferOk()
		{
			if (weaponNotPurchased == null)
			{
				return true;
			}
			foreach (GlobalStatistics.JEWeapon.Weapons wid in weaponNotPurchased)
			{
				if (!JEWeaponMenuManager.WeaponBought(wid))
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool debugRemoveOldOffersOnStartup;
	public float daysBetweenAnyOffer = 0.5f;
	public OfferFrequency[] offerSettings;
	public WeaponOffer[] weaponOffers;
	/// <summary>
	/// Offer this instance started or restored. Update clears it once it is no longer the current
	/// offer.
	/// </summary>
	private OfferFrequency activeOffer;
	/// <summary>
	/// Offers asked for by JEOfferRequest. A requested offer skips the random roll in Start, but it
	/// must still pass IsOfferOk and its day limit. It leaves this list when it starts.
	/// </summary>
	public static BetterList<Offers> requestedOffers = new BetterList<Offers>();
	private static bool checkedOffer = false;
	private static Offers currentOffer = Offers.None;
	/// <summary>
	/// End time of the most recent offer, measured against daysBetweenAnyOffer in Start.
	/// </summary>
	private static DateTime lastOfferEnded = DateTime.MinValue;
	private static bool checkedOfferTime = false;
	private static int offerLength;
	private static DateTime nextOfferEnds;

	/// <summary>
	/// Returns the factor of the first entry whose offer is active, or 1 when nothing matches or
	/// offers is null. For example, a factor of 0.5 during CoinOffer1 halves prices.
	/// </summary>
	public static float GetFactor(CoinOffer[] offers)
	{
		if (offers != null)
		{
			foreach (CoinOffer coinOffer in offers)
			{
				if (coinOffer != null && JEOfferManager.GetActiveOffer() == coinOffer.offer)
				{
					return coinOffer.factor;
				}
			}
		}
		return 1f;
	}

	/// <summary>
	/// Get rounded value of new price
	/// </summary>
	public static int GetNewPriceRounded(CoinOffer[] offers, int originalPrice)
	{
		// Example: a price of 99 with factor 0.75 gives 74.25, which rounds to 74.
		return Mathf.RoundToInt((float)originalPrice * JEOfferManager.GetFactor(offers));
	}

	/// <summary>
	/// Loads the saved offer id once, falling back to None if reading throws. Every call then asks
	/// GetOfferTimeLeftSeconds, so an expired offer reads as None.
	/// </summary>
	public static Offers GetActiveOffer()
	{
		if (!JEOfferManager.checkedOffer)
		{
			try
			{
				JEOfferManager.currentOffer = (Offers)JEDataAccess.GetInt("activeOffer", 0);
				Debug.Log("Active offer loaded " + JEOfferManager.currentOffer.ToString());
			}
			catch (Exception)
			{
				JEOfferManager.currentOffer = Offers.None;
			}
			JEOfferManager.checkedOffer = true;
		}
		if (JEOfferManager.GetOfferTimeLeftSeconds() <= 0)
		{
			JEOfferManager.currentOffer = Offers.None;
		}
		return JEOfferManager.currentOffer;
	}

	public static void RemoveActiveOffer()
	{
		// Clears only the saved id and the in-memory value. The saved end time and length are left
		// untouched.
		JEDataAccess.SetInt("activeOffer", 0);
		JEOfferManager.currentOffer = Offers.None;
	}

	/// <summary>
	/// Returns the seconds remaining, plus one; an offer already past its end gives zero or less.
	/// For example, an end 90.4 s away with length 120 gives 91, and an end 5.2 s in the past gives
	/// -5 + 1 = -4, which GetActiveOffer treats as expired.
	/// </summary>
	public static int GetOfferTimeLeftSeconds()
	{
		if (!JEOfferManager.checkedOfferTime)
		{
			JEOfferManager.offerLength = JEDataAccess.GetInt("offerLength", 0);
			DateTime value;
			if (DateTime.TryParse(JEDataAccess.GetString("offerTime"), out value))
			{
				// The saved end time seeds both lastOfferEnded and nextOfferEnds.
				JEOfferManager.lastOfferEnded = (JEOfferManager.nextOfferEnds = value);
				Debug.Log("Offer ended loaded " + JEOfferManager.lastOfferEnded.ToString() + " Offer Length " + JEOfferManager.offerLength);
			}
			JEOfferManager.checkedOfferTime = true;
		}
		TimeSpan timeSpan = JEOfferManager.nextOfferEnds - DateTime.UtcNow;
		// An end time more than offerLength seconds ahead, for example after the clock was set
		// back, counts as ended. nextOfferEnds is then pulled back to now.
		if (timeSpan.TotalSeconds > (double)JEOfferManager.offerLength)
		{
			Debug.Log("Offer ended");
			if (JEOfferManager.currentOffer != Offers.None)
			{
				JEOfferManager.lastOfferEnded = JEOfferManager.nextOfferEnds;
				JEOfferManager.currentOffer = Offers.None;
			}
			JEOfferManager.nextOfferEnds = DateTime.UtcNow;
			return 0;
		}
		return (int)timeSpan.TotalSeconds + 1;
	}

	/// <summary>
	/// Saves the end time, length, id and a per-offer end stamp before updating the statics. It
	/// marks both lazy loads as done so the stored values are not read back over these.
	/// lastOfferEnded is set to the future end, so the gap in a later Start counts from when this
	/// offer finishes.
	/// </summary>
	public void StartOffer(OfferFrequency of)
	{
		DateTime dateTime = DateTime.UtcNow.AddSeconds((double)of.offerLengthSeconds);
		JEDataAccess.SetString("offerTime", dateTime.ToString());
		JEDataAccess.SetInt("offerLength", of.offerLengthSeconds);
		JEDataAccess.SetInt("activeOffer", (int)of.offer);
		JEDataAccess.SetString("lastOfferTime" + ((int)of.offer).ToString(), dateTime.ToString());
		JEOfferManager.offerLength = of.offerLengthSeconds;
		JEOfferManager.lastOfferEnded = (JEOfferManager.nextOfferEnds = dateTime);
		JEOfferManager.currentOffer = of.offer;
		this.activeOffer = of;
		JEOfferManager.checkedOffer = true;
		JEOfferManager.checkedOfferTime = true;
		of.onStarted.Trigger();
	}

	private void Start()
	{
		// Maps each offer id to its last end stamp, with MinValue meaning it has never run.
		Array values = Enum.GetValues(typeof(Offers));
		Dictionary<int, DateTime> dictionary = new Dictionary<int, DateTime>();
		foreach (object obj in values)
		{
			int key = (int)obj;
			dictionary.Add(key, DateTime.MinValue);
		}
		// Debug path that forgets the current offer and the global gap in memory only; saved
		// values are not erased. Per-offer stamps stay at MinValue, so every day limit passes.
		if (this.debugRemoveOldOffersOnStartup)
		{
			// Forcing the lazy load first stops a later load from overwriting the reset below.
			JEOfferManager.GetActiveOffer();
			Debug.Log("Removing old active offers");
			JEOfferManager.currentOffer = Offers.None;
			JEOfferManager.lastOfferEnded = DateTime.MinValue;
		}
		else
		{
			foreach (object obj2 in values)
			{
				int key2 = (int)obj2;
				string @string = JEDataAccess.GetString("lastOfferTime" + key2.ToString());
				DateTime value;
				if (DateTime.TryParse(@string, out value))
				{
					// Remove then Add replaces the MinValue default with the stored stamp.
					dictionary.Remove(key2);
					dictionary.Add(key2, value);
				}
			}
		}
		// Plain offers are tried before weapon offers, and the loop below stops at the first offer
		// it starts.
		List<OfferFrequency> list = new List<OfferFrequency>();
		if (this.offerSettings != null && this.offerSettings.Length > 0)
		{
			list.AddRange(this.offerSettings);
		}
		if (this.weaponOffers != null && this.weaponOffers.Length > 0)
		{
			list.AddRange(this.weaponOffers);
		}
		// A running offer is restored instead of replaced and is removed if its conditions fail.
		// Either way, no new offer is picked in this Start. If no setting matches, activeOffer
		// stays null.
		if (JEOfferManager.GetActiveOffer() != Offers.None)
		{
			foreach (OfferFrequency offerFrequency in list)
			{
				if (offerFrequency.offer == JEOfferManager.GetActiveOffer())
				{
					this.activeOffer = offerFrequency;
					if (!this.activeOffer.IsOfferOk())
					{
						JEOfferManager.RemoveActiveOffer();
					}
				}
			}
			return;
		}
		TimeSpan timeSpan = DateTime.UtcNow - JEOfferManager.lastOfferEnded;
		Debug.Log("Time since last offer " + timeSpan.TotalDays);
		// Allows a new pick when the last end lies in the future or at least daysBetweenAnyOffer
		// days have passed. For example, the default of 0.5 means 12 hours.
		if (JEOfferManager.lastOfferEnded > DateTime.UtcNow || timeSpan.TotalDays >= (double)this.daysBetweenAnyOffer)
		{
			foreach (OfferFrequency offerFrequency2 in list)
			{
				if (offerFrequency2.IsOfferOk())
				{
					DateTime minValue = DateTime.MinValue;
					dictionary.TryGetValue((int)offerFrequency2.offer, out minValue);
					TimeSpan timeSpan2 = DateTime.UtcNow - minValue;
					Debug.Log("Day diff since last offer " + timeSpan2.TotalDays);
					// Example: with dayFreqLimit 1, an offer last ending 1.5 days ago passes,
					// while exactly 1 day does not.
					if (timeSpan2.TotalDays > (double)offerFrequency2.dayFreqLimit)
					{
						// Example: a probability of 1 succeeds roughly once in a hundred rolls.
						float @float = UnityEngine.Random.Range(0f, 99.9f);
						bool flag = @float < offerFrequency2.probabilityCalculated;
						Debug.Log(string.Concat(new object[]
						{
							"Random Number ",
							@float,
							" probability ",
							offerFrequency2.probabilityCalculated
						}));
						if (JEOfferManager.requestedOffers.Contains(offerFrequency2.offer))
						{
							Debug.Log("Offer has been requested!");
							flag = true;
							JEOfferManager.requestedOffers.Remove(offerFrequency2.offer);
						}
						if (flag)
						{
							Debug.Log("Starting offer " + offerFrequency2.offer.ToString());
							this.StartOffer(offerFrequency2);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A failed condition removes the offer here. The GetActiveOffer comparison right after then
	/// sees the removal, so onEnded fires in the same frame.
	/// </summary>
	private void Update()
	{
		if (this.activeOffer == null)
		{
			return;
		}
		if (!this.activeOffer.IsOfferOk())
		{
			JEOfferManager.RemoveActiveOffer();
		}
		bool flag = JEOfferManager.GetActiveOffer() == this.activeOffer.offer;
		if (!flag)
		{
			Debug.Log("Offer Ended " + this.activeOffer.offer.ToString());
			if (JEWeaponMenuManager.manager != null)
			{
				JEWeaponMenuManager.manager.SetFrontMenuInfo();
			}
			this.activeOffer.onEnded.Trigger();
			this.activeOffer = null;
		}
	}
}
