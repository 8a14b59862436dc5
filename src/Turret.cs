using System;
using System.Collections.Generic;
using UnityEngine;

/*
 *	Turret rotates to face a target, and fires at it. Animates in different ways based on its state.
 */
public class Turret : JEBuilderObject.UpgradeAbleObject
{
	// The JE Resource Turret that defines the attack this tower does
	public JETDUnitAttackInfo attackInfo;

	public OnTriggerInteraction onFireStarted;	// Event sent when the turret begins its firing sequence
	public OnTriggerInteraction onFire;			// Event sent when the turret fires
	public OnTriggerInteraction onFireFinished; // Event sent when the turret is done firing
	public OnTriggerInteraction onSleep;		// Event sent when the turret goes to sleep

	// The type of target this turret can attack.
	public Globals.TargetType[] TargetTypes;

	private int targetTypes;

	// The game object that holds the tower animations. Does not need to be set if no animations are used.
	public GameObject animationObject;

	// Turret is going to reTarget to the closest object instead of sticking around
	public bool reTargetClosest = false;

	// When no target can be found the turret will look at this object.
	public GameObject defaultLookAt;
	private float defaultLookAtTimeRemaning;
	public float defaultLookAtTime = 1;

	// What number of extra targets to store internally in the script
	public int excludeRecentTargets;


	// Delay between starting the fire animation and firing.
	public float fireDelay = .25f;

	public AnimationClip[] birthAnimation;
	public float birthTime;
	public AnimationClip[] wakeUp;
	public AnimationClip[] fireAnimation;
	private float cFireDelay;

	// Number of shots fired before the turret reloads.
	public int clipSize = 1;

	public AnimationClip[] sleep;
	public bool spawnEffectUnderParent = false;

	// Number of times the turret has fired this round.
	public int firedRound;

	// Time between shooting multiple times. I.E. fast weapon, dual turret, etc...
	public float timeBetweenClipRounds = .1f;

	// The time the turret will continue to think its firing, and continue to execute damage.
	public float fireTime;

	private float cFireTime;

	public float reloadTime = 1.1f;
	private float internalReloadTime;

	// Turret rotation speed
	public float turnSpeed = 1.1f;
	private float internalTurnSpeed;

	// Time after firing before the turret turns again.
	public float firePauseTime = .25f;

	// Sound played each time the turret fires.
	public JESoundClip fireSound;

	// the current target being aimed at and potentially attacked.
	public Transform myTarget;

	// The location in the turret that effects are spawned from, including the projectile.
	public Transform muzzlePosition;

	// The visual representation of the turret rotation.
	[Tooltip("Must always be set, set as a hidden gameobject if no visual connection should be used")]
	public Transform turretBall;

	// Multiple parts of the spinning cannon are stored here.
	public Transform turretBallX;
	public Transform turretBallY;

	// The angle tolerance in degrees that must be met before the turret fires
	public float degreeDifferenceBeforeFiring = 15;

	// If the turret only rotates along the Y axis, instead of along all axis.
	public bool OnlyRotationAroundYAxis = true;

	// Frequency of targets being scanned and potentially changed.
	public float checkTargetFrequency = .5f;

    // damage dealt to a zombie.
    private float internalDamage;
	public float damage = 4.5f;

	// Damage type this turret delivers
	public Globals.DamageType currentDamageType = Globals.DamageType.Normal;

	// How far a turret can target objects.
	private float internalSightRange;
	public float sightRange = 10;

	// Radius the turret occupies on the grid.
	public float sizeRadius = 1.5f;
	public AnimationCurve rangeExtendedByHeight = new AnimationCurve(new Keyframe[2] { new Keyframe(0, 1), new Keyframe(10, 1.35f) });

	public float InternalSightRange
	{
		get
		{
			return internalSightRange;
		}
	}

	// If there are any pre animations when waking up from sleep
	public float wakeUpTime = 1;

