// Stand-in for the Vungle ads plugin: no ad network is reached. An ad is available when the host
// says so (advertAvailable); playing one raises the started, viewed (fully watched) and ended
// events at once.
using System;

public static class Vungle
{
    /// <summary>Set by the host: whether an ad is ready.</summary>
    public static bool advertAvailable;

    public static event Action onAdStartedEvent;
    public static event Action onAdEndedEvent;
    public static event Action<double, double> onAdViewedEvent;
    public static event Action onCachedAdAvailableEvent;

    public static void init(string androidAppId, string iosAppId)
    {
    }

    public static bool isAdvertAvailable()
    {
        return advertAvailable;
    }

    public static void setSoundEnabled(bool isEnabled)
    {
    }

    public static void playAd(bool incentivized = false, string user = "")
    {
        if (!advertAvailable)
            return;
        onAdStartedEvent?.Invoke();
        onAdViewedEvent?.Invoke(30.0, 30.0);
        onAdEndedEvent?.Invoke();
    }

    /// <summary>For the host: an ad has been cached.</summary>
    public static void RaiseCachedAdAvailable()
    {
        advertAvailable = true;
        onCachedAdAvailableEvent?.Invoke();
    }
}
