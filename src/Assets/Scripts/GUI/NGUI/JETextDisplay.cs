using UnityEngine;

namespace Assets.Scripts.GUI.NGUI
{
    /// <summary>
    /// Shows floating texts over its object, such as damage numbers, through its HUDText.
    /// </summary>
    public class JETextDisplay : MonoBehaviour
    {
        public HUDText hudText;
    }
}