	// set when turret is off for certain periods of time.
	private bool sleepCompleted = true;

	// Ready to target and rotate again.
	private bool wakeUpCompleted = true;

	// Time remaining until the wakeup is completed.
	private float cWakeUp;

	// Timer that when completed lets the turret go into sleep mode.
	public float sleepTimer;
	private float cSleepTimer;
	
	// Damaging group, defining #, type, and stats.
	public JEDamageGroup[] damageGroup;
	private int currentGroup;

	// The different damage types to use:
	[HideInInspector]
	public BetterList<Globals.DamageType> damageTypes = new BetterList<Globals.DamageType>();

	// Target type
	public Globals.TargetType targetType = Globals.TargetType.Building;

	// List Of all targets, uses the closest target by default
	private BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();
    public bool useZoneDamage = true;

	// Setting of when to launch a raycast to determine if it should look at the zombie for targeting.
	public bool checkSight = true;

	// Can be used for multi target towers.
	[Tooltip("can be used for multi target towers")]
	public List<Turret> useDifferentTargets = new List<Turret>();
	public List<Turret> useSameTarget = new List<Turret>();
	private Func<BetterList<GridManager.SphereObject>, BetterList<GridManager.SphereObject>> overrideTargets;

	// Recently attacked targets, only used when no other target is available
	private BetterList<GridManager.SphereObject> recentTargets = new BetterList<GridManager.SphereObject>();
	
	private float cTargetCheckTime = 0;

	// Time until the turret can fire next.
	private float nextFireTime;
	
	// If the turret can move, and when it can move next.
	private float nextMoveTime;

	// Rotation the turret is turning towards.
	private Quaternion desiredRotation;
	private float aimError;
	private HealthBase otherHealth;
	public bool useTurretSwitchForStartup = true;
	
	// Where the turret should always aim.
	private Vector3 aimPoint;
	private GridManager.SphereObject cTargetSphere;

	// Caching values for the ui/other areas.
	[HideInInspector]
	public float totalDamage;
	[HideInInspector]
	public float dps;
	[HideInInspector]
	public float effectDuration;
	[HideInInspector]
	public float apm;

	public System.Action<Turret> onInitialized;

	/// <summary>
	/// Converts the inspector TargetTypes array into the bit mask that GridManager.BetterTargets
	/// filters on.
	/// </summary>
	private void Start()
	{
		targetTypes = Globals.SetupBits(TargetTypes);
		cSleepTimer = sleepTimer;
	}

	public override float Range()
	{
		// A range of zero or less means Initialize has not run yet (Range can be called before
		// OnEnable), so the stats are built on demand.
		if (internalSightRange <= 0)
		{
			Initialize();
		}

		// Sight range is scaled by height above the ground level; with the default curve a turret
		// 10 units up reaches 1.35 times as far, e.g. 10 becomes 13.5.
		return internalSightRange * rangeExtendedByHeight.Evaluate(this.gameObject.transform.position.y - JESniperAdditiveGameLoading.ZeroHeight);
	}

	//sets up references to other components we need to function
	private void OnEnable()
	{
		if (!useTurretSwitchForStartup)
		{
			RunStartAnimations();
		}
		Initialize();
		// Registers the turret's parent on the grid as a Building with sizeRadius, on every enable,
		// since OnDisable removes it.
		GridManager.AddObject(Globals.TargetType.Building, this.transform.parent.gameObject, sizeRadius);
		// Removing then re-adding this turret keeps it in its own group exactly once, while every
		// other member gets its target source replaced by GetDifferentTargets.
		useDifferentTargets.Remove(this);
		foreach (Turret turret in useDifferentTargets)
		{
			turret.overrideTargets = GetDifferentTargets;
		}
		useDifferentTargets.Add(this);

		// Turrets in useSameTarget are handed this turret's current target instead of searching on
		// their own.
		foreach (Turret turret in useSameTarget)
		{
			turret.overrideTargets = GetSameTargets;
		}
	}

