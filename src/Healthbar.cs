/*
 * Builds a health bar GUI object for a unit and keeps it in step with the unit's HealthBase every
 * frame. Start creates the bar, claims the HealthBase (one bar per health), hooks Died to the
 * death event and records the starting health. Update then writes the health fraction into either
 * an object slider's scale or a UISlider. It also decides visibility from the global hide flag,
 * the damaged-only fade timer and death. When text is enabled, it shows damage numbers from the
 * change against lastHealth.
 */
using UnityEngine;


using Assets.Scripts.GUI.NGUI;

#region class Healthbar
// ------ Healthbar ------ //
public class  Healthbar : MonoBehaviour
{
	public bool createNewPrefab = true;
	/// <summary>
	/// Health covered by one box; with MaxHealth 90 and 20 per box, healthUnits = ceil(4.5) = 5.
	/// </summary>
	public float healthPerBox = 20.0f;
	public Vector3 offset = new Vector3(0.0f, 2.3f, 0.0f);
	public GameObject targetLocation;
	public GameObject prefab;
	private GameObject cPrefab;
	public bool hideOnDeath = true;
	public float height = 10f;
	public float width = 10f;
	public bool showStamina = true;
	public float textTimeout = 2.0f;
	public Color[] texthealthColor = { Color.red, Color.yellow, Color.green };
	
	private UISlider cSlider;
	
	private OnTriggerInteraction prefabTrigger;
	public float fadeOutTime = 0.0f;
	/// <summary>
	/// Countdown copied from fadeOutTime on each health change; reaching zero while damaged hides
	/// the bar.
	/// </summary>
	private float cFadeOutTime;
	private bool faded;
	public bool onlyVisibleWhenDamaged;
	private GameObject healthBox;
	private Material healthOk;
	private Material healthGone;
	public Color healthGood;
	public Color healthBad;
	public Color staminaColor;
	public bool showStaminaWhenFull;
	public Texture Background;
	public Texture StaminaBackground;
	private HumanBase humanBase;
	private HealthBase healthBase;
	private GameObject[] healthBoxes;
	private int healthUnits;
	
	private Vector3 left;
	public bool useTextTrigger;
	private JETextDisplay damageText;
	/// <summary>
	/// Health at the last change larger than 0.1; damage text and the fade timer are measured from
	/// it.
	/// </summary>
	private float lastHealth;
	
	HealthbarObjectSlider objSlider;
	/// <summary>
	/// Records that the global hide flag hid the bar, so the bar is re-shown only once when the
	/// flag clears.
	/// </summary>
	public bool hiddenHealth;
	
	void Start() 
	{
		CreateHealthbar();
		if (prefabTrigger != null)
			prefabTrigger.ResetTrigger();
		
		damageText = GetComponent<JETextDisplay>();
		if (useTextTrigger && damageText == null)
		{
			useTextTrigger = false;
			throw new UnityException("Add a JETextDisplay");
		}

		healthBase = (HealthBase)gameObject.GetComponent(typeof(HealthBase));
		ActionBase actionbase;
		if (Globals.GetActionOnObject(gameObject, out actionbase))
		{
			// Removing before adding keeps this handler subscribed at most once.
			actionbase.OnDeathEvent -= new ActionBase.Notification(Died);
			actionbase.OnDeathEvent += new ActionBase.Notification(Died);
		}
		
		if (healthBase == null)
		{
			throw new UnityException("You need to add a Healthbase-script to the object as well!");
		}
		// One HealthBase feeds one bar; a second Healthbar on the same health stops here with an
		// error.
		if(healthBase.connectedHealthBar != null)
		{
			throw new UnityException("A healthbar is already connected to this the health at " + healthBase.gameObject.name + " already connected " + healthBase.connectedHealthBar.gameObject.name + " trying connect " + gameObject.name);
		}
		healthBase.connectedHealthBar = this;
		healthUnits = (int)Mathf.Ceil(healthBase.MaxHealth / healthPerBox);
		humanBase = gameObject.GetComponent<HumanBase>();
		if (humanBase == null) 
		{
			// Without a HumanBase there is no stamina source, so both stamina options are switched
			// off.
			showStamina = false;
			showStaminaWhenFull = false;
		}
			
		// Seeds lastHealth so the first Update does not read the whole current health as damage.
		ResetHealth();
		// Runs one frame's worth of sync now, so the bar is right before the first regular Update.
		Update();
	}
	
