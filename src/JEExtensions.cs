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
}