	[HideInInspector]
	public float totalTurnSpeed
	{
		get
		{
			return internalTurnSpeed;
		}
	}

	bool useBirth;
	/// <summary>
	/// Rebuilds the cached stats from scratch each call, so totals do not add up across repeated
	/// enables.
	/// </summary>
	public void Initialize()
	{
		totalDamage = 0;
		dps = 0;
		apm = 0;
		effectDuration = 0;
		damageTypes.Clear();
		if (attackInfo != null)
		{
			internalSightRange = attackInfo.CalculateRange(sightRange);
			internalDamage = attackInfo.CalculateDamage(damage);
			internalReloadTime = attackInfo.CalculateTimeBetweenAttacks(reloadTime);
			internalTurnSpeed = attackInfo.CalculateWalk(turnSpeed);
		}
		else
		{
			internalSightRange = sightRange;
			internalDamage = damage;
			internalReloadTime = reloadTime;
			internalTurnSpeed = turnSpeed;
		}
		if (damageGroup == null || damageGroup.Length <= 0)
		{
			totalDamage += internalDamage;
			if (!damageTypes.Contains(currentDamageType))
			{
				damageTypes.Add(currentDamageType);
			}
		}
		else
		{
			// Each damage group is weighted by 1/count because groups are fired in turn, one per
			// shot; with 4 groups each adds a quarter of its damage and DPS.
			float itemToAdd = 1.0f / damageGroup.Length;
			foreach (JEDamageGroup group in damageGroup)
			{
				if (group != null)
				{
					dps += (group.GetDPS() * itemToAdd);
					effectDuration = Mathf.Max(effectDuration, group.GetEffectDuration());
					totalDamage += (group.GetDamage(internalDamage) * itemToAdd);
					if (!damageTypes.Contains(group.DamageType(currentDamageType)))
					{
						damageTypes.Add(group.DamageType(currentDamageType));
					}
				}
			}
		}
		// Damage per reload adds to the DPS from effects; for example 4.5 damage with a 1.1 s
		// reload gives about 4.09, and apm is 60/1.1, about 54.5 attacks a minute.
		dps += (totalDamage / internalReloadTime);
		apm = (1/internalReloadTime) * 60;


		if(onInitialized != null)
		{
			onInitialized(this);
		}
	}

	void RunStartAnimations()
	{
		// A birth animation is only used when UseSettingsFrom asked for one; otherwise a sleeping
		// turret plays its wake-up clips.
		if (useBirth && birthAnimation != null && birthAnimation.Length > 0)
		{
			PlayAnimation(CurrentState.birth, birthAnimation);
		}
		else if (state == CurrentState.sleep)
		{
			PlayAnimation(CurrentState.wakeup, wakeUp);
		}
	}

	private void OnDisable()
	{
		currentGroup = 0;
		cSleepTimer = sleepTimer;
		state = CurrentState.none;
		// Removes the grid entry using targetType, which has to match the type Start registered
		// with (Building by default) or the entry stays behind.
		GridManager.RemoveObject(targetType, this.transform.parent.gameObject);
		myTarget = null;
		cTargetSphere = null;
		if (cActions != null)
		{
			cActions.OnDeathEvent -= OnZombieDestroy;
			cActions = null;
		}
	}

	/// <summary>
	/// Copies rotation and optionally state from the turret being replaced, so an upgrade continues
	/// aiming without snapping back.
	/// </summary>
	public void UseSettingsFrom(Turret old, bool copyState, bool birth)
	{
		if (old == null)
		{
			return;
		}
		useBirth = birth;
		if (copyState)
		{
			state = old.state;
		}
		RunStartAnimations();
		turretBall.rotation = old.turretBall.rotation;
		desiredRotation = old.desiredRotation;
	}

