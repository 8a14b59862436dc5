/*
 * On enable, sets the group's activeSwitch and then disables itself, so the switch happens again
 * each time the component is re-enabled.
 */
using UnityEngine;

public class JEDamageGroupSwitch : MonoBehaviour
{
    public JEDamageGroup groupToSwitchOn;
    [Tooltip("Setting this to none will switch the group back to it's original state")]
    public JEDamageGroup groupToSetAsActive;

    void OnEnable()
    {
        if (groupToSwitchOn != null)
        {
            groupToSwitchOn.activeSwitch = groupToSetAsActive;
        }
        this.enabled = false;
    }
}
