using Assets.Scripts.Base;
using UnityEngine;

/// <summary>
/// The sniper's bullets in flight; the hit effects of the surfaces registered under it.
/// </summary>
public class SniperTravelBullet : MonoBehaviour
{
    public JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();
}
