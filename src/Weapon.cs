using Assets.Scripts.Base;
using UnityEngine;

/// <summary>
/// A weapon's stats; the hit effects of the surfaces registered under it.
/// </summary>
public class Weapon : MonoBehaviour
{
    public JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();
}