	//updates the rotation of the gun parts
	private void UpdateBallParts()
	{
		if (turretBallX != null)
		{
			turretBallX.rotation = JEExtensions.UpdateTransformRotation(turretBallX.rotation, turretBall.rotation.eulerAngles.x, JEExtensions.RotationAxis.EulerX);
		}
		if (turretBallY != null)
		{
			turretBallY.rotation = JEExtensions.UpdateTransformRotation(turretBallY.rotation, turretBall.rotation.eulerAngles.y, JEExtensions.RotationAxis.EulerY);
		}
	}

	public bool PlayAnimation(CurrentState newState, AnimationClip[] anims, float time = .25f)
	{
		// State is set before any animation plays, so Update's checks see the new state in the
		// same frame.
		state = newState;
		if (anims != null)
		{
			// When there is at least one fire clip per damage group, the clip for the current
			// group is played, keeping the animation in step with the group about to fire.
			if (newState == CurrentState.firing && damageGroup != null && anims.Length > 0 && anims.Length >= damageGroup.Length)
			{
				int animPlayIndex = currentGroup;
				if (animPlayIndex >= damageGroup.Length)
				{
					animPlayIndex = 0;
				}
				animationObject.GetComponent<Animation>().CrossFade(anims[animPlayIndex].name, time);
			}
			else if(anims.Length > 0)
			{
                int playAnimation = UnityEngine.Random.Range(0, anims.Length);
				animationObject.GetComponent<Animation>().CrossFade(anims[playAnimation].name, time);
			}
		}

		switch (newState)
		{
			case CurrentState.birth:
				cWakeUp = birthTime;
				wakeUpCompleted = false;
				break;
			case CurrentState.wakeup:
				cWakeUp = wakeUpTime;
				wakeUpCompleted = false;
				break;
			case CurrentState.sleep:
				onSleep.Trigger();
				sleepCompleted = false;
				break;
			case CurrentState.firing:
				cFireDelay = fireDelay;
				onFireStarted.Trigger();
				break;
		}
		return true;
	}

	/// <summary>
	/// Will be called once the turret animation for sleep has been shown.
	/// </summary>
	public void SleepComplete()
	{
		sleepCompleted = true;
	}

	/// <summary>
	/// Will be called once the turret animation for wakeup has been shown.
	/// </summary>
	public void WakeUpCompleted()
	{
		wakeUpCompleted = true;
	}


