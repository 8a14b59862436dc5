// Stand-in for the AdMob plugin's demo script: its banner is only recorded as shown or hidden.
using UnityEngine;

public class AdMobPluginDemoScript : MonoBehaviour
{
    public static bool adShown;

    public static void DisableAd()
    {
        adShown = false;
    }
}
