/*
 * Decides when to show an app-rating prompt and records the player's answer in persistent storage
 * through JEDataAccess. Start counts one launch per run, and OnEnable compares that count, the
 * time since the last prompt and the stored flags to decide whether to fire notYetRated. The three
 * buttons lead to TriggerRate, NeverRate or a reset of the count. Most stored values are kept in
 * static fields after the first read, so every instance shares them.
 */
using System;

using Assets.Scripts.System.Security;

using UnityEngine;

public class JEAppRate : MonoBehaviour
{

    public bool triggerRateOnActivation;

    public bool debug;


    public OnTriggerInteraction onRated;
    public OnTriggerInteraction onNeverRate;
    public OnTriggerInteraction onNotRightNow;
    public ButtonClicked rateButton;
    public ButtonClicked notRightNowButton;
    public ButtonClicked neverRateButton;

    /// <summary>
    /// Copy of the launch count after this run's increment, kept for inspection.
    /// </summary>
    public int debugTimesStarted;

    /// <summary>
    /// Launch count that must be reached before the timed re-prompt can fire.
    /// </summary>
    public int timesReachedBeforeTrigger;

    public OnTriggerInteraction notYetRated;
    public static event Action RateApp;

    private static int triggeredTimes;
    static bool onlyOncePerStart;
    private static bool loadedTriggeredTimes = false;

    private static bool loadedRated;
    private static bool hasRated;

    private static bool loadedNeverRate;
    private static bool neverRate;

    public string bundleVersion = "com.IxneRix.ZombieDefence";
    public string iosVersion = "com.IxneRix.ZombieDefence";



    /// <summary>
    /// Read from storage on every access and not cached, unlike the properties below.
    /// </summary>
    public static bool HasShownTriggerRateNextMenu
    {
        get
        {
            return JEDataAccess.GetBool("showntriggerRate", false);
        }
        set
        {

            JEDataAccess.SetBool("showntriggerRate", value);

        }
    }

    public static bool TriggerRateNextMenu
    {
        get
        {
            return JEDataAccess.GetBool("triggerRate", false);
        }
        set
        {

            JEDataAccess.SetBool("triggerRate", value);

        }
    }

    /// <summary>
    /// Writes HasRated into data at startPos and returns the position just past it, so callers can
    /// chain several fields.
    /// </summary>
    public static int Serialize(byte[] data, int startPos)
    {
        startPos=JEDataSerialization.Serialize(data, startPos, HasRated);
        return startPos;
    }

    public static int Deserialize(byte[] data, int startPos)
    {
        // Assigning through the property also saves the value to JEDataAccess and marks the cache
        // as loaded.
        HasRated=JEDataSerialization.DeserializeBool(data, ref startPos);
        return startPos;
    }
    public static int TriggeredTimes
    {
        get
        {
            // Loads lazily on the first get; the static cache then serves every later read in this
            // run.
            if (!loadedTriggeredTimes)
            {
                triggeredTimes = JEDataAccess.GetInt("triggeredRate", 0);
                loadedTriggeredTimes = true;
            }
            return triggeredTimes;

        }
        set
        {

            // Only the first write in a run is stored, and later writes are ignored until
            // onlyOncePerStart is cleared again.
            if (!onlyOncePerStart)
            {
                JEDataAccess.SetInt("triggeredRate", value);
                triggeredTimes = value;

                loadedTriggeredTimes = true;
                onlyOncePerStart = true;
            }
        }
    }

    public static DateTime LastPromptShown
    {
        get
        {
            // With no stored value this returns DateTime.MinValue, so the five-day check below
            // always passes.
            return JEDataAccess.GetDateTime("triggeredRateTime", DateTime.MinValue);
        }
        set
        {
            JEDataAccess.SetDateTime("triggeredRateTime", value);
        }
    }

    public static bool HasRated
    {
        get
        {
            if (!loadedRated)
            {
                hasRated = JEDataAccess.GetBool("hasRated", false);
                loadedRated = true;
            }
            return hasRated;
        }
        set
        {
            JEDataAccess.SetBool("hasRated", value);
            hasRated = value;
            loadedRated = true;
        }
    }

    public static bool NeverRate
    {
        get
        {
            if (!loadedNeverRate)
            {
                neverRate = JEDataAccess.GetBool("neverRate", false);
                loadedNeverRate = true;
            }
            return neverRate;
        }
        set
        {
            JEDataAccess.SetBool("neverRate", value);
            neverRate = value;
            loadedNeverRate = true;
        }
    }


    // Use this for initialization


    void Start()
    {
        rateButton.OnFullButtonClick += RateButtonClicked;
        neverRateButton.OnFullButtonClick += NeverRateButtonClicked;
        notRightNowButton.OnFullButtonClick += NotNowRateButtonClicked;


        // Reads the stored count, adds one and writes it back, using up this run's single allowed
        // write.
        TriggeredTimes++;

        debugTimesStarted = TriggeredTimes;



    }

    public void RateButtonClicked(ButtonClicked sender, bool Clicked)
    {
        TriggerRate();
    }

    public void NeverRateButtonClicked(ButtonClicked sender, bool Clicked)
    {
        NeverRate = true;
        OnTriggerExtensions.Trigger(onNeverRate);
    }


    public void NotNowRateButtonClicked(ButtonClicked sender, bool Clicked)
    {
        // Resets the launch count so the threshold is counted again from zero; the reset is stored
        // even after this run's launch was counted.
        onlyOncePerStart = false;
        TriggeredTimes = 0;
        TriggerRateNextMenu = false;
        OnTriggerExtensions.Trigger(onNotRightNow);
    }



    public void TriggerRate()
    {
        // After a rating, further calls do nothing unless debug is on.
        if (HasRated && !debug)
        {
            return;
        }

        // Saved before the store page opens, so the prompt stays suppressed even if the player
        // leaves without rating.
        HasRated = true;

        Application.OpenURL("market://details?id=" + bundleVersion);

        OnTriggerExtensions.Trigger(onRated);
    }



    void OnEnable()
    {
        if (triggerRateOnActivation)
            TriggerRate();

        // Prompts when not rated and not declined, and either the first flagged prompt is pending
        // or the flagged prompt was shown before, over five days have passed and the count has
        // reached the threshold; debug alone also forces it. Example: threshold 3, count 3, last
        // prompt six days ago, flag already shown, so the prompt fires.
        if (!HasRated && !NeverRate && ((TriggerRateNextMenu && !HasShownTriggerRateNextMenu) ||
            (HasShownTriggerRateNextMenu && DateTime.UtcNow > LastPromptShown.AddDays(5) && TriggeredTimes >= timesReachedBeforeTrigger)) || debug)
        {
            // Marks the flagged prompt as used, so later prompts depend only on time and count.
            if (TriggerRateNextMenu)
            {
                HasShownTriggerRateNextMenu = true;
            }
            LastPromptShown = DateTime.UtcNow;
            OnTriggerExtensions.Trigger(notYetRated);
        }

    }

}
