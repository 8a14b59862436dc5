using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// The weapon sets of the level's menu.
    /// </summary>
    public static class JEWeaponSet
    {
        public static List<MonoBehaviour> sets = new List<MonoBehaviour>();
    }
}
