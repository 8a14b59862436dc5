// Stand-in for the AdColony ads plugin: no ad network is reached. A rewarded video is available
// when the host says so (v4vcAvailable); showing one raises started, finished and the reward result.
public static class AdColony
{
    public delegate void VideoStartedDelegate();
    public delegate void VideoFinishedDelegate(bool ad_shown);
    public delegate void V4VCResultDelegate(bool success, string name, int amount);

    /// <summary>Set by the host: whether a rewarded video is ready.</summary>
    public static bool v4vcAvailable;

    public static VideoStartedDelegate OnVideoStarted;
    public static VideoFinishedDelegate OnVideoFinished;
    public static V4VCResultDelegate OnV4VCResult;

    public static void Configure(string app_version, string app_id, params string[] zone_ids)
    {
    }

    public static bool IsV4VCAvailable()
    {
        return v4vcAvailable;
    }

    public static bool IsV4VCAvailable(string zone_id)
    {
        return v4vcAvailable;
    }

    public static bool ShowV4VC(bool popup_result, string zone_id)
    {
        if (!v4vcAvailable)
            return false;
        OnVideoStarted?.Invoke();
        OnVideoFinished?.Invoke(true);
        OnV4VCResult?.Invoke(true, zone_id, 1);
        return true;
    }
}
