/*
 * Runs a scoped weapon alongside a Weapon component on the same object. On Awake it registers
 * itself in GlobalStatistics.guiBinderWeapons under its weaponType, and on Start it pulls its
 * stats from JESniperWeaponContainerManager. Each frame, while it is SniperScope.instance's
 * current weapon, it sways the weapon model on a spring and runs the breath-hold power charge. The
 * charge timer lives on the shared SniperScope and drives scope shake, power-level events, and the
 * damage, speed and spread factors read at firing time. Fire, reload and activation events go to
 * the AWeaponTrigger entries in extraTrigger, and currentZoomLevel indexes the per-level arrays.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Math;

[RequireComponent(typeof(Weapon))]
public class SniperWeapon : MonoBehaviour {
	public bool hideWeaponOnReload=true;
	public AWeaponTrigger[] extraTrigger;
	[HideInInspector]public Weapon weapon;
	public GlobalStatistics.JEWeapon.Weapons weaponType;
	
	public float[] vignetteZoomAlpha;
	/// <summary>
	/// Indexed by currentZoomLevel, so vignetteZoomAlpha needs an entry for every zoom level that
	/// can be selected.
	/// </summary>
	public float vignetteAlpha { get { return vignetteZoomAlpha[currentZoomLevel]; } }
	
	[HideInInspector]
	public JEGUIWeaponBinder weaponBinder;
	public SniperGUIInteraction guiInteraction;
	public SniperTravelBullet bulletCode;

	public float recoilModifier=1f;
	
	public JESpring weaponMovementSpring = new JESpring();
	
	[HideInInspector]
	public float spreadScale=1f;
	[HideInInspector]
	public float lastFireTime=1000f;
	
	public float zoomTransitionSpeed=10;
	
	[HideInInspector]
	public bool aimUp=true;

	public SniperPowerUpScope powerUpScope;
	
	public GameObject zoomCamera;
	public GameObject zoomCameraObjects;
	
	/// <summary>
	/// Upper bound of the random damage roll that GetCurrentWeaponDamageFactor makes once charge
	/// reaches 0.99.
	/// </summary>
	public float fullyChargedDamageMultiplierMax=3.5f;
	public AnimationCurve damageDistanceFallOff = new AnimationCurve(new Keyframe[]{
		new Keyframe(0,1),
		new Keyframe(100,0.9f)
	});
	public AnimationCurve spreadOnCharge = new AnimationCurve(new Keyframe[]{
		new Keyframe(0,0.15f), new Keyframe(1,0)
	});
	public float[] springMovementFactorZoom;
	public AnimationCurve zoomRecoilCurve = new AnimationCurve(new Keyframe[]{
		new Keyframe(0,0), new Keyframe(0.5f,10), new Keyframe(1,0)});
	
	public GameObject zoomObject;
	
	public float fireDelay;
	[HideInInspector]
	public bool delayedFireActivated=false;
	/// <summary>
	/// Seconds counted since FireLater armed the delayed shot. Update fires once this exceeds
	/// fireDelay.
	/// </summary>
	float cFireDelay;
	
	/// <summary>
	/// Pool of muzzle effects built in Start when Weapon has a muzzleEffect. FireGraphics builds it
	/// on demand if it is still missing.
	/// </summary>
	JERecyclePool muzzleEffects;
	
	/// <summary>
	/// Always charges whenever the scope's breath is held; AimUpOnly also requires aimUp.
	/// </summary>
	public enum ChargeSetting  {Always, AimUpOnly};
	public ChargeSetting chargeMode;
	
	/// <summary>
	/// Each entry raises its reached event once when charge passes its powerLevel, and its ended
	/// event when charging stops.
	/// </summary>
	public List<SniperScope.PowerChargeLevels> powerLevels = new List<SniperScope.PowerChargeLevels>();
	/// <summary>
	/// Maps scaled charge time to SniperScope.shakeStart. With the default keys, 0.35 s gives 0.25
	/// and 5 s gives 1.
	/// </summary>
	public AnimationCurve powerChargeCurve = new AnimationCurve(new Keyframe[]{
		new Keyframe(0,0),
		new Keyframe(0.35f,0.25f), new Keyframe(5,1)
	});
	public AnimationCurve powerDamageCurve = new AnimationCurve(new Keyframe[]{
		new Keyframe(0,0),
		new Keyframe(0.5f,0.5f), new Keyframe(1,1)
	});
	public AnimationCurve powerSpeedCurve = new AnimationCurve(new Keyframe[]{
		new Keyframe(0,0),
		new Keyframe(0.5f,0.05f), new Keyframe(1,0.15f)
	});
	public AnimationCurve powerShakeCurve = new AnimationCurve(new Keyframe[]{
		new Keyframe(0,0),
		new Keyframe(0.5f,0.5f), new Keyframe(1,1)
	});
	
	
	/// <summary>
	/// Random sway built up while charging. It decays by 0.9 each charging frame and is zeroed when
	/// charge drops to 0.
	/// </summary>
	Vector2 shakeVector=Vector2.zero;
	
	[HideInInspector]
	public bool enableTouchZoom=false;
	public UIJoystick touchZoomJoystick;
	public UISlider touchZoomSlider;
	public UILabel zoomTextLabel;
	
	public float zoomTurnSpeed=1.5f;
	public float maxZoomRotation=270;
	
	public float[] ZoomLevels;
	 
	[HideInInspector]
	private int lastZoomedInLevel=1;
	
	public int zoomLevels;
	
	/// <summary>
	/// Gets or sets the max zoom levels possible on this gun
	/// </summary>
	/// <value>The max zoom levels.</value>
	public  int MaxZoomLevels {
		// Clamped to the ZoomLevels array and to at least 1. For example, 4 ZoomLevels with
		// zoomLevels 6 gives 4, and zoomLevels 0 gives 1.
		get { return Mathf.Max (Mathf.Min(ZoomLevels.Length,zoomLevels),1); }
		set { zoomLevels = value; }
	}
	 
	 
	public float[] sensitivity;
	public int currentZoomLevel;
	public GameObject[] bulletZoomFiredEffects;
	public GameObject[] bulletZoomFiredEffectsFollowCam;
	
	/// <summary>
	/// Picks the follow-cam or normal array from weapon.followCam, which FireGraphics sets before
	/// reading this. Returns null when that array is empty; otherwise it indexes by
	/// currentZoomLevel.
	/// </summary>
	public GameObject bulletFiredEffect {
		get {
			if(weapon.followCam){
				if(bulletZoomFiredEffectsFollowCam==null || bulletZoomFiredEffectsFollowCam.Length<= 0){
					return null;
				}
				return bulletZoomFiredEffectsFollowCam[currentZoomLevel];
			}else{
				if(bulletZoomFiredEffects==null || bulletZoomFiredEffects.Length<= 0){
					return null;
				}
				return bulletZoomFiredEffects[currentZoomLevel];
			}
		}
	}
	
	[HideInInspector]
	public bool clicked;
	[HideInInspector]
	public bool hasBeenFired;
	[HideInInspector]
	public bool afterFireTrigger;
	[HideInInspector]
	public bool skippedFireStart;
	public GameObject followCamResetObject;
	
	public float movementFactor{
		get{
			return springMovementFactorZoom[currentZoomLevel];
		}
	}
	
	/// <summary>
	/// Normalised zoom in 0..1 used by SetZoomLevel. ZoomIn, ZoomOut and ForceZoomLevel set it to
	/// level / MaxZoomLevels.
	/// </summary>
	float cZoomValue;
	
	/// <summary>
	/// Plays the non-follow-cam fire graphics immediately and arms the delayed shot, which Update
	/// fires after fireDelay.
	/// </summary>
	public void FireLater(){
		cFireDelay=0;
		delayedFireActivated=true;
		FireGraphics(false);
	}
	
	public void ShowVisuals(){
		if(zoomObject!=null){
			zoomObject.SetActive(true);	
		}
		if(zoomCameraObjects!=null){
			zoomCameraObjects.SetActive(true);	
		}
	}
	
	public void HideVisuals(){
		if(zoomObject!=null){
			zoomObject.SetActive(false);	
		}
		if(zoomCameraObjects!=null){
			zoomCameraObjects.SetActive(false);	
		}
	}
	
	/// <summary>
	/// The existing entry for weaponType is removed before Add, because Dictionary.Add throws on a
	/// duplicate key; so the newest instance per type wins.
	/// </summary>
	void Awake(){
		enableTouchZoom = false;
		weapon = gameObject.GetComponent<Weapon>();

		guiInteraction.enabled=false;
		guiInteraction.SetSniperWeapon(this);

		SniperWeapon old;
		if(GlobalStatistics.guiBinderWeapons.TryGetValue(weaponType,out old)){
		}
		if(GlobalStatistics.guiBinderWeapons.Remove(weaponType)){
			Debug.Log("Removing "+weaponType.ToString()+" and replacing with new instance, should only be seen on level change");
		}
		GlobalStatistics.guiBinderWeapons.Add(weaponType,this);
	}
	
	/// <summary>
	/// Copies the container's active totals onto Weapon and sets zoomLevels. For example, a
	/// fireRate of 30 gives a firePauseTime of 0.5.
	/// </summary>
	void SetWeaponValues(){
		if(weapon == null){
			return;
		}
		
		JESniperWeaponContainer container = JESniperWeaponContainerManager.GetWeapon(weaponType);
		if(container==null){
			Debug.LogError(weaponType.ToString()+" has not been setup in JESniperWeaponContainerManager",gameObject);
			return;
		}
		
		JESniperWeaponAttackInfo.Info info = container.CalculateActiveTotal();
		
		weapon.bulletsInMag = info.clipSize;
		weapon.firePauseTime = info.fireRate/60;
		weapon.reloadTime = info.reload;
		weapon.damage = info.damage;
		weapon.magazineReload = info.clipReload;
		zoomLevels=info.zoom;
	}
	
	/// <summary>
	/// Returns early when no scope exists, which skips trigger ownership, bullet ownership and stat
	/// loading.
	/// </summary>
	void Start(){
		if(SniperScope.instance==null){
			return;
		}
		
		foreach(AWeaponTrigger trigger in extraTrigger){
			if(trigger!=null){
				trigger.owner = this;
			}
		}
		
		if(weapon.weaponModel!=null){
			weaponMovementSpring.desiredPosition = weapon.weaponModel.transform.localPosition;
		}

		cFireDelay=fireDelay;
		
		if(weapon.muzzleEffect != null) {
			// Pool starts empty (0) with an upper argument of 3.
			muzzleEffects = JERecyclePool.CreateRecyclePool(weapon.muzzleEffect,false,0,3);
		}
		bulletCode.SetOwner(SniperScope.instance,this);
		SetWeaponValues();
		// The scene's weapon takes the scope's hand when none is in it.
		if(SniperScope.instance.CurrentWeapon==null){
			SniperScope.instance.CurrentWeapon=this;
			WeaponActive();
		}
	}
	
	/// <summary>
	/// Spring sway uses unscaled time and adds both movement-controller and mouse deltas, each
	/// scaled by the current zoom level's movementFactor. The delayed-fire countdown runs even when
	/// this is not the current weapon.
	/// </summary>
	void Update () {
		if(SniperScope.instance==null){
			return;
		}
		if(weapon.weaponModel!=null && SniperScope.instance.CurrentWeapon==this){
			if(FPSMovementController.Singleton!=null){
				weaponMovementSpring.AddVelocity(FPSMovementController.WeaponMovement * movementFactor);
			}
			weaponMovementSpring.unscaledTime = true;
			weaponMovementSpring.AddVelocity(SniperMouse.Singleton.FrameDelta*movementFactor);
			
			weapon.weaponModel.transform.localPosition = weaponMovementSpring.Update(weapon.weaponModel.transform.localPosition);
		}
		if(SniperScope.instance.CurrentWeapon==this){
			PowerCharge();
		}
		
		if(!delayedFireActivated){
			return;
		}
		
		// The check comes before the increment. With fireDelay 0, the first frame sees 0 > 0 as
		// false and adds deltaTime, so the shot goes on the next frame.
		if(cFireDelay > fireDelay){
			SniperScope.instance.FireBullet(true);
			cFireDelay=0;
			delayedFireActivated=false;
		}
		cFireDelay += Time.deltaTime;
	}
	
	
	/// <summary>
	/// Charge accumulates only while the scope's breath is held and the chargeMode condition
	/// passes; anything else resets the timer and shake at once.
	/// </summary>
	public void PowerCharge(){
		if(SniperScope.instance.holdBreath &&
			(chargeMode==ChargeSetting.Always ||
			(chargeMode==ChargeSetting.AimUpOnly && aimUp))){
			SniperScope.instance.chargeTimer+=Time.deltaTime;
			
			// chargeModifier stretches the time axis of powerChargeCurve. The result is capped at
			// 1 because the default curve extends past 1.
			SniperScope.instance.shakeStart =  powerChargeCurve.Evaluate(SniperScope.instance.chargeTimer
			                                                             * SniperScope.instance.chargeModifier);
			SniperScope.instance.shakeStart = Mathf.Min(SniperScope.instance.shakeStart,1);
			
			for(int i = 0; i < powerLevels.Count; i++){
				// Strict less-than, so a level set at 0 triggers on the first frame with positive
				// charge.
				if(!powerLevels[i].triggered && 
					powerLevels[i].powerLevel < SniperScope.instance.shakeStart){
					powerLevels[i].onPowerChargedStepReached.Trigger();
					powerLevels[i].triggered = true;
				}
			}
		}else{
			SniperScope.instance.shakeStart =  0;
			SniperScope.instance.chargeTimer = 0;
			for(int i = 0; i < powerLevels.Count; i++){
				if(powerLevels[i].triggered){
					powerLevels[i].triggered = false;
					
					powerLevels[i].onPowerChargedStepEnded.Trigger();
				}
			}
		}
		
		if(SniperScope.instance.shakeStart > 0){
			if(powerUpScope != null){
				powerUpScope.SetValue(SniperScope.instance.shakeStart);
				if(SniperScope.instance.shakeStart >=1){
					powerUpScope.OnFull();
				}
			}
			
			float shakeAmount = SniperScope.instance.shakeAmount;
			
			// Each axis gets a random offset in [-shakeAmount, shakeAmount], doubled and scaled by
			// powerShakeCurve, with balanceModifier also applied to the time axis.
			shakeVector += new Vector2(UnityEngine.Random.Range(0,shakeAmount)*2-shakeAmount,
					UnityEngine.Random.Range(0,shakeAmount)*2-shakeAmount)*2*
					powerShakeCurve.Evaluate(SniperScope.instance.chargeTimer
				     * SniperScope.instance.chargeModifier
				     * SniperScope.instance.balanceModifier);

			// Sine and cosine of real time turn the shake into a slow side-to-side drift and a
			// faster up-down sway, applied per second through deltaTime.
			SniperMouse.AddRotation(Mathf.Sin(Time.realtimeSinceStartup*0.35f) 					//side to side
				* shakeVector.x * Time.deltaTime
				, Mathf.Cos(Time.realtimeSinceStartup) * 2 * shakeVector.y * Time.deltaTime);
			
			shakeVector *=0.9f;
		}else{
			shakeVector = Vector2.zero;
			if(powerUpScope != null){
				powerUpScope.DisableAll();
			}
		}
	}

	/// <summary>
	/// Guarantees triggers get exactly one start and one end per reload. SetZoomLevel also skips
	/// zoom input while this is set.
	/// </summary>
	private bool reloadStarted = false;
	
	public void WeaponReloadStarted(){
		if(!reloadStarted){
			foreach(AWeaponTrigger trigger in extraTrigger){
				trigger.WeaponReloadStarted();
			}
			reloadStarted = true;
		}
	}
	
	public void WeaponReloadEnded(){
		if(reloadStarted){
			foreach(AWeaponTrigger trigger in extraTrigger){
				trigger.WeaponReloadEnded();
			}
			reloadStarted = false;
		}
	}
	
	
	
	public void WeaponActive(){
		if(touchZoomSlider!=null){
			// Slider steps match MaxZoomLevels, so it snaps to one stop per zoom level.
			touchZoomSlider.numberOfSteps = MaxZoomLevels;
		}
		foreach(AWeaponTrigger trigger in extraTrigger){
			trigger.WeaponActive();
		}
	}

	public void WeaponInActive(){
		if(touchZoomJoystick!=null &&touchZoomJoystick.gameObject.activeSelf ){
			touchZoomJoystick.gameObject.SetActive(false);
		}
		foreach(AWeaponTrigger trigger in extraTrigger){
			trigger.WeaponInActive();
		}
	}

	public void FireButtonPushed(){
		foreach(AWeaponTrigger trigger in extraTrigger){
			trigger.FireButtonPressed();
		}
	}
	
	public void FireButtonReleased(){
		foreach(AWeaponTrigger trigger in extraTrigger){
			trigger.FireButtonReleased();
		}
	}
	
	
	
	public float GetCurrentWeaponSpeedFactor(){
		// Speed factor from charge time alone, without balanceModifier; the default curve reaches
		// 0.15 when fully charged.
		return powerSpeedCurve.Evaluate(SniperScope.instance.chargeTimer * SniperScope.instance.chargeModifier);
	}
	public float GetCurrentWeaponSpreadAmount(){
		// Extra spread from charge is added to the weapon's base spread. The default curve falls
		// from 0.15 to 0, so a full charge leaves only the base spread.
		return this.spreadOnCharge.Evaluate(SniperScope.instance.chargeTimer
			                                    * SniperScope.instance.chargeModifier
			                                    *SniperScope.instance.balanceModifier) + weapon.spreadAmount;
			
	}
	
	[HideInInspector]
	public GameObject lastFireEffect;
	
	/// <summary>
	/// Below 0.99 charge the result is the curve value. At or above it, the result is random
	/// between that value and fullyChargedDamageMultiplierMax, for example between 1 and 3.5 with
	/// the default curves.
	/// </summary>
	public float GetCurrentWeaponDamageFactor(){
		float damage = powerDamageCurve.Evaluate(SniperScope.instance.chargeTimer * SniperScope.instance.chargeModifier);
		
		if(SniperScope.instance.shakeStart>=0.99f){
			damage = UnityEngine.Random.Range(damage,fullyChargedDamageMultiplierMax);
		}
		return damage;
	}
	
	public void FireGraphics(bool followCam){
		weapon.followCam = followCam;
		
		if(guiInteraction!=null){
			guiInteraction.WeaponFired();
		}
		
		// Per-zoom muzzle points take precedence over muzzlePosition. The effect is parented to
		// the current level's point, with its local transform reset and a scale of 3.
		if(weapon.muzzleZoomPosition!=null&& weapon.muzzleZoomPosition.Length >0){
			if(followCam){
				if(weapon.muzzleFollowCamEffect!=null&& weapon.muzzleZoomPosition.Length >0){
					GameObject go =JERecyclePool.Create(weapon.muzzleFollowCamEffect, weapon.muzzleZoomPosition[currentZoomLevel].position, weapon.muzzleZoomPosition[currentZoomLevel].rotation);
					go.transform.SetParent(weapon.muzzleZoomPosition[currentZoomLevel]);
					go.transform.localRotation=Quaternion.identity;
					go.transform.localScale = Vector3.one*3;
					go.transform.localPosition = Vector3.zero;
				}
				
			}else{
				GameObject go =JERecyclePool.Create(weapon.muzzleEffect, weapon.muzzleZoomPosition[currentZoomLevel].position, weapon.muzzleZoomPosition[currentZoomLevel].rotation);
				go.transform.SetParent(weapon.muzzleZoomPosition[currentZoomLevel]);
				go.transform.localRotation=Quaternion.identity;
				go.transform.localScale = Vector3.one*3;
				go.transform.localPosition = Vector3.zero;
			}
			bulletCode.SetOwner(SniperScope.instance,this);
		}else if(weapon.muzzlePosition!=null){
			// Rotation faces from the scope camera toward the muzzle.
			Quaternion lookRot = Quaternion.LookRotation(weapon.muzzlePosition.transform.position-SniperScope.instance.scopeCamera.transform.position, Vector3.up);
			if(!followCam){
				if(muzzleEffects==null && weapon.muzzleEffect!=null){
					muzzleEffects = JERecyclePool.CreateRecyclePool(weapon.muzzleEffect, false, 0, 3);
					bulletCode.SetOwner(SniperScope.instance,this);
				}
				if(weapon.muzzleEffect!=null){
					muzzleEffects.Create(weapon.muzzlePosition.transform.position, lookRot);
				}
			}else{
				JERecyclePool.Create(weapon.muzzleFollowCamEffect, weapon.muzzlePosition.transform.position, lookRot);
			}
		}
		
		if(bulletFiredEffect!=null){
			// The fired effect is spawned at the prefab's own world pose and kept in
			// lastFireEffect.
			GameObject bulletFiredGoEffect=JERecyclePool.Create(bulletFiredEffect, bulletFiredEffect.transform.position, Quaternion.identity);
			bulletFiredGoEffect.transform.position = bulletFiredEffect.transform.position;
			bulletFiredGoEffect.transform.rotation = bulletFiredEffect.transform.rotation;
			lastFireEffect = bulletFiredGoEffect;
		
		}
		foreach(AWeaponTrigger trigger in extraTrigger){
			trigger.WeaponFired(followCam);
		}
			
	}
	
	public bool MaxZoomReached(){
		// True at or beyond the last level, for example currentZoomLevel 3 with 4 levels.
		if(currentZoomLevel >= MaxZoomLevels-1){
				return true;
		}
		return false;
	}
	
	public void ForceZoomLevel(int lvl){
		currentZoomLevel = lvl;
		
		// With 4 levels, level 2 gives cZoomValue 0.5, and the slider is moved to match.
		cZoomValue = currentZoomLevel / (MaxZoomLevels*1f);
		
		if(touchZoomSlider!=null){
			touchZoomSlider.value = cZoomValue;
		}
	}
	
	public void ZoomIn(){
		currentZoomLevel++;
		cZoomValue = currentZoomLevel / (MaxZoomLevels*1f);
	}
	
	public void ZoomOut(){
		currentZoomLevel--;
		cZoomValue = currentZoomLevel / (MaxZoomLevels*1f);
	}
	
	[HideInInspector]
	public float lastZoomAddition;
	
	/// <summary>
	/// Adds recoil zoom, turns touch joystick or slider input into currentZoomLevel, and then sets
	/// mouse sensitivity for the scope state.
	/// </summary>
	public void SetZoomLevel(){
		if(!reloadStarted){
			
			float lastTime = zoomRecoilCurve.AnimationCurveTotalTime();
			// The recoil curve is sampled only until half a second past its end; the default curve
			// peaks at 10 when lastFireTime is 0.5.
			if(lastTime + 0.5f > lastFireTime){
				lastZoomAddition = zoomRecoilCurve.Evaluate(lastFireTime);
			}else{
				lastZoomAddition = 0;
			}
			
			
			if(touchZoomJoystick!=null && enableTouchZoom){
				// Re-entering touch zoom restores the last level it left, when the current level
				// is lower.
				if(lastZoomedInLevel > currentZoomLevel){
					this.ForceZoomLevel(lastZoomedInLevel);
				}
				// Touch zoom never selects level 0. For example, with 4 levels and cZoomValue 0.6,
				// 2.4 truncates to 2. With one level the result is 0.
				int currentZoomValue = (int)Mathf.Min(Mathf.Max(cZoomValue*MaxZoomLevels,1),MaxZoomLevels-1);
			
				if(zoomObject!=null){
					// Rotation is spread evenly over levels 1..MaxZoomLevels-1; with
					// maxZoomRotation 270 and 4 levels each step turns 90 degrees. With only one
					// level the dial stays at 0.
					float correctZoomRotation = maxZoomRotation/Mathf.Max(MaxZoomLevels-1,1) * currentZoomValue;
					Quaternion q = zoomObject.transform.rotation;
					q.eulerAngles = new Vector3(q.eulerAngles.x,q.eulerAngles.y,correctZoomRotation);
					zoomObject.transform.rotation = Quaternion.Slerp(zoomObject.transform.rotation,q,Time.unscaledDeltaTime*zoomTurnSpeed);
				}

				if(!touchZoomJoystick.gameObject.activeSelf){
					touchZoomJoystick.gameObject.SetActive(true);
				}
				if(Mathf.Abs(touchZoomJoystick.deltaMove.y)>0.01f){
					cZoomValue += touchZoomJoystick.deltaMove.y;
				}
				// When a slider exists, its value replaces any joystick change from the lines
				// above.
				if(touchZoomSlider!=null){
					cZoomValue=touchZoomSlider.value;
				}
				cZoomValue = Mathf.Min(Mathf.Max(cZoomValue,0),1);
				
				// At zero zoom, handgun triggers receive a notification.
				if(cZoomValue<=0f){
					foreach(AWeaponTrigger trigger in extraTrigger){
						JEWeaponHandgunTriggers handgunTrigger = trigger as JEWeaponHandgunTriggers;
						
						if(handgunTrigger!=null){
							handgunTrigger.NotificationStatus(null,true);
						}
					}
				}
				
				currentZoomValue = (int)Mathf.Min(Mathf.Max(cZoomValue*MaxZoomLevels,1),MaxZoomLevels-1);
				// The joystick is recentred only when the level actually changes.
				if(currentZoomValue!=currentZoomLevel){
					currentZoomLevel = currentZoomValue;
					touchZoomJoystick.ResetPosition();
				}
				
				lastZoomedInLevel = currentZoomLevel;
			}else if(touchZoomJoystick!=null && touchZoomJoystick.gameObject.activeSelf){
				touchZoomJoystick.gameObject.SetActive(false);
			}
			
			// Without touch zoom, a slider value above zero notifies handgun triggers.
			if(touchZoomSlider!=null && !enableTouchZoom){
				float newValue = touchZoomSlider.value;
					newValue = Mathf.Min(Mathf.Max(newValue,0),1);
					if(newValue > 0){
						foreach(AWeaponTrigger trigger in extraTrigger){
							JEWeaponHandgunTriggers handgunTrigger = trigger as JEWeaponHandgunTriggers;
							if(handgunTrigger!=null){
								handgunTrigger.NotificationStatus(null,true);
							}
						}	
					}
			}
		}
		
		// Outside aiming, with the scope hidden, or while throwing, the scope's base sensitivity
		// is used instead of the per-zoom value.
		if(!SniperScope.instance.enableAim || 
			!SniperScope.instance.showScope ||
			SniperScope.instance.throwItem
			){
			SniperMouse.Singleton.sensitivty = SniperScope.instance.sensitivity;
		}else{
			SetCameraLevel();
		}
	}
	
	void SetCameraLevel(){
		float holdBreathSensitivityModifier=1;
		if(SniperScope.instance.holdBreath){
			holdBreathSensitivityModifier = SniperScope.instance.breathInOutModifier + holdBreathSensitivityModifier * (1-SniperScope.instance.breathInOutModifier);
		}
		
		// Sensitivity is left unchanged when the array has no entry for the current level.
		if(currentZoomLevel>=0 && currentZoomLevel < sensitivity.Length){
			SniperMouse.Singleton.sensitivty = sensitivity[currentZoomLevel] * holdBreathSensitivityModifier;
		}
		if(zoomTextLabel!=null){
			if(enableTouchZoom){
				// Shows ZoomLevels[0] / ZoomLevels[current], truncated to one decimal. For
				// example, 60 and 25 give "x2.4".
				zoomTextLabel.text = "x"+(int)(ZoomLevels[0]/ZoomLevels[currentZoomLevel]*10)/10f;
			}else{
				zoomTextLabel.text = "x1.0";
			}
		}
	}
	
	/// <summary>
	/// Receives events forwarded by SniperWeapon. Start sets owner only on non-null entries in
	/// extraTrigger.
	/// </summary>
	public abstract class AWeaponTrigger : MonoBehaviour {
		[HideInInspector]
		public SniperWeapon owner;
		
		public abstract void WeaponFired(bool followCam);
		public abstract void WeaponReloadStarted();
		public abstract void WeaponReloadEnded();
		public abstract void FireButtonPressed();
		public abstract void FireButtonReleased();
		public abstract void WeaponActive();
		public abstract void WeaponInActive();
	}
}
