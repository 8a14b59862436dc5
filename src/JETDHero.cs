/*
 * Holds one hero's data. Static stats come from the prefab, while purchase state, XP, skill
 * levels, spent skill points and the selected hero for each slot are stored through JEDataAccess
 * under keys built from fixed prefixes and the hero's enum value. XP is loaded lazily on first use
 * of Level or AddXp, and CheckXp turns the total into activeLevel by walking the prefab's level
 * thresholds. Skill points come from the level, two for each level above 1, and UpgradeSkill
 * spends them against each skill level's cost; a skill level of -1 means unlearned. Skill data is
 * looked up by position among the prefab controller's skill buttons.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Security;
using UnityEngine;

public class JETDHero : MonoBehaviour
{
    public enum Heroes
    {
        None,
        VidaTheArcher,
        HonawTheTaurenCheiftan,
        Mechanic,
        Scout,
        Sheriff
    }

    public enum Skills
    {
        Skill1,
        Skill2,
        Skill3,
        Skill4
    }

    public JETDHero.Heroes hero = JETDHero.Heroes.VidaTheArcher;

    [Header("Level Up Notification Tag")]
    public JETag.JETagSimple levelUpTag;

    public string heroMenuLevel;

    [NonSerialized]
    public JETag.JETagSimple foundTag;

    public JETDHeroPrefab prefab;

    public GameObject heroTombstone;

    /// <summary>
    /// Skill level key prefix, built from hero on the first SkillLevel call and reused afterwards.
    /// </summary>
    private string skillString;

    /// <summary>
    /// False until ReadXp has loaded currentXp from storage.
    /// </summary>
    private bool readXp;

    private int currentXp;

    public Action OnXPAdded;

    public Action OnLevelUp;

    /// <summary>
    /// Index into levels for the current level; Level reports this plus one.
    /// </summary>
    private int activeLevel;

    /// <summary>
    /// Highest level index already announced, so OnLevelUp fires once for each level reached.
    /// </summary>
    private int lastLevel;

    /// <summary>
    /// Key prefixes: combined with the hero's enum value and, for skills, the skill index to form
    /// storage keys; changing any of them means saved data is no longer found.
    /// </summary>
    private static readonly string identifier = "grheig";

    private static readonly string identifierBuy = "brueyg";

    private static readonly string identifierXp = "xbpb";

    private static readonly string identifierSkillLvl = "sakaialal";

    private static readonly string identifierSkillPoints = "pdodndtds";

    public List<JETDHeroPrefab.LevelStats> levels
    {
        get
        {
            return this.prefab.levelStats;
        }
    }

    public JETag.JETagSimple tagDescription
    {
        get
        {
            // Built on first access from the prefab unit's unitType and then cached; Calculate
            // runs only when the copied idx is -1.
            if (this.foundTag == null)
            {
                this.foundTag = new JETag.JETagSimple();
                this.foundTag.Copy(this.prefab.GetComponent<JETDUnit>().unitType);
                if (this.foundTag.idx == -1)
                {
                    this.foundTag.Calculate();
                }
            }
            return this.foundTag;
        }
    }

    public GameObject heroPrefab
    {
        get
        {
            return this.prefab.gameObject;
        }
    }

    public UISprite portrait
    {
        get
        {
            return this.prefab.portrait;
        }
    }

    public UISprite deathPortrait
    {
        get
        {
            UISprite result;
            if (this.prefab.deathPortrait == null)
            {
                result = this.portrait;
            }
            else
            {
                result = this.prefab.deathPortrait;
            }
            return result;
        }
    }

    public float xpDistance
    {
        get
        {
            return this.prefab.xpDistance;
        }
    }

    public string Title
    {
        get
        {
            return this.prefab.title.GetText();
        }
    }

    public string Description
    {
        get
        {
            return this.prefab.description.GetText();
        }
    }

    public int Cost
    {
        get
        {
            int result;
            if (JETDResearchManagerLogic.proVersionActive)
            {
                result = this.prefab.costProVersion;
            }
            else
            {
                result = this.prefab.cost;
            }
            return result;
        }
    }

    public int SkillPointsFree()
    {
        return this.TotalSkillPoints() - this.SkillPointsPlaced();
    }

    public int SkillPointsPlaced()
    {
        return JEDataAccess.GetInt(string.Concat(new object[]
        {
            JETDHero.identifier,
            (int)this.hero,
            JETDHero.identifierSkillPoints
        }), 0);
    }

    private void UseSkillPoints(int nbr)
    {
        // Adds to the stored spent count; a negative amount refunds, which ResetSkillPoints uses
        // with minus the whole count to bring it to 0.
        nbr += this.SkillPointsPlaced();
        JEDataAccess.SetInt(JETDHero.identifier + (int)this.hero + JETDHero.identifierSkillPoints, nbr);
    }

    public void ForceSkillLevel(JETDHero.Skills skill, int newLvl)
    {
        // Records every skill's level, wipes all points and levels, then rebuilds each skill up to
        // its old level, or to newLvl for the chosen skill.
        int[] previousLevels = new int[5];
        for (int i = 0; i < 5; i++)
        {
            try
            {
                previousLevels[i] = this.SkillLevel((JETDHero.Skills)i);
            }
            catch (Exception)
            {
            }
        }
        this.ResetSkillPoints();
        try
        {
            for (int j = 0; j < 5; j++)
            {
                JETDHero.Skills currentSkill = (JETDHero.Skills)j;
                int targetLevel = previousLevels[j];
                if (currentSkill == skill)
                {
                    targetLevel = newLvl;
                }
                // Levels start at -1, so reaching targetLevel takes targetLevel + 1 steps; for 2
                // the loop runs with k = -1, 0 and 1.
                for (int k = -1; k < targetLevel; k++)
                {
                    if (!this.IsMaxSkillLevel(currentSkill))
                    {
                        // Paid upgrades are used while free points last; past that the level is
                        // raised without spending points.
                        if (this.CanUpgradeSkill(currentSkill))
                        {
                            this.UpgradeSkill(currentSkill);
                        }
                        else
                        {
                            this.SetSkillLevel(currentSkill, this.SkillLevel(currentSkill) + 1);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public bool IsMaxSkillLevel(JETDHero.Skills skill)
    {
        // Valid levels run from 0 to MaxSkillLevels - 1; with 3 level entries, level 2 is the
        // maximum.
        return this.SkillLevel(skill) + 1 >= this.MaxSkillLevels(skill);
    }

    public bool CanUpgradeSkill(JETDHero.Skills skill)
    {
        return !this.IsMaxSkillLevel(skill) && this.NextSkillLevelData(skill).cost <= this.SkillPointsFree();
    }

    public void UpgradeSkill(JETDHero.Skills skill)
    {
        if (!this.CanUpgradeSkill(skill))
        {
            return;
        }
        this.UseSkillPoints(this.NextSkillLevelData(skill).cost);
        this.SetSkillLevel(skill, this.SkillLevel(skill) + 1);
    }

    public void ResetSkillPoints()
    {
        this.UseSkillPoints(-this.SkillPointsPlaced());
        for (int i = 0; i < 5; i++)
        {
            try
            {
                this.SetSkillLevel((JETDHero.Skills)i, -1);
            }
            catch (Exception)
            {
            }
        }
    }

    public int TotalSkillPoints()
    {
        // Level 1 gives 0 points and level 4 gives 6.
        return (this.Level - 1) * 2;
    }

    public float SkillLevelFactor(JETDHero.Skills skill, int additonal = 0)
    {
        float result;
        if (this.IsMaxSkillLevel(skill))
        {
            result = 1f;
        }
        else
        {
            // Example: level 0 of a skill with 4 entries gives (0 + 1) / 4 = 0.25; additonal
            // previews later levels, and at the maximum the factor is always 1.
            result = (float)(this.SkillLevel(skill) + additonal + 1) / this.MaxSkillLevels(skill);
        }
        return result;
    }

    public bool IsBought
    {
        get
        {
            return JEDataAccess.GetBool(JETDHero.identifier + (int)this.hero + JETDHero.identifierBuy, false);
        }
        set
        {
            JEDataAccess.SetBool(JETDHero.identifier + (int)this.hero + JETDHero.identifierBuy, value);
        }
    }

    public int SkillLevel(JETDHero.Skills skill)
    {
        if (this.skillString == null)
        {
            this.skillString = JETDHero.identifier + (int)this.hero + JETDHero.identifierSkillLvl;
        }
        // Returns -1 for a skill never stored, which reads as unlearned.
        return JEDataAccess.GetInt(this.skillString + (int)skill, -1);
    }

    public void SetSkillLevel(JETDHero.Skills skill, int level)
    {
        JEDataAccess.SetInt(JETDHero.identifier + (int)this.hero + JETDHero.identifierSkillLvl + (int)skill, level);
    }

    public int MaxSkillLevels(JETDHero.Skills skill)
    {
        return this.ReadSkill(skill).levels.Length;
    }

    public JETDUnitSkill.SkillLevel CurrentSkillLevelData(JETDHero.Skills skill, int addLevel = 0)
    {
        int level = this.SkillLevel(skill);
        level += addLevel;
        // Clamped to 0..MaxSkillLevels - 1, so an unlearned skill (-1) reads levels[0], and
        // NextSkillLevelData of an unlearned skill gives the cost of levels[0].
        level = Mathf.Max(Mathf.Min(level, this.MaxSkillLevels(skill) - 1), 0);
        return this.ReadSkill(skill).levels[level];
    }

    public JETDUnitSkill.SkillLevel NextSkillLevelData(JETDHero.Skills skill)
    {
        return this.CurrentSkillLevelData(skill, 1);
    }

    public int Health()
    {
        JETDUnitPlayerController controller = this.heroPrefab.GetComponent<JETDUnitPlayerController>();
        int result;
        try
        {
            // Any exception while reading the controller, unit or health yields 0.
            result = (int)controller.unitToControl.GetHealth().MaxHealth;
        }
        catch (Exception)
        {
            result = 0;
        }
        return result;
    }

    public static JETDUnitAttack GetDefaultDamageSystem(GameObject heroPrefab)
    {
        return heroPrefab.GetComponent<JETDUnitPlayerController>().unitToControl.attackSystem;
    }

    public static JETDUnit GetTDUnit(GameObject heroPrefab)
    {
        return heroPrefab.GetComponent<JETDUnitPlayerController>().unitToControl;
    }

    public JETDUnit GetTDUnit()
    {
        return JETDHero.GetTDUnit(this.heroPrefab);
    }

    public static JETDUnitSkill GetSkillFromObject(JETDHero.Skills skill, GameObject heroPrefab)
    {
        JETDUnitPlayerController controller = heroPrefab.GetComponent<JETDUnitPlayerController>();
        int index = 0;
        // Only JETDActivationSkillSelectionButton entries are counted, so Skill2 is the second
        // skill button in buttonsCombined, whatever other buttons sit between.
        foreach (JETDCommonSelectionButton button in controller.buttonsCombined)
        {
            JETDActivationSkillSelectionButton skillButton = button as JETDActivationSkillSelectionButton;
            if (!(skillButton == null))
            {
                if (index == (int)skill)
                {
                    return skillButton.skillObject;
                }
                index++;
            }
        }
        return null;
    }

    public JETDUnitSkill ReadSkill(JETDHero.Skills skill)
    {
        return JETDHero.GetSkillFromObject(skill, this.heroPrefab);
    }

    public void AddXp(int xp, bool doLevelup = true)
    {
        if (!this.readXp)
        {
            this.ReadXp();
        }
        // OnXPAdded fires before the total changes and only for positive amounts; the stored value
        // is clamped at 0 while the in-memory total is not.
        if (xp > 0 && this.OnXPAdded != null)
        {
            this.OnXPAdded();
        }
        this.currentXp += xp;
        // The XP key puts the XP prefix before the hero value, unlike the other per-hero keys.
        JEDataAccess.SetInt(JETDHero.identifier + JETDHero.identifierXp + (int)this.hero, Mathf.Max(this.currentXp, 0));
        this.CheckXp(doLevelup);
    }

    public void ReadXp()
    {
        this.currentXp = JEDataAccess.GetInt(JETDHero.identifier + JETDHero.identifierXp + (int)this.hero, 0);
        this.readXp = true;
        // Recomputes the level without announcing level ups, though lastLevel still advances so
        // those levels are not announced later.
        this.CheckXp(false);
    }

    public int Level
    {
        get
        {
            if (!this.readXp)
            {
                this.ReadXp();
            }
            return this.activeLevel + 1;
        }
    }

    public float XPSliderValue
    {
        get
        {
            float result;
            // At or past the last level the bar is shown full.
            if (this.Level >= this.levels.Count)
            {
                result = 1f;
            }
            else
            {
                float xp = this.currentXp;
                float previousXp = 0f;
                if (this.activeLevel > 0)
                {
                    previousXp = this.levels[this.activeLevel - 1].xpAmountToChange;
                }
                // Example: thresholds 100 and 250 with 120 XP at activeLevel 1 give (120 - 100) /
                // (250 - 100), about 0.13.
                result = (xp - previousXp) / (this.levels[this.activeLevel].xpAmountToChange - previousXp);
            }
            return result;
        }
    }

    public void CheckXp(bool doLevelUp = true)
    {
        // Stops at the first threshold above the current XP, or on the last index: with thresholds
        // 100, 250 and 500, 120 XP gives activeLevel 1 (Level 2) and 600 XP gives 2.
        for (int i = 0; i < this.levels.Count; i++)
        {
            this.activeLevel = i;
            if (this.lastLevel < this.activeLevel)
            {
                // Each newly reached index fires OnLevelUp and sets the notification tag, once per
                // level even when a single call passes several.
                if (doLevelUp)
                {
                    if (this.OnLevelUp != null)
                    {
                        this.OnLevelUp();
                    }
                    this.levelUpTag.SetNotification(true);
                }
                this.lastLevel = i;
            }
            if (this.levels[i].xpAmountToChange > this.currentXp)
            {
                break;
            }
        }
    }

    public static JETDHero.Heroes ReadSelectedHero(bool useOverride = true, int nbr = 0)
    {
        JETDHero.Heroes result;
        // The override of the slot's own manager wins.
        if (useOverride && JETDHeroManagerLogic.OverrideHero(nbr) != JETDHero.Heroes.None)
        {
            result = JETDHeroManagerLogic.OverrideHero(nbr);
        }
        else
        {
            try
            {
                if (nbr == 0)
                {
                    // Slot 0 defaults to VidaTheArcher and other slots default to None.
                    result = (JETDHero.Heroes)JEDataAccess.GetInt(JETDHero.identifier, (int)JETDHero.Heroes.VidaTheArcher);
                }
                else
                {
                    result = (JETDHero.Heroes)JEDataAccess.GetInt(JETDHero.identifier + nbr, (int)JETDHero.Heroes.None);
                }
            }
            catch (Exception)
            {
                // A failed read falls back to VidaTheArcher for every slot.
                result = JETDHero.Heroes.VidaTheArcher;
            }
        }
        return result;
    }

    public static void SetSelectedHero(int nbr, JETDHero.Heroes hero)
    {
        // Slot 0 uses the bare prefix as its key, while other slots append the slot number.
        if (nbr == 0)
        {
            JEDataAccess.SetInt(JETDHero.identifier, (int)hero);
        }
        else
        {
            JEDataAccess.SetInt(JETDHero.identifier + nbr, (int)hero);
        }
    }

    public void SetSelectedHero(int nbr = 0)
    {
        JETDHero.SetSelectedHero(nbr, this.hero);
        // Reloads this hero's XP so Level and the slider reflect stored data, whichever slot was
        // set.
        this.ReadXp();
    }
}
