using Assets.Scripts.System.Common;
using UnityEngine;

/// <summary>
/// Shows a challenge that was just completed: its tier's title, description and coins in the
/// labels, then fires onNotification. A challenge without tiers only fires it.
/// </summary>
public class JEGUIAchievementNotification : MonoBehaviour
{
    public UILabel title;
    public UILabel description;
    public UILabel coins;
    public OnTriggerInteraction onNotification;

    public void TriggerNotification(JEChallange challenge)
    {
        if (challenge.Steps() != null)
        {
            if (title != null) title.text = challenge.ChallengeTitleText();
            if (description != null) description.text = challenge.ChallengeDescriptionText();
            if (coins != null) coins.text = challenge.AwardText();
        }
        onNotification.Trigger();
    }
}
