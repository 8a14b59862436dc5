using UnityEngine;

/// <summary>
/// A weapon's base stats: damage, fire rate (shots a minute), reload, clip size, clip reload and
/// zoom levels.
/// </summary>
public class JESniperWeaponAttackInfo : MonoBehaviour
{
    [System.Serializable]
    public class Info
    {
        public float damage;
        public float fireRate;
        public float reload;
        public int clipSize;
        public float clipReload;
        public int zoom;
    }

    public Info info = new Info();
}
