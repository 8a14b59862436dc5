/*
 * Runs a scoped gun each frame. It handles aim toggling, fire-button input, a hold-breath curve,
 * vignette tweening and zoom. It fires rays from the screen centre through SniperTravelBullet
 * objects and applies damage, critical strikes and material-based piercing when those bullets
 * report hits. A bullet-follow camera slows time, chases a tracked projectile and lingers on its
 * impact. Item buttons can swap in other bullet codes. The selectedItem index ties ClickStatus,
 * BulletUsageUpdate and FireBullet together. stayOnHit ties OnBulletHit, TrackBullet and
 * TrackBulletFinished together. Awake must run before Start, and Start must run before the static
 * camera helpers can be used.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Base;
using Assets.Scripts.Health;
using Assets.Scripts.System.Math;
using UnityEngine;

public class SniperScope : MonoBehaviour
{
	/// <summary>
	/// A group excludes an object from damage in DamageObject only when both its target type and
	/// its exact type match.
	/// </summary>
	[System.Serializable]
	public class Group
	{
		public Globals.TargetType excludes;
		public Globals.TargetExactType excludesExact;
	}

	[System.Serializable]
	public class PowerChargeLevels
	{
		public OnTriggerInteraction onPowerChargedStepReached;
		public OnTriggerInteraction onPowerChargedStepEnded;
		[Range(0, 1)]
		public float powerLevel = 0.5f;
		[HideInInspector]
		public bool triggered = false;
	}

	public OnTriggerInteraction onBulletFollowStarted;
	public OnTriggerInteraction onBulletFollowEnded;

	public Camera bulletFollowCam;
	public GameObject bulletFollowCamStartPosition;


	public Camera JEGUICamera;
	public GameObject flashLight;

	/// <summary>
	/// DamageObject refuses damage to any object whose action TargetType equals one of these
	/// entries.
	/// </summary>
	public Globals.TargetType[] excludes;
	public Group[] groupExcludes;
	public OnTriggerInteraction onWeaponPauseStarted;

	public OnTriggerInteraction onWeaponPauseEnded;

	/// <summary>
	/// Set in Awake, so it holds the most recently awakened scope.
	/// </summary>
	public static SniperScope instance;


	public int levelReqPowerCharge = 1;
	[HideInInspector]
	public List<GlobalStatistics.JEItem> itemsBound = new List<GlobalStatistics.JEItem>();
	[HideInInspector]
	public List<SniperTravelBullet> bulletCodes = new List<SniperTravelBullet>();
	[HideInInspector]
	public List<UILabel> itemNbrLabel = new List<UILabel>();
	[HideInInspector]
	public List<ButtonClicked> itemButtonSelection = new List<ButtonClicked>();
	[HideInInspector]
	public List<JEGUIItemBinder> guiItemBinder = new List<JEGUIItemBinder>();

	public bool activateAutoAim;
	[HideInInspector]
	public Color vignetteColor;
	public Color baseVignetteColor;
	public float baseVignette = 0.33f;
	public float tweenVignetteSpeed = 1.5f;

	public bool throwItem;

	public float transitionTime = 5.0f;
	[HideInInspector]
	public bool takingDamage = false;
	public float sensitivity = 4;
	public float normalZoom = 40;


	public float blurMaxSpread = 0.6f;
	[HideInInspector]
	public bool hasBeenEnabled = false;

	public bool recoilRecovery = true;
	public float recoilRecStrength = 0.5f;
	public float recoilMinAmount = 1.0f;
	public float recoilMaxAmount = 2.0f;
	public float recoilFactor = 1;
	public float recoilLatMaxAmount = 0.2f;

	public float shakeOnBreathAmount = 0.1f;
	public float shakeFalloff = 0.9f;

	public float bulletSpeedFactor = 1;

	/// <summary>
	/// The last key's time sets how long a breath-in or breath-out lasts; with these defaults each
	/// takes 0.25 seconds.
	/// </summary>
	public AnimationCurve breathIn = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.15f, 0.5f), new Keyframe(0.25f, 1));
	public AnimationCurve breathOut = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.15f, 0.5f), new Keyframe(0.25f, 0));

	/// <summary>
	/// Starts true so that a release before any completed breath-in plays no breath-out curve or
	/// sound.
	/// </summary>
	private bool breathOutDone = true;
	[HideInInspector]
	public float breathInOutModifier = 1;

	public float criticalStrikeChance;
	public float criticalStrikeMin = 1.5f;
	public float criticalStrikeMax = 5.5f;

	[HideInInspector]
	public int splitBullet = 0;
	[HideInInspector]
	public bool nextHitCritical = false;
	[HideInInspector]
	public bool killShot = false;
	[HideInInspector]
	public int repeatFireTimes = 1;
	[HideInInspector]
	public bool consumeAmmo = true;

	public delegate void NotificationStatus();
	public NotificationStatus OnCriticalHit;
	public NotificationStatus OnFireWeapon;
	public NotificationStatus OnPreFireWeapon;

	[HideInInspector]
	public bool crippleOnHit;
	[HideInInspector]
	public JEDamageOverTime damageOverTime = null;
	[HideInInspector]
	public float shakeAmount = 1.0f;
	[HideInInspector]
	public float shakeStart;

	[HideInInspector]
	public int targetTypesForLuckyBullets = 0;

	public List<JEFollowGroup> followGroups = new List<JEFollowGroup>();

	public bool showScope = true;

	private float cRecoil = 0;

	private BlurEffect blurScript;
	private float cTransTime;

	/// <summary>
	/// TriggerFire reads this list to decide whether the weapon's fire start counts as skipped.
	/// </summary>
	private List<OnTriggerInteraction> syncedActions = new List<OnTriggerInteraction>();
	/// <summary>
	/// A buffer that is refilled on every lucky-bullet lookup instead of being allocated per hit.
	/// </summary>
	private BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

	/// <summary>
	/// Changes only the first follow group whose connectedSkill matches, because of the break. It
	/// activates that group and sets its target name, or deactivates it. With no match, nothing
	/// changes.
	/// </summary>
	public void ActivateGroup(GlobalStatistics.JESkill.Skills connectedSkill, bool status, string targetName)
	{
		foreach (JEFollowGroup group in followGroups)
		{
			if (group.connectedSkill == connectedSkill)
			{
				if (status)
				{
					group.Activate();
					group.targetName = targetName;
				}
				else
				{
					group.DeActivate();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Does nothing until a weapon is assigned.
	/// </summary>
	public void NotifiyWeaponOfChange()
	{
		if (CurrentWeapon != null)
		{
			SniperWeaponSwitcher.UpdateWeaponFactors(CurrentWeapon.weapon);
		}
	}

	[HideInInspector]
	public int ammoLevel = 0;

	public float liftFactor = 0.01f;
	public float targetDistance = 10;

	[HideInInspector]
	public float balanceModifier = 1f;

	[HideInInspector]
	public float chargeTimer = 0;

	[HideInInspector]
	public float chargeModifier = 1f;

	[HideInInspector]
	public float DamageFactor = 1;

	[HideInInspector]
	public float ReloadSpeedFactor = 1;

	[HideInInspector]
	public float WeaponRecoveryFactor = 1;

	[HideInInspector]
	public float PiercingAbility = 1;

	[HideInInspector]
	public float ammoModifier = 1;

	public SniperFireController guiFireButton;

	private SniperWeapon cWeapon;

	public SniperWeapon CurrentWeapon
	{
		get { return cWeapon; }
		set { cWeapon = value; }
	}


	/// <summary>
	/// Resets per-scene state: no split pellets, engine unpaused and normal time scale. This
	/// matters because the bullet-follow code changes Time.timeScale.
	/// </summary>
	private void Awake()
	{
		splitBullet = 0;
		instance = this;
		JEEnginePause.SystemPaused = false;
		Time.timeScale = 1;
	}

	/// <summary>
	/// Instantly resets every OnTriggerInteraction on the button's GameObject, which clears its
	/// selected look; i must be a valid button index.
	/// </summary>
	private void ResetStatus(int i)
	{
		OnTriggerInteraction[] onTriggers = itemButtonSelection[i].gameObject.GetComponents<OnTriggerInteraction>();
		foreach (OnTriggerInteraction inTrigger in onTriggers)
		{
			inTrigger.ResetTriggerInstant();
		}
	}

	/// <summary>
	/// Bound to every item button in Start and acts only on presses. For the sender, a consumable
	/// item is used at once and never stays selected. A non-consumable item toggles: the first
	/// click selects it and fires its triggers, and a second click deselects it. Every other button
	/// is reset, so at most one stays highlighted. Example: with slot 2 selected, clicking slot 1
	/// gives selectedItem 1 and resets slots 0 and 2.
	/// </summary>
	public void ClickStatus(ButtonClicked sender, bool Clicked)
	{
		if (!Clicked)
		{
			return;
		}
		for (int i = 0; i < itemButtonSelection.Count; i++)
		{
			if (itemButtonSelection[i] == sender)
			{
				if (itemsBound[i].usage == GlobalStatistics.JEItem.UsageForm.Consume)
				{
					if (itemsBound[i].itemsOnLevel > 0)
					{
						JEConsumeItem con = itemsBound[i].throwItem.GetComponent<JEConsumeItem>();
						// If Consume refuses, the count is left alone, but the selection is still
						// cleared below.
						if (con.Consume())
						{
							guiItemBinder[i].onConsumed.Trigger();
							itemsBound[i].UseItem(1);

							if (itemsBound[i].itemsOnLevel <= 0)
							{
								guiItemBinder[i].onEmpty.Trigger();
							}
						}
					}
					selectedItem = -1;
					ResetStatus(i);
				}
				else if (selectedItem != i)
				{
					selectedItem = i;
					OnTriggerInteraction[] onTriggers = itemButtonSelection[i].gameObject.GetComponents<OnTriggerInteraction>();
					foreach (OnTriggerInteraction inTrigger in onTriggers)
					{
						inTrigger.Trigger();
					}
				}
				else
				{
					selectedItem = -1;
					ResetStatus(i);
				}
			}
			else
			{
				ResetStatus(i);
			}
		}

		sender.isClicked = false;
	}

	private bool buttonStatePause = false;

	private void Start()
	{
		if (blurScriptHolder)
		{
			blurScript = blurScriptHolder.GetComponent<BlurEffect>();
		}
		// The static camera exists only after Start, so MainCamera, SnipeObject, SnipeAboveAndDown
		// and FireBullet depend on Start having run.
		staticMainCamera = mainCamera;
		shake = staticMainCamera.GetComponent<SniperCameraShake>();
		// Adds the shake component if it is missing, so the static shake reference is not left
		// empty.
		if (shake == null)
		{
			staticMainCamera.gameObject.AddComponent<SniperCameraShake>();
			shake = staticMainCamera.GetComponent<SniperCameraShake>();
		}

		controller = joystickControl.GetComponent<UIJoystick>();
		SniperMouse.touchController = controller;

		currentFieldOfView = mainCamera.fieldOfView;
		foreach (ButtonClicked button in itemButtonSelection)
		{
			button.SafeBindButtonClicked(ClickStatus);
		}
		// Flips the backing field and then sets the property back to the inspector value, so the
		// setter sees a change and fires the matching enable or disable trigger. Example: starting
		// with true, the field becomes false, and setting true fires onEnableAim.
		bool initialEnableAim = _enableAim;
		_enableAim = !(_enableAim);
		enableAim = initialEnableAim;
	}

	[HideInInspector]
	public bool enableAimClick = false;

	public GameObject joystickControl;
	public bool useTouch = false;
	private UIJoystick controller;

	private float currentFieldOfView;
	private int selectedItem = -1;

	public Camera scopeCamera;
	public Camera mainCamera;
	private static Camera staticMainCamera;

	public bool _enableAim = false;
	public OnTriggerInteraction onEnableAim;
	public OnTriggerInteraction onDisableAim;

	public static Camera MainCamera
	{
		get
		{
			return staticMainCamera;
		}
	}

	public bool enableAim
	{
		get
		{
			return _enableAim;
		}
		// Fires a trigger only on a real transition; assigning the current value just stores it.
		// Both triggers are optional.
		set
		{
			if (onEnableAim && !_enableAim && value)
			{
				onEnableAim.OnTrigger(false);
			}
			else if (onDisableAim && _enableAim && !value)
			{
				onDisableAim.OnTrigger(false);
			}
			_enableAim = value;
		}
	}

	public bool holdBreath = false;
	private bool breathInDone = false;
	private float timeToBreath = 0;

	public static SniperCameraShake shake;

	public GameObject blurScriptHolder;
	public JESoundClip breathInComplete;
	public JESoundClip breathOutComplete;

	private bool firstFrame = false;

	/// <summary>
	/// Marks the weapon as after-fire once per shot; further calls while the flag is set change
	/// nothing. skippedFireStart records whether the pause-start action is in syncedActions.
	/// TriggerFireCompleted clears the flag.
	/// </summary>
	private void TriggerFire()
	{
		if (!CurrentWeapon.afterFireTrigger)
		{
			if (!syncedActions.Contains(onWeaponPauseStarted))
			{
				CurrentWeapon.skippedFireStart = false;
			}
			else
			{
				CurrentWeapon.skippedFireStart = true;
			}
			CurrentWeapon.afterFireTrigger = true;
		}
	}

	private void TriggerFireCompleted()
	{
		if (CurrentWeapon.afterFireTrigger)
		{
			CurrentWeapon.afterFireTrigger = false;
		}
	}

	private void Update()
	{
		// While the engine is paused nothing here runs, including the deferred bullet-follow
		// finish.
		if (JEEnginePause.SystemPaused)
		{
			return;
		}
		// Keeps driving the follow camera with the stored bullet, so the hit pause counts down and
		// TrackBulletFinished can complete.
		if (finishedDuringStay)
		{
			TrackBullet(finishedBullet);
		}
		SniperMouse.useTouch = useTouch;
		// Without a weapon, the fire button is disabled and vignette, breath and zoom are not
		// updated this frame.
		if (CurrentWeapon == null)
		{
			guiFireButton.isClicked = false;
			guiFireButton.CanFire(false, false);
			return;
		}

		BulletUsageUpdate();
		bool fireNow = false;
		// Counts seconds since the last shot; FireBullet resets it to 0.
		cWeapon.lastFireTime += Time.deltaTime;

		// During a reload this runs every frame: it advances reload progress, drops aim and held
		// breath, and keeps the fire button cleared and disabled.
		if (CurrentWeapon.guiInteraction.IsReloading)
		{
			CurrentWeapon.guiInteraction.ShowVisuals();
			CurrentWeapon.WeaponReloadStarted();
			if (CurrentWeapon.hasBeenFired)
			{
				TriggerFireCompleted();
				CurrentWeapon.hasBeenFired = false;
			}
			cWeapon.weapon.ReloadBullets(Time.deltaTime);
			enableAim = false;
			holdBreath = false;
			guiFireButton.isClicked = false;
			guiFireButton.isPushed = false;
			guiFireButton.CanFire(false, false);
		}
		else if (showScope && !throwItem)
		{
			bool canFire = cWeapon.weapon.PeakFireBullet() && cWeapon.weapon.bulletsInMag > 0;
			// hasBeenFired is cleared only once the weapon can fire again, which ends the
			// after-fire state from TriggerFire.
			if (CurrentWeapon.hasBeenFired && canFire)
			{
				TriggerFireCompleted();
				CurrentWeapon.hasBeenFired = false;
			}
			else if (!holdBreath && canFire)
			{
				TriggerFireCompleted();
			}
			CurrentWeapon.WeaponReloadEnded();

			// buttonStatePause makes the pause triggers fire on edges only: start once when firing
			// becomes impossible, and end once when it returns.
			if (canFire)
			{
				if (buttonStatePause)
				{
					onWeaponPauseEnded.Trigger();
					buttonStatePause = false;
				}
			}
			else if (!buttonStatePause)
			{
				onWeaponPauseStarted.Trigger();
				buttonStatePause = true;
			}

			// Restores aim that the hidden-scope branch below remembered. Reloading sets enableAim
			// false but leaves hasBeenEnabled alone, so aim also comes back after a reload.
			if (hasBeenEnabled)
			{
				enableAim = true;
			}
			// A one-shot toggle request; hasBeenEnabled follows the result so the remembered aim
			// state matches the toggle.
			if (enableAimClick)
			{
				enableAim = !enableAim;
				hasBeenEnabled = enableAim;
				enableAimClick = false;
			}

			// For non-automatic weapons, pressing sets holdBreath and releasing with a click fires
			// once. For automatic weapons, every frame the button is pushed fires. On release, an
			// automatic weapon gets FireButtonPushed but no shot.
			if (guiFireButton != null && cWeapon.weapon.PeakFireBullet())
			{
				guiFireButton.CanFire(enableAim, false);
				if (holdBreath && !guiFireButton.isPushed && guiFireButton.isClicked)
				{
					cWeapon.FireButtonPushed();
					if (cWeapon.weapon.fireMode != Weapon.FireType.Automatic)
					{
						fireNow = true;
						TriggerFire();
					}
					holdBreath = false;
					guiFireButton.isClicked = false;
				}
				else if (guiFireButton.isPushed)
				{
					if (cWeapon.weapon.fireMode == Weapon.FireType.Automatic)
					{
						fireNow = true;
						TriggerFire();
					}
					else
					{
						cWeapon.FireButtonPushed();
					}
					holdBreath = true;
					guiFireButton.isClicked = false;
				}
				else
				{
					holdBreath = false;
				}
			}
			else if (cWeapon.weapon.fireMode != Weapon.FireType.Automatic)
			{
				guiFireButton.CanFire(false, false);
			}
		}
		else
		{
			guiFireButton.CanFire(false, false);
			if (enableAim)
			{
				hasBeenEnabled = true;
			}
			enableAim = false;
		}

		// Called on every frame the button is not pushed, not just on the release frame.
		if (!guiFireButton.isPushed)
		{
			cWeapon.FireButtonReleased();
		}

		// Skipped while taking damage so this block leaves the vignette alone. Alpha eases toward
		// the larger of vignetteColor's alpha and the weapon's alpha (while aiming) or
		// baseVignette (otherwise). Example: from 0.33 toward 0.8 at speed 1.5 and dt 0.02, alpha
		// moves by 0.47×0.03 ≈ 0.014. Within 0.01 it snaps to the target.
		if (!takingDamage)
		{
			float alphaDiff = 0;
			float targetAlpha = 0;
			Vector3 colorDiff = new Vector3(vignetteColor.r, vignetteColor.g, vignetteColor.b) - new Vector3(SniperHealth.Current.vignette.color.r, SniperHealth.Current.vignette.color.g, SniperHealth.Current.vignette.color.b);
			if (enableAim && showScope && !throwItem)
			{
				alphaDiff = Mathf.Max(vignetteColor.a, CurrentWeapon.vignetteAlpha) - SniperHealth.Current.vignette.alpha;
				targetAlpha = Mathf.Max(vignetteColor.a, CurrentWeapon.vignetteAlpha);
			}
			else
			{
				alphaDiff = Mathf.Max(vignetteColor.a, baseVignette) - SniperHealth.Current.vignette.alpha;
				targetAlpha = Mathf.Max(vignetteColor.a, baseVignette);
			}

			if (Mathf.Abs(alphaDiff) > 0.01f)
			{
				SniperHealth.Current.vignette.alpha += alphaDiff * tweenVignetteSpeed * Time.deltaTime;
			}
			else
			{
				SniperHealth.Current.vignette.alpha = targetAlpha;
			}

			// RGB eases in the same way; once the squared RGB distance is 0.1 or less (a distance
			// of about 0.32), it snaps to vignetteColor and keeps the current alpha.
			if (colorDiff.sqrMagnitude > 0.1f)
			{
				Color tweened = SniperHealth.Current.vignette.color;
				tweened.r += colorDiff.x * tweenVignetteSpeed * Time.deltaTime;
				tweened.g += colorDiff.y * tweenVignetteSpeed * Time.deltaTime;
				tweened.b += colorDiff.z * tweenVignetteSpeed * Time.deltaTime;
				tweened.a = SniperHealth.Current.vignette.alpha;
				SniperHealth.Current.vignette.color = tweened;
			}
			else
			{
				Color reached = vignetteColor;
				reached.a = SniperHealth.Current.vignette.alpha;
				SniperHealth.Current.vignette.color = reached;
			}
		}

		if (enableAim && showScope && !throwItem)
		{
			CurrentWeapon.ShowVisuals();
			CurrentWeapon.guiInteraction.ShowVisuals();
		}
		else
		{
			// When not aiming, the weapon model hides, except during a reload on a weapon that is
			// set to stay visible while reloading.
			if (CurrentWeapon.hideWeaponOnReload || !CurrentWeapon.guiInteraction.IsReloading)
			{
				CurrentWeapon.HideVisuals();
			}
			if (!showScope || throwItem)
			{
				CurrentWeapon.guiInteraction.HideVisuals();
				guiFireButton.isClicked = false;
				guiFireButton.CanFire(false, false);
			}
		}

		// While holding, the modifier follows breathIn; with the default curve it rises from 0 to
		// 1 over 0.25 seconds and then stays at 1. After a completed breath-in, a release
		// evaluates breathOut backwards from 0.25 to 0, which gives 0 rising to 1, and then the
		// breath-out sound plays. Releasing before breath-in completes sets the modifier to 1 at
		// once with no sound.
		if (holdBreath)
		{
			timeToBreath += Time.deltaTime;
			breathInOutModifier = 1;
			if (!breathInDone && JEExtensions.AnimationCurveTotalTime(breathIn) > timeToBreath)
			{
				breathInOutModifier = breathIn.Evaluate(timeToBreath);
			}
			else if (!breathInDone)
			{
				if (breathInComplete != null)
				{
					ExtensionJESoundClip.PlayClip(breathInComplete);
				}
				breathInDone = true;
				breathOutDone = false;
				timeToBreath = JEExtensions.AnimationCurveTotalTime(breathOut);
			}
			else
			{
				timeToBreath = JEExtensions.AnimationCurveTotalTime(breathOut);
			}
		}
		else
		{
			breathInDone = false;
			breathInOutModifier = 1;
			timeToBreath -= Time.deltaTime;
			if (!breathOutDone && timeToBreath >= 0)
			{
				breathInOutModifier = breathOut.Evaluate(timeToBreath);
			}
			else if (!breathOutDone)
			{
				if (breathOutComplete != null)
				{
					ExtensionJESoundClip.PlayClip(breathOutComplete);
				}
				breathOutDone = true;
				timeToBreath = 0;
			}
			else
			{
				timeToBreath = 0;
			}
		}

		// A shot needs fireNow, no shot already marked this frame, and the weapon's own FireBullet
		// to accept, which spends ammo when consumeAmmo is set. A weapon with a fire delay defers
		// the shot through FireLater instead of firing here.
		if (fireNow && !CurrentWeapon.clicked && cWeapon.weapon.FireBullet(false, consumeAmmo))
		{
			if (OnPreFireWeapon != null)
			{
				OnPreFireWeapon();
			}
			CurrentWeapon.hasBeenFired = true;
			CurrentWeapon.clicked = true;
			if (CurrentWeapon.fireDelay <= 0)
			{
				FireBullet(false);
			}
			else
			{
				CurrentWeapon.FireLater();
			}
		}

		// Runs after firing, so emptying the magazine starts a reload in the same frame.
		CheckReload(false);
		CurrentWeapon.guiInteraction.SetBullets(cWeapon.weapon.bulletsInMag);
		// clicked is cleared every frame, except that after a non-automatic shot it stays set
		// until the next frame.
		if (!fireNow || cWeapon.weapon.fireMode == Weapon.FireType.Automatic)
		{
			CurrentWeapon.clicked = false;
		}
		CurrentWeapon.SetZoomLevel();
		UpdateGUI();
	}

	public void FireMelee(bool firedLater)
	{
	}

	/// <summary>
	/// True while the follow camera is active; TrackBullet runs its setup only when this is false.
	/// </summary>
	private bool followMode;
	private Vector3 diff;
	public Vector3 bulletHitLocation;
	/// <summary>
	/// Seconds of unscaled time that the camera lingers on an impact; OnBulletHit sets it and
	/// TrackBullet counts it down.
	/// </summary>
	private float stayOnHit;
	private float t;
	private float timeScaleAddition;
	private float followTimeLimit;
	private bool stayHitActive;
	private Vector3 hitDiff;
	private GameObject bulletParent;
	private float diffDist;
	private bool mindistFound;
	private bool hitIm;
	private float speedUpTime;
	private float slowDownTime;
	public AnimationCurve bulletCatchUpCurve;
	public AnimationCurve speedUpCurve;
	public AnimationCurve slowDownCurve;
	private JESpring spring = new JESpring();
	private float minimumTimeScale = 0.01f;
	[HideInInspector]
	public float speed = 0.01f;

	/// <summary>
	/// The first call with followMode off sets up the chase. It resets the timers, fires
	/// onBulletFollowStarted, places the camera rig at the start position, disables the UI, game
	/// and GUI cameras, and aims at the projectile. It also picks a random impact viewpoint 2.85 to
	/// 3.85 units back along the reversed ray, plus -2 to 2 units along the projectile's right
	/// axis.
	/// </summary>
	public void TrackBullet(SniperTravelBullet.Bullet bullet)
	{
		if (!followMode)
		{
			t = 0.0f;
			speedUpTime = 0.0f;
			speed = 0.01f;
			mindistFound = false;



			onBulletFollowStarted.Trigger();
			bulletParent = bulletFollowCam.gameObject.transform.parent.gameObject;
			bulletParent.transform.position = bulletFollowCamStartPosition.transform.position;
			spring.desiredPosition = bulletFollowCamStartPosition.transform.position;
			spring.unscaledTime = true;
			spring.Stiffness = 30;
			spring.ResetData();
			diff = bullet.ray.direction.normalized * -1 * 0.85f;
			diffDist = diff.magnitude;
			bulletParent.SetActive(true);
			JECameraManager.UICamera.enabled = false;
			JECameraManager.GameCamera.enabled = false;
			JEGUICamera.enabled = false;
			followMode = true;
			timeScaleAddition = 0;
			followTimeLimit = 0;
			stayOnHit = 0;
			bulletParent.transform.LookAt(bullet.projectile.transform);
			hitIm = false;
			Vector3 rightMove = bullet.projectile.transform.right * (2 - Random.Range(0f, 4f));
			hitDiff = bullet.ray.direction.normalized * -1 * (2.85f + Random.Range(0, 1f)) + rightMove;
			stayHitActive = false;
		}

		// The spring's speed cap uses unscaled time, so camera movement is unaffected by slow
		// motion.
		spring.maxVelocity = Time.unscaledDeltaTime * 25.5f;

		// During the hit pause the game runs at quarter speed while the spring eases the rig
		// toward the impact plus hitDiff. When the pause runs out, TrackBulletFinished completes,
		// because stayOnHit is no longer above zero. The return skips the chase logic below.
		if (stayOnHit > 0)
		{
			spring.scaledTime = 0.05f;
			Time.timeScale = 0.25f;
			stayOnHit -= Time.unscaledDeltaTime;
			if (!stayHitActive)
			{
				stayHitActive = true;
			}

			spring.desiredPosition = bulletHitLocation + hitDiff;
			bulletParent.transform.position = spring.Update(bulletParent.transform.position);
			bulletParent.transform.rotation = Quaternion.Slerp(bulletParent.transform.rotation, Quaternion.LookRotation(bulletHitLocation - bulletParent.transform.position), Time.unscaledDeltaTime * 10);
			if (stayOnHit <= 0)
			{
				TrackBulletFinished(bullet);
				followTimeLimit = 4;
			}

			return;
		}
		else
		{
			spring.scaledTime = 1;
			stayHitActive = false;
		}

		// With timeScaleAddition at 0, the game runs at 1% speed during the chase.
		Time.timeScale = Mathf.Min(1, minimumTimeScale + timeScaleAddition);
		spring.desiredPosition = bullet.projectile.transform.position + diff;
		bulletParent.transform.rotation = Quaternion.Slerp(bulletParent.transform.rotation, Quaternion.LookRotation(bullet.projectile.transform.position - bulletParent.transform.position), Time.unscaledDeltaTime * 1);



		// Ends the chase after 30 seconds of real time.
		if (followTimeLimit > 30)
		{
			bullet.trackBullet = false;
			TrackBulletFinished(bullet);
		}

		// Outside the hit pause, the position comes straight from this lerp, not from the spring.
		// The rig moves from the start point to 0.85 units behind the projectile, following
		// bulletCatchUpCurve over real seconds.
		bulletParent.transform.position = Vector3.Lerp(bulletFollowCamStartPosition.transform.position, bullet.projectile.transform.position + diff, bulletCatchUpCurve.Evaluate(t));

		mindistFound = true;
		followTimeLimit += Time.unscaledDeltaTime;

		// Scales the physics step with the time scale so physics keeps the same steps per real
		// second; at 0.01 the step is 0.0002.
		Time.fixedDeltaTime = Time.timeScale * 0.02f;
		t += Time.unscaledDeltaTime;

		// speed ramps along speedUpCurve until HitIminent takes over, and is capped at 1.
		if (!hitIm)
		{
			speed = speedUpCurve.Evaluate(speedUpTime);
			speedUpTime += Time.unscaledDeltaTime * 1;
		}
		speed = Mathf.Min(1, speed);
	}

	/// <summary>
	/// Switches speed to slowDownCurve. The first call restarts that curve, later calls advance it
	/// in real time, and speed never drops below 0.01. Resetting speedUpTime means a later ramp
	/// starts from the beginning.
	/// </summary>
	public void HitIminent()
	{
		if (!hitIm)
		{
			slowDownTime = 0;
		}
		speedUpTime = 0;
		hitIm = true;
		speed = slowDownCurve.Evaluate(slowDownTime);
		speed = Mathf.Max(0.01f, speed);
		slowDownTime += Time.unscaledDeltaTime;
	}

	private bool finishedDuringStay = false;
	private SniperTravelBullet.Bullet finishedBullet = null;

	/// <summary>
	/// If called during the hit pause, it stores the bullet and Update retries through TrackBullet
	/// until the pause ends. Otherwise it restores the cameras, a time scale of 1 and a physics
	/// step of 0.02, and clears followMode so the next TrackBullet call sets up a new chase. bullet
	/// may be null.
	/// </summary>
	public void TrackBulletFinished(SniperTravelBullet.Bullet bullet)
	{
		if (stayOnHit > 0)
		{
			finishedBullet = bullet;
			finishedDuringStay = true;
			return;
		}
		if (bullet != null)
		{
			bullet.trackBullet = false;
		}

		onBulletFollowEnded.Trigger();

		stayHitActive = false;
		finishedDuringStay = false;
		bulletParent.SetActive(false);
		JECameraManager.UICamera.enabled = true;
		JECameraManager.GameCamera.enabled = true;
		JEGUICamera.enabled = true;

		Time.timeScale = 1;
		Time.fixedDeltaTime = 0.02f;

		followMode = false;
	}

	public void FireBullet(bool firedLater)
	{
		if (CurrentWeapon.weapon.attackType == Globals.AttackType.Melee)
		{
			FireMelee(firedLater);
			return;
		}

		// Uses the selected item's bullet code if one is selected, otherwise the weapon's own.
		SniperTravelBullet bulletCode = BulletUsageUpdate();
		bool pointAtClosest = false;
		for (int i = 0; i < repeatFireTimes; i++)
		{


			GlobalStatistics.FireBullet();
			// One item is spent per volley, not per pellet. An exhausted item is deselected and
			// the volley falls back to the weapon's bullet code.
			if (selectedItem >= 0)
			{
				if (itemsBound[selectedItem].itemsOnLevel <= 0)
				{
					ResetStatus(selectedItem);
					selectedItem = -1;
					bulletCode = BulletUsageUpdate();
				}
				else
				{
					itemsBound[selectedItem].UseItem(1);
					if (itemsBound[selectedItem].itemsOnLevel <= 0)
					{
						guiItemBinder[selectedItem].onEmpty.Trigger();
					}
				}
			}


			// Example: with splitBullet 2 and one bullet per shot, there are 3 pellets. The first
			// goes through the screen centre, raised for later volleys. The other two land at
			// random within ±5% of the screen size and are each counted as a fired bullet.
			for (int j = 0; j < splitBullet + CurrentWeapon.weapon.bulletsFiredPerShot; j++)
			{
				Ray ray;
				if (i == 0)
				{
					ray = staticMainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
				}
				else
				{
					// Volley i aims i×2.5% of the screen height above centre; on a 1080-pixel
					// screen, volley 2 aims 54 pixels higher.
					ray = staticMainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f + Screen.height * 0.025f * i, 0));
				}
				if (j > 0)
				{
					GlobalStatistics.FireBullet();
					float x = Random.Range(-1f, 1f);
					float y = Random.Range(-1f, 1f);
					ray = staticMainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f + x * Screen.width * 0.05f, Screen.height * 0.5f + y * Screen.height * 0.05f, 0));
				}

				Ray ray2 = new Ray();

				// The bullet starts at the muzzle if one is set. Its direction runs from the
				// camera ray origin to a point 100 units ahead, lifted by
				// targetDistance×liftFactor (0.1 units with the defaults).
				if (CurrentWeapon.weapon.bulletOriginPosition != null)
				{
					ray2.origin = CurrentWeapon.weapon.bulletOriginPosition.position;
				}
				else
				{
					ray2.origin = ray.origin;
				}
				Vector3 aimPoint = ray.origin + ray.direction * 100;
				aimPoint.y += targetDistance * liftFactor;
				ray2.direction = (aimPoint - ray.origin).normalized;


				// The random circle offset is scaled by spread and then scaled again when added to
				// pitch and yaw, so the largest offset in degrees is spread squared. Example: a
				// spread of 2 gives up to 4 degrees. Spreads of 0.01 or less leave the ray
				// unchanged.
				float spreadAmount = CurrentWeapon.GetCurrentWeaponSpreadAmount();
				if (spreadAmount > 0.01f)
				{
					Vector2 circleRandom = Random.insideUnitCircle * spreadAmount;
					Quaternion offsetRot = Quaternion.LookRotation(ray2.direction, Vector3.up);
					Vector3 tmpEuler = offsetRot.eulerAngles;
					tmpEuler.x += circleRandom.x * spreadAmount;
					tmpEuler.y += circleRandom.y * spreadAmount;
					offsetRot.eulerAngles = tmpEuler;
					ray2.direction = offsetRot * Vector3.forward;
				}

				float factor = 0;

				if (activateAutoAim)
				{
					factor = 10f;
				}

				// Example: with splitBullet 5 and two volleys, this is 0.75×0.9 = 0.675; with a
				// weapon damage factor of 0.2, each pellet gets 0.675×1.2 = 0.81.
				float reduceToThreeQuarter = 1f;

				if (splitBullet > 4)
				{
					reduceToThreeQuarter = 0.75f;
				}

				if (repeatFireTimes > 1)
				{
					reduceToThreeQuarter *= 0.9f;
				}

				
				float currentDamageFactor = CurrentWeapon.GetCurrentWeaponDamageFactor();

				float speedTotal = bulletSpeedFactor + factor + CurrentWeapon.GetCurrentWeaponSpeedFactor();

				float damageTotal = reduceToThreeQuarter * (1 + currentDamageFactor);

				SniperTravelBullet.Bullet bullet = bulletCode.FireBullet(ray2, speedTotal, damageTotal, true);

				// Once any pellet is tracked, this stays true for the remaining volleys:
				// FireGraphics is told so, and recoil is skipped.
				if (bullet.trackBullet)
				{
					pointAtClosest = true;
				}
			}

			if (!firedLater)
			{
				CurrentWeapon.FireGraphics(pointAtClosest);
			}
			if (!pointAtClosest)
			{
				// With the defaults, vertical recoil is 2 to 4 times the factors, and lateral
				// recoil is random within ±recoilLatMaxAmount.
				float recoiled = (Random.Range(recoilMinAmount, recoilMaxAmount) * recoilFactor * CurrentWeapon.recoilModifier) * 2;
				SniperMouse.Recoil(recoiled, Random.Range(0, recoilLatMaxAmount) * 2 - recoilLatMaxAmount);
			}
		}
		if (OnFireWeapon != null)
		{
			OnFireWeapon();
		}

		cWeapon.lastFireTime = 0;
	}

	/// <summary>
	/// Called every Update frame and at each shot. It rewrites item count labels only when their
	/// text differs. If an item is selected, it returns that item's bullet code with its owner set
	/// to this scope and the current weapon; otherwise it returns the weapon's code.
	/// </summary>
	public SniperTravelBullet BulletUsageUpdate()
	{
		SniperTravelBullet bulletCode = CurrentWeapon.bulletCode;

		for (int i = 0; i < itemNbrLabel.Count; i++)
		{
			if (itemNbrLabel[i].text != itemsBound[i].itemsOnLevel.ToString())
			{
				itemNbrLabel[i].text = itemsBound[i].itemsOnLevel.ToString();
			}
		}

		if (selectedItem >= 0)
		{
			bulletCode = bulletCodes[selectedItem];
			bulletCode.SetOwner(this, CurrentWeapon);
		}
		return bulletCode;
	}

	private void UpdateSelectedItem(int itemnbr)
	{
		for (int i = 0; i < itemButtonSelection.Count; i++)
		{
			if (selectedItem != itemnbr && (i == itemnbr || itemnbr < 0) && itemButtonSelection[i].isClicked)
			{
				selectedItem = i;
			}
			else
			{
				OnTriggerInteraction[] onTriggers = itemButtonSelection[i].gameObject.GetComponents<OnTriggerInteraction>();
				foreach (OnTriggerInteraction inTrigger in onTriggers)
				{
					inTrigger.ResetTriggerInstant();
				}
			}
		}
	}

	/// <summary>
	/// Predicts a kill without applying damage. It uses the unit's hit zone, distance falloff and
	/// the killShot ×4, with no critical roll and a modifier of 1. It returns true for objects with
	/// no health or excluded by DamageObject, and false for targets already dead. Example: 30
	/// damage with killShot becomes 120, which is passed to WillKill.
	/// </summary>
	public bool CalculateKillFromBulletOnTarget(GameObject cur, SniperTravelBullet.Bullet bullet)
	{
		Globals.DamageType damageTypeHit = Globals.DamageType.Normal;

		HealthBase health = cur.GetCachedComponentInChildren<HealthBase>();
		JETDUnit jeTdUnit = cur.GetCachedComponentInChildren<JETDUnit>();

		if (jeTdUnit != null && jeTdUnit.GetHealth() != null && jeTdUnit.GetHealth().locations != null)
		{
			if (!jeTdUnit.GetHealth().locations.FindHitZone(cur, out damageTypeHit))
			{
				damageTypeHit = Globals.DamageType.Normal;
			}
		}

		float damageDistanceModifier = 1;

		if (bullet.weapon != null)
		{
			damageDistanceModifier = bullet.weapon.damageDistanceFallOff.Evaluate(bullet.distanceTraveled);
		}

		float damage = (((bullet.weapon.weapon.damage) * 1) * (bullet.weapon.weapon.DamageFactor) * bullet.factorNormalDamage * (damageDistanceModifier));

		if (killShot)
		{
			damage *= 4;
		}
		if ((health != null) && DamageObject(cur))
		{
			if (!health.IsDead)
			{
				return health.WillKill(damage, damageTypeHit);
			}
		}
		else
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Processes hits in array order (SnipeObject sorts them nearest first). After each hit, the
	/// modifier is multiplied by the material's modifier and by piercing. Once weapon damage ×
	/// modifier falls below 1, it returns false and damageModifierPost stays at the prior value.
	/// Example: damage 50, material 0.3 and piercing 0.5 give 0.15 and 7.5 damage, so the bullet
	/// continues.
	/// </summary>
	public bool OnBulletHit(RaycastHit[] hits, int hitcount, SniperTravelBullet.Bullet bullet, float damageModifierPrior, out float damageModifierPost, ref bool countHit)
	{
		float damageModifier = damageModifierPrior;
		damageModifierPost = damageModifierPrior;

		// Null hits leave the modifier unchanged and report success.
		if (hits == null)
		{
			return true;
		}



		for (int i = 0; i < hitcount; i++)
		{
			RaycastHit hit = hits[i];
			GameObject col = hits[i].collider.gameObject;
			Vector3 hitPoint = hits[i].point;
			
			JESphereTrigger.CheckBulletHit(hitPoint);

			// The first hit starts a 2.75-second real-time pause for the follow camera unless one
			// is already running.
			if (i == 0 && stayOnHit <= 0)
			{
				timeScaleAddition = 0;
				spring.ResetData();
				
				stayOnHit = 2.75f;
				hitIm = false;
				speed = 1f;
				Debug.Log("HIT " + hits[i].collider.gameObject.name);
				bulletHitLocation = hitPoint;
			}

			

			
			JEMaterial jeMaterial = (Globals.GetMaterial(col));

			if (jeMaterial != null) {
				jeMaterial.onBulletImpact.Trigger();
			}

			Assets.Scripts.Base.JEMaterialManager.MaterialType materialType = Globals.GetMaterialType(col);

			// Hit effects come from the bullet owner's material table, falling back to the
			// weapon's table and then the global one.
			Assets.Scripts.Base.JEMaterialManager materialData = bullet.owner.MaterialDictionary.GetMaterial(materialType, bullet.action);

			if (materialData == null)
			{
				materialData = bullet.weapon.weapon.MaterialDictionary.GetMaterial(materialType, bullet.action);
			}
			if (materialData == null)
			{
				materialData = Globals.MaterialDictionary.GetMaterial(materialType, bullet.action);
			}

			if (col != null)
			{
				Quaternion hitRot = Quaternion.LookRotation(scopeCamera.transform.position - hitPoint, Vector3.up);
				if (col.gameObject != null)
				{
					GameObject usedObj = col.gameObject;
					usedObj = Globals.GetTopParent(col.gameObject);
					// countHit is passed by reference, so a bullet adds to TotalHits at most once
					// across calls, and only on objects carrying SniperCountHit.
					if (!countHit)
					{
						SniperCountHit cntHit = usedObj.GetComponent<SniperCountHit>();
						if (cntHit == null)
						{
							cntHit = usedObj.GetCachedComponentInChildren<SniperCountHit>();
						}
						if (cntHit != null)
						{
							countHit = true;
							GlobalStatistics.TotalHits++;
						}
					}



					Globals.DamageType damageTypeHit = Globals.DamageType.Normal;

					HealthBase health = usedObj.GetCachedComponentInChildren<HealthBase>();



					JETDUnit jeTdUnit = usedObj.GetCachedComponentInChildren<JETDUnit>();

					if (jeTdUnit != null && jeTdUnit.GetHealth() != null && jeTdUnit.GetHealth().locations != null)
					{
						if (!jeTdUnit.GetHealth().locations.FindHitZone(col, out damageTypeHit))
						{
							damageTypeHit = Globals.DamageType.Normal;
						}
					}

					// Triggers on the hit object react only when their actionTrigger list contains
					// the bullet's action.
					OnTriggerInteraction[] onTriggers = usedObj.GetCachedComponentsInChildren<OnTriggerInteraction>(true);
					if (onTriggers.Length > 0)
					{
						for (int k = 0; k < onTriggers.Length; k++)
						{
							if (onTriggers[k].actionTrigger.Contains(bullet.action))
							{
								onTriggers[k].OnTrigger(false);
							}
						}
					}

					if (materialData != null)
					{
						materialData.InstantiateHitEffect(hitPoint, hitRot);
						materialData.InstantiateBulletDecal(col, hitPoint, hit, hitRot);
						materialData.PlaySound(hitPoint);
					}

					float damageDistanceModifier = 1;

					if (bullet.weapon != null)
					{
						damageDistanceModifier = bullet.weapon.damageDistanceFallOff.Evaluate(bullet.distanceTraveled);
					}

					float damage = (((bullet.weapon.weapon.damage) * damageModifier) * (bullet.weapon.weapon.DamageFactor) * bullet.factorNormalDamage * (damageDistanceModifier));

					// A critical is forced by nextHitCritical or rolled against
					// criticalStrikeChance. Example: 40 damage with a ×3 roll gives 120, and
					// killShot then makes it 480.
					if (nextHitCritical || Random.Range(0.0f, 1) < criticalStrikeChance)
					{
						damage = damage * Random.Range(criticalStrikeMin, criticalStrikeMax);
						if (OnCriticalHit != null)
						{
							OnCriticalHit();
						}
					}

					if (killShot)
					{
						damage *= 4;
					}

					if ((health != null) && DamageObject(usedObj))
					{
						if (!health.IsDead)
						{
							health.DoDamage(damage, damageTypeHit);
							// After damaging a living target, it picks a random target within 50
							// units of the projectile (at least two must be in range). If the pick
							// is the one just hit, it steps to a neighbouring index. It then
							// points the bullet toward that target's TorsoBox child, or its health
							// object; only the ray's direction is set.
							if (targetTypesForLuckyBullets != 0)
							{
								GridManager.BetterTargets(targetTypesForLuckyBullets, targets);

								BetterList<GridManager.SphereObject> inRange = GridManager.FindAllInRange(targets, bullet.projectile, 50, false, -1);
								if (inRange.size > 1)
								{
									int selectedTarget = Random.Range(0, inRange.size);
									HealthBase tmpHealth;
									Globals.GetHealthOnObject(inRange[selectedTarget].gameObject, out tmpHealth);
									if (tmpHealth == health)
									{
										if (selectedTarget == 0)
										{
											selectedTarget++;
										}
										else
										{
											selectedTarget--;
										}
										Globals.GetHealthOnObject(inRange[selectedTarget].gameObject, out tmpHealth);
									}
									Transform search = Globals.GetTopParent(tmpHealth.gameObject).transform.Search("TorsoBox");
									if (search == null)
									{
										search = tmpHealth.gameObject.transform;
									}
									Ray replaceRay = new Ray();
									replaceRay.direction = (search.position - bullet.projectile.transform.position).normalized;
									bullet.ray = replaceRay;
								}
							}
						}
					}
					// Example: a modifier of 1 at dt 0.02 pushes with 10×0.1/0.02 = 50 along the
					// camera's forward axis.
					if (col.GetComponent<Rigidbody>() != null)
					{
						col.GetComponent<Rigidbody>().AddForceAtPosition(mainCamera.transform.forward * 10 * damageModifier * 0.1f / Time.deltaTime, hitPoint);
					}
				}
			}
			// Both reductions apply only when material data was found, so hits on unknown
			// materials leave the modifier unchanged.
			if (materialData != null)
			{
				damageModifier *= materialData.DamageModifier;
			}
			if (materialData != null)
			{
				damageModifier *= (bullet.weapon.weapon.PiercingAbility * PiercingAbility);
			}
			if (bullet.weapon.weapon.damage * damageModifier < 1)
			{
				return false;
			}
		}
		damageModifierPost = damageModifier;
		return true;
	}

	/// <summary>
	/// Returns true when there are no exclusion lists or the object has no action; otherwise false
	/// on any single-type match or any group match on both fields.
	/// </summary>
	public bool DamageObject(GameObject obj)
	{
		if (excludes != null || groupExcludes != null)
		{
			ActionBase action;
			if (Globals.GetActionOnObject(obj, out action))
			{
				if (excludes != null)
				{
					for (int i = 0; i < excludes.Length; i++)
					{
						if (action.TargetType == (int)excludes[i])
						{
							return false;
						}
					}
				}
				if (groupExcludes != null)
				{
					for (int i = 0; i < groupExcludes.Length; i++)
					{
						if (action.TargetType == (int)groupExcludes[i].excludes)
						{
							if (action.exactType == groupExcludes[i].excludesExact)
							{
								return false;
							}
						}
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// A full magazine returns early and also drops a forced request. Otherwise a forced request is
	/// held until a reload actually starts, which needs no reload in progress and the weapon
	/// allowing a shot. Update calls this every frame with false, so a held request or an empty
	/// magazine starts the reload later.
	/// </summary>
	public void CheckReload(bool force)
	{

		if (cWeapon.weapon.bulletsInMag >= cWeapon.weapon.maxBulletsInMag)
		{
			return;
		}

		if (force)
		{
			hasBeenForced = true;
		}
		if (hasBeenForced || cWeapon.weapon.bulletsInMag <= 0)
		{
			if (!CurrentWeapon.guiInteraction.IsReloading && cWeapon.weapon.PeakFireBullet())
			{
				guiFireButton.CanFire(false, force);
				CurrentWeapon.guiInteraction.SetReloading(cWeapon.weapon.ReloadTime());
				GlobalStatistics.Reloads++;
				hasBeenForced = false;
			}
		}
	}
	private bool hasBeenForced = false;

	/// <summary>
	/// While aiming, the field of view steps toward the weapon's current zoom level by at most
	/// zoomTransitionSpeed×dt per frame, or jumps there when the speed is 0.01 or less. Example: 40
	/// toward 10 at speed 60 and dt 0.02 moves by -1.2. When not aiming, it snaps to normalZoom.
	/// </summary>
	private void UpdateGUI()
	{
		if (enableAim)
		{
			if (CurrentWeapon.zoomTransitionSpeed <= 0.01f || firstFrame)
			{
				currentFieldOfView += CurrentWeapon.ZoomLevels[CurrentWeapon.currentZoomLevel] - currentFieldOfView;
			}
			else
			{
				float maxStep = CurrentWeapon.zoomTransitionSpeed * Time.deltaTime;
				float fieldOfViewDiff = CurrentWeapon.ZoomLevels[CurrentWeapon.currentZoomLevel] - currentFieldOfView;
				float step = 0;
				if (fieldOfViewDiff > 0.01f)
				{
					step = Mathf.Min(fieldOfViewDiff, maxStep);
				}
				else if (fieldOfViewDiff < 0.01f)
				{
					step = Mathf.Max(fieldOfViewDiff, -maxStep);
				}
				currentFieldOfView += step;
			}

		}
		else
		{
			if (!firstFrame)
			{
				currentFieldOfView = normalZoom;
			}
			currentFieldOfView += normalZoom - currentFieldOfView;
		}
		firstFrame = false;

		if (CurrentWeapon != null)
		{
			// The weapon's lastZoomAddition is added on top of the tracked value.
			mainCamera.fieldOfView = currentFieldOfView + CurrentWeapon.lastZoomAddition;
		}
	}

	/// <summary>
	/// Returns null while a GUI is active. Otherwise it casts through the static camera up to 1000
	/// units and sorts multiple hits nearest first, comparing distances in hundredths of a unit, so
	/// hits within 0.01 units count as equal.
	/// </summary>
	public static RaycastHit[] SnipeObject(Vector3 screenpos)
	{
		if (GUIManager.Active)
		{
			return null;
		}
		Ray ray = staticMainCamera.ScreenPointToRay(screenpos);

		RaycastHit[] hits = Physics.RaycastAll(ray, 1000);



		if (hits != null && hits.Length > 1)
		{
			List<RaycastHit> sortedHits = new List<RaycastHit>(hits);
			sortedHits.Sort((x, y) => { return (int)((x.distance - y.distance) * 100); });
			hits = sortedHits.ToArray();
		}

		return hits;
	}

	/// <summary>
	/// Returns null while a GUI is active. A bottom-row ray at screenPosX gives a signed angle that
	/// is clamped to rotationLimit and used to yaw the camera's forward axis. It then casts
	/// straight down from 250 units above the point forwardDistance ahead, against the terrain
	/// layer only, and returns a one-element array or null.
	/// </summary>
	public static RaycastHit[] SnipeAboveAndDown(float screenPosX, float forwardDistance, Vector2 rotationLimit)
	{
		if (GUIManager.Active)
		{
			return null;
		}

		Ray ray = staticMainCamera.ScreenPointToRay(new Vector3(screenPosX, 0, 0));

		Quaternion quat = Quaternion.LookRotation(ray.direction);
		float signedDiff = Globals.RotationDifferenceSignedX(staticMainCamera.transform.rotation, quat);
		bool cameraYBlocked;
		float angle = SniperMouse.ClampAngle(signedDiff, rotationLimit.x, rotationLimit.y, out cameraYBlocked);

		Quaternion yawRotation = Quaternion.AngleAxis(angle, Vector3.up);
		Vector3 dir = yawRotation * (staticMainCamera.transform.forward);
		ray.direction = dir;

		Vector3 forwardOffset = ray.direction * forwardDistance;

		Ray ray2 = new Ray(staticMainCamera.gameObject.transform.position + forwardOffset + new Vector3(0, 250, 0), -Vector3.up);

		RaycastHit outTrace;

		if (Physics.Raycast(ray2, out outTrace, 10000, 1 << Globals.TerrainLayer))
		{
			RaycastHit[] outHit = new RaycastHit[1];
			outHit[0] = outTrace;
			return outHit;
		}

		return null;
	}
}
