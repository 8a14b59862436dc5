/*
 * A Unity component that prepares each level scene. Awake clears static registries, pools and GUI
 * bindings left over from the previous scene. Start optionally creates the RVO simulator, resolves
 * the level name, notifies GlobalStatistics through OnLevelLoad, and clears any leftover pause.
 * Update then steps the simulation while it is not paused and adds frame time to the current
 * level's play time.
 */
using UnityEngine;
using Assets.Scripts.System.UI;

public class JELevelLoader : MonoBehaviour
{
    public bool debug = false;
    public bool runSimulation = false;
    public string levelName = "";
    public bool setLevelCompleteOnLoad = false;
    public bool doNotCloseAds = false;
    private float lastTime = 0;

    public string specialInterstitial = "YOUR_ADMOB_AD_UNIT_ID";
    public string specialIOS = "YOUR_ADMOB_AD_UNIT_ID";

    void Awake()
    {
        ResetLevelData();
    }

    /// <summary>
    /// Everything runs inside one try block, so an exception skips every remaining step, and the
    /// error is only logged.
    /// </summary>
    static public void ResetLevelData()
    {
        try
        {
            OnTriggerOnlyOncePerLevel.runLevelTriggers.Clear();

            JETDCommonSelectionObject.objectsToRecalculate.Clear();

            JEHideHealth.HealthVisible = true;

            SpawnSystem.totalAlive = 0;
            JETDDefenderSpawn.totalAlive = 0;

            // Events
            JESystemTriggerReceiver.receivers.Clear();

            // GUI
            JEGUINotificationMessage.messageQueue.Clear();
            GlobalStatistics.guiBinderSkills.Clear();
            GlobalStatistics.guiBinderWeapons.Clear();
            GlobalStatistics.OnXpRecievedEvent = null;

            JEGUISelectItemSlot.guiSelectItems.Clear();
            JEGUISelectSkillSlot.guiSelectSkills.Clear();
            JEGUISelectWeaponSlot.guiSelectWeapons.Clear();
            JEGUISelectWeaponSlot.weaponSlots.Clear();
            JEWeaponAssign.weaponAssigners.Clear();
            Assets.Scripts.System.Common.JERecyclePool.ClearPools();

            GridManager.ClearAllStaticReferences();

            JEWeaponSet.sets.Clear();
            JELevelSuccessSlotItem.slots.Clear();

            GlobalStatistics.ReadLevelFile();
            // t is overwritten on each of these lines, so reading the properties is all this block
            // does.
            int t = GlobalStatistics.AllSniperShotHits;
            
            //collect stats from the previous level and update for achievements
            t = GlobalStatistics.AllSniperShotsFired;
            t = GlobalStatistics.AllSpentCoins;
            t = GlobalStatistics.AllCollectedCoins;
            t = GlobalStatistics.AllaMynt;
            t = GlobalStatistics.TotalHits;

        }
        catch (System.Exception e)
        {
            Debug.Log("Error in level load " + e);
        }
    }

    void Start()
    {

        // runSimulation gates both the setup here and doStep in Update, so the simulator exists
        // before the first step.
        if (runSimulation)
        {
            RVO.Simulator.Create();
            RVO.Simulator.Instance.Clear();
            RVO.Simulator.Instance.SetNumWorkers(4);

            RVO.Simulator.Instance.setTimeStep(0.25f);
            RVO.Simulator.Instance.setAgentDefaults(15.0f, 10, 10.0f, 10.0f, 1.5f, 2.0f, new RVO.Vector2(0.0f, 0.0f));
        }
        // A scene opened without JEStartLevel uses its own scene name; otherwise the name comes
        // from the level matching GlobalStatistics.CurrentLevelTagName.
        if (JEStartLevel.isActive == false)
            levelName = Application.loadedLevelName;
        else
            levelName = GlobalStatistics.levelList.GetCurrentLevel(GlobalStatistics.CurrentLevelTagName).levelName;
        Debug.Log("Level " + levelName + " Loading...");
        GlobalStatistics.ReadLevelFile();
        GlobalStatistics.OnLevelLoad(levelName, false);
        if (setLevelCompleteOnLoad == true)
            GlobalStatistics.CurrentLevel.LevelCompleted = true;

        // Resetting timeScale to 1 and clearing SystemPaused lets a level entered from a paused or
        // slowed state run normally.
        Time.timeScale = 1;
        
        JEEnginePause.SystemPaused = false;

        if(!doNotCloseAds)
        {
            MonoBehaviour.print("Unregistering for AdMob Events - JELevelLoader");
            AdMobPluginDemoScript.DisableAd();
        }
    }
    // Update is called once per frame
    void Update()
    {
        // if the simulation environment is not paused then run simulations
        if (runSimulation && JEEnginePause.SystemPaused == false)
            RVO.Simulator.Instance.doStep();

        // Time.deltaTime is scaled by timeScale, so time spent with timeScale at 0 adds nothing;
        // the LevelCompleted setter later copies this total into completionTime.
        if (GlobalStatistics.CurrentLevel != null)
            GlobalStatistics.CurrentLevel.currentPlayTime += Time.deltaTime;

    }
    
}
