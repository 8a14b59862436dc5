/*
 * Marks a scene object as a target shown on the sniper HUD through a SniperHUDTargets owner. Start
 * registers it with the owner. Unless LazyGameObjectEvaluation is set, Start also hooks the death
 * event of the action found on its own GameObject; lazy targets wait for AttachToGameObject
 * instead. On death it asks the owner to remove it. CreateSprite makes a hidden copy of a marker
 * sprite under a given anchor.
 */
using UnityEngine;

public class SniperHUDTargetObject : MonoBehaviour
{
    public enum DynamicOwnerBinding
    {
        None,
        Player,
    }

    public DynamicOwnerBinding dynamicOwner;
    public SniperHUDTargets owner;
    public GameObject targetSpriteToInstatiate;
    public bool showHealthInGUI;
    private OnTriggerInteraction triggerAction;
    private GameObject createdTargetSprite;
    private ActionBase actionBase;
    public bool HasCreatedSprite
    {
        get { return createdTargetSprite != null; }
    }

    private bool _waitGameObject = false;

    public bool LazyGameObjectEvaluation
    {
        get
        {
            return _waitGameObject;
        }
        set
        {
            this._waitGameObject = value;
        }
    }

    private void Start()
    {
        // Without an owner the component only logs, and it neither registers nor attaches.
        if (owner == null)
        {
            Debug.Log("Connect " + gameObject.name + " to a SniperHUDTargets or it won't work");
            return;
        }
        owner.AddTarget(this);
        if (!LazyGameObjectEvaluation)
        {
            AttachToGameObject(this.gameObject);
        }
    }

    public void AttachToGameObject(GameObject attachedObject)
    {
        // The log line below dereferences actionBase, so the attached object must carry an action
        // that GetActionOnObject finds.
        Globals.GetActionOnObject(attachedObject, out actionBase);
        Debug.Log("Attached HUDTarget on " + attachedObject.name + " Actionbase: " + actionBase.gameObject.name);
        // Unsubscribing first means repeated attach calls still leave only one death handler.
        actionBase.OnDeathEvent -= OnDeathComplete;
        actionBase.OnDeathEvent += OnDeathComplete;
    }


    public void OnDeathComplete()
    {
        owner.RemoveTarget(this);
    }

    private GameObject GenerateSprite(GameObject sprite, GameObject targetAnchor)
    {
        GameObject createdSprite;
        createdSprite = Object.Instantiate(sprite);
        createdSprite.transform.parent = targetAnchor.transform;
        createdSprite.transform.localScale = sprite.transform.localScale;
        createdSprite.transform.position = sprite.transform.position;
        // Copies start inactive and are parented to the anchor, so the caller decides when to show
        // them.
        createdSprite.SetActive(false);

        return createdSprite;
    }

    public GameObject CreateSprite(GameObject targetAnchor, GameObject defaultSprite, bool background = false)
    {
        // A background sprite is built from the default and not stored in createdTargetSprite, so
        // HasCreatedSprite does not change.
        if (background)
        {
            return GenerateSprite(defaultSprite, targetAnchor);
        }

        if (targetSpriteToInstatiate == null)
        {
            // The default sprite is stored on first use and reused for later calls.
            this.targetSpriteToInstatiate = defaultSprite;
        }
        if (targetSpriteToInstatiate == null)
        {
            return null;
        }

        createdTargetSprite = GenerateSprite(targetSpriteToInstatiate, targetAnchor);

        return createdTargetSprite;
    }

    private void Update()
    {
        
    }
}