	//uses functions to get a target, look at a target, and fire at it when possible.
	private void Update()
	{
		// While the engine is paused no timers run, so reloads and wake-ups freeze instead of
		// finishing during the pause.
		if (JEEnginePause.SystemPaused)
		{
			return;
		}
		
		// A sphere flagged as removed may still reference a live transform, so the target is
		// dropped here before anything uses it.
		if (cTargetSphere != null && cTargetSphere.removed)
		{
			cTargetSphere = null;
			myTarget = null;
		}

		nextFireTime -= Time.deltaTime;
		nextMoveTime -= Time.deltaTime;
		// While waking up the turret neither aims nor fires; the frame after the timer runs out
		// carries on normally.
		if (!wakeUpCompleted && cWakeUp > 0)
		{
			cWakeUp -= Time.deltaTime;
			if( cWakeUp <= 0)
			{
				WakeUpCompleted();
			}
			else
			{
				return;
			}
		}
		// During the fire delay Update returns early, so the turret keeps its aim and the shot is
		// fired when the delay ends.
		if (cFireDelay > 0)
		{
			cFireDelay -= Time.deltaTime;
			if (cFireDelay <= 0)
			{
				cFireTime = fireTime;
				FireProjectile();
			}
			else
			{
				return;
			}
		}
		cTargetCheckTime += Time.deltaTime;
		// Targets are only rechecked every checkTargetFrequency seconds; otherwise the current
		// target is kept.
		if (cTargetCheckTime > checkTargetFrequency)
		{
			cTargetCheckTime = 0;
			//if we don't currently have a target then find one
			if (myTarget == null || targetDistance >= Range())
			{
				GrabNewTargetFromQueue();
				return;
			}
			else
			{
				if (reTargetClosest)
				{
					GrabNewTargetFromQueue();
					if (myTarget == null)
					{
						return;
					}
				}
				else if (!GridManager.IsObjectInRange(targets, turretBall.gameObject, myTarget.gameObject, Range() + 3, checkSight))
				{
					myTarget = null;
					cTargetSphere = null;
					return;
				}
			}
		}
		else if (myTarget == null)
		{
			// The sleep countdown and the idle look-at only run in frames that skip the target
			// check; a missing target is picked up at the next scan.
			if (cSleepTimer > 0)
			{
				cSleepTimer -= Time.deltaTime;
				if (cSleepTimer <= 0)
				{
					PlayAnimation(CurrentState.sleep, sleep);
				}
			}
			if (defaultLookAt != null)
			{
				// The turret only turns toward defaultLookAt after defaultLookAtTime seconds
				// without a target; that timer is reset whenever a target exists.
				if (defaultLookAtTimeRemaning <= 0)
				{
					CalculateAimPosition(defaultLookAt.transform.position);
					if (OnlyRotationAroundYAxis)
					{
						// Keeps the current X and Z tilt and takes only the yaw from the look
						// rotation, so the turret turns flat.
						desiredRotation = Quaternion.Euler(turretBall.rotation.eulerAngles.x, desiredRotation.eulerAngles.y, turretBall.rotation.eulerAngles.z);
					}
					turretBall.rotation = Quaternion.Slerp(turretBall.rotation, desiredRotation, Time.deltaTime * internalTurnSpeed);
				}
			}
			defaultLookAtTimeRemaning -= Time.deltaTime;
			return;
		}
		defaultLookAtTimeRemaning = defaultLookAtTime;

		//find out if we're pointing away from things and change that if necessary
		if (nextMoveTime <= 0)
		{
			CalculateAimError();
			// Aims at the hit location the target's health reports for this damage type rather
			// than at the target's pivot.
			CalculateAimPosition(otherHealth.GetDamageTypeLocation(currentDamageType).transform.position);


			if (OnlyRotationAroundYAxis)
			{
				desiredRotation = Quaternion.Euler(turretBall.rotation.eulerAngles.x, desiredRotation.eulerAngles.y, turretBall.rotation.eulerAngles.z);
			}
			turretBall.rotation = Quaternion.Slerp(turretBall.rotation, desiredRotation, Time.deltaTime* internalTurnSpeed);
			UpdateBallParts();
		}

		if (nextFireTime <= 0)
		{
			// Firing needs to be off cooldown, within the angle tolerance, and within Range
			// measured flat on XZ, ignoring height.
			var difference = Globals.RotationDifference(turretBall.rotation, desiredRotation);
			//if we get to a set angle of rotation then we're OK to fire the gun
			if (state != CurrentState.firing)
			{
				if (otherHealth != null)
				{
					var point1 = this.turretBall.gameObject.transform.position;
					var point2 = this.otherHealth.gameObject.transform.position;
					var distance = point1.DistanceXZ(point2);
					targetDistance = distance;
					if (distance <= Range() && Mathf.Abs(difference) < degreeDifferenceBeforeFiring)
					{
						PlayAnimation(CurrentState.firing, fireAnimation);
						// With no fire delay the shot goes off in this frame, since the Update
						// countdown path only runs while cFireDelay is above zero.
						if (fireDelay <= 0)
						{
							cFireTime = fireTime;
							FireProjectile();
						}
					}
				}
			}
		}
		else
		{
			// During the cooldown, fireTime keeps damage going every frame for a sustained weapon.
			if (cFireTime > 0)
			{
				FireProjectile();
				cFireTime -= Time.deltaTime;
				if (cFireTime <= 0)
				{
					onFireFinished.Trigger();
				}
			}
		}

	}
	float targetDistance;

