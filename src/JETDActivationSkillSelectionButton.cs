/*
 * Binds one JETDUnitSkill to a builder wheel skill button and keeps the button's look in step with
 * the skill's state. Initialize wires the two together. Update then calls CheckStatus every frame
 * while activated; it compares the skill's state with the state seen on the last check and fires
 * each button event only on a change. A click activates the skill and takes focus. For
 * CreateObject skills, world releases and GUI drops end in CreateItem, which asks the skill to
 * place its object and shows ok or failed placement feedback. The press, drag and release
 * callbacks share the worldClicked, wasCameraDragged, rallyDragged, guiDragged and draggedGUIOk
 * flags, so they depend on arriving in that order.
 */
using UnityEngine;

public class JETDActivationSkillSelectionButton : JETDCommonSelectionButton
{
    public enum SkillSelectionButtonSubType
    {
        SpiritArrow,
        ArrowRain,
        CriticalHit,
        Crows,
        Reinforcements,
        StoneSkin,
        HammerStrike,
        GOD_TreeOfLife,
        GOD_Earthquake,
        ScoutMissileRain,
        ScoutSkillOffensive,
        ScoutSkillDefensive,
        Mechanic_Mine,
        Mechanic_Critical,
        Mechanic_Passive,
        Sheriff_SpikeTrap,
        Sheriff_Bonus,
        Sheriff_CrippleShot
    }

    public enum Status
    {
        NotSet,
        Available,
        NotAvailable
    }

    /// <summary>
    /// Set by Initialize from whether skillObject is a JETDUnitSkillPassive; a passive skill is
    /// deactivated whenever this button loses focus or a dialog on it closes.
    /// </summary>
    [ShowOnly]
    public bool isPassive;

    /// <summary>
    /// Its integer value is what ButtonSubType reports to the wheel.
    /// </summary>
    public JETDActivationSkillSelectionButton.SkillSelectionButtonSubType subType;

    public JEBuilderWheelSkillButton skillButton;

    public JETDUnitSkill skillObject;

    /// <summary>
    /// Gates the per-frame CheckStatus in Update; Initialize sets it and DeInitialize clears it.
    /// </summary>
    private bool activated;

    /// <summary>
    /// State seen by the previous CheckStatus, compared with the current one so the onSkill events
    /// fire once per transition instead of every frame.
    /// </summary>
    private JETDUnitSkill.SkillState skillObjectLastState;

    /// <summary>
    /// NotSet only until the first CheckStatus, so that first call always counts as a change of
    /// availability.
    /// </summary>
    private JETDActivationSkillSelectionButton.Status status;

    /// <summary>
    /// Press position of the current world click, measured against in DraggingCamera to tell a tap
    /// from a camera drag.
    /// </summary>
    private Vector3 startWorldPos;

    /// <summary>
    /// True between a world press and its release; DraggingCamera only counts movement while it is
    /// set.
    /// </summary>
    private bool worldClicked;

    /// <summary>
    /// Sticky for the whole GUI drag: true once any frame reported an ok position, and cleared only
    /// by FocusLost.
    /// </summary>
    private bool draggedGUIOk;

    /// <summary>
    /// Set once the pointer moves past the drag threshold; a release after that places nothing and
    /// keeps listening.
    /// </summary>
    private bool wasCameraDragged;

    /// <summary>
    /// Set by DragStartLocation; while set, camera movement is not counted as a drag.
    /// </summary>
    private bool rallyDragged;

    /// <summary>
    /// Marks focus taken by starting a drag from the GUI, so the next ButtonClicked only clears it
    /// instead of activating the skill.
    /// </summary>
    private bool guiDragged;

