using System;
using System.Collections.Generic;
using Assets.Scripts.Base;
using UnityEngine;

/// <summary>
/// A unit of the tower-defence battle. Its finder (JETDFindClosestPath) walks it along its lane;
/// its attack system fights what comes in range. Initialize takes its health and walk speed from
/// its base values through its attack info. At its death it counts a kill of its unit type and
/// tells OnDeathAlways; at the end of a walk it tells OnPathCompletion.
/// </summary>
public class JETDUnit : ActionBase
{
    [Serializable]
    public class AnimationClipTime
    {
        public AnimationClip clip;
        public float time;
    }

    /// <summary>An action the unit plays in place, such as a hero's skill.</summary>
    public class JETDUnitActions
    {
        public AnimationClip clip;
    }

    public JETag.JETagSimple unitType = new JETag.JETagSimple();
    public string DisplayName;
    public float baseHealth = 100f;
    public float baseWalkSpeed = 2f;
    public float walkSpeed = 2f;
    public JETDPath lane;
    public int LaneNode;
    public JETDUnitAttack attackSystem;
    public JETDUnitAttackInfo attackInfo;
    public Turret.UpdateAttackEvent attackEvent;
    public List<JETDUnitFleeController> fleeControllers = new List<JETDUnitFleeController>();
    public JETDUnitSwitchAttack activeSwitch;
    public List<JETDUnitSwitchAttack> switchQueue = new List<JETDUnitSwitchAttack>();
    public List<AnimationClipTime> idleClips = new List<AnimationClipTime>();
    public AnimationTransitionManager TransitionManager = new AnimationTransitionManager();
    public bool IsPlayingAction;
    public bool isWalking;
    public bool hasBeenActivated;
    public bool hasBeenEnabled;
    [NonSerialized]
    public bool forcedToFollowPath;

    public event Action<JETDUnit> OnDeathAlways;
    public event Action<JETDUnit> onInitialized;
    public event Action<JETDUnit, JETDPath.OnCompletion> OnPathCompletion;

    public Globals.DamageType DeathType
    {
        get { return deathType; }
    }

    void Awake()
    {
        if (health == null)
            health = GetComponent<HealthBase>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        deathType = Globals.DamageType.Normal;
        Initialize();
        hasBeenEnabled = true;
        // A pooled unit handed out again rejoins the grid that its disable left (GridObject adds only in Start).
        GridObject grid = GetComponent<GridObject>();
        if (hasBeenActivated && grid != null && grid.autoAddToGrid)
            grid.AddToGrid();
    }

    void Start()
    {
        hasBeenActivated = true;
        if (onInitialized != null)
            onInitialized(this);
    }

    public HealthBase GetHealth()
    {
        return health;
    }

    /// <summary>Health (keeping its share left) and walk speed from the base values, through the attack info when there is one.</summary>
    public void Initialize()
    {
        walkSpeed = attackInfo != null ? attackInfo.CalculateWalk(baseWalkSpeed) : baseWalkSpeed;
        if (health != null)
        {
            float share = health.MaxHealth > 0f ? health.CurrentHealth / health.MaxHealth : 1f;
            health.MaxHealth = attackInfo != null ? attackInfo.CalculateHealth(baseHealth) : baseHealth;
            health.CurrentHealth = health.MaxHealth * share;
        }
        if (attackSystem != null)
        {
            attackSystem.unit = this;
            attackSystem.Initialize();
        }
    }

    /// <summary>Puts the unit on a lane at a node and walks it on from there.</summary>
    public void SetNewPathAndStartNode(JETDPath path, int startNode)
    {
        lane = path;
        LaneNode = startNode;
        JETDFindClosestPath finder = gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
        if (finder != null)
            finder.FollowPath(path, false);
    }

    /// <summary>A forced unit walks its path even while it has something to attack.</summary>
    public void ForceFollowPath(bool forced)
    {
        forcedToFollowPath = forced;
    }

    /// <summary>Where the unit is walking to: the end of its walk, else of its lane, or where it stands.</summary>
    public Vector3 Destination()
    {
        Vector3 end;
        JETDFindClosestPath finder = gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
        if (finder != null && finder.WalkEnd(out end))
            return end;
        if (lane != null && lane.locations.Count > 0)
            return lane.locations[lane.locations.Count - 1].pos;
        return transform.position;
    }

    /// <summary>Adds an idle clip, or with replace takes the place of the ones it had.</summary>
    public void AddAnimationClipTime(AnimationClipTime clip, bool replace)
    {
        if (replace)
            idleClips.Clear();
        idleClips.Add(clip);
        Animation animation = GetComponent<Animation>();
        if (animation != null && clip.clip != null && animation[clip.clip.name] != null)
            TransitionManager.ChangeTransitionClip(AnimationTransition.Transitions.Idle, animation[clip.clip.name]);
    }

    /// <summary>Tells OnPathCompletion; a unit that reaches a lane's end where a life is lost is gone, unregistered.</summary>
    public void PathCompleted(JETDPath.OnCompletion completion)
    {
        if (OnPathCompletion != null)
            OnPathCompletion(this, completion);
        if (completion == JETDPath.OnCompletion.LoseLife)
        {
            SetDeathType(Globals.DamageType.DontRegister);
            OnDeath();
            if (health != null)
                health.ForceDead(Globals.DamageType.DontRegister);
        }
    }

    public override void OnDeath(float delay = 0f)
    {
        if (Dying)
            return;
        Globals.DamageType type = deathType;
        base.OnDeath(delay);
        if (type != Globals.DamageType.DontRegister && !unitType.IsEmpty())
            JEDamageGroup.AddKillOfType(unitType);
        if (OnDeathAlways != null)
            OnDeathAlways(this);
    }

    /// <summary>Runs the weapon switch under way (its clip plays until it ends), then the next one waiting.</summary>
    protected override void Update()
    {
        base.Update();
        if (activeSwitch != null)
            activeSwitch.RunSwitch();
        if (activeSwitch == null && switchQueue.Count > 0)
        {
            JETDUnitSwitchAttack nextSwitch = switchQueue[0];
            switchQueue.RemoveAt(0);
            nextSwitch.gameObject.SetActive(true);
        }
        if (activeSwitch == null || TransitionManager.Current != AnimationTransition.Transitions.WeaponSwitch)
            TransitionManager.TransitionToState(isWalking ? AnimationTransition.Transitions.Walking : AnimationTransition.Transitions.Idle);
    }
}
