using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// The skill slots of the level's selection screen.
    /// </summary>
    public static class JEGUISelectSkillSlot
    {
        public static List<MonoBehaviour> guiSelectSkills = new List<MonoBehaviour>();
    }
}