    public override void Initialize()
    {
        this.guiDragged = false;
        this.worldClicked = false;
        this.draggedGUIOk = false;
        this.activated = true;
        // skillObject must be assigned before ConnectWithUI calls this method.
        if (this.skillObject == null)
        {
            Debug.LogError("Must connect an skillObject prior to usage!");
        }
        // The cast yields null when the wheel button is not a skill button, and then SetInfo is
        // skipped.
        this.skillButton = (this.connectedButton as JEBuilderWheelSkillButton);
        if (this.skillButton != null)
        {
            this.skillButton.SetInfo(this.skillObject.localizedCurrentTitle, this.skillObject.localizedCurrentDesc, this.skillObject.icon);
        }
        this.skillObject.controller = this;
        if (this.skillObject is JETDUnitSkillPassive)
        {
            this.isPassive = true;
        }
        else
        {
            this.isPassive = false;
        }
        // With status NotSet and the last state preset to Charged, a skill that starts Charged
        // gets onAvailable but no onSkillCompleted, while one that starts Recharging gets
        // onNotAvailable, onSkillActivated and onSkillRecharging.
        this.status = JETDActivationSkillSelectionButton.Status.NotSet;
        this.skillObjectLastState = JETDUnitSkill.SkillState.Charged;
        this.CheckStatus();
        this.UpdateValues();
        // Starts unfocused, which also sends the deselect event and deactivates a passive skill.
        this.FocusLost();
        if (this.skillObject.locked)
        {
            this.skillButton.onLocked.Trigger();
        }
    }

    public override void HasFocus()
    {
        // While focused the wheel cannot switch selection and world presses are routed here;
        // FocusLost undoes both.
        this.connectedButton.buttonSelect.Trigger();
        base.HasFocus();
        this.connectedButton.ListenForWorldPresses();
        this.connectedButton.AllowSelectionChange(false);
        this.CheckStatus();
    }

    public override void FocusLost()
    {
        // Drag flags are cleared first so the next drag starts from a clean state.
        this.draggedGUIOk = false;
        this.guiDragged = false;
        if (this.connectedButton != null)
        {
            this.connectedButton.buttonDeselect.Trigger();
            this.connectedButton.AllowSelectionChange(true);
        }
        base.FocusLost();
        if (this.connectedButton != null)
        {
            this.connectedButton.StopListeningForWorldPresses(true);
        }
        // A passive skill stays active only while its button holds focus.
        if (this.isPassive)
        {
            this.skillObject.DeActivateSkill();
        }
        this.skillObject.LostFocus();
    }

    private void OnReset()
    {
        this.buttonType = JEBuilderWheelButton.ButtonTypes.Skill;
    }

    /// <summary>
    /// Both editor callbacks force buttonType back to Skill, whatever the inspector holds.
    /// </summary>
    private void OnValidate()
    {
        this.buttonType = JEBuilderWheelButton.ButtonTypes.Skill;
    }

    public override int ButtonSubType()
    {
        return (int)this.subType;
    }

    public override void DeInitialize()
    {
        // Only stops the per-frame polling; the skill and the button visuals are left as they are.
        this.activated = false;
    }

    public void UpdateValues()
    {
    }

