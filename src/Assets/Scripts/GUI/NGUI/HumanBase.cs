using UnityEngine;

namespace Assets.Scripts.GUI.NGUI
{
    /// <summary>
    /// Marks a human whose health bar also shows stamina.
    /// </summary>
    public class HumanBase : MonoBehaviour
    {
    }
}
