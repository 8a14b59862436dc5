/*
 * A radial build-menu button that connects a UI button, and optional world-space handle buttons,
 * to a JETDCommonSelectionButton, passing it clicks, confirm dialogs, drags and world presses.
 * Activate must run first: it stores the MouseRts controls, runs Initialize if it has not run yet
 * to subscribe to button and dialog events, and connects the selection button, or hides parent and
 * stops when there is none. A drag starts in GenericDrag, which records rallyOffset and
 * rallyStartPos. UpdateObject, GenericDrag and RallyPointSelection then place the object at
 * rallyStartPos plus the pointer's grid position minus rallyOffset, and report it to the connected
 * button.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.System.Common;

public class JEBuilderWheelButton : MonoBehaviour
{
    public OnTriggerInteraction onButtonReset;

    /// <summary>
    /// Can be overwritten in the editor by OnValidate and OnReset when ForceMainButtonType returns
    /// true.
    /// </summary>
    public JEBuilderWheelButton.ButtonTypes buttonType;
    public GameObject parent;
    public ButtonClicked button;
    public JEConfirmDialog confirmDialog;
    public JEConfirmDialog worldConfirmDialog;
    public OnTriggerInteraction buttonSelect;
    public OnTriggerInteraction buttonDeselect;
    public UILabel[] confirmText;
    public GameObject confirmTextHolder;

    public GameObject worldPrefab;
    public GameObject worldPlacementOkPrefab;

    public GameObject worldDraggedFailed;
    [NonSerialized]
    public JETDRallyPointFlag worldDraggedFailedFlag;
    public GameObject worldPlacementFailedPrefab;
    /// <summary>
    /// When true, Initialize swaps worldPlacementFailedPrefab for a scene clone, so
    /// DisplayFailedPlacement moves and shows the clone.
    /// </summary>
    public bool instantiateWorldPrefab = false;
    /// <summary>
    /// Markers paired by index with the objects passed to ConnectFollowTarget; they are shown while
    /// world presses are listened for and hidden on disable.
    /// </summary>
    public JEFollowTarget[] worldFollowTarget;
    public OnTriggerInteraction onWorldPrefabPlacementFailed;
    /// <summary>
    /// The position of the pressed element in this array is passed to DragStartLocation when a
    /// world drag starts.
    /// </summary>
    public ButtonClicked[] worldFollowTargetButton;

    public bool inheretUpgradeRange;
    public JEBuilderMenu.JETDTowerRange[] upgradeRangeObjects;
    /// <summary>
    /// The range object currently shown, as returned by GetAndActivateRangeObject; kept so it can
    /// be disabled or moved with targetToFollow.
    /// </summary>
    JEBuilderMenu.JETDTowerRange lastActiveRange;

    public OnTriggerInteraction onAvailable;
    public OnTriggerInteraction onNotAvailable;
    public OnTriggerInteraction onLocked;

    [HideInInspector]
    public JEBuilderMenu menu; //set when instantiated

    //world interfaces
    MouseRts rtsControls;
    private bool initalized = false;
    /// <summary>
    /// Set while a drag is in progress; UpdateObject keeps reporting the drag position while it is
    /// true.
    /// </summary>
    private bool rallyDragged = false;
    private bool rallyClicked = false;
    /// <summary>
    /// True for GUI drags started from the keyboard, so drag positions are read from
    /// Input.mousePosition instead of a touch.
    /// </summary>
    private bool useMousePos = false;
    private ButtonClicked rallyDrag = null;
    /// <summary>
    /// A drag whose touch ray hits any of these colliders is reported as not allowed.
    /// </summary>
    public List<Collider> noDragInArea = new List<Collider>();

    /// <summary>
    /// Example: object starts at (5,0,5), touch starts at grid (2,0,2), touch now at grid (4,0,3):
    /// the drag position is (5,0,5)+(4,0,3)-(2,0,2) = (7,0,6), so the object moves by the finger's
    /// travel.
    /// </summary>
    Vector3 rallyOffset = Vector3.zero;
    Vector3 rallyStartPos = Vector3.zero;

    JETDCommonSelectionButton connectedButton;

    GameObject targetToFollow = null;
    bool lastFrameDeactivated = false;

    /// <summary>
    /// Push state of the world area from the previous input event, so WorldClick fires once on each
    /// press and once on each release.
    /// </summary>
    private bool wasPushed = false;
    private bool pushStarted = false;

    public Action<JEBuilderWheelButton> onButtonFocusRequestAction;
    /// <summary>
    /// Hands this button to whatever listener was assigned to onButtonFocusRequestAction.
    /// </summary>
    public void RequestFocus()
    {
        onButtonFocusRequestAction(this);
    }

    private void OnValidate()
    {
        // Runs only in the editor, outside play mode.
        if(Application.isPlaying) return; 

        var wheels = FindObjectsOfType<JEBuilderWheel>();
        if (wheels == null || wheels.Length == 0)
        {
            Debug.LogError("No JEBuilderWheel has been created!");
            return;
        }

        if (wheels.Length > 1)
        {
            Debug.LogError("More than one JEBuilderWheel has been created!");
        }

        // Registers with the first wheel found; a second wheel only causes the error log above.
        if (!wheels[0].autoConnectedButtons.Contains(this))
            wheels[0].autoConnectedButtons.Add(this);

        if (inheretUpgradeRange)
        {
            upgradeRangeObjects = new JEBuilderMenu.JETDTowerRange[wheels[0].upgradeRangeObjects.Length];
            int i = 0;
            foreach (var r in wheels[0].upgradeRangeObjects)
            {
                // Each range is copied, so this button's array holds its own objects rather than
                // the wheel's.
                upgradeRangeObjects[i] = r.Copy();
                i++;
            }
        }

        JEBuilderWheelButton.ButtonTypes btype;
        if(ForceMainButtonType(out btype))
            buttonType = btype;
    }

    private void OnReset()
    {
        JEBuilderWheelButton.ButtonTypes btype;
        if(ForceMainButtonType(out btype))
            buttonType = btype;
    }

    /// <summary>
    /// Returns false here, leaving buttonType as set in the inspector; overriding types can return
    /// true to pin a type.
    /// </summary>
    public virtual bool ForceMainButtonType(out JEBuilderWheelButton.ButtonTypes bType)
    {
        bType = ButtonTypes.RallyPoint;
        return false;
    }

    public void DisableRangeDisplay()
    {
        JEBuilderMenu.JETDTowerRange.DisableRangeObject(lastActiveRange);
    }

    /// <summary>
    /// UpdateObject runs first so the drag position and range follow are refreshed before the
    /// active menu recalculates.
    /// </summary>
    public void UpdateRange()
    {
        //trigger a buttonUpdate so the whole UI will be pushed to update!
        UpdateObject();
        JEBuilderMenu.Active.RecalculateRange();
    }

    public void TriggerConfirmDialog()
    {
        if(confirmDialog != null)
        {
            confirmDialog.gameObject.SetActive(true);
        }
        else
        {
            // With no dialog the action is confirmed at once, passing a null sender.
            DialogConfirmed(null);
        }
    }

    /// <summary>
    /// Returns -1 here; overriding types can supply another value.
    /// </summary>
    public virtual int ButtonSubType()
    {
        return -1;
    }

    public void DisplayDraggedFailed(bool show, Vector3 position)
    {
        if(worldDraggedFailed != null)
        {
            if (worldDraggedFailedFlag == null) worldDraggedFailedFlag = worldDraggedFailed.GetComponent<JETDRallyPointFlag>();

            // Moves the marker on every call, even when its visibility does not change, so it
            // tracks the drag; Show and Hide run only when the active state flips.
            worldDraggedFailed.transform.position = position;
            if(show && !worldDraggedFailed.activeSelf)
            {
                worldDraggedFailed.SetActive(true);
                if (worldDraggedFailedFlag != null) worldDraggedFailedFlag.Show();
            }
            else if(!show && worldDraggedFailed.activeSelf)
            {
                if (worldDraggedFailedFlag != null) worldDraggedFailedFlag.Hide();
                worldDraggedFailed.SetActive(false);
            }
        }
    }

    public void DisplayOkPlacement(Vector3 placedLocation)
    {
        if (worldPlacementOkPrefab != null)
        {
            // Each call takes a pooled copy created at the origin, then moves it to the placed
            // location.
            var kflag = JERecyclePool.Create(worldPlacementOkPrefab, Vector3.zero, Quaternion.identity, -1f, true);
            kflag.transform.position = placedLocation;
            if (!kflag.activeSelf) kflag.SetActive(true);
        }
    }

    public void DisplayFailedPlacement(Vector3 placedFailedLocation)
    {
        if(worldPlacementFailedPrefab != null)
        {
            // Reuses one object, moving it to the newest failed spot, then fires
            // onWorldPrefabPlacementFailed.
            worldPlacementFailedPrefab.transform.position = placedFailedLocation;

            if (!worldPlacementFailedPrefab.activeSelf) worldPlacementFailedPrefab.SetActive(true);
            if (worldPlacementFailedPrefab.GetComponent<JETDRallyPointFlag>() != null)
            {
                worldPlacementFailedPrefab.GetComponent<JETDRallyPointFlag>().Show();
            }
            OnTriggerExtensions.Trigger(onWorldPrefabPlacementFailed);
        }
    }

    public void SetAndActivateRange(float range)
    {
        // Stores the returned range so DisableRangeDisplay and UpdateObject act on it.
        lastActiveRange = JEBuilderMenu.JETDTowerRange.GetAndActivateRangeObject(upgradeRangeObjects, lastActiveRange, range);
    }

    void OnDisable()
    {
        if(rtsControls != null)
            rtsControls.inputBlock -= RallyPointSelection;

        // Clears the selection button's link back to this button before the UI is hidden.
        if(connectedButton != null) connectedButton.ConnectWithUI(null);
        parent.SetActive(false);

        if(worldFollowTarget != null)
        {
            foreach(var ft in worldFollowTarget)
            {
                if (ft != null) ft.gameObject.SetActive(false);
            }
        }

        DisableRangeDisplay();
    }

    public void AllowSelectionChange(bool status)
    {
        rtsControls.allowSelectionChange = status;
    }

    public void ListenForWorldPresses()
    {
        // Removing before adding leaves exactly one subscription from this button, however often
        // this is called; rtsControls must already be set by Activate.
        rtsControls.inputBlock -= RallyPointSelection;
        rtsControls.inputBlock += RallyPointSelection;
        if (worldFollowTarget != null)
        {
            foreach (var ft in worldFollowTarget)
            {
                if (ft != null) ft.gameObject.SetActive(true);
            }
        }
    }

    public void StopListeningForWorldPresses(bool disableFollowTargets = true)
    {
        rtsControls.inputBlock -= RallyPointSelection;
        if (disableFollowTargets && worldFollowTarget != null)
        {
            foreach (var ft in worldFollowTarget)
            {
                if (ft != null) ft.gameObject.SetActive(false);
            }
        }
    }

    public void Activate(MouseRts controls, JETDCommonSelectionObject selectedObject, JETDCommonSelectionButton connectButton)
    {
        rtsControls = controls;

        if (!initalized)
            Initialize(); //safty precaution!

        // The previous selection button is disconnected first so it no longer refers to this
        // button.
        if(connectedButton != null) connectedButton.ConnectWithUI(null);
        connectedButton = connectButton;

        if(connectedButton != null) 
            connectedButton.ConnectWithUI(this);
        else
        {
            parent.SetActive(false);
            return;
        }

        // Clears drag and push state left from a previous selection.
        rallyOffset = Vector3.zero;
        rallyStartPos = Vector3.zero;
        rallyClicked = false;

        wasPushed = false;
        pushStarted = false;

        parent.SetActive(true);

        if (confirmDialog != null)
        {
            confirmDialog.gameObject.SetActive(false);
        }
    }

    public void SetConfirmText(string text)
    {
        JEExtensions.SafeSetUILabels(confirmText, text);
    }

    public void ConnectFollowTarget(GameObject[] objsToFollow)
    {
        targetToFollow = null;
        if(objsToFollow != null && objsToFollow.Length > 0)
        {
            // The range display follows only the first object.
            targetToFollow = objsToFollow[0];
            int i = 0;

            // Markers are assigned only when there are at least as many as objects; with 3 markers
            // and 2 objects, markers 0 and 1 get targets and marker 2 is left as it was.
            if (worldFollowTarget != null && worldFollowTarget.Length >= objsToFollow.Length)
            {
                foreach (var fo in objsToFollow)
                {
                    if (worldFollowTarget[i] != null)
                    {
                        worldFollowTarget[i].target = fo.transform;
                        worldFollowTarget[i].gameObject.SetActive(true);
                    }
                    i++;
                }
            }
        }
        else
        {
            // A null or empty list hides every marker and clears targetToFollow.
            if(worldFollowTarget != null)
            {
                foreach (var el in worldFollowTarget)
                {
                    if (el != null) el.gameObject.SetActive(false);
                }
            }
        }
            
    }

    /// <summary>
    /// False when no selection button is connected.
    /// </summary>
    public bool isDefaultButton
    {
        get
        {
            if(connectedButton != null) 
                return connectedButton.isDefaultButton;

            return false;
        }
    }

    public bool isFocused
    {
        get
        {
            if(connectedButton != null) 
                return connectedButton.hasFocus;

            return false;
        }
    }

    public void HasFocus()
    {
        if(connectedButton != null) 
            connectedButton.HasFocus();
    }

    public void FocusLost()
    {
        if(connectedButton != null) 
            connectedButton.FocusLost();

        // Clearing these stops UpdateObject from continuing a drag after focus moves away.
        rallyDragged = false;
        rallyClicked = false;
        pushStarted = false;
        if (worldDraggedFailedFlag != null) worldDraggedFailedFlag.Hide();
    }

    public void UpdateObject()
    {
        if(connectedButton != null)
        {
            // The drag preview runs while a drag is active, or while focused when the selection
            // button treats a keyboard press as a drag and the input manager is active.
            if(rallyDragged || (isFocused && connectedButton != null 
                && connectedButton.keyboardPressIsDragEvent && JEInputManagerLogic.IsActive))
            {
                Vector3 dragPos;

                bool allowDrag = true;
                // Touch drags also check the no-drag colliders; the mouse path always allows the
                // drag.
                if (!useMousePos && rallyDrag != null && rallyDrag.currentTouch != null)
                {
                    dragPos = rallyStartPos + rtsControls.ConvertScreenPosToGridPos(rallyDrag.currentTouch.pos) - rallyOffset;
                    allowDrag = CheckColliders();
                }
                else
                {
                    dragPos = rallyStartPos + rtsControls.ConvertScreenPosToGridPos(Input.mousePosition) - rallyOffset;
                }
                connectedButton.DraggedObjectToLocation(allowDrag, dragPos);
            }
        }

        // Without a follow target the range display is not moved.
        if (targetToFollow == null)
            return;

        if (lastActiveRange != null)
        {
            JEBuilderMenu.JETDTowerRange.FollowTarget(lastActiveRange, targetToFollow.gameObject);
        }
    }

    public void Initialize()
    {
        if (confirmDialog != null)
        {
            // Both handlers ignore events while no selection button is connected.
            confirmDialog.confirmEvent += DialogConfirmed;
            confirmDialog.closeEvent += DialogCanceled;
        }

        // A short click and a full press on the main button take separate paths: ButtonClicked and
        // ButtonDragged.
        button.OnFullButtonClick += ButtonClicked;
        button.OnFullPress += ButtonDragged;

        if (worldFollowTargetButton != null)
        {
            foreach(var el in worldFollowTargetButton)
            {
                if (el == null) continue;
                el.OnFullButtonClick += WorldButtonClicked;
                el.OnFullPress += WorldButtonDragged;
            }
        }

        // worldDraggedFailed is always cloned, while the failed-placement object is cloned only
        // when instantiateWorldPrefab is set.
        if (worldPlacementFailedPrefab != null && instantiateWorldPrefab)
        {
            worldPlacementFailedPrefab = MonoBehaviour.Instantiate(worldPlacementFailedPrefab) as GameObject;
        }

        if (worldDraggedFailed != null)
        {
            worldDraggedFailed = MonoBehaviour.Instantiate(worldDraggedFailed) as GameObject;
        }

        // Lets Activate skip this step on later activations.
        initalized = true;
    }

    void ButtonClicked(ButtonClicked sender, bool Clicked)
    {
        var range = 0.0f;
        if (connectedButton.ShowRange(out range))
        {
            // The reported range is doubled before display; a range of 3 shows an object sized for
            // 6.
            lastActiveRange = JEBuilderMenu.JETDTowerRange.GetAndActivateRangeObject(upgradeRangeObjects, lastActiveRange, range * 2.0f);
        }
        connectedButton.ButtonClicked(Clicked);
    }

    void WorldButtonClicked(ButtonClicked sender, bool Clicked)
    {
        // A world handle click only opens the world dialog; this class attaches no handlers to it.
        if(worldConfirmDialog != null)
        {
            worldConfirmDialog.gameObject.SetActive(true);
        }
    }

    void WorldButtonDragged(ButtonClicked sender, bool Clicked)
    {
        GenericDrag(sender, Clicked);
    }

    void ButtonDragged(ButtonClicked sender, bool Clicked)
    {
        GenericDrag(sender, Clicked, true);
    }

    bool CheckColliders()
    {
        if (noDragInArea != null && noDragInArea.Count > 0)
        {
            // Reads rallyDrag's current touch, so it needs a drag with a live touch; a hit within
            // 1000 units on any listed collider blocks the drag.
            var ray = UICamera.mainCamera.ScreenPointToRay(rallyDrag.currentTouch.pos);
            foreach (var coll in noDragInArea)
            {
                RaycastHit hit;
                if (coll.Raycast(ray, out hit, 1000.0f))
                {
                    return false;
                }
            }
        }
        return true;
    }

    void GenericDrag(ButtonClicked sender, bool Clicked, bool gui = false)
    {
        // Clicked false means release: the final position is reported as a move and as completed,
        // then drag state is cleared.
        if (Clicked == false)
        {
            Vector3 dragPos;

            bool allowDrag = true;
            if(!useMousePos && rallyDrag.currentTouch != null)
            {
                dragPos = rallyStartPos + rtsControls.ConvertScreenPosToGridPos(rallyDrag.currentTouch.pos) - rallyOffset;
                allowDrag = CheckColliders();
            }
            else
            {
                dragPos = rallyStartPos + rtsControls.ConvertScreenPosToGridPos(Input.mousePosition) - rallyOffset;
            }
            connectedButton.DraggedObjectToLocation(allowDrag, dragPos);
            connectedButton.DraggedCompleted(allowDrag, dragPos);

            rallyDragged = false;
            rallyClicked = false;
            pushStarted = false;
            lastFrameDeactivated = true;
        }
        else
        {
            rallyDrag = sender;
            if (gui == true)
            {
                // GUI drags start from zero offset and origin, so later drag positions equal the
                // pointer's grid position.
                rallyOffset = Vector3.zero;
                rallyStartPos = Vector3.zero;

                bool allowDrag = true;
                Vector2 pos = Vector2.zero;

                if (sender != null && sender.keyboardActivated)
                {
                    pos = Input.mousePosition;
                    useMousePos = true;
                }
                else
                {
                    allowDrag = CheckColliders();
                    pos = rallyDrag.currentTouch.pos;
                    useMousePos = false;
                }

                connectedButton.GUIDragged(allowDrag, rtsControls.ConvertScreenPosToGridPos(pos));
            }
            else
            {
                useMousePos = false;
                // World drags take the touch's grid position as the offset, so the handle moves
                // relative to where it was grabbed.
                rallyOffset = rtsControls.ConvertScreenPosToGridPos(rallyDrag.currentTouch.pos);

                int i = -1;
                if (gui == false)
                {
                    i = 0;
                    // Finds the sender's index; if the sender is the second element, i is 1, and
                    // if it is not found, i ends at the array length.
                    foreach(var el in worldFollowTargetButton)
                    {
                        if (el == sender) break;
                        i++;
                    }
                }
                
                rallyStartPos = connectedButton.DragStartLocation(i);
            }

            rallyDragged = true;
            pushStarted = true;
            rallyClicked = true;
        }
    }

    void DialogConfirmed(JEModalDialog sender)
    {
        if(connectedButton == null) 
            return;

        connectedButton.DialogConfirmed();

        // menu is set on instantiation; when it is absent, no range recalculation happens.
        if (this.menu != null)
        {
            menu.RecalculateRange();
        }
    }

    void DialogCanceled(JEModalDialog sender)
    {
        if(connectedButton == null) 
            return;

        connectedButton.DialogCanceled();
    }

    /// <summary>
    /// Handler on rtsControls.inputBlock; its return value is handed back to MouseRts for every
    /// world input event.
    /// </summary>
    public bool RallyPointSelection(JEMultiTouchArea clicked)
    {
        if (clicked == null || clicked.currentTouch == null) return false;

        // worldPosDelta - rallyStartPos + rallyOffset, as used below, reduces to the touch's plain
        // grid position; with a touch at grid (4,0,3) the selection button receives (4,0,3).
        var worldPosDelta = rallyStartPos + rtsControls.ConvertScreenPosToGridPos(clicked.currentTouch.pos) - rallyOffset;

        bool rV = false;

        if(connectedButton == null) 
            return false;

        //button pressed down
        if (clicked.isPushed && !wasPushed)
        {
            rV = connectedButton.WorldClick(true, worldPosDelta - rallyStartPos + rallyOffset);
            wasPushed = true;
        }
        //button just released
        else if (!clicked.isPushed && wasPushed)
        {
            rV = connectedButton.WorldClick(false, worldPosDelta - rallyStartPos + rallyOffset);
            wasPushed = false;
        }

        // Called on every event with a touch, whether or not the push state changed.
        connectedButton.DraggingCamera(worldPosDelta - rallyStartPos + rallyOffset);

        // With no pending rally click only the WorldClick result, if any, is returned.
        if (!rallyClicked) return rV;

        if (clicked.isPushed)
        {
            pushStarted = true;

            // While pushed during a rally click the object follows the touch, and true is
            // returned.
            connectedButton.DraggedObjectToLocation(true, worldPosDelta);

            return true;
        }
        else
        {
            // Only a release after a push ends the rally click; a release with no earlier push
            // keeps it pending, so the next press still moves the object.
            if (pushStarted)
            {
                rallyClicked = false;
                pushStarted = false;
            }
        }
        return rV;
    }

    void RallyClicked(ButtonClicked sender, bool Clicked)
    {
        GenericRallyClick(sender, Clicked);
    }

    void RallyClickedGUI(ButtonClicked sender, bool Clicked)
    {
        GenericRallyClick(sender, Clicked, true);
    }

    /// <summary>
    /// Arms a click-to-place: rallyClicked makes the next world press in RallyPointSelection move
    /// the object, and pushStarted starts false so only a release after that press ends it.
    /// </summary>
    void GenericRallyClick(ButtonClicked sender, bool Clicked, bool gui = false)
    {
        pushStarted = false;
        rallyClicked = true;

        if (gui)
        {
            rallyOffset = Vector3.zero;
            rallyStartPos = Vector3.zero;
            return;
        }

        rallyOffset = rtsControls.ConvertScreenPosToGridPos(sender.currentTouch.pos);
        // -1 is passed as the handle index here, where GenericDrag passes the index of a world
        // handle.
        rallyStartPos = connectedButton.DragStartLocation(-1);
    }

    public enum ButtonTypes
    {
        RallyPoint = 0,
        Sell = 1,
        Upgrade = 2,
        Skill = 3,
        HeroRallyPoint = 4
    }
}
