using System;
using System.Collections.Generic;
using Assets.Scripts.System.Level;
using Assets.Scripts.System.Security;

/// <summary>
/// The player's totals and the level being played. The totals are kept in the saved data through
/// JEDataAccess; coins gained and spent are counted as AllaMynt changes.
/// </summary>
public static class GlobalStatistics
{
    public class JESkill
    {
        public enum Skills
        {
            None,
            SlowMotion,
            Airstrike,
            Medkit,
        }
    }

    /// <summary>An item the player takes into a level, such as special ammo; itemsOnLevel are left.</summary>
    [Serializable]
    public class JEItem
    {
        public enum UsageForm
        {
            Consume,
            Ammo,
        }

        public UsageForm usage;
        public int itemsOnLevel;
        public UnityEngine.GameObject throwItem;

        public void UseItem(int amount)
        {
            itemsOnLevel = Math.Max(0, itemsOnLevel - amount);
        }
    }

    public class JEWeapon
    {
        public enum Weapons
        {
            Rifle,
            Handgun,
            Shotgun,
        }
    }

    /// <summary>One death: what died and the damage that killed it.</summary>
    public class DeathDescriptor
    {
        public Globals.TargetType targetType;
        public Globals.TargetExactType exactType;
        public Globals.DamageType damageType;
    }

    /// <summary>
    /// The deaths of the level being played; a level load clears them. Each death also raises
    /// its saved lifetime count, keyed damage type + exact type + target type.
    /// </summary>
    public static class DeathDescGroup
    {
        internal static readonly List<DeathDescriptor> deaths = new List<DeathDescriptor>();

        public static void AddDescriptor(Globals.TargetType targetType, Globals.TargetExactType exactType, Globals.DamageType damageType)
        {
            deaths.Add(new DeathDescriptor { targetType = targetType, exactType = exactType, damageType = damageType });
            string key = damageType.ToString() + exactType.ToString() + targetType.ToString();
            JEDataAccess.SetInt(key, JEDataAccess.GetInt(key, 0) + 1);
        }

        /// <summary>The deaths that match; with noneMatchesAll, a None argument matches any value.</summary>
        public static List<DeathDescriptor> LookUpDescriptors(Globals.TargetType targetType, Globals.TargetExactType exactType, Globals.DamageType deathType, bool noneMatchesAll)
        {
            return deaths.FindAll(d =>
                (d.targetType == targetType || noneMatchesAll && targetType == Globals.TargetType.None) &&
                (d.exactType == exactType || noneMatchesAll && exactType == Globals.TargetExactType.None) &&
                (d.damageType == deathType || noneMatchesAll && deathType == Globals.DamageType.None));
        }
    }

    public static JELevelList levelList;
    public static JELevelData CurrentLevel;
    public static JETag.JETagSimple CurrentLevelTagName;
    public static JETag.JETagSimple InfiniteLevelTagName;
    public static Action OnXpRecievedEvent;
    public static Dictionary<JESkill.Skills, JEGUISkillBinder> guiBinderSkills = new Dictionary<JESkill.Skills, JEGUISkillBinder>();
    public static Dictionary<JEWeapon.Weapons, SniperWeapon> guiBinderWeapons = new Dictionary<JEWeapon.Weapons, SniperWeapon>();

    static int Get(string key)
    {
        return JEDataAccess.GetInt(key, 0);
    }

    static void Set(string key, int value)
    {
        JEDataAccess.SetInt(key, value);
    }

    /// <summary>
    /// Reads the current level's record again from the saved data; the totals are read as they are
    /// asked for. Without a level list (a cloud load drops it) the record waits for the next level load.
    /// </summary>
    public static void ReadLevelFile()
    {
        if (CurrentLevel != null && levelList != null)
            CurrentLevel.LoadData();
    }

    /// <summary>
    /// Starts the record of a level and its deaths, with the leaderboard and achievement of its
    /// entry in the level list; an additive load keeps the level in play.
    /// </summary>
    public static void OnLevelLoad(string levelName, bool additive)
    {
        if (additive && CurrentLevel != null)
            return;
        DeathDescGroup.deaths.Clear();
        CurrentLevel = new JELevelData(levelName, CurrentLevelTagName);
        JELevelData.JELevelRelationData data = levelList != null ? levelList.GetCurrentLevel(levelName, CurrentLevelTagName) : null;
        if (data != null)
        {
            CurrentLevel.highScoreID = data.GetHighScoreID();
            CurrentLevel.achievementID = data.GetAchievementID();
        }
    }

    public static int AllaMynt
    {
        get { return Get("AllaMynt"); }
        set
        {
            int change = value - Get("AllaMynt");
            if (change > 0)
                AllCollectedCoins += change;
            else
                AllSpentCoins -= change;
            Set("AllaMynt", value);
        }
    }

    public static int AllaRubiner { get { return Get("AllaRubiner"); } set { Set("AllaRubiner", value); } }
    public static int Stjarnor { get { return Get("Stjarnor"); } set { Set("Stjarnor", value); } }
    public static int TotalAssignedStars { get { return Get("TotalAssignedStars"); } set { Set("TotalAssignedStars", value); } }
    public static int AllCollectedCoins { get { return Get("AllCollectedCoins"); } set { Set("AllCollectedCoins", value); } }
    public static int AllSpentCoins { get { return Get("AllSpentCoins"); } set { Set("AllSpentCoins", value); } }
    public static int AllGameTime { get { return Get("AllGameTime"); } set { Set("AllGameTime", value); } }
    public static int AllSniperShotsFired { get { return Get("AllSniperShotsFired"); } set { Set("AllSniperShotsFired", value); } }
    public static int AllSniperShotHits { get { return Get("AllSniperShotHits"); } set { Set("AllSniperShotHits", value); } }
    public static int TotalHits { get { return Get("TotalHits"); } set { Set("TotalHits", value); } }
    public static int Reloads { get { return Get("Reloads"); } set { Set("Reloads", value); } }

    /// <summary>The saved game time and the current run.</summary>
    public static float TotalPlayTime
    {
        get { return AllGameTime + (CurrentLevel != null ? CurrentLevel.currentPlayTime : 0f); }
    }

    public static void FireBullet()
    {
        AllSniperShotsFired++;
    }
}
