/*
 * Singleton that owns every JEChallange component on its own object or its children, loads them on
 * Start and re-validates the incomplete ones in Update. When a check completes a challenge, it
 * shows the notification and saves that challenge. Once no incomplete challenge remains, it stores
 * a global flag and disables itself. The static GetChallenge and the summary properties read the
 * same list through the static manager.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;


public class JEAchievementManager : MonoBehaviour
{
    public enum Achievements
    {
        Research_Total_07,
        Research_MaxLevel_08,
        Research_FastForward,

        God_Skills_Earth_04,
        God_Skills_Spirit_05,

        Kills_All_01,
        Kills_Turrets_02,
        Kills_Explosive_11,
        Kills_Poison_12,
        Kills_Defender_03,
        Kills_Archer_13,
        Kills_Barbarian_14,
        Kills_Scout_15,
        Kills_Mechanic_16,
        Hero_Skill_ArrowRain_17,
        Hero_Skill_HammerStrike_18,
        Hero_Skill_MissileStrike_19,
        Hero_Skill_Mines_20,

        Building_Built_22,
        Building_Sold_25,

        Item_Collect_10,
        Hero_Collect_09,

        Boss_Killer_21,
        Turret_Collector_06,

        Defenders_Built_23,
        Building_Upgraded_24,
    }


    /// <summary>
    /// The first instance becomes the persistent manager and is detached from its parent so that it
    /// survives scene loads. Later instances remove only this component, not their GameObject.
    /// </summary>
    void Awake()
    {
        if (manager == null)
        {
            manager = this;
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }

    public JEGUIAchievementNotification notification;

    List<JEChallange> levelChallenges = new List<JEChallange>();

    public static JEAchievementManager manager = null;


    /// <summary>
    /// Linear search by enum value; it returns null before a manager has registered or when no
    /// child challenge has that value.
    /// </summary>
    public static JEChallange GetChallenge(Achievements achievement)
    {
        if (manager == null || manager.levelChallenges == null)
            return null;

        foreach (JEChallange challenge in manager.levelChallenges)
        {
            if(challenge.achievement == achievement)
                return challenge;
        }
        return null;
    }


    /// <summary>
    /// Picks up the challenges on this object and its children and restores each one's saved state
    /// before Update starts validating.
    /// </summary>
    void Start()
    {
        levelChallenges.Clear();
        levelChallenges.AddRange(gameObject.GetComponentsInChildren<JEChallange>());

        for (int i = levelChallenges.Count - 1; i >= 0; i-- )
            levelChallenges[i].LoadFromData();
    }


    public int Total
    {
        get
        {
            int total = 0;
            foreach (JEChallange challenge in manager.levelChallenges)
              total+=challenge.Steps().Count;

            return total;
        }
    }

    /// <summary>
    /// True when some challenge has finished its current step but still has steps left to collect.
    /// </summary>
    public bool ReadyToBeCollected
    {
        get
        {
            foreach (JEChallange challenge in manager.levelChallenges)
                if (challenge.completed && !challenge.maxLevelReached)
                    return true;

            return false;
        }
    }


    /// <summary>
    /// Counts finished steps. A completed challenge at step 1 of 3 adds 2, one at step 3 of 3 adds
    /// min(4, 3) = 3, and an incomplete one at step 1 adds 1.
    /// </summary>
    public int TotalCompleted
    {
        get
        {
            int total = 0;
            foreach (JEChallange challenge in manager.levelChallenges)
                if (challenge.completed)
                    total+= Mathf.Min(1+challenge.step, challenge.Steps().Count);
                else
                    total += Mathf.Max(0, challenge.step);

            return total;
        }
    }

    public JETimer validationFrequency = new JETimer(2);

    void Update()
    {
        // Runs only when validationFrequency.CheckAndUpdate returns true. Challenges that are
        // already complete are skipped until Collect reloads them for the next step.
        if (validationFrequency.CheckAndUpdate())
        {
            bool allCompleted = true;

            validationFrequency.Reset();

            for (int i = levelChallenges.Count-1; i>=0; i--)
            {
                if (!levelChallenges[i].IsComplete)
                {
                    levelChallenges[i].ValidateRequirement();
                
                    if (levelChallenges[i].IsComplete)
                    {
                        if (notification != null)
                            notification.TriggerNotification(levelChallenges[i]);
                        else
                            Debug.LogError("No JEGUIAchievementNotification in the scene!");

                        levelChallenges[i].Save();
                    }
                    else
                        allCompleted = false;
                }
            }

            // Reached only if every challenge was already complete or became complete in this
            // pass; disabling the component stops further Update calls.
            if (allCompleted != false)
            {
                JEDataAccess.SetBool("challengesCompleted", true);
                this.enabled = false;
            }
        }
    }
}
