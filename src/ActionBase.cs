using UnityEngine;

/// <summary>
/// The acting side of a thing on the battlefield: what kind of target it is, its health, and its
/// death. OnDeath raises OnDeathEvent at once and, after the delay, OnDeathEventDestroy with the
/// object, whose handler takes the object away; with no handler the object is destroyed. A death
/// is recorded for the statistics under its death type unless that is DontRegister.
/// </summary>
public class ActionBase : MonoBehaviour
{
    public delegate void Notification();
    public delegate void NotificationFull(GameObject obj);

    public enum ReactionEffect
    {
        None,
        Stun,
        Slow,
    }

    /// <summary>A place next to a blocking object from which it can be attacked.</summary>
    public class AttackLocation
    {
        public ActionBase Owner;
        public Vector3 Position;
    }

    /// <summary>A place on the grid that an object blocks, up to its height.</summary>
    public class BlockedLocation
    {
        public Vector3 Position;
        public float Height;

        public BlockedLocation(Vector3 position, float height)
        {
            Position = position;
            Height = height;
        }
    }

    /// <summary>The Globals.TargetType of this object, as its number.</summary>
    public int TargetType;
    public Globals.TargetExactType exactType;
    public HealthBase health;

    public event Notification OnDeathEvent;
    public event NotificationFull OnDeathEventDestroy;

    protected Globals.DamageType deathType = Globals.DamageType.Normal;
    float destroyIn = -1f;

    public void SetDeathType(Globals.DamageType deathType)
    {
        this.deathType = deathType;
    }

    /// <summary>Whether the object is dying or gone.</summary>
    protected bool Dying
    {
        get { return destroyIn >= 0f; }
    }

    public virtual void OnDeath(float delay = 0f)
    {
        if (Dying)
            return;
        if (deathType != Globals.DamageType.DontRegister)
            GlobalStatistics.DeathDescGroup.AddDescriptor((Globals.TargetType)TargetType, exactType, deathType);
        if (OnDeathEvent != null)
            OnDeathEvent();
        destroyIn = delay;
        if (delay <= 0f)
            Remove();
    }

    /// <summary>Counts down a delayed removal; a subclass's Update must call it.</summary>
    protected virtual void Update()
    {
        if (destroyIn > 0f)
        {
            destroyIn -= Time.deltaTime;
            if (destroyIn <= 0f)
                Remove();
        }
    }

    /// <summary>Ready to act again, as a pooled object handed out anew.</summary>
    protected virtual void OnEnable()
    {
        destroyIn = -1f;
    }

    void Remove()
    {
        destroyIn = 0f;
        if (OnDeathEventDestroy != null)
            OnDeathEventDestroy(gameObject);
        else
            Destroy(gameObject);
    }

}
