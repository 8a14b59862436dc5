using Assets.Scripts.Base;
using UnityEngine;

/// <summary>
/// The game's shared settings, kinds and helpers.
/// </summary>
public static class Globals
{
    public enum DamageType
    {
        None,
        Normal,
        Headshot,
        Fire,
        DontRegister,
    }

    public enum TargetType
    {
        None,
        Infantry,
        Building,
        NotAttackable,
    }

    public enum TargetExactType
    {
        None,
        Soldier,
        Zombie,
    }

    public enum AttackType
    {
        Melee,
        Ranged,
    }

    public enum EffectType
    {
        None,
        Slow,
        Stun,
    }

    /// <summary>The size of a grid square in world units.</summary>
    public static float GridSpacing = 2f;

    /// <summary>The surfaces' hit effects that no bullet or weapon of their own holds.</summary>
    public static JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();

    /// <summary>The pool manager of the level, set by the first JERecyclePoolManager.</summary>
    public static JERecyclePoolManager RecyclePool;

    /// <summary>The layer of the ground's colliders.</summary>
    public static int TerrainLayer = 8;

    /// <summary>The height of the ground under a position: a ray cast down onto the terrain layer, 0 where there is none.</summary>
    public static float SampleHeight(Vector3 pos)
    {
        Vector3 normal;
        return SampleHeight(pos, out normal);
    }

    public static float SampleHeight(Vector3 pos, out Vector3 normal)
    {
        RaycastHit hit;
        normal = Vector3.up;
        if (!Physics.Raycast(new Ray(new Vector3(pos.x, 10000f, pos.z), Vector3.down), out hit, 20000f, 1 << TerrainLayer))
            return 0f;
        normal = hit.normal;
        return hit.point.y;
    }

    /// <summary>The angle in degrees between two rotations.</summary>
    public static float RotationDifference(Quaternion a, Quaternion b)
    {
        return Quaternion.Angle(a, b);
    }

    /// <summary>One bit per target type, as ActionBase.TargetType holds them.</summary>
    public static int SetupBits(TargetType[] types)
    {
        int bits = 0;
        foreach (TargetType t in types)
            bits |= 1 << (int)t;
        return bits;
    }

    public static GameObject GetTopParent(GameObject obj)
    {
        return obj.transform.root.gameObject;
    }

    /// <summary>The component on the object or the nearest of its parents, or null.</summary>
    static T InParents<T>(GameObject obj) where T : Component
    {
        for (Transform t = obj.transform; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null)
                return found;
        }
        return null;
    }

    public static bool GetHealthOnObject(GameObject obj, out HealthBase health)
    {
        health = InParents<HealthBase>(obj);
        return health != null;
    }

    public static bool GetActionOnObject(GameObject obj, out ActionBase action)
    {
        action = InParents<ActionBase>(obj);
        return action != null;
    }

    public static JEMaterial GetMaterial(GameObject obj)
    {
        return InParents<JEMaterial>(obj);
    }

    public static JEMaterialManager.MaterialType GetMaterialType(GameObject obj)
    {
        JEMaterial material = GetMaterial(obj);
        return material != null ? material.material : JEMaterialManager.MaterialType.None;
    }

    /// <summary>An empty filter lets every material through.</summary>
    public static bool AffectedMaterial(JEMaterialManager.MaterialType[] affected, JEMaterialManager.MaterialType material)
    {
        return affected == null || affected.Length == 0 || System.Array.IndexOf(affected, material) >= 0;
    }

    /// <summary>The smoothed normal of a mesh collider at a hit; there are no mesh colliders here, so none.</summary>
    public static bool GetMeshColliderNormal(RaycastHit hit, out Vector3 normal)
    {
        normal = hit.normal;
        return false;
    }

    /// <summary>The colour at factor 0..1 along the colours, evenly spaced.</summary>
    public static Color InterpolateColors(float factor, Color[] colors)
    {
        if (colors.Length == 1)
            return colors[0];
        float place = Mathf.Clamp01(factor) * (colors.Length - 1);
        int i = Mathf.Min((int)place, colors.Length - 2);
        float t = place - i;
        Color a = colors[i], b = colors[i + 1];
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    /// <summary>Seconds left as h:mm:ss; below 0 shows 0:00:00.</summary>
    public static string TimeLeftToString(int seconds)
    {
        if (seconds < 0) seconds = 0;
        return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }

    /// <summary>The position set on the ground, raised by the offset and the extra height.</summary>
    public static Vector3 UpdateHeight(Vector3 pos, float offset = 0f, float extra = 0f)
    {
        pos.y = SampleHeight(pos) + offset + extra;
        return pos;
    }

    public static void UpdateHeight(ref Vector3 pos, float offset = 0f)
    {
        pos = UpdateHeight(pos, offset);
    }

    /// <summary>How far b is pitched from a, in degrees from -180 to 180.</summary>
    public static float RotationDifferenceSignedX(Quaternion a, Quaternion b)
    {
        float d = (b.eulerAngles.x - a.eulerAngles.x) % 360f;
        return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
    }
}
