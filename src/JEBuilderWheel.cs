/*
 * A radial action wheel for the selected object. ActivateAndFollow stores the controls, builder
 * object and selection, hooks input and dialogs once through Initialize, and fills the button
 * slots through ConnectButtons by cloning matching templates from autoConnectedButtons. LateUpdate
 * calls UpdateObject, which refreshes the buttons and moves focus to a default button when none
 * has it. Rally placement is spread across the click, press and inputBlock handlers through the
 * shared rallyClicked, pushStarted and rallyDragged flags. DisableAll tears this down, committing
 * any rally drag still in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.System.Common;

public class JEBuilderWheel : MonoBehaviour
{
    public JETDCommonSelectionObject godSkillsContainer;

    public string levelShortCode = "LVL ";

	//locations to parent buttons to. relative to positioning ie: transform.localPosition = Vector3.zero    
    public GameObject[] buttonLocations;
	
    //objects to show and hide based on boom conditions
    public GameObject main;
    public GameObject upgrade;
    public GameObject sell;
    public GameObject rally;
    public GameObject rallyPlacementFailed;
    public GameObject maxUpgraded;

    //triggers to be activated when we get to upgrade screens
    public ButtonClicked upgradeButton;
    public JEConfirmDialog upgradeConfirmDialog;
    public ButtonClicked sellButton;
    public JEConfirmDialog sellConfirmDialog;
    
    public ButtonClicked rallyGUIButton;
    public ButtonClicked[] rallyButton;

	//for setting labels
	public UILabel[] currentLVL;
    public UILabel[] upgradeCost;
    public UILabel[] upgradeLVL;
    public UILabel[] sellReward;
	
    //for triggering current object actions
    public OnTriggerInteraction onRallyPlacementFailed;
    public OnTriggerInteraction onUpgradeAvailable;
    public OnTriggerInteraction onUpgradeUnavailable;

    public JEBuilderMenu.JETDTowerRange[] upgradeRangeObjects;

    public bool getAllButtons;

    [HideInInspector]
    public JEBuilderMenu menu;

    MouseRts rtsControls;
    bool pushStarted;
    bool rallyClicked;
    bool rallyDragged;
    /// <summary>
    /// The button from the last press; the drag release reads its touch position.
    /// </summary>
    ButtonClicked rallyDrag;
    private JEBuilderMenu.JETDTowerRange lastActiveRange;
    
    /// <summary>
    /// Together with rallyStartPos, this makes rally placement relative: the new point is start +
    /// current touch - offset. Both are zero for GUI buttons, so the touch position is used
    /// directly.
    /// </summary>
    Vector3 rallyOffset = Vector3.zero;
    Vector3 rallyStartPos = Vector3.zero;
    List<JEBuilderWheelButton> activeButtons = new List<JEBuilderWheelButton>();
    
    public List<JEBuilderWheelButton> autoConnectedButtons = new List<JEBuilderWheelButton>();

    JEBuilderObject cObj;
    GameObject follow;
    JETDCommonSelectionObject spawn;
    public JEFollowTarget rallyFollowTarget;

    bool initalized = false;
    /// <summary>
    /// Writes the same text to every label in the group through NGUIExtensions.SafeSetText.
    /// </summary>
    public static void SetUILabels(UILabel[] group,  string text)
    {
	    foreach( var x in group)
	    {
		    NGUIExtensions.SafeSetText(x,text);
	    }
    }
    
    /// <summary>
    /// Ticking getAllButtons in the inspector acts as a one-shot command: the flag is reset and
    /// autoConnectedButtons is replaced by the JEBuilderWheelButton instances found in the loaded
    /// scenes, which by default excludes inactive objects.
    /// </summary>
    void OnValidate()
    {
        if(getAllButtons)
        {
            getAllButtons = false;
            var buttons = FindObjectsOfType<JEBuilderWheelButton>();
            autoConnectedButtons.Clear();
            autoConnectedButtons.AddRange(buttons);
        }
    }

    public void Initialize()
    {
        // Removing before adding keeps one subscription when Initialize runs more than once;
        // rtsControls must already be set, or this throws. The buttons and dialogs are hooked
        // only the first time, so one confirm acts once.
        rtsControls.inputBlock -= this.RallyPointSelection;
        rtsControls.inputBlock += this.RallyPointSelection;

        if(initalized)
            return;

        if(upgradeConfirmDialog != null)
        {
            upgradeConfirmDialog.confirmEvent += this.UpgradeConfirmed;
            upgradeConfirmDialog.closeEvent += this.UpgradeCanceled;
        }

        // Unlike the dialogs, upgradeButton, sellButton and every rallyButton entry have no null
        // check and must be assigned before this runs.
        upgradeButton.OnFullButtonClick += this.UpgradeClicked;

        if(sellConfirmDialog != null)
        {
            sellConfirmDialog.confirmEvent += this.SellConfirmed;
            sellConfirmDialog.closeEvent += this.SellCanceled;
        }

        sellButton.OnFullButtonClick += this.SellClicked;

        foreach(var r in rallyButton)
        {
            r.OnFullButtonClick += this.RallyClicked;
            r.OnFullPress += this.RallyDragged;
        }

        if(rallyGUIButton != null)
        {
            rallyGUIButton.OnFullButtonClick += this.RallyClickedGUI;
            rallyGUIButton.OnFullPress += this.RallyDraggedGUI;
        }
        
        initalized = true;
    }

    /// <summary>
    /// Sells only if an object is selected and allows selling, but the selection is destroyed
    /// either way.
    /// </summary>
    private void SellConfirmed(JEModalDialog sender)
    {
        if(cObj != null && cObj.allowSell == true)
        {
            cObj.Sell();
        }

        menu.DestroyCurrentSelection(true);
    }
    private void SellCanceled(JEModalDialog sender)
    {

    }

    /// <summary>
    /// Acts only after a rally click. While the touch is pushed, it places the point and returns
    /// true. Example: the rally point is (10,0,5), the click was at world (2,0,2) and the touch is
    /// now at (4,0,3), so the new point is (12,0,6) and the point moves by the drag delta.
    /// </summary>
    public bool RallyPointSelection(JEMultiTouchArea clicked)
    {
        if(spawn == null || !rallyClicked)
            return false;

        if(clicked.isPushed)
        {
            pushStarted = true;
            Debug.Log("Rally Point set");
            
            var nPos = rallyStartPos + rtsControls.ConvertScreenPosToWorld(clicked.currentTouch.pos ) - rallyOffset;
            
            bool result;
            if(!spawn.SetRallyPoint(nPos, out result))
            {
                Debug.Log("Failed to Set Rally Point");
                rallyPlacementFailed.transform.position = nPos;
                onRallyPlacementFailed.Trigger();
            }
            
            return true;
        }
        else
        {
            // A release after a push disarms rally mode. A release with no prior push leaves it
            // armed, so the next push still places the point.
            if(pushStarted)
            {
                rallyClicked = false;
                pushStarted = false;
            }
        }

        return false;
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
    /// Arms rally mode and clears pushStarted, so the next push in RallyPointSelection is a fresh
    /// placement.
    /// </summary>
    void GenericRallyClick(ButtonClicked sender, bool Clicked, bool gui = false)
    {
        pushStarted = false;
        
        rallyClicked = true;
        if(gui)
        {
            rallyOffset = Vector3.zero;
            rallyStartPos = Vector3.zero;
        }
        else
        {
            rallyOffset = rtsControls.ConvertScreenPosToWorld(sender.currentTouch.pos);
            rallyStartPos = spawn.CurrentRallyPoint();
        }
        Debug.Log("Clicked Rally Point");
    }
    
    void RallyDragged(ButtonClicked sender, bool Clicked)
    {
        GenericDrag(sender, Clicked);
    }
    void RallyDraggedGUI(ButtonClicked sender, bool Clicked)
    {
        GenericDrag(sender, Clicked, true);
    }
    /// <summary>
    /// Clicked is true when a press starts and false when it is released. The release places the
    /// point using the grid conversion and the touch of the button pressed earlier, then clears all
    /// three flags.
    /// </summary>
    void GenericDrag(ButtonClicked sender, bool Clicked, bool gui = false)
    {
        if(!Clicked)
        {
            bool result;
            spawn.SetRallyPoint(rallyStartPos + rtsControls.ConvertScreenPosToGridPos(rallyDrag.currentTouch.pos ) - rallyOffset, out result);
            rallyDragged = false;
            rallyClicked = false;
            pushStarted = false;
            return;
        }

        rallyDrag = sender;
        if(gui)
        {
            rallyOffset = Vector3.zero;
            rallyStartPos = Vector3.zero;
        }
        else
        {
            rallyOffset = rtsControls.ConvertScreenPosToGridPos(rallyDrag.currentTouch.pos );
            rallyStartPos = spawn.CurrentRallyPoint();
        }
        // Setting pushStarted and rallyClicked here also lets RallyPointSelection move the point
        // while the touch stays pushed.
        rallyDragged = true;
        pushStarted = true;
        rallyClicked = true;
    }


    /// <summary>
    /// Only opens the dialog; the sale happens in SellConfirmed. sellConfirmDialog must be assigned
    /// here.
    /// </summary>
    void SellClicked(ButtonClicked sender, bool Clicked)
    {
        sellConfirmDialog.gameObject.SetActive(true);
    }

    /// <summary>
    /// The range preview is hidden before the null check, so it is cleared even when nothing is
    /// selected. The upgrade goes ahead only if JEBuilderActionPointManager accepts the current
    /// cost, and the buttons and menu range are refreshed afterwards.
    /// </summary>
    void UpgradeConfirmed(JEModalDialog sender)
    {
        JEBuilderMenu.JETDTowerRange.DisableRangeObject(lastActiveRange);
        
        if(cObj == null)
            return;

        if(JEBuilderActionPointManager.IsOk(cObj.CurrentCost()))
            cObj.Upgrade();
        
        UpdateObject();

        menu.RecalculateRange();
    }

    void UpgradeCanceled(JEModalDialog sender)
    {
        JEBuilderMenu.JETDTowerRange.DisableRangeObject(lastActiveRange);
    }

    //show confirm diag, if ok, then call cObj.Upgrade and remove it.
    void UpgradeClicked(ButtonClicked sender, bool Clicked)
    {
        // The preview appears only when the next range differs from the current one by more than
        // 0.01, and it is given twice the next range (4 becomes 8).
        if(cObj != null && Mathf.Abs(cObj.Range() - cObj.NextLevelRange()) > 0.01f)
            lastActiveRange = JEBuilderMenu.JETDTowerRange.GetAndActivateRangeObject(upgradeRangeObjects, lastActiveRange, cObj.NextLevelRange() * 2);
        
        
        if(upgradeConfirmDialog != null)
            upgradeConfirmDialog.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the old buttons first. For each visible or alwaysShow entry, the first template with
    /// the same type and subtype is taken from the recycle pool and placed in the slot with the
    /// entry's index. x also advances past null and hidden entries, so entries [A, null, B] use
    /// slots 0 and 2. An index past buttonLocations logs an error, and that button is still
    /// activated but not parented.
    /// </summary>
    public void ConnectButtons(JETDCommonSelectionObject selection)
    {
        DisconnectButtons();

        if(selection == null)
            return;

        int x = 0;
        foreach(var c in selection.buttonsCombined)
        {
            if(c != null)
            {
                if((c.alwaysShow || c.gameObject.activeInHierarchy))
                {
                    foreach(var w in autoConnectedButtons)
                    {
                        if(w.buttonType == c.buttonType && c.ButtonSubType() == w.ButtonSubType())
                        {
                            var obj = JERecyclePool.Create(w.gameObject);

                            var wbutton = obj.GetComponent<JEBuilderWheelButton>();
                            wbutton.menu = JEBuilderMenu.Active;
                            wbutton.gameObject.SetActive(false);
                            
                            wbutton.onButtonFocusRequestAction = this.ButtonRequestingFocus;
                            activeButtons.Add(wbutton);
                            if(x >= buttonLocations.Length)
                                Debug.LogError("Not enough button locations!");
                            else
                                wbutton.gameObject.transform.parent = buttonLocations[x].transform;

                            wbutton.gameObject.transform.localScale = Vector3.one;
        			        wbutton.gameObject.transform.localPosition = Vector3.zero;
                            
                            wbutton.Activate(rtsControls, selection, c);
                            break;
                        }
                    }
                }
            }
            ++x;
        }
    }

    /// <summary>
    /// Hides the current button instances and forgets them, so the next ConnectButtons starts from
    /// an empty list.
    /// </summary>
    public void DisconnectButtons()
    {
        foreach(var bt in activeButtons)
        {
            bt.gameObject.SetActive(false);
        }
        activeButtons.Clear();
    }

    public void ReconnectButttons()
    {
        ConnectButtons(spawn);
    }

    /// <summary>
    /// rtsControls is set before Initialize because Initialize subscribes to its inputBlock. The
    /// previous selection is told it is deselected before being replaced, so only the new one stays
    /// selected.
    /// </summary>
    public void ActivateAndFollow(MouseRts controls, GameObject targetToFollow, JEBuilderObject builderObject, JETDCommonSelectionObject defSpawn)
    {
        rtsControls = controls;
        if (!initalized)
            Initialize();
        cObj = builderObject;
        follow = targetToFollow;
        
        if(spawn != null)
            spawn.OnSelected(false);
        spawn = defSpawn;

        ConnectButtons(spawn);
		
        if(spawn != null)
            spawn.OnSelected(true);
        else
        {
        }

        main.SetActive(true);
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Every other button loses focus before the target gains it, so at most one button ends up
    /// focused. A button not in activeButtons leaves none focused.
    /// </summary>
    public void ButtonRequestingFocus(JEBuilderWheelButton focusButton)
    {
        foreach(var button in activeButtons)
        {
            if(button != focusButton)
                button.FocusLost();
        }
        
        //give focus to the button after we've called FocusLost on all of our buttons.
        foreach(var button in activeButtons)
        {
            if(button == focusButton)
            {
                button.HasFocus();
            }
            else
            {

            }
        }
    }
    
    /// <summary>
    /// x follows the loop index, so activeButtons[x] is tb. When the god skill container is
    /// selected, a focused button clears the menu's current selection and takes focus again. If no
    /// button is focused, the first default button gets focus.
    /// </summary>
    public void UpdateObject()
    {
        bool hasFocus = false;
        int x = 0;
        foreach(var tb in activeButtons)
        {
            tb.UpdateObject();

            if(tb.isFocused)
            {
                hasFocus = true;
                if(GodSkillActive)
                {
                    JEBuilderMenu.Active.DestroyCurrentSelection();

                    this.ButtonRequestingFocus(activeButtons[x]);
                    break;
                }
            }
            ++x;
        }

        if(!hasFocus)
        {
            foreach(var tb in activeButtons)
            {
                if(tb.isDefaultButton)
                {
                    this.ButtonRequestingFocus(tb);
                    break;
                }
            }
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Runs the refresh after other scripts' Update, so button state reflects changes made during
    /// that frame.
    /// </summary>
    void LateUpdate()
    {
        UpdateObject();
    }
    
    public bool GodSkillActive { get { return spawn == godSkillsContainer; } }
    /// <summary>
    /// Keeps entry 0 of the container's JETDBuilding buttons in step with the active hero's
    /// selection button and forces it visible. A change triggers a rebuild through
    /// ActivateAndFollow; otherwise the container is activated only if it is not already selected.
    /// The container needs a JETDBuilding with at least one entry.
    /// </summary>
    public void ActivateGodSkills()
    {
        if(godSkillsContainer.GetComponent<JETDBuilding>().buttonsCombined[0] != JETDHeroManager.GetActiveHeroSelectionButton())
        {
            godSkillsContainer.GetComponent<JETDBuilding>().buttonsCombined[0] = JETDHeroManager.GetActiveHeroSelectionButton();
            if(godSkillsContainer.GetComponent<JETDBuilding>().buttonsCombined[0] != null)
                godSkillsContainer.GetComponent<JETDBuilding>().buttonsCombined[0].alwaysShow = true;

            this.ActivateAndFollow(JEBuilderMenu.Active.rtsControls, null, null, godSkillsContainer);
        }
        if(!GodSkillActive)
            this.ActivateAndFollow(JEBuilderMenu.Active.rtsControls, null, null, godSkillsContainer);

    }
    
    /// <summary>
    /// Finishes any rally drag in progress before deselecting, because spawn is cleared further
    /// down. The buttons are disconnected last, after the wheel object is deactivated.
    /// </summary>
    public void DisableAll()
    {
        foreach(var b in activeButtons)
        {
            b.FocusLost();
        }
        

        JEBuilderMenu.JETDTowerRange.DisableRangeObject(lastActiveRange);
        
        if(spawn != null)
        {
            if(rallyDragged)
            {
                bool result;
                spawn.SetRallyPoint(rallyStartPos + rtsControls.ConvertScreenPosToGridPos(rallyDrag.currentTouch.pos ) - rallyOffset, out result);
            }
            spawn.OnSelected(false);
        }
        rallyFollowTarget.gameObject.SetActive(false);
        sell.SetActive(false);
        main.SetActive(false);
        rallyClicked = false;
        rallyDragged = false;
        
        cObj = null;
        spawn = null;
        this.gameObject.SetActive(false);
        DisconnectButtons();
    }
}
