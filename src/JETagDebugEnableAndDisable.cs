/*
 * On enable, turns each tag in disableTags off and unequips its hero item, then turns each tag in
 * enableTags on and equips its item, fires onActivation and disables itself. Disabling runs first,
 * so a tag that is in both lists ends up enabled and equipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class JETagDebugEnableAndDisable : MonoBehaviour
{
    public List<JETag> enableTags;
    public GameObject disableParent;
    public List<JETag> disableTags;
    public OnTriggerInteraction onActivation;

    void OnEnable()
    {
        if (disableParent != null)
        {
            // Children of disableParent replace the inspector list rather than add to it.
            disableTags.Clear();
            disableTags.AddRange(disableParent.GetComponentsInChildren<JETag>());
        }

        foreach (JETag tag in disableTags)
        {
            if (tag == null)
            {
                continue;
            }
            tag.simple.Set(false);
            JEHeroItem item = JETDHeroManagerLogic.GetItem(tag.simple);
            if (item != null)
            {
                item.IsEquipped = false;
            }
            else
            {
                // Only this loop logs a missing item.
                Debug.LogError("Tag not found in hero items", tag.gameObject);
            }

        }
        

        foreach (JETag tag in enableTags)
        {
            if (tag == null)
            {
                continue;
            }
            tag.simple.Set(true);
            JEHeroItem item = JETDHeroManagerLogic.GetItem(tag.simple);
            if (item != null)
            {
                item.IsEquipped = true;
            }

        }

        onActivation.Trigger();

        // The work happens again only when the component is re-enabled.
        this.enabled = false;
    }
    void Update()
    {

    }
}
