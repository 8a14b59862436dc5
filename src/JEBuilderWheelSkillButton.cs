using UnityEngine;

/// <summary>
/// A wheel button that fires a skill: it shows the skill's text and icon, and its recharge on the
/// duration slider.
/// </summary>
public class JEBuilderWheelSkillButton : JEBuilderWheelButton
{
    public UISlider durationSlider;
    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UISprite iconSprite;
    public OnTriggerInteraction onSkillActivated;
    public OnTriggerInteraction onSkillCompleted;
    public OnTriggerInteraction onSkillEffectActive;
    public OnTriggerInteraction onSkillRecharging;

    public void SetInfo(string title, string description, UISprite icon)
    {
        titleLabel.SafeSetText(title);
        descriptionLabel.SafeSetText(description);
        iconSprite.SafeSetSprite(icon);
    }

    public void SetRechargeSlider(float value)
    {
        if (durationSlider != null)
            durationSlider.value = value;
    }
}