	public void CreateHealthbar()
	{
		//Create own gui
		if(prefab != null && cPrefab == null)
		{
			if(prefab.GetComponent<HealthbarObjectSlider>() != null)
			{
				UICamera camera = UICamera.FindCameraForLayer(prefab.layer);
				
				if(camera != null)
				{
					GameObject attacher = camera.gameObject;
					UIAnchor anchor = attacher.GetComponent<UIAnchor>();
					
					if(anchor != null)
					{
						attacher = anchor.gameObject;
					}
					
					// Slider-type bars are parented under the NGUI camera for their layer, or that
					// camera's anchor if it has one.
					GameObject healthbar = (GameObject)Instantiate(prefab);
					
					Transform healthbarTransform = healthbar.transform;
					healthbarTransform.parent = attacher.transform;
					healthbarTransform.localPosition = Vector3.zero;
					healthbarTransform.localRotation = Quaternion.identity;
					healthbarTransform.localScale = Vector3.one;
					
					UnitHUD hud = healthbar.GetComponent<UnitHUD>();
					
					HealthbarObjectSlider hudSlider = healthbar.GetComponent<HealthbarObjectSlider>();
					int sortQueue = 0;
					if(hudSlider != null)
					{
						sortQueue = hudSlider.sortQueue;
					}
					
					// The z offset comes from the prefab's sortQueue and is also given to the HUD
					// as its depth sort value, so placement and sorting use the same number.
					Vector3 local_Pos = new Vector3(0f, 0f, -HealthbarObjectSlider.HealthBarOffset(sortQueue));

					healthbarTransform.localPosition = local_Pos;
					
					if(hud != null)
					{
						hud.depthSortValue = local_Pos.z;
						
						if(targetLocation != null)
						{
							hud.target = targetLocation.transform;
						}
						else
						{
							hud.target = this.transform;
						}
					}
					
					cPrefab = healthbar;
				}
				else
				{
					Debug.LogWarning("No camera found for layer " + LayerMask.LayerToName(prefab.layer), gameObject);	
				}
			}
			else
			{
				if(createNewPrefab)
				{
					cPrefab = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
					cPrefab.transform.parent = JECameraManager.GUIAnchor.transform;
					cPrefab.transform.localScale = Vector3.one;
					cPrefab.transform.localPosition = Vector3.zero;
				}
				else
				{
					// Shared mode reuses the scene object itself, so OnDestroy leaves it in place.
					cPrefab = prefab;
				}
			}
			
			
			if(cPrefab != null)
			{
				objSlider = cPrefab.GetComponent<HealthbarObjectSlider>();
			}
			
			if(objSlider != null)
			{
				cPrefab.SetActive(true);
			}
			else if(cPrefab != null)
			{
				JEFollowTarget[] follows = cPrefab.GetComponentsInChildren<JEFollowTarget>(true);
				if (follows != null && follows.Length > 0)
				{
					JEFollowTarget follow = follows[0];
					if(follow != null)
					{
						follow.target = gameObject.transform;
						if(targetLocation != null)
							follow.target = targetLocation.transform;
					}
				}
			 
				// Searches inactive children too and takes the first UISlider found.
				cSlider = cPrefab.GetComponentsInChildren<UISlider>(true)[0];
			}
			
			if(cPrefab != null)
			{
				prefabTrigger = cPrefab.GetComponentInChildren<OnTriggerInteraction>();
				// Assumes the bar holds an OnTriggerInteraction; without a bar, OnEnable and Start
				// pass over the missing trigger.
				prefabTrigger.ResetTrigger();
			}
		}
	}
	
	void OnDisable()
	{
		if(cPrefab == null)
		{
			return;
		}
		cPrefab.SetActive(false);
	}
	
	void OnDestroy()
	{
		// A copied bar goes with its unit; a shared one (createNewPrefab off) stays.
		if(cPrefab != null && cPrefab != prefab)
		{
			Destroy(cPrefab);
		}
	}
	
	void OnEnable()
	{
		if (prefabTrigger != null)
			prefabTrigger.ResetTrigger();

		// Applies the global hide flag at once, so a re-enabled bar does not flash before Update
		// runs.
		if (!JEHideHealth.HealthVisible)
		{
			if(cPrefab != null)
			{
				cPrefab.SetActive(false);
			}
			hiddenHealth = true;
		}
		else
		{
			if(cPrefab != null)
			{
				cPrefab.SetActive(true);
			}
			hiddenHealth = false;
		}
	
		Update();
	}
	
	public void Died()
	{
		prefabTrigger.Trigger();
		if(cPrefab != null)
		{
			cPrefab.SetActive(false);
		}
	}
	
