/*
 * Runs an in-game build menu: picking a menu entry spawns a pooled preview of that entry's prefab
 * on the grid, and the player then moves, rotates, confirms or cancels it. The fields current,
 * currentPlacement, buildObject, currentSwap and lastSelected hold the selection state, and
 * several paths share them. The selection handlers and CreateBuilding fill that state, Update
 * reconciles it each frame with the RTS controls' current selection, and Build or
 * DestroyCurrentSelection clear it. Update also draws the footprint grid squares, the move arrows,
 * the range circle and the done button state. The same component toggles fast-forward through
 * Time.timeScale and binds key-action tags to occupied build slots. Start must run before Update,
 * because it wires every button and creates the move arrows that Update positions.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Common;
using UnityEngine;

//------------------------------------------------------------------------------

public class JEBuilderMenu : MonoBehaviour
{
    /// <summary>
    /// Awake sets this to the most recently awoken menu; the AllowFastForward setter reads it, so
    /// one must exist before fast-forward is disallowed.
    /// </summary>
    static public JEBuilderMenu Active;

    /// <summary>
    /// Menu phase; each of the three selection handlers sets cState to PlacingBuilding after
    /// spawning a preview.
    /// </summary>
    private enum State
    {
        Inactive = 0,
        MenuOpen,
        PlacingBuilding,
    };

    /// <summary>
    /// One band of a range indicator: it serves diameters from startRange to endRange inclusive,
    /// using a circle prefab whose unscaled size equals exactRange.
    /// </summary>
    [System.Serializable]
    public class JETDTowerRange
    {
        public float startRange;
        public float endRange;
        public float exactRange;
        public GameObject circleObject;
        public OnTriggerInteraction onActivate;
        public OnTriggerInteraction onDeactivate;
        /// <summary>
        /// Stays false until ActivateRangeObject replaces circleObject with a scene instance; from
        /// then on circleObject refers to that instance, not the prefab.
        /// </summary>
        private bool created = false;

        /// <summary>
        /// Fires onDeactivate first and then hides the circle; a null entry does nothing, and a
        /// null circle still gets its trigger fired.
        /// </summary>
        static public void DisableRangeObject(JETDTowerRange lastActive)
        {
            if (lastActive == null) return;

            OnTriggerExtensions.Trigger(lastActive.onDeactivate);

            if (lastActive.circleObject != null)
            {
                lastActive.circleObject.SetActive(false);
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares circleObject and both trigger objects
        /// with the source and keeps its created flag.
        /// </summary>
        public JETDTowerRange Copy()
        {
            return MemberwiseClone() as JETDTowerRange;
        }

        /// <summary>
        /// Scales the circle uniformly by range / exactRange, e.g. range 6 with exactRange 2 gives
        /// localScale (3,3,3); exactRange must be non-zero for a finite scale.
        /// </summary>
        static public void ActivateRangeObject(JETDTowerRange obj, float range)
        {
            if (obj == null) return;

            // The first activation instantiates the prefab at the origin and keeps the instance,
            // so later activations reuse one circle per entry.
            if (!obj.created)
            {
                obj.circleObject = Instantiate(obj.circleObject, Vector3.zero, Quaternion.identity) as GameObject;
                obj.created = true;
            }

            float scale = range / obj.exactRange;
            obj.circleObject.transform.localScale = Vector3.one * scale;

            obj.circleObject.SetActive(true);
            OnTriggerExtensions.Trigger(obj.onActivate);
        }

        /// <summary>
        /// Copies position only; rotation and scale stay as ActivateRangeObject set them. A null
        /// entry or target is ignored.
        /// </summary>
        static public void FollowTarget(JETDTowerRange lastActive, GameObject follow)
        {
            if (lastActive == null || follow == null) return;
            lastActive.circleObject.transform.position = follow.transform.position;
        }

        /// <summary>
        /// Hides the previous circle, then uses the first entry whose inclusive band holds range.
        /// With bands [0,5] and [5,10], range 5 picks the first. A range that no band holds, such
        /// as 20, falls back to the last entry, so ranges needs at least one entry or the fallback
        /// index is out of range.
        /// </summary>
        static public JETDTowerRange GetAndActivateRangeObject(JETDTowerRange[] ranges, JETDTowerRange lastActive, float range)
        {
            DisableRangeObject(lastActive);

            foreach (JETDTowerRange rangeObj in ranges)
            {
                if (range >= rangeObj.startRange && range <= rangeObj.endRange)
                {
                    ActivateRangeObject(rangeObj, range);
                    return rangeObj;
                }
            }

            var newRange = ranges[ranges.Length - 1];
            ActivateRangeObject(newRange, range);

            return newRange;
        }
    }

    /// <summary>
    /// Tags Update hands out to occupied build slots as keyboard actions, assigned in reverse order
    /// of the occupied slots.
    /// </summary>
    public JETag[] slotKeyActionTags;
    /*these _slots_ are just used to enable/disable buildings, when their slot is
     * enabled.*/
    public GameObject[] buildingSlots;

    /// <summary>
    /// True while Time.timeScale is speedFactor; only SpeedupPushed changes it.
    /// </summary>
    bool fastForwarding = false;

    public JEModalDialog fastForwardModal;

    /// <summary>
    /// Reset in Awake and raised by one on each Build whose placement succeeds.
    /// </summary>
    public int activeBuildings = 0;

    public OnTriggerInteraction onFastForwardEnabled;
    public OnTriggerInteraction onFastForwardDisabled;
    public OnTriggerInteraction onPlayReset;
    public OnTriggerInteraction onPlayStarted;
    public ButtonClicked playButton;

    public JEConfirmDialog nextWaveConfirmDialog;
    /// <summary>
    /// Time.timeScale while fast-forwarding; 1.5 runs the game at one and a half times normal
    /// speed.
    /// </summary>
    public float speedFactor = 1.5f;
    public ButtonClicked nextWaveActivationButton;
    public ButtonClicked speedUpButton;

    public Camera main;
    public LayerMask mainLayerMask;
    /// <summary>
    /// Captured in Start before OpenMenu swaps in mainLayerMask, so CloseMenu can restore the
    /// camera's original mask.
    /// </summary>
    LayerMask previousMainLayerMask;

    public ButtonClicked triggerNextWave;

    /// <summary>
    /// Marker prefabs drawn on each footprint cell; their instances are pooled in the three lists
    /// below and hidden rather than destroyed.
    /// </summary>
    public GameObject prefabGridUnavailable;
    public GameObject prefabGridAvailable;
    public GameObject prefabGridSelected;
    public MouseRts rtsControls;
    public GridDisplay gridDisplay;

    public OnTriggerInteraction onItemSelected;
    public OnTriggerInteraction onItemDeSelected;
    public OnTriggerInteraction onNotEnoughAPs;

    /// <summary>
    /// Each entry's select button is wired in Start, with a full press going to ObjectSelected and
    /// a drag going to ObjectDragged.
    /// </summary>
    public List<JEBuilderMenuObject> objects = new List<JEBuilderMenuObject>();
    public JEFollowTarget followTargetCancel;
    public JEFollowTarget followTargetDone;

    public GameObject doneEnabled;
    public GameObject doneDisabled;

    public bool activateOnStart = true;
    /// <summary>
    /// When true, CloseMenu only clears the selection and leaves the camera mask, scene hiding and
    /// RTS controls as OpenMenu set them.
    /// </summary>
    public bool keepRTSControlsActive = true;

    //------------------------------------------------------------------------------

    static bool fastForwardAllowed = true;
    /// <summary>
    /// Turning fast-forward off while it runs first calls SpeedupPushed(null, false) to restore
    /// time scale 1. That call must happen while the flag is still true, because SpeedupPushed
    /// returns at once when AllowFastForward is false.
    /// </summary>
    static public bool AllowFastForward
    {
        get
        {
            return fastForwardAllowed;
        }

        set
        {
            if (value)
            {
                fastForwardAllowed = true;
            }
            else
            {
                if (Active.fastForwarding && fastForwardAllowed)
                {
                    Active.SpeedupPushed(null, false);
                }
                fastForwardAllowed = false;
            }
        }
    }

    //------------------------------------------------------------------------------

    public bool IsFastForwarding { get { return fastForwarding; } }

    //------------------------------------------------------------------------------

    public JEBuilderWheel selectWheel;

    public GameObject moveArrowPrefab;
    /// <summary>
    /// Four arrow instances made in Start; Update places index 0 to the left, 1 to the right, 2
    /// forward and 3 back of the selection.
    /// </summary>
    GameObject[] moveArrows = new GameObject[4];
    /// <summary>
    /// Passed to Globals.UpdateHeight when the arrows and grid markers get new heights.
    /// </summary>
    public float extraHeight = 0.25f;

    public ButtonClicked rotate;
    public ButtonClicked done;
    public ButtonClicked cancel;

    //------------------------------------------------------------------------------

    private JEBuilderLevelGridObject levelGrid;
    public UILabel buildTitle;
    public UILabel buildDescripton;
    public UISprite buildIcon;

    public JETDTowerRange[] rangeObjects;
    /// <summary>
    /// The range entry currently shown; it is passed back in so its circle is hidden before another
    /// is chosen.
    /// </summary>
    JETDTowerRange lastActiveRange;
    //------------------------------------------------------------------------------

    private List<GameObject> gridObjectsAvailable = new List<GameObject>();
    private List<GameObject> gridObjectsUnavailable = new List<GameObject>();
    private List<GameObject> gridObjectsSelected = new List<GameObject>();
    /// <summary>
    /// Drag-and-drop build slots; Start sends their button presses to ShowGrid, and Update reads
    /// which ones hold a placed tag.
    /// </summary>
    public List<JEDragAndDropTagSlot> buildObjectContainers = new List<JEDragAndDropTagSlot>();

    //------------------------------------------------------------------------------

    void Awake()
    {
        Active = this;
        activeBuildings = 0;
    }

    //------------------------------------------------------------------------------

    public void ModalFocusChanged(JEModalDialog dialog)
    {
        if (dialog != null && dialog.closeActiveSelection)
        {
            CancelBuild(null, true);
        }
    }

    //------------------------------------------------------------------------------

    public void DisableAllBuildings()
    {
        foreach (JEDragAndDropTagSlot slot in buildObjectContainers)
        {
            if (slot != null)
            {
                slot.ForceEmpty();
                slot.gameObject.SetActive(false);
            }
        }

        foreach (GameObject go in buildingSlots)
        {
            if (go != null)
            {
                go.SetActive(false);
            }
        }
    }

    //------------------------------------------------------------------------------

    void Start()
    {
        // JEModalDialogManager.Current must already exist here, since its event is subscribed
        // without a null check.
        JEModalDialogManager.Current.onFocusChanged += ModalFocusChanged;

        foreach (JEBuilderMenuObject ob in objects)
        {
            ob.select.OnFullPress += ObjectSelected;
            ob.select.OnDragging += ObjectDragged;
            ob.SetCost();
        }

        foreach (JEDragAndDropTagSlot slot in buildObjectContainers)
        {
            if (slot.button != null)
            {
                // Slots without a button are skipped; the others show or hide the level grid on
                // press and release.
                slot.button.OnFullPress += ShowGrid;
            }
        }

        if (speedUpButton != null)
        {
            speedUpButton.OnFullPress += SpeedupPushed;
            // fastForwardModal is only needed when a speed-up button is assigned; closing that
            // modal by other means ends fast-forward.
            fastForwardModal.closeEvent = FastForwardForceClosed;
        }

        if (nextWaveActivationButton != null)
        {
            nextWaveActivationButton.OnFullButtonClick += ActivateNextWave;
        }

        // May stay null; every later use of levelGrid checks for null first.
        levelGrid = UnityEngine.Object.FindObjectOfType<JEBuilderLevelGridObject>();

        selectWheel.menu = this;
        done.OnFullButtonClick += Build;
        cancel.OnFullButtonClick += CancelBuild;
        rotate.OnFullButtonClick += Rotate;

        // Arrows start hidden; Update shows all four together once a preview is being placed.
        for (int i = 0; i < 4; i++)
        {
            moveArrows[i] = Instantiate(moveArrowPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            moveArrows[i].gameObject.name = "Arrow" + i;
            moveArrows[i].SetActive(false);
        }

        // Each arrow gets a yaw matching the side Update places it on: 3 back, 2 forward, 1 right,
        // 0 left.
        moveArrows[3].transform.localRotation = Quaternion.Euler(new Vector3(0f, -180f, 0f));
        moveArrows[2].transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
        moveArrows[1].transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
        moveArrows[0].transform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));

        // Read before OpenMenu below, which overwrites the culling mask.
        previousMainLayerMask = main.cullingMask;

        if (activateOnStart)
        {
            OpenMenu(null, true);
        }
    }

    //------------------------------------------------------------------------------

    public void ActivateNextWave(ButtonClicked sender, bool Clicked)
    {
        // Shows the confirmation dialog and points its confirm callback at
        // ActivateNextWaveConfirm; nothing happens without a dialog.
        if (nextWaveConfirmDialog != null)
        {
            nextWaveConfirmDialog.gameObject.SetActive(true);
            nextWaveConfirmDialog.confirmEvent = ActivateNextWaveConfirm;
        }
    }

    //------------------------------------------------------------------------------

    void ActivateNextWaveConfirm(JEModalDialog sender)
    {
    }

    //--------------------------------------------------------------------------

    void FastForwardForceClosed(JEModalDialog modal)
    {
        // Runs as the modal's closeEvent; it only acts while fast-forwarding, so closing the modal
        // at normal speed changes nothing.
        if (fastForwarding)
        {
            SpeedupPushed(null, false);
        }
    }

    //------------------------------------------------------------------------------

    void SpeedupPushed(ButtonClicked sender, bool Clicked)
    {
        // Clicked true starts fast-forward and Clicked false stops it. The enabled and disabled
        // triggers fire only on an actual transition, so repeated presses in one direction fire
        // nothing extra.
        if (AllowFastForward == false) return;
        if (Clicked)
        {
            // Any build in progress is dropped before time speeds up.
            CancelBuild(null, true);
            DestroyCurrentSelection();

            Time.timeScale = speedFactor;
            if (fastForwarding == false)
            {
                OnTriggerExtensions.Trigger(onFastForwardEnabled);
            }

            fastForwarding = true;

            // The modal is only toggled when its state differs, and the same holds when hiding it
            // below.
            if (fastForwardModal.gameObject.activeSelf == false)
            {
                fastForwardModal.gameObject.SetActive(true);
            }
        }
        else
        {
            if (fastForwarding)
            {
                OnTriggerExtensions.Trigger(onFastForwardDisabled);
            }
            fastForwarding = false;

            Time.timeScale = 1.0f;

            if (fastForwardModal.gameObject.activeSelf)
            {
                fastForwardModal.gameObject.SetActive(false);
            }
        }
    }

    //------------------------------------------------------------------------------

    void Rotate(ButtonClicked sender, bool Clicked)
    {
        // Turns the current RTS selection 90 degrees about Y and flips rotated. After one or three
        // presses rotated is true, and after two or four it is false, so it marks an odd number of
        // quarter turns.
        PlacementBase cSelect = rtsControls.CurrentSelection();
        if (cSelect != null)
        {
            cSelect.transform.rotation *= Quaternion.Euler(0.0f, 90.0f, 0.0f);
            cSelect.rotated = !cSelect.rotated;
        }
    }

    //------------------------------------------------------------------------------

    void Build(ButtonClicked sender, bool Clicked)
    {
        // Action points are checked before placing. If they fall short, onNotEnoughAPs fires and
        // the preview stays so the player can cancel or retry.
        if (JEBuilderActionPointManager.Validate(buildObject.CurrentCost()) == false)
        {
            OnTriggerExtensions.Trigger(onNotEnoughAPs);
            return;
        }

        // Points are spent only after Place(false) succeeds; a failed placement keeps the preview
        // and spends nothing.
        if (currentPlacement.Place(false))
        {
            JEBuilderActionPointManager.IsOk(buildObject.CurrentCost());
            buildObject.Build();  /*this will invoke the Build function on the object I wanted to build*/

            activeBuildings++;

            // The original shader is restored on the placed building before the reference is
            // dropped.
            currentSwap.SetOldShader();
            currentSwap = null;

            // current and currentPlacement are cleared before CloseMenu, because
            // DestroyCurrentSelection would otherwise deactivate the placed building and return it
            // to the pool.
            current = null;
            currentPlacement = null;
            CloseMenu(sender, Clicked);
        }
    }

    //------------------------------------------------------------------------------

    public void CancelBuild(ButtonClicked sender, bool Clicked)
    {
        // Closing the menu runs DestroyCurrentSelection, which returns the unplaced preview to the
        // pool.
        CloseMenu(sender, Clicked);
    }

    //------------------------------------------------------------------------------

    //------------------------------------------------------------------------------

    void OpenMenu(ButtonClicked sender, bool Clicked)
    {
        // Switches the camera to the build layers; CloseMenu restores the saved mask when RTS
        // controls are not kept active.
        main.cullingMask = mainLayerMask;

        // The pair leaves ActiveState false; CloseMenu assigns the reverse pair and leaves it
        // true.
        JEHideSceneObject.ActiveState = true;
        JEHideSceneObject.ActiveState = false;

        rtsControls.enabled = true;
        // The RTS controls are pointed at the grid display's target.
        rtsControls.target = gridDisplay.gridTarget;

        DestroyCurrentSelection();
    }

    //------------------------------------------------------------------------------

    void CloseMenu(ButtonClicked sender, bool Clicked)
    {
        // The view is torn down only when RTS controls are not kept active; the selection is
        // cleared either way.
        if (!keepRTSControlsActive)
        {
            main.cullingMask = previousMainLayerMask;

            JEHideSceneObject.ActiveState = false;
            JEHideSceneObject.ActiveState = true;

            rtsControls.enabled = false;

            gridDisplay.gameObject.SetActive(false);
        }

        DestroyCurrentSelection();
    }

    //------------------------------------------------------------------------------

    public void DestroyCurrentSelection(bool selectWheelUpdate = true)
    {
        // With selectWheelUpdate false and no preview, this returns early and leaves wheel,
        // markers and triggers untouched; with the default true the full reset runs.
        if (selectWheelUpdate == false && current == null)
        {
            return;
        }

        if (selectedMenuObject != null)
        {
            OnTriggerExtensions.Trigger(selectedMenuObject.onDeselected);
            selectedMenuObject = null;
        }

        // The preview is deactivated and handed back to the pool rather than destroyed, and both
        // preview references are cleared together.
        if (current != null)
        {
            current.SetActive(false);
            JERecyclePool.DestroyOnPool(current);
            current = null;
            currentPlacement = null;
        }

        // SetOldShader restores the object's original materials before the swap reference is
        // dropped.
        if (currentSwap != null)
        {
            currentSwap.SetOldShader();
            currentSwap = null;
        }

        if (buildObject != null)
        {
            buildObject.OnDeSelected();
            buildObject = null;
        }

        selectWheel.DisableAll();
        // lastActiveRange stays set, so the next RecalculateRange can hide it again before
        // choosing a band.
        JETDTowerRange.DisableRangeObject(lastActiveRange);

        lastSelected = null;
        followTargetCancel.gameObject.SetActive(false);
        followTargetDone.gameObject.SetActive(false);

        DisableObjects(gridObjectsUnavailable);
        DisableObjects(gridObjectsAvailable);
        DisableObjects(gridObjectsSelected);
        DisableArrows();

        rtsControls.SetSelectedObject(null, false);

        if (levelGrid != null)
        {
            levelGrid.SetDeactive();
        }

        OnTriggerExtensions.Trigger(onItemDeSelected);

        // God skills are re-enabled on the wheel once nothing is selected.
        selectWheel.ActivateGodSkills();
    }

    //------------------------------------------------------------------------------

    public void CreateBuilding(GameObject prefab, bool useMousePos = false)
    {
        Vector3 posCandidate;

        if (!TileSelector.ScreenPointOnGridPosition(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), out posCandidate))
        {
            Debug.LogError("Not looking at the grid when creating a building");
            posCandidate = TileSelector.SnapPositionToGridCenter(Vector3.zero);
        }

        PlacementBase placeBase = prefab.GetComponent<PlacementBase>();

        if (useMousePos == true)
        {
            if (!TileSelector.ScreenPointOnGridPosition(Input.mousePosition, out posCandidate))
            {
                if (!TileSelector.ScreenPointOnGridPosition(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), out posCandidate))
                {
                    Debug.LogError("Not looking at the grid when creating a building");
                    posCandidate = TileSelector.SnapPositionToGridCenter(Vector3.zero);
                }
            }
        }
        else
        {
            bool _;
            // The search value is (currentZoomLevel + 1) * 4 truncated to int, e.g. 12 at zoom
            // level 2, and the building's x size is passed as an int.
            posCandidate = GridManager.GetClosestFreeSquareAround(posCandidate,
                (int)((rtsControls.currentZoomLevel+1)*4f),
                GridManager.GetGrid(GridManager.GridSquareType.NormalGrid), out _, (int)(placeBase.buildingSize.x));
        }

        // AddMissingComponent adds JEBuilderObject to the prefab itself if absent. Its
        // buildOnStart is false while the pool creates the instance, and the prefab's own value is
        // restored right after.
        buildObject = NGUITools.AddMissingComponent<JEBuilderObject>(prefab);
        bool onStart = buildObject.buildOnStart;
        buildObject.buildOnStart = false;
        current = JERecyclePool.Create(prefab, posCandidate, Quaternion.identity);
        buildObject.buildOnStart = onStart;

        currentPlacement = current.GetComponent<PlacementBase>();
        currentPlacement.PlacementOk(false);
        currentPlacement.ReCalculatePosition();

        lastSelected = current;
        followTargetCancel.target = current.transform;
        followTargetDone.target = current.transform;
        followTargetCancel.gameObject.SetActive(true);
        followTargetDone.gameObject.SetActive(true);


        // From here buildObject is the instance's component, reset to level 0 and kept from
        // building on start.
        buildObject = NGUITools.AddMissingComponent<JEBuilderObject>(current);
        buildObject.currentLevel = 0;
        buildObject.buildOnStart = false;
        currentSwap = NGUITools.AddMissingComponent<JEShaderSwap>(current);
        // The new-building shader is only switched on when a newBuildingMaterial exists.
        currentSwap.AddAndSet(buildObject.newBuildingMaterial, false, true, true, buildObject.objToSwapShader);
        if (buildObject.newBuildingMaterial != null)
        {
            currentSwap.SetNewShader();
        }

        OnTriggerExtensions.Trigger(buildObject.onCreate);

        current.SetActive(true);

        // Setting lastRange to -1 forces RecalculateRange to choose a circle, since any
        // non-negative diameter differs from -1 by more than 0.01.
        lastRange = -1.0f;
        RecalculateRange();

        JETDTowerRange.FollowTarget(lastActiveRange, currentPlacement.gameObject);

        if (levelGrid != null)
        {
            levelGrid.SetActive();
        }

        if (currentPlacement != null)
        {
            currentPlacement.placeOnStartUp = false;
        }
        else
        {
            throw new Exception("Must add the PlacementBase if you want to be able to place an object throught the build menu");
        }
    }

    //------------------------------------------------------------------------------

    float lastRange;
    /// <summary>
    /// The diameter is twice Range(), and a circle is only re-chosen when that diameter changes by
    /// more than 0.01. For example, Range 3 gives 6, and a later Range of 3.004 gives 6.008, a
    /// change of 0.008, so nothing changes.
    /// </summary>
    public void RecalculateRange()
    {
        if (buildObject != null && Mathf.Abs(lastRange - (buildObject.Range() * 2.0f)) > 0.01f)
        {
            lastRange = buildObject.Range() * 2.0f;
            lastActiveRange = JETDTowerRange.GetAndActivateRangeObject(rangeObjects, lastActiveRange, buildObject.Range() * 2.0f);
        }
    }

    //------------------------------------------------------------------------------

    void ObjectDragged(ButtonClicked sender, bool Clicked)
    {
        if (Clicked == false) return;

        foreach (JEBuilderMenuObject ob in objects)
        {
            if (ob.select == sender)
            {
                DestroyCurrentSelection();
                // The old selection is already cleared at this point, so an entry that cannot be
                // built leaves nothing selected.
                if (ob.CanBuild == false) return;

                CreateBuilding(ob.buildObjectPrefab);
                rtsControls.SetSelectedObject(currentPlacement, true);
                rtsControls.SetDraggedObject(current, sender.GetComponent<Collider>());
                cState = State.PlacingBuilding;

                buildTitle.SafeSetText(ob.title);
                buildDescripton.SafeSetText(ob.description);
                buildIcon.SafeSetSprite(ob.icon);

                OnTriggerExtensions.Trigger(onItemSelected);
                selectedMenuObject = ob;
                OnTriggerExtensions.Trigger(selectedMenuObject.onSelected);

                if (envelopeConnection != null)
                {
                    envelopeConnection.Execute();
                }

                // The RTS update and this component's Update run at once, so markers, arrows and
                // wheel appear in the same frame as the drag.
                rtsControls.RunUpdate();
                RunUpdate();

                break;
            }
        }
    }

    //------------------------------------------------------------------------------

    void KeyObjectDragged(ButtonClicked sender, bool Clicked)
    {
        if (Clicked == false) return;

        foreach (JEBuilderMenuObject ob in objects)
        {
            if (ob.select == sender)
            {
                // Returns before clearing, so a mouse click on a key-bound button leaves the
                // current selection alone.
                if (sender.keyboardActivated == false) return;

                DestroyCurrentSelection();

                if (ob.CanBuild == false) return;

                CreateBuilding(ob.buildObjectPrefab, true);
                rtsControls.SetSelectedObject(currentPlacement, true);
                rtsControls.SetDraggedObject(current, sender.GetComponent<Collider>());
                cState = State.PlacingBuilding;

                buildTitle.SafeSetText(ob.title);
                buildDescripton.SafeSetText(ob.description);
                buildIcon.SafeSetSprite(ob.icon);

                OnTriggerExtensions.Trigger(onItemSelected);
                selectedMenuObject = ob;
                OnTriggerExtensions.Trigger(selectedMenuObject.onSelected);

                if (envelopeConnection != null)
                {
                    envelopeConnection.Execute();
                }

                rtsControls.RunUpdate();
                RunUpdate();

                break;
            }
        }
    }

    //------------------------------------------------------------------------------

    void ShowGrid(ButtonClicked sender, bool Clicked)
    {
        DestroyCurrentSelection();
        if (Clicked == false)
        {
            if (levelGrid != null)
            {
                levelGrid.SetDeactive();
            }
            return;
        }

        if (levelGrid != null)
        {
            levelGrid.SetActive();
        }
    }

    //------------------------------------------------------------------------------

    void ObjectSelected(ButtonClicked sender, bool Clicked)
    {
        if (Clicked == false) return;

        foreach (JEBuilderMenuObject ob in objects)
        {
            if (ob.select == sender)
            {
                DestroyCurrentSelection();

                if (ob.CanBuild == false) return;

                CreateBuilding(ob.buildObjectPrefab);
                cState = State.PlacingBuilding;

                buildTitle.SafeSetText(ob.title);
                buildDescripton.SafeSetText(ob.description);
                buildIcon.SafeSetSprite(ob.icon);

                OnTriggerExtensions.Trigger(onItemSelected);
                selectedMenuObject = ob;
                OnTriggerExtensions.Trigger(selectedMenuObject.onSelected);

                if (envelopeConnection != null)
                {
                    envelopeConnection.Execute();
                }

                break;
            }
        }
    }

    //------------------------------------------------------------------------------

    public EnvelopContent envelopeConnection;

    /// <summary>
    /// Selects an existing placement without dragging, then runs Update at once so shader, wheel
    /// and range switch in the same call.
    /// </summary>
    public void SetSelectedObject(PlacementBase obj)
    {
        rtsControls.SetSelectedObject(obj, false);
        RunUpdate();
    }

    //------------------------------------------------------------------------------

    GameObject current;
    PlacementBase currentPlacement;

    //------------------------------------------------------------------------------

    JEShaderSwap currentSwap;
    JEBuilderObject buildObject;
    JEBuilderMenuObject selectedMenuObject;
    State cState;

    //------------------------------------------------------------------------------

    bool doHeightUpdate;
    Vector3 lastPosForUpdateCheck = Vector3.zero;
    /// <summary>
    /// The object Update last set up; a mismatch with the RTS selection means the selection
    /// changed.
    /// </summary>
    GameObject lastSelected;

    //------------------------------------------------------------------------------

    public void RunUpdate()
    {
        // Lets other code run this frame's logic outside Unity's own Update call.
        Update();
    }

    //------------------------------------------------------------------------------

    void Update()
    {
        // Each menu entry refreshes its own state first.
        foreach (JEBuilderMenuObject ob in objects)
        {
            ob.Check();
        }

        int i = 0;

        // This loop never advances i, so it stops only when slotKeyActionTags is empty or its
        // first entry is null. Otherwise searchActive ends as the number of occupied slots minus
        // one, e.g. 2 for three occupied slots.
        if (JEInputManagerLogic.IsActive)
        {
            int searchActive = -1;
            foreach (JEDragAndDropTagSlot dstag in buildObjectContainers)
            {
                if (slotKeyActionTags.Length <= i || slotKeyActionTags[i] == null)
                {
                    break;
                }

                JETag result = dstag.ReadPlacedTag();
                if (result != null)
                {
                    searchActive++;
                }
            }

            // Occupied slots get tags in reverse: with three occupied slots, the first gets tag 2,
            // the next tag 1 and the last tag 0. The loop stops once i reaches a missing or null
            // tag.
            foreach (JEDragAndDropTagSlot dstag in buildObjectContainers)
            {
                if (searchActive < 0 || slotKeyActionTags.Length <= i || slotKeyActionTags[i] == null)
                {
                    break;
                }

                JETag result = dstag.ReadPlacedTag();
                if (result != null)
                {
                    JEBuilderMenuObject ob = dstag.GetComponentInChildren<JEBuilderMenuObject>();

                    // Slots without a menu entry or button are skipped without advancing i.
                    if (ob == null || ob.select == null || searchActive - i < 0 || slotKeyActionTags.Length <= searchActive - i)
                    {
                        continue;
                    }

                    ob.select.keyAction = slotKeyActionTags[searchActive - i];
                    // The handler is attached only while the button has none, so running this
                    // every frame does not stack KeyObjectDragged.
                    if (ob.select.OnFullButtonClick == null)
                    {
                        ob.select.OnFullButtonClick += KeyObjectDragged;
                    }
                    i++;
                }
            }
        }

        // While placing, the preview is kept selected and its range circle is refreshed and moved
        // every frame.
        if (currentPlacement != null)
        {
            rtsControls.SetSelectedObject(currentPlacement, true);

            RecalculateRange();
            JETDTowerRange.FollowTarget(lastActiveRange, currentPlacement.gameObject);
        }

        // The selection may be the new preview or an existing building picked through the RTS
        // controls.
        PlacementBase placement = rtsControls.CurrentSelection();

        if (placement != null)
        {
            float dist = Vector3.SqrMagnitude(lastPosForUpdateCheck - placement.gameObject.transform.position);
            // Any movement at all, since the squared distance only needs to exceed 0, schedules a
            // height update for arrows and markers.
            if (dist > 0)
            {
                doHeightUpdate = true;
                lastPosForUpdateCheck = placement.gameObject.transform.position;
            }

            // On a change of selection the markers are cleared, the previous shader is restored
            // and the previous build object is deselected. CreateBuilding already sets
            // lastSelected to its preview, so this branch is for other selections.
            if (lastSelected != placement.gameObject)
            {
                DisableObjects(gridObjectsUnavailable);
                DisableObjects(gridObjectsAvailable);
                DisableObjects(gridObjectsSelected);
                lastSelected = placement.gameObject;

                if (currentSwap != null)
                {
                    currentSwap.SetOldShader();
                    currentSwap = null;
                }
                currentSwap = NGUITools.AddMissingComponent<JEShaderSwap>(placement.gameObject);

                if (buildObject != null)
                {
                    buildObject.OnDeSelected();
                    buildObject = null;
                }

                buildObject = NGUITools.AddMissingComponent<JEBuilderObject>(placement.gameObject);

                // A preview uses the new-building material, while an existing building uses the
                // selection material with different AddAndSet flags. Either one is skipped when
                // its material is null.
                if (current != null)
                {
                    if (buildObject.newBuildingMaterial != null)
                    {
                        currentSwap.AddAndSet(buildObject.newBuildingMaterial, false, true, true, buildObject.objToSwapShader);
                    }
                }
                else
                {
                    if (buildObject.selectBuildingMaterial != null)
                    {
                        currentSwap.AddAndSet(buildObject.selectBuildingMaterial, false, false, true, buildObject.objToSwapShader);
                    }
                }

                if (buildObject.useShaders)
                {
                    currentSwap.SetNewShader();
                }
                buildObject.OnSelected();
                lastRange = -1.0f;
                RecalculateRange();

                selectWheel.ActivateAndFollow(rtsControls, placement.gameObject, buildObject, buildObject.GetComponent<JETDCommonSelectionObject>());
            }

            JETDTowerRange.FollowTarget(lastActiveRange, placement.gameObject);

            // Footprint markers are drawn only while a preview is being placed.
            if (currentPlacement != null)
            {
                CreateAndShowGridSquares(placement, placement.PlacementOk());
            }

            if (currentPlacement != null)
            {
                // All four arrows are shown together, so checking the first one is enough.
                if (moveArrows[0].activeSelf == false)
                {
                    for (int n = 0; n < 4; n++)
                    {
                        moveArrows[n].SetActive(true);
                    }
                }

                // The arrow offset follows the footprint cell count: 1 cell gives 0.75 grid
                // spacings, 9 gives 1.75, and 4 or any other count keeps 1.25. For example, with a
                // spacing of 2, a 9-cell building puts its arrows 3.5 units from its centre.
                float value = Globals.GridSpacing * 1.25f;

                switch (currentPlacement.locationsToBlock.Count)
                {
                    case 1: value = Globals.GridSpacing * 0.75f; break;
                    case 4: break;
                    case 9: value = Globals.GridSpacing * 1.75f; break;
                    default: break;
                }
                // Arrows are only repositioned after movement, and the flag is then cleared.
                if (doHeightUpdate)
                {
                    moveArrows[0].transform.position = Globals.UpdateHeight(placement.gameObject.transform.position + (Vector3.left * value),
                        placement.gameObject.transform.position.y, extraHeight);
                    moveArrows[1].transform.position = Globals.UpdateHeight(placement.gameObject.transform.position - (Vector3.left * value),
                        placement.gameObject.transform.position.y, extraHeight); ;
                    moveArrows[2].transform.position = Globals.UpdateHeight(placement.gameObject.transform.position + (Vector3.forward * value),
                        placement.gameObject.transform.position.y, extraHeight);
                    moveArrows[3].transform.position = Globals.UpdateHeight(placement.gameObject.transform.position - (Vector3.forward * value),
                        placement.gameObject.transform.position.y, extraHeight);

                    doHeightUpdate = false;
                }
            }
            else
            {
                // An existing building was selected rather than a preview, so the cancel button
                // and the arrows are hidden.
                followTargetCancel.target = null;
                if (followTargetCancel.gameObject.activeSelf)
                {
                    followTargetCancel.gameObject.SetActive(false);
                }
                DisableArrows();
            }
        }
        else
        {
            // With nothing selected and no god skill in use, the wheel, range circle, arrows,
            // markers and shader are reset. This does not return anything to the pool and fires no
            // triggers. doHeightUpdate stays true so the next selection gets fresh heights.
            if (!selectWheel.GodSkillActive)
            {
                JETDTowerRange.DisableRangeObject(lastActiveRange);
                selectWheel.DisableAll();
                DisableArrows();
                DisableObjects(gridObjectsUnavailable);
                DisableObjects(gridObjectsAvailable);
                DisableObjects(gridObjectsSelected);
                lastSelected = null;
                doHeightUpdate = true;

                if (currentSwap != null)
                {
                    currentSwap.SetOldShader();
                    currentSwap = null;
                }

                if (buildObject != null)
                {
                    buildObject.OnDeSelected();
                    buildObject = null;
                }

                selectWheel.ActivateGodSkills();
            }
        }
    }

    //------------------------------------------------------------------------------

    void LateUpdate()
    {
        // Runs after Update each frame, re-enabling god skills when the wheel is inactive or a god
        // skill is already active.
        if (selectWheel.gameObject.activeSelf == false)
        {
            selectWheel.ActivateGodSkills();
        }

        if (selectWheel.GodSkillActive)
        {
            selectWheel.ActivateGodSkills();
        }
    }

    //------------------------------------------------------------------------------

    void DisableArrows()
    {
        // Guards the case where the arrows have not been created yet; only the first arrow is
        // checked because all four are toggled together.
        if (moveArrows != null && moveArrows.Length > 0 && moveArrows[0] != null)
        {
            if (moveArrows[0].activeSelf)
            {
                for (int i = 0; i < 4; i++)
                {
                    moveArrows[i].SetActive(false);
                }
            }
        }
    }

    //------------------------------------------------------------------------------

    public void Place(bool status)
    {
        // Shows either the enabled or the disabled done button. It is fed PlacementOk each time
        // the markers are drawn.
        if (status)
        {
            doneEnabled.SetActive(true);
            doneDisabled.SetActive(false);
        }
        else
        {
            doneEnabled.SetActive(false);
            doneDisabled.SetActive(true);
        }
    }

    //------------------------------------------------------------------------------

    public void DisableObjects(List<GameObject> objs)
    {
        // An exception from any entry, such as a destroyed object, silently ends the loop and
        // leaves the later entries as they were.
        try
        {
            foreach (GameObject obj in objs)
            {
                obj.SetActive(false);
            }
        }
        catch (System.Exception)
        {
        }
    }

    //------------------------------------------------------------------------------

    private void CreateAndShowGridSquares(PlacementBase currentPlacement, bool ok)
    {
        // The parameter hides the field of the same name. The pool that will not be used is hidden
        // first: unavailable markers when the spot is free, available ones when it is blocked.
        Place(ok);
        int count = 0;
        if (current == null)
        {
            DisableObjects(gridObjectsUnavailable);
            DisableObjects(gridObjectsAvailable);
        }
        else
        {
            DisableObjects(gridObjectsSelected);
            if (ok && currentPlacement != null)
            {
                DisableObjects(gridObjectsUnavailable);
            }
            else
            {
                DisableObjects(gridObjectsAvailable);
            }
        }

        if (currentPlacement == null)
        {
            return;
        }

        if (buildObject != null && buildObject.newBuildingMaterial != null)
        {
            // This tints the shared material asset itself, keeping its alpha: grey when the spot
            // is blocked and cyan when it is free.
            float a = buildObject.newBuildingMaterial.color.a;
            if (ok == false)
            {
                buildObject.newBuildingMaterial.color = new Color(160.0f / 255.0f, 160.0f / 255.0f, 160.0f / 255.0f, a);
            }
            else
            {
                buildObject.newBuildingMaterial.color = new Color(0.0f / 255.0f, 210.0f / 255.0f, 255.0f / 255.0f, a);
            }
        }

        // One marker per blocked cell, reused by index. A 4-cell footprint creates four markers on
        // its first frame and reuses them afterwards.
        foreach (Vector3 pos in currentPlacement.locationsToBlock)
        {
            GameObject obj = null;

            if (ok)
            {
                if (gridObjectsAvailable.Count <= count)
                {
                    gridObjectsAvailable.Add(Instantiate(prefabGridAvailable, Vector3.zero, Quaternion.identity) as GameObject);
                }

                obj = gridObjectsAvailable[count];
            }
            else
            {
                if (current != null)
                {
                    if (gridObjectsUnavailable.Count <= count)
                    {
                        gridObjectsUnavailable.Add(Instantiate(prefabGridUnavailable, Vector3.zero, Quaternion.identity) as GameObject);
                    }

                    obj = gridObjectsUnavailable[count];
                }
                else
                {
                    if (gridObjectsSelected.Count <= count)
                    {
                        gridObjectsSelected.Add(Instantiate(prefabGridSelected, Vector3.zero, Quaternion.identity) as GameObject);
                    }

                    obj = gridObjectsSelected[count];
                }
            }

            // Height is recomputed only after movement; otherwise just x and z follow the cell,
            // and the marker keeps its previous y.
            if (doHeightUpdate)
            {
                obj.transform.position = Globals.UpdateHeight(pos, extraHeight);
            }
            else
            {
                Vector3 positionObj = obj.transform.position;
                positionObj.x = pos.x;
                positionObj.z = pos.z;
                obj.transform.position = positionObj;
            }

            if (obj.activeSelf == false) obj.SetActive(true);
            count++;
        }
    }

    //------------------------------------------------------------------------------
}
