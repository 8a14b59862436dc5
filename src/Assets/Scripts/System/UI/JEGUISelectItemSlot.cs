using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// The item slots of the level's selection screen.
    /// </summary>
    public static class JEGUISelectItemSlot
    {
        public static List<MonoBehaviour> guiSelectItems = new List<MonoBehaviour>();
    }
}
