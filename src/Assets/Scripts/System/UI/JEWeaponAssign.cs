using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// The weapon assigners of the level's menu.
    /// </summary>
    public static class JEWeaponAssign
    {
        public static List<MonoBehaviour> weaponAssigners = new List<MonoBehaviour>();
    }
}
