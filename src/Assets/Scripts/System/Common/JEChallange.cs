/*
 * Base component for a multi-step challenge whose progress is saved through JEDataAccess under
 * keys built from "challenges" and the achievement's enum index. Subclasses supply the step list,
 * the counters and ValidateRequirement. The base tracks the active step, reads and writes each
 * step's completed flag, pays coins on Collect and reports the linked platform achievement. A
 * typical cycle is LoadFromData, then ValidateRequirement until completed, then Save, then
 * Collect, which advances step and calls LoadFromData again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Assets.Scripts.System.Security;

namespace Assets.Scripts.System.Common
{
    public abstract class JEChallange : MonoBehaviour
    {
        public bool debugClear = false;
        public bool debugDoNotLoadFromFile = false;
        
        [Serializable]
        public class ChallengeData
        {
            public string title;
            public string description;
            public int coins;
        }

        public JEAchievementManager.Achievements achievement;
        public string achievementID = string.Empty;
        public string iosAchievementID = string.Empty;
        public bool recordLastNbr=true;
        public bool completed = false;

        [NonSerialized]
        public bool dataChanged = false;

        static readonly string saveIdent = "challenges";
        /// <summary>
        /// Running total banked by Collect, stored under "challenges" + index + "nbr"; a subclass
        /// can subtract it so that each step counts from the last collection.
        /// </summary>
        public int LastNbrRecorded
        {
            get
            {
                return JEDataAccess.GetInt(saveIdent + challengeNbr + "nbr", 0);
            }
            set
            {
                JEDataAccess.SetInt(saveIdent + challengeNbr + "nbr", value);
            }
        }

        public virtual List<ChallengeData> Steps()
        {
            return null;
        }
        public string AwardText()
        {
            return Steps()[limitedStep].coins.ToString();
        }

        public string ChallengeDescriptionText()
        {
            return Steps()[limitedStep].description;
        }

        public string ChallengeTitleText()
        {
            return Steps()[limitedStep].title;
        }

        public virtual int Current(bool limited = true)
        {
            return 0;
        }

        public virtual int Max()
        {
            return 0;
        }

        public abstract void ValidateRequirement();

        public virtual float Progress()
        {
            return 0;
        }



        /// <summary>
        /// The enum's integer value is part of every save key, so reordering or inserting
        /// Achievements members moves saved progress onto other challenges.
        /// </summary>
        public int challengeNbr
        {
            get
            {
                return (int)achievement;
            }
        }

        /// <summary>
        /// Step clamped to a valid list index. With 3 steps and step 3 (all collected) this returns
        /// 2, so the text getters and the subclass thresholds keep using the last step.
        /// </summary>
        public int limitedStep
        {
            get
            {
                return Mathf.Min(step, Steps().Count - 1);
            }
        }

        /// <summary>
        /// Stored step capped at Steps().Count, so it can equal Count to mean that every step was
        /// collected; it is 0 when there is no step list.
        /// </summary>
        public int step
        {
            get
            { if (Steps() == null)
                  return 0; 

                return Mathf.Min(
                    JEDataAccess.GetInt(saveIdent + challengeNbr + "s", 0),Steps().Count);
            }
            set
            {
                JEDataAccess.SetInt(saveIdent + challengeNbr + "s", value);
            }
        }

     
        
        public bool maxLevelReached
        {
            get {return step>=Steps().Count;}
        }

        public bool IsComplete
        {
            get { return completed; }
        }

        /// <summary>
        /// Flag under "challenges" + "n" + index, raised by Save when a step completes; only the
        /// debug reset in LoadFromData sets it back to false.
        /// </summary>
        public bool triggerGUICompleted
        {
            get
            {
                return JEDataAccess.GetBool(saveIdent + "n"+ challengeNbr, false);
            }
            set
            {
                JEDataAccess.SetBool(saveIdent + "n"+ challengeNbr, value);
            }
        }

      

        /// <summary>
        /// Order matters here. ValidateRequirement refreshes the count before Current(false) is
        /// banked into LastNbrRecorded, and LoadFromData runs after step is incremented so that it
        /// reads the next step's completed flag.
        /// </summary>
        public void Collect()
        {
            if (step >= Steps().Count)
            {
                Debug.LogError("Collected all awards!");
                return;
            }
            GlobalStatistics.AllaMynt += Steps()[step].coins;

            ValidateRequirement();


            if (recordLastNbr)
                LastNbrRecorded += Current(false);

            step++;

            LoadFromData();
        }

        public void LoadFromData()
        {
            // Debug reset: clears the per-step flags from the current step down to 0, then the GUI
            // flag, the banked count and the step, and turns itself off so it runs once.
            if (debugClear)
            {
                for (int i = step; i >= 0; i--)
                    JEDataAccess.SetBool(saveIdent + challengeNbr + "s" + i, false);

             
                triggerGUICompleted = false;
                LastNbrRecorded = 0;
                this.step = 0;
                debugClear = false;
            }
          
            // Each step has its own flag, for example "challenges5s2" for enum index 5 at step 2,
            // so a newly reached step reads false unless it was saved before.
            if (!debugDoNotLoadFromFile)
                completed = JEDataAccess.GetBool(saveIdent + challengeNbr + "s" + step, false);

            if (!completed)
                LoadIfNotCompleted();
            else
                SetCompleted();
        }

        public virtual void LoadIfNotCompleted()
        {
        }

        /// <summary>
        /// Stores completed for the current step, reports the achievement and raises the GUI flag;
        /// the manager calls this when validation first completes a step.
        /// </summary>
        public void Save()
        {
            JEDataAccess.SetBool(saveIdent + challengeNbr + "s" + step, completed);

            SetCompleted();
            CompleteOnce();
        }

        public void CompleteOnce()
        {
            triggerGUICompleted = true;
        }

        public void OnUnlockAchievement(bool result)
        {
            Debug.Log("JEChallange: OnUnlockAchievement " + result);
        }

        /// <summary>
        /// Reports 100% progress only when an ID is set and the local user is signed in; the
        /// callback only logs the result.
        /// </summary>
        public void SetCompleted()
        {
            if (achievementID != string.Empty && Social.localUser.authenticated)
                Social.ReportProgress(achievementID, 100.0, OnUnlockAchievement);
        }

        public void SetProgress(int current, int total)
        {
        }

       
    }
}
