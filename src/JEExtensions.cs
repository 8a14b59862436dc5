using UnityEngine;

/// <summary>
/// The game's helper extensions.
/// </summary>
public static class JEExtensions
{
    /// <summary>The time of a curve's last key, 0 for a curve without keys.</summary>
    public static float AnimationCurveTotalTime(this AnimationCurve curve)
    {
        return curve.length == 0 ? 0f : curve.keys[curve.length - 1].time;
    }

    public static bool GetActionOnObject(this GameObject obj, out ActionBase action)
    {
        return Globals.GetActionOnObject(obj, out action);
    }

    public static bool GetHealthOnObject(this GameObject obj, out HealthBase health)
    {
        return Globals.GetHealthOnObject(obj, out health);
    }

    /// <summary>Sets the text of each label that is there; a missing array sets none.</summary>
    public static void SafeSetUILabels(this UILabel[] labels, string text)
    {
        if (labels == null) return;
        foreach (UILabel label in labels)
            label.SafeSetText(text);
    }
}
