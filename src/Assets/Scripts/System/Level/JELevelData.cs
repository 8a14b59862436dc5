/*
 * Tracks one level's progress in the current run (play time, stars, scores and completion) and
 * stores the best results through JEDataAccess under keys that end in the level tag's idx. The
 * level's relation data is looked up lazily from GlobalStatistics.levelList by name and nameTag.
 * When no entry is found, every Saved* property and Retries returns its default and drops writes.
 * The constructor calls LoadData, which resets the run counters and reads the stored values. At
 * the end of a run, WriteAllData reports to Unity's Social API, updates the best score and best
 * time, and hands off to SaveAllValues, which persists them and sets the first-time star flags.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Assets.Scripts.System.Security;

namespace Assets.Scripts.System.Level
{
	public class JELevelData
	{
        public bool levelUp=false;
        public int xpCollected=0;
        public int CoinsCollected;

        public float currentPlayTime;
        public float completionTime;
        public string name;
        public JETag.JETagSimple nameTag;
        private bool loadedCompleted;
        public bool FirstTimeOneStar;
        public bool FirstTimeTwoStars;
        public bool FirstTimeThreeStars;
        /// <summary>
        /// Stars earned in the current run, as opposed to _loadedStars, which holds the stored
        /// count read by LoadData or written by WriteData and serves as the baseline in
        /// SaveAllValues.
        /// </summary>
        private int _starsAchieved = 0;
        private int _loadedStars = 0;
        public int bestHighScore = 0;
        public int currentHighScore = 0;
        public string highScoreID = string.Empty;
        public string achievementID = string.Empty;
        /// <summary>
        /// A negative value means no time is recorded, and WriteAllData replaces it with the first
        /// completion time.
        /// </summary>
        public float bestCompletionTime = -1;

        public JELevelComplete levelRequirments;

        /// <summary>
        /// Per-level configuration found through GlobalStatistics.levelList; the tag in tagName
        /// stores the completion flag, and its idx suffixes every stored key.
        /// </summary>
        [Serializable]
        public class JELevelRelationData
        {

            public string title;
            [Multiline]
            public string description;
            public string summary;
            public int nextLevelNbr;
            public GameObject nextLevelRenderer;
            public UnityEngine.Object levelScene;
            public string levelName;
            [Header("Level Tag")]
            public JETag.JETagSimple tagName;
            public int selectableHeroes = 1;
            public int starsCollectable = 3;
            public string gameServiceHighScoreID = string.Empty;
            public string iosHighScoreID = string.Empty;
            public string levelCompletedAchievementID = string.Empty;
            public string iosAchievementID = string.Empty;

            /// <summary>
            /// Copies the assigned scene object's name, or sets an empty string when no scene is
            /// assigned.
            /// </summary>
            public void SetLevelName()
            {
                if (levelScene == null)
                    levelName = string.Empty;
                else
                    levelName = levelScene.name;
            }
            /// <summary>
            /// Returns only gameServiceHighScoreID; iosHighScoreID is not consulted here.
            /// </summary>
            public string GetHighScoreID()
            {
                return gameServiceHighScoreID;
            }
            public string GetAchievementID()
            {
                return levelCompletedAchievementID;
            }
            public override string ToString()
            {
                return title;
            }
        }
        /// <summary>
        /// Cache for the data property, cleared by LoadData so the next access looks the level up
        /// again.
        /// </summary>
        [NonSerialized]
        private JELevelRelationData _data;

        /// <summary>
        /// name and nameTag must be assigned before LoadData, because the data lookup uses both.
        /// </summary>
        public JELevelData(string name, JETag.JETagSimple sendTag)
        {
            this.name = name;
            this.nameTag = sendTag;
            LoadData();
        }
        /// <summary>
        /// Completion is kept in the relation data's tag rather than in a field, so the getter is
        /// false whenever no relation data is found.
        /// </summary>
        public bool LevelCompleted
        {
            get
            {
                if (data == null)
                    return false;
                else
                    return data.tagName.IsSet;
            }
            set
            {
                // Setting true records currentPlayTime as completionTime and updates the infinite
                // count even when no relation data exists; setting false leaves completionTime
                // unchanged.
                if (value == true)
                {
                    completionTime = currentPlayTime;
                    LoadLevelInfiniteLocationGroup.UpdateInfiniteNumberOnComplete();
                }
                if (data == null)
                {
                    global::UnityEngine.Debug.LogError("No JELevelData TAG has been setup for this level. No level data can be saved!");
                }
                else
                {
                    data.tagName.Set(value);
                }
            }
        }
        /// <summary>
        /// True only when the tag was unset at LoadData and is set now, for example after the
        /// LevelCompleted setter stores true during this run.
        /// </summary>
        public bool FirstTimeCompleted
        {
            get
            {
                if (!loadedCompleted && LevelCompleted == true)
                    return true;
                else
                    return false;
            }
        }

        public void OnUnlockAchievement(bool result)
        {
            Debug.Log("JELevelData: OnUnlockAchievement " + result);
        }

        public int starsAchieved
        {
            get { return _starsAchieved; }
            set { 
                _starsAchieved = value;
            }
        }

        public int Retries
        {
            get
            {
                if (data != null)
                    return JEDataAccess.GetInt("lvlretries" + data.tagName.idx, 0);
                else
                    return 0;
            }
            set
            {
                if (data == null)
                    return;
                JEDataAccess.SetInt("lvlretries" + data.tagName.idx, value);
            }
        }

        /// <summary>
        /// Sets the current and loaded stars to the same value, so a later SaveAllValues sees a
        /// difference of 0 and neither raises first-time flags nor adds to Stjarnor. The parameters
        /// shadow the fields, so the bestHighScore and bestCompletionTime fields keep their values
        /// and only storage changes.
        /// </summary>
        public void WriteData(int starsAchieved, int bestHighScore, bool levelComplete, int bestCompletionTime)
        {
            this.starsAchieved = _loadedStars = starsAchieved;
            SavedStarsAchieved = starsAchieved;

            SavedBestHighScore = bestHighScore;
            // Like the LevelCompleted setter, nothing is written when the level has no relation data.
            if (data != null)
                data.tagName.Set(levelComplete);
            SavedBestCompletionTime = bestCompletionTime;
        }

        /// <summary>
        /// A null lookup result is not cached, so each access retries GlobalStatistics.levelList
        /// until an entry is found.
        /// </summary>
        private JELevelRelationData data
        {
            get
            {
                if (_data == null)
                    _data = GlobalStatistics.levelList.GetCurrentLevel(name, nameTag);
                return _data;
            }
        }

        

        public void LoadData()
        {
            _data = null;

            this._loadedStars = SavedStarsAchieved;
            starsAchieved = _loadedStars;
            bestHighScore = SavedBestHighScore;
            // When no relation data is found, loadedCompleted keeps its previous value.
            if (data != null)
                this.loadedCompleted = data.tagName.IsSet;
            bestCompletionTime = SavedBestCompletionTime;
            currentHighScore = 0;
            currentPlayTime = 0;
            xpCollected = 0;
            levelUp = false;
        }

        public void OnScorePosted(bool result)
        {
        }

        /// <summary>
        /// Reports bestHighScore at most once per level name; the stored "levelPosted" flag, keyed
        /// by name rather than by tag idx, blocks repeat reports.
        /// </summary>
        public void PublishBestHighScoreAndAchivment()
        {
            // first post highscores and achievements
            if (JEDataAccess.GetBool("levelPosted" + name, false) == false)
            {
                try
                {
                    if (highScoreID != string.Empty && Social.localUser.authenticated)
                        Social.ReportScore(this.bestHighScore, this.highScoreID, this.OnScorePosted);
                    if (achievementID != string.Empty && Social.localUser.authenticated)
                        Social.ReportProgress(this.achievementID, 100.0f, this.OnUnlockAchievement);
                    // The flag is set once the report calls are made, without waiting for their
                    // callbacks; while not authenticated it stays unset so a later call reports.
                    if (Social.localUser.authenticated)
                        JEDataAccess.SetBool("levelPosted" + name, true);
                }
                catch (Exception)
                {

                }
            }

        }

        /// <summary>
        /// Reports currentHighScore rather than the best score. When the user is not authenticated,
        /// or when reporting throws, it clears the "levelPosted" flag so
        /// PublishBestHighScoreAndAchivment tries again later.
        /// </summary>
        public void WriteAllData(bool bestTimeIsShortest)
        {
            // first post highscores and achievements
            try
            {
                if (highScoreID != string.Empty && Social.localUser.authenticated)
                    Social.ReportScore(currentHighScore, this.highScoreID, this.OnScorePosted);
                if (achievementID != string.Empty && Social.localUser.authenticated)
                    Social.ReportProgress(achievementID, 100.0f, this.OnUnlockAchievement);
                if (!Social.localUser.authenticated)
                    JEDataAccess.SetBool("levelPosted" + name, false);
            }
            catch (Exception)
            {
                JEDataAccess.SetBool("levelPosted" + name, false);
            }

            //////////////////////////////////////////////////////
            // then save all values that are not saved any other way
            if (currentHighScore > bestHighScore)
                bestHighScore = currentHighScore;

            // depending on the level conditions we want the shortest time to clear the level or the longest time to clear the level
            if (bestTimeIsShortest)
            {
                // Example with bestTimeIsShortest: the best time is -1 and completionTime is 42.5,
                // so the best becomes 42.5; a later run of 30 then replaces it, while a run of 50
                // does not.
                if (completionTime < bestCompletionTime || bestCompletionTime < 0)
                    bestCompletionTime = completionTime;
            }
            else
            {
                if (completionTime > bestCompletionTime || bestCompletionTime < 0)
                    bestCompletionTime = completionTime;
            }
            // Fractional seconds are truncated, so 42.9 adds 42.
            GlobalStatistics.AllGameTime += (int)completionTime;

            // Passing true lets any stars gained in this run be added to
            // GlobalStatistics.Stjarnor.
            SaveAllValues(true);

        }

        public int SavedBestHighScore
        {
            get
            {
                if (data != null)
                    return JEDataAccess.GetInt("bestHighScore" + data.tagName.idx, 0);
                else
                    return 0;
            }
            set
            {
                if (data == null)
                    return;
                JEDataAccess.SetInt("bestHighScore" + data.tagName.idx, value);
            }
        }
        public int SavedStarsAchieved
        {
            get
            {
                if (data != null)
                    return JEDataAccess.GetInt("starsAchieved" + data.tagName.idx, 0);
                else
                    return 0;
            }
            set
            {
                if (data == null)
                    return;
                JEDataAccess.SetInt("starsAchieved" + data.tagName.idx, value);
            }
        }

        /// <summary>
        /// The time is stored as an int, so the fraction of bestCompletionTime is lost once it has
        /// been saved and read back.
        /// </summary>
        public int SavedBestCompletionTime
        {
            get
            {
                // -1 marks that no time has been recorded yet.
                if (data != null)
                    return JEDataAccess.GetInt("bestCompletionTime" + data.tagName.idx, -1);
                else
                    return -1;
            }
            set
            {
                if (data == null)
                    return;
                JEDataAccess.SetInt("bestCompletionTime" + data.tagName.idx, value);
            }
        }


        /// <summary>
        /// Stars are written only when they increase, so a worse run never lowers the stored count.
        /// Example: with 1 star loaded and 3 achieved, diff is 2, FirstTimeTwoStars and
        /// FirstTimeThreeStars are set, FirstTimeOneStar is not, and Stjarnor grows by 2 when
        /// updateStars is true.
        /// </summary>
        public void SaveAllValues(bool updateStars = false)
        {
            int diff = starsAchieved - _loadedStars;
            if (diff > 0)
            {
                if (_loadedStars == 0)
                    FirstTimeOneStar = true;
                if (starsAchieved >= 2 && _loadedStars <= 1)
                    FirstTimeTwoStars = true;
                if (starsAchieved >= 3 && _loadedStars <= 2)
                    FirstTimeThreeStars = true;
                SavedStarsAchieved = starsAchieved;
                if (updateStars)
                    GlobalStatistics.Stjarnor += diff;
            }

            // The best score and best time are written on every call, whether or not the stars
            // changed.
            SavedBestHighScore = bestHighScore;
            SavedBestCompletionTime = (int)bestCompletionTime;
        }
    }
}