    /// <summary>
    /// Maps the skill's state onto the button, doing nothing while the skill is locked. status
    /// drives onAvailable and onNotAvailable, skillObjectLastState drives the onSkill events, and
    /// both are compared before firing so each event fires once per transition.
    /// </summary>
    private void CheckStatus()
    {
        if (!this.skillObject.locked)
        {
            if (this.skillObject != null && this.skillObject.unitToControl != null && this.skillObject.unitToControl.GetHealth().IsDead)
            {
                // changed is false only when an earlier check already handled this death, so the
                // events fire once while the recharge slider is zeroed on every frame.
                bool changed = this.status != JETDActivationSkillSelectionButton.Status.NotAvailable || this.skillObjectLastState != JETDUnitSkill.SkillState.Recharging;
                this.status = JETDActivationSkillSelectionButton.Status.NotAvailable;
                if (changed) this.connectedButton.onNotAvailable.Trigger();
                this.skillButton.SetRechargeSlider(0f);
                if (changed) this.skillButton.onSkillRecharging.Trigger();
                this.skillObjectLastState = JETDUnitSkill.SkillState.Recharging;
                // Focus is dropped on the first dead frame and again on any frame where the button
                // regains focus while the unit stays dead.
                if (changed || this.hasFocus) this.FocusLost();
            }
            else
            {
                if (this.skillObject.CurrentState == JETDUnitSkill.SkillState.Charged)
                {
                    if (this.status != JETDActivationSkillSelectionButton.Status.Available)
                    {
                        // Entering Available empties the recharge slider and fills the duration
                        // slider.
                        this.skillButton.SetRechargeSlider(0f);
                        if (this.skillButton.durationSlider != null)
                        {
                            this.skillButton.durationSlider.value = 1f;
                        }
                        this.status = JETDActivationSkillSelectionButton.Status.Available;
                        this.connectedButton.onAvailable.Trigger();
                        // onSkillCompleted fires only when returning from another state, not on
                        // the first check after Initialize, because the last state was preset to
                        // Charged there.
                        if (this.skillObjectLastState != this.skillObject.CurrentState)
                        {
                            this.skillButton.onSkillCompleted.Trigger();
                        }
                    }
                }
                else
                {
                    if (this.status != JETDActivationSkillSelectionButton.Status.NotAvailable)
                    {
                        // Leaving Charged drops focus before marking the button unavailable and
                        // playing the activation event.
                        this.FocusLost();
                        this.status = JETDActivationSkillSelectionButton.Status.NotAvailable;
                        this.connectedButton.onNotAvailable.Trigger();
                        this.skillButton.onSkillActivated.Trigger();
                    }
                    if (this.skillObject.CurrentState == JETDUnitSkill.SkillState.Recharging)
                    {
                        // The recharge slider follows clampedTimeLeft on every frame, while
                        // onSkillRecharging fires only on entry to Recharging.
                        this.skillButton.SetRechargeSlider(this.skillObject.clampedTimeLeft);
                        if (this.skillObjectLastState != this.skillObject.CurrentState)
                        {
                            this.skillButton.onSkillRecharging.Trigger();
                        }
                    }
                    else
                    {
                        if (this.skillObject.CurrentState == JETDUnitSkill.SkillState.EffectRunning)
                        {
                            if (this.skillButton.durationSlider != null)
                            {
                                // Same pattern for the duration slider while the effect runs, with
                                // onSkillEffectActive only on entry.
                                this.skillButton.durationSlider.value = this.skillObject.clampedTimeLeft;
                            }
                            if (this.skillObjectLastState != this.skillObject.CurrentState)
                            {
                                this.skillButton.onSkillEffectActive.Trigger();
                            }
                        }
                    }
                }
                // Kept for the next comparison; the dead branch stores Recharging itself, so a
                // revived unit with a charged skill fires onSkillCompleted.
                this.skillObjectLastState = this.skillObject.CurrentState;
            }
        }
    }

    private void Update()
    {
        if (this.activated)
        {
            this.CheckStatus();
        }
    }

    public override void ButtonClicked(bool clicked)
    {
        // A click that follows a GUI drag only clears the flag; DraggedCompleted activates the
        // skill itself in that case.
        if (this.guiDragged)
        {
            this.guiDragged = false;
        }
        else
        {
            // If the skill refuses to activate, the button gives up focus and nothing else
            // happens.
            if (!this.skillObject.ActivateSKill())
            {
                this.FocusLost();
                return;
            }
            if (this.connectedButton != null)
            {
                this.connectedButton.RequestFocus();
            }
            else
            {
                return;
            }
            // Runs at once so the button shows the activation this frame instead of on the next
            // Update; it is skipped when there is no connected button.
            this.CheckStatus();
        }
    }

    public override void DialogCanceled()
    {
        if (this.isPassive)
        {
            this.FocusLost();
        }
        base.DialogCanceled();
    }

    public override void DialogConfirmed()
    {
        // A confirmation activates the skill like a click; a passive skill then gives up focus,
        // which deactivates it again.
        this.ButtonClicked(true);
        if (this.isPassive)
        {
            this.FocusLost();
        }
        base.DialogConfirmed();
    }

    public override bool WorldClick(bool clicked, Vector3 worldPosition)
    {
        bool result;
        // Only a focused CreateObject skill handles world presses here; anything else falls back
        // to the base, which returns false.
        if (!this.hasFocus || this.skillObject.skillType != JETDUnitSkill.SkillType.CreateObject)
        {
            result = base.WorldClick(clicked, worldPosition);
        }
        else
        {
            if (clicked)
            {
                this.startWorldPos = worldPosition;
                this.worldClicked = true;
                this.wasCameraDragged = false;
                this.rallyDragged = false;
            }
            // The result tells the caller whether to keep listening: true after a press, after a
            // release that ended a camera drag, and after a failed placement.
            bool keepListening = true;
            if (!clicked)
            {
                if (!this.wasCameraDragged)
                {
                    bool placed = true;
                    // When the skill is locked or not charged, placed stays true, so the release
                    // closes the selection without placing anything.
                    if (!this.skillObject.locked && this.skillObject.CurrentState == JETDUnitSkill.SkillState.Charged)
                    {
                        placed = this.CreateItem(worldPosition);
                    }
                    if (placed)
                    {
                        JEBuilderMenu.Active.DestroyCurrentSelection(true);
                    }
                    keepListening = !placed;
                }
                this.worldClicked = false;
            }
            result = keepListening;
        }
        return result;
    }

