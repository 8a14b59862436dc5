/*
 * Parents a UI element to a hero's chat bubble and, once attached, fires triggers when that hero
 * starts or stops walking. Update calls AttachOnHero every frame: until attached it looks for the
 * preset unit or the hero in heroSlot, and after that it only reports movement changes. The static
 * hasDialogActive flag lets only one dialog bubble attach at a time.
 */
using UnityEngine;

public class JETDHeroAttachFollowTarget : MonoBehaviour
{
	[Tooltip("use this if you want to attach it on a specific unit")]
    public JETDUnitPlayerController preSelectedTarget;
	public JEFollowTarget followTarget;
	public OnTriggerInteraction onHeroFound;
	public OnTriggerInteraction onMoving;
	public OnTriggerInteraction onStandingStill;
	public int heroSlot = 0;
	public bool heroMustBeAlive = false;
    public bool isDialog;

    public static bool hasDialogActive = false;
	bool attached = false;
	HeroStatus movementStatus = HeroStatus.Notset;
	enum HeroStatus { Notset, Walking, Stopped }
    private void OnEnable()
    {
		// Resetting here makes a re-enabled bubble attach again and fire its first movement
		// trigger anew.
		attached = false;
		movementStatus = HeroStatus.Notset;
		AttachOnHero();
	}
	
	void AttachOnHero()
	{
		if (attached && preSelectedTarget != null)
		{
			// In the Notset state a trigger fires on the first attached frame. After that a
			// trigger fires only when walking flips; for example, Stopped followed by isWalking
			// true fires onMoving once.
			if (preSelectedTarget.unitToControl != null && (movementStatus == HeroStatus.Notset || ((movementStatus == HeroStatus.Stopped && preSelectedTarget.unitToControl.isWalking) || (movementStatus == HeroStatus.Walking && !preSelectedTarget.unitToControl.isWalking))))
			{
				if (preSelectedTarget.unitToControl.isWalking)
				{
					onMoving.Trigger();
					movementStatus = HeroStatus.Walking;
				}
				else
				{
					onStandingStill.Trigger();
					movementStatus = HeroStatus.Stopped;
				}
			}
			return;
		}

		if (preSelectedTarget != null)
        {
			if (!heroMustBeAlive || (!preSelectedTarget.unitToControl.health.IsDead))
			{
				// A dialog bubble waits while another dialog holds the flag; non-dialog bubbles
				// ignore it.
				if (!isDialog || !hasDialogActive)
				{
					if (isDialog)
						hasDialogActive = true;
					//set parent on the top ui
					this.gameObject.transform.parent = JEUILogic.logic.uiSpawnLocation.transform;
					this.gameObject.transform.localScale = Vector3.one;
					this.gameObject.transform.localPosition = Vector3.zero;

                    followTarget.target = preSelectedTarget.chatBubbleLocation.transform;

                    onHeroFound.Trigger();
					attached = true;
				}
			}
        }
        else if (JETDHeroManager.GetSpawnedHero(heroSlot) != null)
        {
			if (!heroMustBeAlive || (JETDHeroManager.GetManager(heroSlot).IsHeroAlive))
			{
				if (!isDialog || !hasDialogActive)
				{
					if (isDialog)
						hasDialogActive = true;

					// Keeping the found hero sends later frames through the movement branch above.
					// This path does not reparent the object or reset its transform.
					preSelectedTarget = JETDHeroManager.GetSpawnedHero(heroSlot).gameObject.GetComponent<JETDUnitPlayerController>();
					followTarget.target = JETDHeroManager.GetSpawnedHero(heroSlot).gameObject.GetComponent<JETDUnitPlayerController>().chatBubbleLocation.transform;

					onHeroFound.Trigger();
					attached = true;
				}
			}
        }
	}

    private void OnDisable()
    {
        // Releases the dialog slot only if this bubble attached and so holds it.
        if (isDialog && attached)
            hasDialogActive = false;
    }
    void Update ()
    {
		AttachOnHero();
	}
}
