/*
 * Once JEBuilderMenu.Active exists, empties every build slot, gives slots the buildingTags entries
 * in order (null past the end) and re-places them, then disables itself so this happens a single
 * time.
 */
using UnityEngine;
using System.Collections.Generic;

public class JEBuilderOverrideSelectedBuildings : MonoBehaviour
{
    public List<JETag> buildingTags = new List<JETag>();

    void Update()
    {
        if(JEBuilderMenu.Active != null)
        {
            int x = 0;
            foreach(var buildSlot in JEBuilderMenu.Active.buildObjectContainers)
            {
                buildSlot.ForceEmpty();
            }
            // All slots are emptied before any is refilled, so RedoPlace never runs while another
            // slot still holds its old item.
            foreach(var buildSlot in JEBuilderMenu.Active.buildObjectContainers)
            {
                if(buildingTags.Count > x)
                {
                    buildSlot.overrideItem = buildingTags[x];
                }
                else
                {
                    buildSlot.overrideItem = null;
                }
                buildSlot.RedoPlace();
                ++x;
            }

            enabled = false;
        }
    }
}
