using Assets.Scripts.System.Security;
using UnityEngine;

/// <summary>
/// An item a hero can equip, named by its tag. It registers itself with JETDHeroManagerLogic;
/// whether it is equipped is saved under its tag.
/// </summary>
public class JEHeroItem : MonoBehaviour
{
    public JETag.JETagSimple tag = new JETag.JETagSimple();

    public bool IsEquipped
    {
        get { return JEDataAccess.GetBool("heroItemEquipped" + tag.idx, false); }
        set { JEDataAccess.SetBool("heroItemEquipped" + tag.idx, value); }
    }

    void Awake()
    {
        JETDHeroManagerLogic.items.Add(this);
    }

    void OnDestroy()
    {
        JETDHeroManagerLogic.items.Remove(this);
    }
}