	/// <summary>
	/// Called on the target's death event; it drops the newest recent-target entry so the dead
	/// target no longer takes up an exclusion slot.
	/// </summary>
	public void OnZombieDestroy()
	{
		if (recentTargets.size > 0)
		{
			recentTargets.RemoveAt(recentTargets.size - 1);
		}
		if (this.gameObject.activeInHierarchy)
		{
			GrabNewTargetFromQueue();
		}
		else
		{
			myTarget = null;
			cTargetSphere = null;
		}
	}

	public BetterList<GridManager.SphereObject> GetSameTargets(BetterList<GridManager.SphereObject> inTargets)
	{
		inTargets.Clear();
		if (overrideTargets == null)
		{
			//only target the same target that this turret is targeting
			if (cTargetSphere != null)
			{
				inTargets.Add(cTargetSphere);
			}
		}
		else
		{
			overrideTargets(inTargets);
		}
		return inTargets;
	}

	public BetterList<GridManager.SphereObject> GetDifferentTargets(BetterList<GridManager.SphereObject> inTargets)
	{
		inTargets.Clear();
		if (overrideTargets == null)
		{
			GridManager.BetterTargets(targetTypes, inTargets);
		}
		else
		{
			overrideTargets(inTargets);
		}

		// Walks backwards so removing an entry does not skip the next one; targets already held by
		// a group member are removed.
		for (int t = inTargets.size - 1; t >= 0; t--)
		{
			GridManager.SphereObject sphereTarget = inTargets[t];
			foreach (Turret turret in useDifferentTargets)
			{
				if (turret.myTarget == sphereTarget.gameObject.transform)
				{
					inTargets.Remove(sphereTarget);
					break;
				}
			}
		}
		return inTargets;
	}

	//grabs the closest target and assigns it to our myTarget variable so we know who to shoot at
	private void GrabNewTargetFromQueue()
	{
		targets.Clear();
		if (overrideTargets == null)
		{
            GridManager.BetterTargets(targetTypes, targets);
			if (this.useDifferentTargets != null)
			{
				for (int t = targets.size - 1; t >= 0; t--)
				{
					GridManager.SphereObject sphereTarget = targets[t];
					foreach (Turret turret in useDifferentTargets)
					{
						// Its own current target stays a candidate, so a rescan can keep it.
						if (turret != this && turret.myTarget == sphereTarget.gameObject.transform)
						{
							targets.Remove(sphereTarget);
							break;
						}
					}
				}
			}
		}
		else
		{
			overrideTargets(targets);
		}

		cleanTargets.Clear();
		recentlyAttackedTargets.Clear();
		// split the targets into ones not recently attacked and recently attacked ones
		foreach (GridManager.SphereObject target in targets)
		{
			if (!recentTargets.Contains(target))
			{
				cleanTargets.Add(target);
			}
			else
			{
				recentlyAttackedTargets.Add(target);
			}
		}
		GridManager.SphereObject newTarget = GridManager.FindClosestInRange(cleanTargets, turretBall.gameObject, Range() + 3, checkSight, true);
		//if there are no new zombie targets then we look at the recently attacked targets.
		if (newTarget == null)
		{
			newTarget = GridManager.FindClosestInRange(recentlyAttackedTargets, turretBall.gameObject, Range() + 3, checkSight, true);
		}
		//if there is a zombie to target then we make it our current target
		
		if (newTarget != null)
		{
			GameObject newTargetObject = newTarget.gameObject;
			if (newTargetObject != null)
			{
				myTarget = newTargetObject.transform;
				cTargetSphere = newTarget;
				otherHealth = newTargetObject.GetComponent(typeof(HealthBase)) as HealthBase;
				if (otherHealth != null && otherHealth.CurrentHealth > 0)
				{
					ActionBase actions = newTarget.GetActions();
					// Unsubscribes from the previous target's death event so a kill never triggers
					// retargeting on a turret that has already moved on.
					if (cActions != null)
					{
						cActions.OnDeathEvent -= OnZombieDestroy;
					}
					cActions = actions;
					cActions.OnDeathEvent += OnZombieDestroy;
					if (excludeRecentTargets > 0)
					{
						// Marks the new target to be added to recentTargets on the first shot, not
						// on selection.
						addedRecentTarget = false;
					}
					if (state == CurrentState.sleep)
					{
						PlayAnimation(CurrentState.wakeup, wakeUp);
					}
					cSleepTimer = sleepTimer;
					return;
				}
			}
		}
		cTargetSphere = null;
		myTarget = null;
	}

