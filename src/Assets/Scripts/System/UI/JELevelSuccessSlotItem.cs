using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// The item slots of the level's success screen.
    /// </summary>
    public static class JELevelSuccessSlotItem
    {
        public static List<MonoBehaviour> slots = new List<MonoBehaviour>();
    }
}
