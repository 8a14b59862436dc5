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

    /// <summary>The pool manager of the level, set by the first JERecyclePoolManager.</summary>
    public static JERecyclePoolManager RecyclePool;

    /// <summary>The layer of the ground's colliders.</summary>
    public static int TerrainLayer = 8;

    /// <summary>The height of the ground under a position: a ray cast down onto the terrain layer, 0 where there is none.</summary>
    public static float SampleHeight(Vector3 pos)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(new Vector3(pos.x, 10000f, pos.z), Vector3.down), out hit, 20000f, 1 << TerrainLayer))
            return hit.point.y;
        return 0f;
    }

    /// <summary>Seconds left as h:mm:ss; below 0 shows 0:00:00.</summary>
    public static string TimeLeftToString(int seconds)
    {
        if (seconds < 0) seconds = 0;
        return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }
}
