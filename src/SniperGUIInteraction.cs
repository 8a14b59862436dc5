/*
 * Draws the sniper HUD: a crosshair whose parts spread with weapon spread, a reload progress bar,
 * and the ammo count shown either as text or as one sprite per bullet. Other code pushes state in
 * through SetSniperWeapon, SetBullets, SetReloading and WeaponFired, and Update rebuilds the
 * display from that state each frame. Update reads cWeapon whenever centerCrosshair is set or a
 * reload is running, so SetSniperWeapon must come first. HideVisuals disables the component, which
 * stops Update, and ShowVisuals re-enables it.
 */
using Assets.Scripts.System.Math;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SniperGUIInteraction : MonoBehaviour
{
    [Serializable]
    public class CrosshairPart
    {
        public GameObject crosshairPart;
        public Vector3 dir = Vector3.left;
        public float minDistance = 0.10f;
        public float maxDistance = 1.0f;
        public Vector3 desiredPos = Vector3.zero;

        public AnimationCurve partMovement = new AnimationCurve();
    }

    public bool useBulletTextRepresentation;
    public bool displayBulletsReloaded = true;

    public JESpring crosshairSpring;
    public GameObject centerCrosshair;
    private Vector3 crosshairPos = Vector3.zero;

    public float crosshairVelocityOnBulletFired = 1f;
    public float crosshairMaxVelocity = 10f;
    public float crosshairBreathSpaceFactor = 5f;

    public List<CrosshairPart> crosshairParts = new List<CrosshairPart>();

    public ButtonClicked reloadButton;
    public GameObject bulletAnchor;
    public GameObject bulletSprite, emptyBulletSprite;
    private List<GameObject> emptyBulletSprites = new List<GameObject>();
    private List<GameObject> bulletSprites = new List<GameObject>();
    public Vector3 bulletDistance;

    public SniperScope sniperScope;
    public UILabel bulletNbr;
    private UISlider reloadSlider;
    private float maxWidth;
    public GameObject reloadAnimation;


    private int cBullets;
    private SniperWeapon cWeapon;

    private float cReloadTimer;
    float totalReloadingTime;
    bool reloading = false;

    public void SetSniperWeapon(SniperWeapon weapon)
    {
        this.cWeapon = weapon;
    }

    public void SetBullets(int bullets)
    {
        this.cBullets = bullets;
    }

    public bool IsReloading
    {
        get
        {
            return reloading;
        }
    }

    /// <summary>
    /// The countdown starts at time, and Update fills the bar from 0 to 1 as it runs down.
    /// </summary>
    public void SetReloading(float time)
    {
        this.reloading = true;
        this.cReloadTimer = time;
        totalReloadingTime = time;
        reloadAnimation.SetActive(true);
    }

	private void Start ()
	{
	    // Uses the first UISlider under reloadAnimation, inactive ones included. reloadAnimation
	    // must have one, or indexing element 0 throws.
	    this.reloadSlider = reloadAnimation.gameObject.GetComponentsInChildren<UISlider>(true)[0];
	    reloadAnimation.SetActive(false);

	    if (this.useBulletTextRepresentation)
	    {
	        this.bulletNbr.gameObject.SetActive(true);
	    }
    }

    public void ShowVisuals()
    {
        if (this.useBulletTextRepresentation)
        {
            // In text mode the full bullet icon is turned on here, and Update then picks the full
            // or empty icon.
            bulletSprite.SetActive(true);
        }

        if (IsReloading)
        {
            reloadAnimation.SetActive(true);
        }

        if (bulletNbr != null)
            bulletNbr.enabled = true;


        if (this.useBulletTextRepresentation)
            this.bulletNbr.gameObject.SetActive(true);

        enabled = true;
    }

    public void HideVisuals()
    {
        bulletSprite.SetActive(false);
        emptyBulletSprite.SetActive(false);
        reloadAnimation.SetActive(false);

        if (bulletNbr != null)
            bulletNbr.enabled = false;

        if (this.useBulletTextRepresentation)
            this.bulletNbr.gameObject.SetActive(false);

        for (int a = 0; a < bulletSprites.Count; ++a)
        {
            bulletSprites[a].SetActive(false);
        }

        for (int a = 0; a < emptyBulletSprites.Count; ++a)
        {
            emptyBulletSprites[a].SetActive(false);
        }
        enabled = false;
    }

    [HideInInspector]
    public bool crosshairActive = true;



    public void WeaponFired()
    {
        if (crosshairSpring != null)
        {
            // Adds x velocity to the crosshair spring, whose x sets the part spread in Update, so
            // each shot pushes the parts outward.
            crosshairSpring.AddVelocity(new Vector3(this.crosshairVelocityOnBulletFired, 0f, 0f), this.crosshairMaxVelocity);
        }
    }

	private void Update ()
	{
	    if (!SniperScope.instance.useTouch)
	    {
	        // With mouse input, the R key is bound to the reload button.
	        reloadButton.clickTrigger = KeyCode.R; //For all intents and purposes!
	    }

        if (centerCrosshair != null)
        {
            if (crosshairActive && !IsReloading)
            {
                centerCrosshair.SetActive(true);
            }
            else
            {
                centerCrosshair.SetActive(false);
            }

            float amount = cWeapon.GetCurrentWeaponSpreadAmount();
            // The spread is scaled by 10 for the spring and divided by 10 again below. Example:
            // spread 0.3 gives a target of 3. Once the spring settles there, the scale is 3 / 10 *
            // 5 = 1.5 with the default factor, clamped to the default maxDistance of 1.
            crosshairSpring.desiredPosition.x = amount * 10f;
            crosshairPos = crosshairSpring.Update(crosshairPos);

            for (int a = 0; a < this.crosshairParts.Count; ++a)
            {
                CrosshairPart part = this.crosshairParts[a];
                float scale = crosshairPos.x / 10f * crosshairBreathSpaceFactor;
                scale = Mathf.Min(Mathf.Max(scale, part.minDistance), part.maxDistance);
                part.crosshairPart.transform.localPosition = this.centerCrosshair.transform.localPosition + part.dir * scale;

                if (crosshairActive && !IsReloading)
                {
                    part.crosshairPart.SetActive(true);
                }
                else
                {
                    part.crosshairPart.SetActive(false);
                }
            }
        }

        if (reloadButton.isClicked)
        {
            reloadButton.isClicked = false;
            // The click is consumed by clearing the flag, and then the scope is asked to reload.
            sniperScope.CheckReload(true);
        }

	    if (reloading)
	    {
	        // A reload ends only when the timer has run out and the magazine is full. Until then
	        // the timer keeps falling below zero while the clamped bar stays full. Example: with a
	        // total of 2 s and 0.5 s left, the slider reads 0.75.
	        if (cReloadTimer <= 0f && cWeapon.weapon.maxBulletsInMag <= cWeapon.weapon.bulletsInMag)
	        {
	            reloading = false;
	            this.reloadAnimation.SetActive(false);
	        }

	        cReloadTimer -= Time.deltaTime;
	        if (reloadSlider != null)
	        {
	            reloadSlider.sliderValue = 1f - Mathf.Min(1f, Mathf.Max(cReloadTimer / totalReloadingTime, 0f));
	        }
	    }
	    else
	    {
	        if (this.reloadSlider != null)
	        {
	            reloadSlider.sliderValue = 0f;
	        }
	    }

	    // With displayBulletsReloaded off, the count reads zero for the whole reload.
	    if (this.reloading && !displayBulletsReloaded)
	    {
	        if (useBulletTextRepresentation)
	            UpdateTextBullets(0);
	        else
	            UpdateSingleBullets(0);
	    }
	    else
	    {
	        if (useBulletTextRepresentation)
	            UpdateTextBullets(this.cBullets);
	        else
	            UpdateSingleBullets(this.cBullets);
	    }
    }

    private void UpdateTextBullets(int current)
    {
        bulletNbr.text = current.ToString();

        // Text mode shows the full bullet icon while any bullet remains and the empty icon at
        // zero.
        if (current > 0)
        {
            bulletSprite.gameObject.SetActive(true);
            emptyBulletSprite.gameObject.SetActive(false);
        }
        else
        {
            bulletSprite.gameObject.SetActive(false);
            emptyBulletSprite.gameObject.SetActive(true);
        }
    }

    private void UpdateSingleBullets(int current)
    {
        // The sprite pools grow to the largest count ever requested and never shrink. Full and
        // empty lists grow together, so they always have the same length.
        while (current > bulletSprites.Count)
        {
            var newBullet = UnityEngine.Object.Instantiate(bulletSprite);
            newBullet.transform.parent = bulletAnchor.transform;
            newBullet.transform.localScale = bulletSprite.transform.localScale;
            newBullet.transform.position = bulletSprite.transform.position;
            newBullet.SetActive(false);
            bulletSprites.Add(newBullet);

            var newEmptyBullet = UnityEngine.Object.Instantiate(emptyBulletSprite);
            newEmptyBullet.transform.parent = bulletAnchor.transform;
            newEmptyBullet.transform.localScale = emptyBulletSprite.transform.localScale;
            newEmptyBullet.transform.position = emptyBulletSprite.transform.position;
            newEmptyBullet.SetActive(false);
            emptyBulletSprites.Add(newEmptyBullet);
        }

        for (int a = 0; a < bulletSprites.Count; ++a)
        {
            if (current > a)
            {
                // Slot a is offset by bulletDistance times (a + 1), minus half the template width
                // per step. With scale x 10 and bulletDistance (12, 0, 0), slot 0 sits at +12 and
                // slot 1 at 24 - 5 = +19.
                bulletSprites[a].transform.localPosition = bulletSprite.transform.localPosition
                    + new Vector3(-this.bulletSprite.transform.localScale.x * 0.5f * a, 0, 0)
                    + this.bulletDistance * (a + 1);
                bulletSprites[a].SetActive(true);
                emptyBulletSprites[a].SetActive(false);
            }
            else
            {
                // Slots at or above current show the empty sprite, laid out the same way from the
                // emptyBulletSprite template.
                emptyBulletSprites[a].transform.localPosition = emptyBulletSprite.transform.localPosition
                    + new Vector3(-this.emptyBulletSprite.transform.localScale.x * 0.5f * a, 0, 0)
                    + this.bulletDistance * (a + 1);
                bulletSprites[a].SetActive(false);
                emptyBulletSprites[a].SetActive(true);
            }
        }
    }
}
