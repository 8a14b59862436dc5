using UnityEngine;

public class JEVungleAd : MonoBehaviour
{
    public OnTriggerInteraction onAdAvailable;
    public OnTriggerInteraction onAdNotAvailable;
    public OnTriggerInteraction onAdCompleted;
    public OnTriggerInteraction onAdNotCompleted;

    [Tooltip("These relate to windows only")]
    public OnTriggerInteraction activateBlocker;
    [Tooltip("These relate to windows only")]
    public OnTriggerInteraction deactivateBlocker;

    public ButtonClicked onAdStart;

    public enum typeOfAd
    {
        Coins,
        Ap
    }
    public typeOfAd adType = typeOfAd.Coins;
    public bool incentive = true;



    private enum state
    {
        notSet,
        AdAvailable,
        AdNotAvailable
    }
    // Use this for initialization
    void Start ()
    {
        onAdStart.OnFullButtonClick += NotificationStatus;
    }

    public void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        if (Clicked)
        {
            // Removing first keeps one subscription after repeated clicks, so completion fires
            // each event once.
            JEVungleAds.completedSuccessFully -= completedSuccessFully;
            JEVungleAds.completedSuccessFully += completedSuccessFully;

            JEVungleAds.PlayAd(incentive, adType);
        }

    }


    void completedSuccessFully(bool status)
    {
        // False means the ad was shown but not completed.
        if (status)
        {
            onAdCompleted.Trigger();

        }
        else
        {
            onAdNotCompleted.Trigger();
        }
        // Unsubscribes so a later ad played by another caller does not trigger these events.
        JEVungleAds.completedSuccessFully -= completedSuccessFully;
    }
 

    // this needs resetting on new scene loads
    private state localState;
    
    void OnEnable()
    {
        // Forces the next Update to raise whichever availability event matches the current status.
        localState = state.notSet;
    }

    void OnApplicationPause(bool pauseStatus)
    {
    }

    void OnDestroy()
    {
        // A result that never came (no ad played, or the scene changed) must not reach this
        // destroyed component.
        JEVungleAds.completedSuccessFully -= completedSuccessFully;
    }

    /// <summary>
    /// Raise the ad available events and not available from looking at the class status
    /// </summary>
    void Update ()
    {
        // Events fire only when availability changes, not every frame.
        if (JEVungleAds.isAdAvailable && localState != state.AdAvailable)
        {
            onAdAvailable.Trigger();
            localState = state.AdAvailable;
        }
        else if (!JEVungleAds.isAdAvailable && localState != state.AdNotAvailable)
        {
            onAdNotAvailable.Trigger();
            localState = state.AdNotAvailable;
        }

        
    }
}