	void Update()
	{
		
		if(healthBase == null)
		{
			return;
		}
		if(objSlider != null)
		{
			objSlider.ValidateCamera();
		}
		
		if (!JEHideHealth.HealthVisible)
		{
			if(cPrefab != null)
			{
				cPrefab.SetActive(false);
			}
			hiddenHealth = true;
			return;
		}
		else
		{
			if(hiddenHealth)
			{
				if(cPrefab != null)
				{
					cPrefab.SetActive(true);
				}
				hiddenHealth = false;
			}
		}
		
		if(objSlider != null)
		{
			var scale = objSlider.objectSlider.transform.localScale;
			// The health fraction becomes the slider's x scale; 30 of 120 health gives 0.25, and
			// values outside 0..1 are clamped.
			scale.x = Mathf.Clamp01(healthBase.CurrentHealth/healthBase.MaxHealth);
			objSlider.objectSlider.transform.localScale = scale;
			
			
		    // Scales the whole bar by a curve of the scope camera's field of view, on top of its
		    // setup scale.
		    if(objSlider.useFOVScaling) 
			{
			cPrefab.transform.localScale = objSlider.setupScale * objSlider.scaleFov.Evaluate(SniperScope.instance.mainCamera.fieldOfView);
			}

		}
		
		if (cSlider != null)
		{
			cSlider.value = healthBase.CurrentHealth / healthBase.MaxHealth;		
		
		}
		
		
		if (!hiddenHealth)
		{
	
			if(onlyVisibleWhenDamaged)
			{
				// At full health a damaged-only bar is hidden; the fade timer is not run then.
				if (healthBase.CurrentHealth >= healthBase.MaxHealth)
				{
					if (cPrefab != null && cPrefab.activeSelf)
					{
						cPrefab.SetActive(false);
					}
				}
				else
				{
	
	
					// The countdown runs only while damaged; a fadeOutTime of zero never starts
					// it, so the bar stays visible until healed.
					if (cFadeOutTime > 0)
					{
						cFadeOutTime -= Time.deltaTime;
						if (cFadeOutTime <= 0)
						{
							faded = true;
							if (cPrefab != null && cPrefab.activeSelf)
							{
								cPrefab.SetActive(false);
							}
						}
					}
					if (!faded && cPrefab != null && !cPrefab.activeSelf)
					{
						cPrefab.SetActive(true);

					}
				}
			}

		}
		
		
		// Checked after the visibility logic, so on death this overrides a bar the steps above
		// just showed.
		if (hideOnDeath && healthBase.CurrentHealth <= 0)
		{
			if (cPrefab != null && cPrefab.activeSelf)
			{
				cPrefab.SetActive(false);
			}
		}		
		
		
		float dmg = lastHealth - healthBase.CurrentHealth;
		// Changes of 0.1 or less are not stored, so small drips add up until one pass exceeds the
		// threshold. A heal also gives a nonzero dmg, which restarts the fade.
		if (Mathf.Abs(dmg) > 0.1f)
		{
			cFadeOutTime = fadeOutTime;
			faded = false;
			lastHealth = healthBase.CurrentHealth;
		}
		
		if (!useTextTrigger)
		{
			return;
		}
		
		int dmgInt = (int) dmg;
		
		// Large hits are rounded down to tens: 237.6 truncates to 237, then 23.7 truncates to 23,
		// giving 230.
		if (dmgInt > 100)
		{
			float tenth = ((float)dmgInt) / 10;
			dmgInt = ((int) tenth) * 10;
		}
		// Only losses produce text; heals give negative dmgInt and are skipped.
		if (dmgInt > 0)
		{
			if (damageText != null && damageText.hudText != null)
			{
				// The color is picked by the fraction of health lost, e.g. 25 of 100 left passes
				// 0.75 across texthealthColor.
				damageText.hudText.Add(dmgInt.ToString(), Globals.InterpolateColors((healthBase.MaxHealth - healthBase.CurrentHealth) / healthBase.MaxHealth, texthealthColor), textTimeout);
			}
			if (useTextTrigger)
			{
				if (damageText == null || damageText.hudText == null)
				{
					useTextTrigger = false;
					throw new UnityException("Add a JETextDisplay");
				}
			}
		}

	}
	
	/// <summary>
	/// Call after setting health directly, so the jump is not shown as damage.
	/// </summary>
	public void ResetHealth()
	{
		lastHealth = healthBase.CurrentHealth;
	}


}
#endregion
