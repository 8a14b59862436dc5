/*
 * A per-hero info panel that shows a hero's stats, sells the hero for coins through a confirm
 * dialog, equips it into party slot 0 and loads the hero's menu level additively under
 * uiSceneRoot. Panels in deselectionGroup behave like radio buttons: loading one marks the others
 * unselected and deselects their scenes. LoadScene starts the async load and listens for
 * JEAdditiveScene.LastLoadedEvent. Either AdditiveSceneLoaded or a fallback in Update then passes
 * the loaded root to AllLoaded, which reparents it and counts the scene's update events. After
 * five of those events, Update shows the scene and fires its ready triggers; Update also redraws
 * the hero data every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class JETDHeroInfoGUI : MonoBehaviour
{
    /// <summary>
    /// When set, and while this panel is selected, its activeInHierarchy is copied to the loaded
    /// scene's activeFlag every frame.
    /// </summary>
    public GameObject menuActive;
    /// <summary>
    /// Read only when useEquippedHero is false.
    /// </summary>
    public JETDHero.Heroes hero = JETDHero.Heroes.VidaTheArcher;
    public bool debugPurchase;
    /// <summary>
    /// When true, the panel follows the hero active in slot 0 instead of the hero field, and
    /// LoadScene hands off to the group panel that shows that hero.
    /// </summary>
    public bool useEquippedHero;
    public List<JETDHeroInfoGUI> deselectionGroup = new List<JETDHeroInfoGUI>();
    public bool autoLoadHeroMenu;
    /// <summary>
    /// An object carrying a JETDUnit whose computed stats fill the stat labels.
    /// </summary>
    public GameObject hiddenCalculationHero;
    [Space]
    public UILabel level;
    public UILabel health;
    public UISlider nextLevelFactor;
    public UISprite portrait;
    public UILabel[] title;
    public UILabel typeOfDamage;
    public UILabel description;
    public UILabel cost;
    [Space]
    public UILabel range;
    public UILabel movementSpeed;
    public UILabel damage;
    public UILabel apm;
    public UILabel dps;
    [Space]
    public OnTriggerInteraction locked;
    public OnTriggerInteraction unlocked;
    public OnTriggerInteraction onPurchased;
    public JEConfirmDialog buyConfirm;
    public JEModalDialog notEnoughMoneyDialog;
    public OnTriggerInteraction onEquipped;
    public OnTriggerInteraction onUnequipped;
    public OnTriggerInteraction onSelected;
    public OnTriggerInteraction onDeselected;
    public ButtonClicked buyHero;
    public ButtonClicked loadScene;
    public ButtonClicked equipHero;
    public UISlider loadingSlider;
    public OnTriggerInteraction loadingStarted;
    public OnTriggerInteraction loadingCompleted;
    [Space]
    [System.NonSerialized]
    bool isSelected = true;

    JETDHero heroObject;


    void Awake()
    {
        if(buyConfirm != null)
            buyConfirm.confirmEvent += PurchaseItemConfirm;
        // A global dialog, when it exists, replaces the one assigned in the inspector.
        if ( JEMenuLoader.NotEnoughMoneyGlobalDialog != null)
            notEnoughMoneyDialog = JEMenuLoader.NotEnoughMoneyGlobalDialog;
        if(buyHero != null)
            buyHero.OnFullButtonClick += BuyHero;
        if(loadScene != null)
            loadScene.OnFullButtonClick += LoadScene;
        if(equipHero != null)
            equipHero.OnFullButtonClick += EquipHero;
    }

    /// <summary>
    /// Set only when a failed confirm opens the money dialog; PurchaseItemClosed acts only while it
    /// is set and clears it, so each opening is handled at most once.
    /// </summary>
    bool notEnoughCoinsOpened = false;
    public void PurchaseItemClosed(JEModalDialog modal)
    {
        if (notEnoughCoinsOpened) notEnoughCoinsOpened = false;
        else return;
        
        // Retries the purchase when the dialog closes, so the hero is bought if coins became
        // sufficient meanwhile.
        if (!CheckCostAndExecute())
        {

        }
    }
    public void PurchaseItemConfirm(JEModalDialog modal)
    {
        // Unhooking first keeps repeated confirms from stacking close handlers.
        notEnoughMoneyDialog.closeEvent -= PurchaseItemClosed;
        

        if (!CheckCostAndExecute() && modal != notEnoughCoinsOpened)
        {
            notEnoughCoinsOpened = true;
            notEnoughMoneyDialog.closeEvent += PurchaseItemClosed;
            if (!notEnoughMoneyDialog.gameObject.activeInHierarchy)
            {
                notEnoughMoneyDialog.gameObject.SetActive(true);
            }
        }
    }

    void BuyHero(ButtonClicked sender, bool Clicked)
    {
        // No confirm dialog is shown for heroes with Cost 0 or below.
        if(GetHero().Cost > 0) 
            buyConfirm.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        if (_loadedScene != null && _loadedScene.activeFlag != null)
        {
            _loadedScene.activeFlag.SetActive(false);
        }
    }

    void DeSelectInfoGUI()
    {
        // The additive scene's own sceneDeactivated trigger takes priority over simply
        // deactivating the root object.
        onDeselected.Trigger();
        if (loadedScene != null)
        {
            if (this.additiveScene != null)
                additiveScene.sceneDeactivated.Trigger();
            else
                loadedScene.SetActive(false);
        }
    }

    void LoadScene(ButtonClicked sender, bool Clicked)
    {
        isSelected = true;
        // Clears the other panels' flags before triggers fire, so their Update and UpdateHasRun
        // treat them as deselected.
        foreach (JETDHeroInfoGUI hero in deselectionGroup)
        {
            hero.isSelected = false;
        }

        onSelected.Trigger();

        foreach (JETDHeroInfoGUI hero in deselectionGroup)
        {
            // Hands off to the first group panel showing the same hero and stops; that panel's own
            // LoadScene selects itself and deselects the rest.
            if (useEquippedHero && GetHero() == hero.GetHero())
            {
                hero.LoadScene(null, true);
                return;
            }
            hero.DeSelectInfoGUI();
        }

        // Reached only when no group panel showed the equipped hero.
        if (useEquippedHero)
        {
            Debug.LogError("Warning this hero is not connected in the buttons!");
            return;
        }

        // Three cases: nothing loaded and nothing loading starts a load, an already loaded scene
        // is reactivated, and a load in progress only refreshes the calculation hero.
        if (loadedScene == null && currentLoadingOp == null)
        {


            // Subscribes before starting the load so the scene's load event is not missed.
            JEAdditiveScene.LastLoadedEvent += AdditiveSceneLoaded;
            
            currentLoadingOp = Application.LoadLevelAdditiveAsync(GetHero().heroMenuLevel);
            currentLoadingOp.allowSceneActivation = true;
            loadingStarted.Trigger();
            
                if (loadingSlider != null) loadingSlider.value = currentLoadingOp.progress;
        }
        else if (loadedScene != null)
        {
            
            loadedScene.SetActive(true);
            
            if (this.additiveScene != null)
                additiveScene.sceneActivated.Trigger();
        }

        UpdateCalculationHero();
    }

    AsyncOperation currentLoadingOp;
    GameObject loadedScene;
    JEAdditiveScene additiveScene;
    public GameObject uiSceneRoot;

    /// <summary>
    /// Set only through the event path; the Update fallback fills loadedScene but leaves this null.
    /// </summary>
    JEAdditiveScene _loadedScene;
    public void AdditiveSceneLoaded(JEAdditiveScene hasLoaded)
    {
        // Another panel's scene may start first; its root is named after its own level.
        if (hasLoaded.name != GetHero().heroMenuLevel) return;
        _loadedScene = hasLoaded;
        loadedScene = hasLoaded.gameObject;
        AllLoaded(hasLoaded.gameObject);
        // Unhooks once its own level arrives, so loads started later by other panels are ignored.
        JEAdditiveScene.LastLoadedEvent -= AdditiveSceneLoaded;
    }

    void EquipHero(ButtonClicked sender, bool Clicked)
    {
        // Acts only when this hero differs from slot 0's hero; every other panel in the group is
        // then told it is unequipped and deselected.
        if (GetHero() != JETDHeroManagerLogic.GetNonOverridenActiveHero(0))
        {
            JETDHeroManagerLogic.SetActiveHero(hero, 0);
            
            onEquipped.Trigger();
            onSelected.Trigger();

            foreach (JETDHeroInfoGUI other in deselectionGroup)
            {
                other.onUnequipped.Trigger();
                other.onDeselected.Trigger();
            }
        }
    }

    void OnEnable()
    {
        UpdateCalculationHero();
        SetHeroData();
        if (autoLoadHeroMenu)
        {
            LoadScene(null, true);
        }
    }

    /// <summary>
    /// Returns true without charging when there is no hero or it is already owned. Example: with
    /// 500 coins and a cost of 300, the hero is marked bought, the labels refresh, 200 coins remain
    /// and onPurchased fires.
    /// </summary>
    bool CheckCostAndExecute()
    {
        if (GetHero() == null || GetHero().IsBought)
            return true;
        var cost = GetHero().Cost;

        if (GlobalStatistics.AllaMynt >= cost || debugPurchase)
        {
            GetHero().IsBought = true;
            try
            {
                // The unit type is set only when it is not empty; exceptions here are caught, so
                // the purchase still completes.
                if(!GetHero().heroPrefab.GetComponent<JETDUnit>().unitType.IsEmpty())
                    GetHero().heroPrefab.GetComponent<JETDUnit>().unitType.Set(true);
            }
            catch (System.Exception)
            {
                
            }
            SetHeroData();
            GlobalStatistics.AllaMynt -= cost;
            onPurchased.Trigger();
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Resolves the hero again on every call, reloads its XP and caches it in heroObject, which
    /// SetHeroData reads.
    /// </summary>
    JETDHero GetHero()
    {
        if (useEquippedHero)
        {
            heroObject = JETDHeroManagerLogic.GetNonOverridenActiveHero(0);
        }
        else
        {
            heroObject = JETDHeroManagerLogic.GetHero(hero);
        }

        if (heroObject != null)
            heroObject.ReadXp();

        return heroObject;
    }

    public void UpdateCalculationHero()
    {

        if (hiddenCalculationHero == null) return;
        // Switching the object off and on runs its enable logic again, so its stats are
        // recomputed.
        hiddenCalculationHero.SetActive(false);
        hiddenCalculationHero.SetActive(true);
    }

    void SetHiddenHeroData()
    {
        if (hiddenCalculationHero == null) return;
        var unit = hiddenCalculationHero.GetComponent<JETDUnit>();
        health.SafeSetText(unit.GetHealth().MaxHealth.ToString());
        damage.SafeSetText(unit.attackSystem.totalDamage.ToString("0.0"));
        apm.SafeSetText(unit.attackSystem.apm.ToString("0"));
        dps.SafeSetText(unit.attackSystem.dps.ToString("0.0"));
        movementSpeed.SafeSetText(unit.walkSpeed.ToString("0.0"));
        range.SafeSetText(unit.attackSystem.calculatedAttackRange.ToString("0.0"));
        // Enum underscores become spaces, for example "Magic_Fire" shown as "Magic Fire".
        typeOfDamage.SafeSetText(unit.attackSystem.damageType.ToString().Replace('_', ' '));
    }

    void SetHeroData()
    {
        GetHero();
        // Stats from the hidden unit are filled even when no hero resolves.
        SetHiddenHeroData();
        if (heroObject == null) return;
        portrait.SafeSetSprite(heroObject.portrait);
        title.SafeSetUILabels(heroObject.Title);
        description.SafeSetText(heroObject.Description);
        cost.SafeSetText(heroObject.Cost.ToString());
        level.SafeSetText(heroObject.Level.ToString());

        if (nextLevelFactor != null)
            nextLevelFactor.value = heroObject.XPSliderValue;

        // An owned hero shows as unlocked, then as equipped or unequipped by comparing it with
        // slot 0's hero.
        if (heroObject.IsBought)
        {
            unlocked.Trigger();
            if(GetHero() != JETDHeroManagerLogic.GetNonOverridenActiveHero(0))
                onUnequipped.Trigger();
            else
                onEquipped.Trigger();
        }
        else locked.Trigger();
    }
    void Update()
    {
        if (isSelected
            && _loadedScene != null
            && _loadedScene.activeFlag != null
            && menuActive != null)
        {
            _loadedScene.activeFlag.SetActive(menuActive.activeInHierarchy);
        }




        // Runs every frame so that purchases or equips made elsewhere appear at once.
        SetHeroData();

        // Waits until the scene has reported five updates, and firstLoadCompleted limits this
        // block to a single run.
        if (loadedScene != null && !firstLoadCompleted && updateRunOnLoadedScene >= 5)
        {
            firstLoadCompleted = true;
            
            loadedScene.SetActive(true);
            if (this.additiveScene != null)
            {
                additiveScene.runOnReady.Trigger();
                additiveScene.sceneActivated.Trigger();
            }

            // A panel deselected while its scene loaded hides that scene again after the ready
            // triggers.
            if (!isSelected)
            {
                DeSelectInfoGUI();
            }
        }

        
        if (currentLoadingOp != null && !currentLoadingOp.isDone)
        {
            if (loadingSlider != null) loadingSlider.value = currentLoadingOp.progress;
        }
        else if (currentLoadingOp != null && currentLoadingOp.isDone && loadedScene == null)
        {
            loadedScene = GameObject.Find(GetHero().heroMenuLevel);
            AllLoaded(loadedScene);
        }
    }

   

    int updateRunOnLoadedScene = 0;
    bool firstLoadCompleted = false;
    /// <summary>
    /// The counter reaches 5 after five calls; the sixth call deselects if needed and unhooks, so
    /// this runs once per loaded scene.
    /// </summary>
    public void UpdateHasRun(JEAdditiveScene hasLoaded)
    {
        if (updateRunOnLoadedScene >= 5)
        {
            if (!isSelected || !this.gameObject.activeInHierarchy)
            {
                DeSelectInfoGUI();
            }
            additiveScene.UpdateHasRunEvent -= UpdateHasRun;
        }
        updateRunOnLoadedScene++;
    }
    
    public void AllLoaded(GameObject loadedScene)
    {
        loadingCompleted.Trigger();
        additiveScene = loadedScene.GetComponent<JEAdditiveScene>();
        additiveScene.UpdateHasRunEvent += UpdateHasRun;
        // Resets local position and scale after reparenting so the scene fits the UI root.
        loadedScene.transform.parent = uiSceneRoot.transform;
        loadedScene.transform.localPosition = Vector3.zero;
        loadedScene.transform.localScale = Vector3.one;
    }
}
