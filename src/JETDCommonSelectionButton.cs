/*
 * Abstract base for the objects behind builder wheel buttons. ConnectWithUI binds or unbinds a
 * wheel button and runs Initialize or DeInitialize; the wheel then calls the virtual hooks for
 * focus, clicks, dialogs, world presses and drags. Every hook has a do-nothing default, so a
 * subclass overrides only what it needs; the defaults report false, -1, Vector3.zero or a range of
 * 0.
 */
using UnityEngine;

public abstract class JETDCommonSelectionButton : MonoBehaviour
{
    public bool wakeOnDrag;

    public bool isDefaultButton;

    [Header("Visible even if gameobject is disabled")]
    public bool alwaysShow;

    public JEBuilderWheelButton.ButtonTypes buttonType;

    public GameObject[] followTarget;

    [Tooltip("use to override button default")]
    public GameObject worldPrefab;

    [Tooltip("use to override button default")]
    public GameObject worldPlacementFailedPrefab;

    [ShowOnly]
    public JEBuilderWheelButton connectedButton;

    /// <summary>
    /// Maintained only by the base HasFocus and FocusLost, so overrides must call base to keep it
    /// correct.
    /// </summary>
    [ShowOnly]
    public bool hasFocus;

    public bool keyboardPressIsDragEvent = true;

    public void ConnectWithUI(JEBuilderWheelButton wheel)
    {
        // Assigned before Initialize runs so overrides can read it; with null, only DeInitialize
        // runs and no reset event is sent.
        this.connectedButton = wheel;
        if (wheel == null)
        {
            this.DeInitialize();
        }
        else
        {
            this.connectedButton.onButtonReset.Trigger();
            this.Initialize();
            wheel.ConnectFollowTarget(this.followTarget);
        }
    }

    public virtual int ButtonSubType()
    {
        return -1;
    }

    public virtual void HasFocus()
    {
        this.hasFocus = true;
    }

    public virtual void FocusLost()
    {
        this.hasFocus = false;
    }

    public virtual void ButtonClicked(bool clicked)
    {
    }

    public virtual bool WorldClick(bool clicked, Vector3 worldPosition)
    {
        return false;
    }

    public virtual void Initialize()
    {
    }

    public virtual void DeInitialize()
    {
    }

    public virtual void DialogConfirmed()
    {
    }

    public virtual void DialogCanceled()
    {
    }

    public virtual bool ShowRange(out float range)
    {
        range = 0f;
        return false;
    }

    public virtual Vector3 DragStartLocation(int nbr)
    {
        return Vector3.zero;
    }

    public virtual void DraggingCamera(Vector3 position)
    {
    }

    public virtual bool DraggedObjectToLocation(bool outsideColliders, Vector3 position)
    {
        return false;
    }

    public virtual void DraggedCompleted(bool completed, Vector3 position)
    {
    }

    public virtual void GUIDragged(bool outsideBlockers, Vector3 position)
    {
    }
}
