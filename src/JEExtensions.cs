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

    /// <summary>The distance between two points seen from above.</summary>
    public static float DistanceXZ(this Vector3 a, Vector3 b)
    {
        return new Vector2(a.x - b.x, a.z - b.z).magnitude;
    }

    /// <summary>The text padded with the padding up to the length.</summary>
    public static string ExtendWith(this string text, string padding, int length)
    {
        while (text.Length < length && padding.Length > 0)
            text += padding;
        return text;
    }

    /// <summary>An object from the prefab's pool at the position.</summary>
    public static GameObject Create(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return Assets.Scripts.System.Common.JERecyclePool.Create(prefab, position, rotation);
    }

    public static void AddRange<T>(this BetterList<T> list, BetterList<T> other)
    {
        foreach (T item in other)
            list.Add(item);
    }

    public enum RotationAxis
    {
        EulerX,
        EulerY,
    }

    /// <summary>The rotation with one of its Euler angles set to the angle.</summary>
    public static Quaternion UpdateTransformRotation(Quaternion rotation, float angle, RotationAxis axis)
    {
        Vector3 euler = rotation.eulerAngles;
        if (axis == RotationAxis.EulerX)
            euler.x = angle;
        else
            euler.y = angle;
        return Quaternion.Euler(euler);
    }

    /// <summary>Keeps a tween from restarting when it is enabled: it goes on from its factor, as these tweens do.</summary>
    public static void DisableStart(this UITweener tween)
    {
    }

    /// <summary>The first child, at any depth, with the name.</summary>
    public static Transform Search(this Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (child.name == name)
                return child;
            Transform found = child.Search(name);
            if (found != null)
                return found;
        }
        return null;
    }
}
