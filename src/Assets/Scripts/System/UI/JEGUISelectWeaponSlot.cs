using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// The weapon choices and weapon slots of the level's selection screen.
    /// </summary>
    public static class JEGUISelectWeaponSlot
    {
        public static List<MonoBehaviour> guiSelectWeapons = new List<MonoBehaviour>();
        public static List<MonoBehaviour> weaponSlots = new List<MonoBehaviour>();
    }
}
