/*
 * Fires a named system trigger through JESystemTriggerReceiver, either on a linked button's full
 * click or, with no button linked, as soon as the component is enabled; persistant is passed along
 * with it.
 */
using UnityEngine;

public class JESystemTrigger : MonoBehaviour {
    public enum Triggers {
        HideObjectives,
        ShowObjectives,
        HeroSelected,
        HeroDeselected,
        OpenResearch,
        ResetAllCalculationObjects,
        HeroMenuBack,
        DoneButtonPressed,
        FlagTutorial,
        FirstStartScreen,
        DefenderHutSelected,
        DefenderHutDeselected,
        ArrowRainSelected,
        ArrowRainDeselected,
        DefenderFlagSelected,
        DefenderFlagDeselected,
        ShowChatDialog,
        HideGamebar,
        ShowGamebar,
        HideGameCamera,
        ShowGameCamera,
        HideTurrets,
        ShowTurrets,
        HideSkills,
        ShowSkills,
    }
    public Triggers trigger;
    public ButtonClicked triggerOnClick;
    public bool persistant = false;
    /// <summary>
    /// Subscribes in Awake, which runs before OnEnable; every later full click fires again.
    /// </summary>
    void Awake() {
        if(triggerOnClick != null)
            triggerOnClick.OnFullButtonClick += NotificationStatus;
    }

    void NotificationStatus(ButtonClicked sender, bool Clicked) {
        JESystemTriggerReceiver.Trigger(trigger, persistant);
    }

    void OnEnable() {
        if(triggerOnClick == null)
            JESystemTriggerReceiver.Trigger(trigger, persistant);
        // Turns itself off after one pass, so a later re-enable repeats the immediate trigger.
        this.enabled = false;
    }
}