	private bool addedRecentTarget = true;
	ActionBase cActions;
	BetterList<GridManager.SphereObject> cleanTargets = new BetterList<GridManager.SphereObject>();
	BetterList<GridManager.SphereObject> recentlyAttackedTargets = new BetterList<GridManager.SphereObject>();

	//calculates where we're aiming so that potentially our projectile can hit a moving player
	private void CalculateAimPosition(Vector3 targetPos)
	{
		aimPoint = new Vector3(targetPos.x+aimError, targetPos.y + aimError, targetPos.z + aimError);
		desiredRotation = Quaternion.LookRotation(aimPoint - turretBall.position , Vector3.up);
	}


	//this would typically be a randomization of some sort for inaccuracy when firing
	private void CalculateAimError()
	{
	}

	public enum CurrentState
	{
		none,		// No state
		firing,		// Playing firing (Attack) animation
		wakeup,		// Playing wakeup (Idle) animation
		sleep,		// Playing sleep (Turning off) animation
		birth,      // Playing birth (Turn on) animation

	};
	private CurrentState state;

	public delegate void UpdateAttackEvent(Globals.DamageType damageIn, float damageAmount, out Globals.DamageType damageOut, out float damageAmountOut);

	public UpdateAttackEvent attackEvent;

	// Fires the current damage group and plays the fire sound.
	public void FireProjectile()
	{
		state = CurrentState.none;
		if (otherHealth == null || otherHealth.IsDead )
		{
			otherHealth = null;
			return;
		}

		firedRound++;

		if (!addedRecentTarget)
		{
			// recentTargets works as a FIFO limited to excludeRecentTargets: the oldest entry goes
			// out before a new one comes in.
			if(recentTargets.size >= excludeRecentTargets)
			{
				recentTargets.RemoveAt(0);
			}
			recentTargets.Add(cTargetSphere);
			addedRecentTarget = true;
		}

		// After clipSize shots the turret waits the full reload; shots within a clip are
		// timeBetweenClipRounds apart.
		if (firedRound >= clipSize)
		{
			nextFireTime = internalReloadTime;
			firedRound = 0;
		}
		else
		{
			nextFireTime = timeBetweenClipRounds;
		}
		nextMoveTime = firePauseTime;

		if (fireSound != null)
		{
			fireSound.PlayClip();
		}

		onFire.Trigger();

		if (damageGroup != null && damageGroup.Length > 0)
		{
			// currentGroup wraps so groups are fired in turn, one per shot.
			if(currentGroup >= damageGroup.Length)
			{
				currentGroup = 0;
			}
            Globals.DamageType damageOut;
            float damageAmountOut;
            UpdateAttack(currentDamageType, internalDamage, out damageOut, out damageAmountOut);
            damageGroup[currentGroup].ExecuteDamage(this.gameObject, null, otherHealth, damageAmountOut, targetTypes, targets, damageOut, null);
			currentGroup++;
		}
	}

	public void UpdateAttack(Globals.DamageType damageIn, float damageAmount, out Globals.DamageType damageOut, out float damageAmountOut)
	{
		if( attackEvent != null)
		{
			// The event may change both damage type and amount; without a handler the inputs pass
			// through unchanged.
			attackEvent(damageIn, damageAmount, out damageIn, out damageAmount);
		}
		damageOut = damageIn;
		damageAmountOut = damageAmount;
	}

}