    private void DraggingGUI(bool ok, Vector3 worldPos)
    {
        if (ok)
        {
            this.draggedGUIOk = true;
        }
        this.skillObject.Dragging(ok, worldPos);
    }

    private void DragCompleted(bool ok, Vector3 worldPos)
    {
        this.skillObject.DragCompleted(ok, worldPos);
    }

    /// <summary>
    /// Returns the skill's own placement result; the feedback marker is drawn at the position after
    /// Globals.UpdateHeight with 0.
    /// </summary>
    private bool CreateItem(Vector3 worldPosition)
    {
        bool placed = this.skillObject.WorldClick(worldPosition);
        if (this.connectedButton != null)
        {
            if (!placed)
            {
                this.connectedButton.DisplayFailedPlacement(Globals.UpdateHeight(worldPosition, 0f));
            }
            else
            {
                this.connectedButton.DisplayOkPlacement(Globals.UpdateHeight(worldPosition, 0f));
            }
        }
        return placed;
    }

    public override void DraggingCamera(Vector3 position)
    {
        // Example threshold: with GridSpacing 2 and zoom level 3 the pointer must move more than
        // max(0.2, 0.6) = 0.6 on the XZ plane; at zoom 0.5 the floor of 0.2 applies. Movement
        // during a rally drag never counts.
        if (this.worldClicked && !this.rallyDragged && position.DistanceXZ(this.startWorldPos) > Mathf.Max(Globals.GridSpacing * 0.1f, JEBuilderMenu.Active.rtsControls.currentZoomLevel * Globals.GridSpacing * 0.1f))
        {
            this.wasCameraDragged = true;
        }
    }

    public override Vector3 DragStartLocation(int nbr)
    {
        // Marks a rally drag so the camera movement it causes is not taken for a drag that cancels
        // placement.
        this.rallyDragged = true;
        return base.DragStartLocation(nbr);
    }

    public override void GUIDragged(bool outsideColliders, Vector3 position)
    {
        // Starting a drag on an unfocused button takes focus and marks the drag, so the click that
        // may follow is consumed by ButtonClicked.
        if (!this.hasFocus)
        {
            if (this.connectedButton != null)
            {
                this.connectedButton.RequestFocus();
            }
            this.guiDragged = true;
        }
        this.DraggingGUI(outsideColliders, position);
    }

    public override bool DraggedObjectToLocation(bool outsideColliders, Vector3 position)
    {
        bool result;
        // Returns true in both cases; when focused it forwards the position to the skill and hides
        // the failed-drag marker.
        if (!this.hasFocus)
        {
            result = true;
        }
        else
        {
            this.DraggingGUI(outsideColliders, position);
            this.connectedButton.DisplayDraggedFailed(false, Globals.UpdateHeight(position, 0f));
            result = true;
        }
        return result;
    }

    public override void DraggedCompleted(bool okDrag, Vector3 position)
    {
        this.connectedButton.DisplayOkPlacement(Globals.UpdateHeight(position, 0f));
        this.connectedButton.DisplayDraggedFailed(false, Globals.UpdateHeight(position, 0f));
        // ButtonClicked ignores clicks while guiDragged is set, so the flag is cleared around the
        // call to really activate the skill and then restored.
        if (this.guiDragged)
        {
            this.guiDragged = false;
            this.ButtonClicked(true);
            this.guiDragged = true;
        }
        this.DragCompleted(okDrag, position);
        if (okDrag)
        {
            // The selection is closed whether or not CreateItem managed to place the object.
            if (this.skillObject.skillType == JETDUnitSkill.SkillType.CreateObject && !this.skillObject.locked && this.skillObject.CurrentState == JETDUnitSkill.SkillState.Charged)
            {
                this.CreateItem(position);
                JEBuilderMenu.Active.DestroyCurrentSelection(true);
            }
        }
        else
        {
            // A failed drop still closes the selection if any earlier frame of the drag was
            // reported ok.
            if (this.draggedGUIOk)
            {
                JEBuilderMenu.Active.DestroyCurrentSelection(true);
            }
        }
    }
}
