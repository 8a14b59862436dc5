using UnityEngine;

/// <summary>
/// A wheel button that fires a skill: it shows the skill's text and icon, and its recharge on the
/// duration slider.
/// </summary>
public class JEBuilderWheelSkillButton : JEBuilderWheelButton
{
    public JETDActivationSkillSelectionButton.SkillSelectionButtonSubType subType;
    public UISlider durationSlider;
    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UISprite iconSprite;
    public OnTriggerInteraction onSkillActivated;
    public OnTriggerInteraction onSkillCompleted;
    public OnTriggerInteraction onSkillEffectActive;
    public OnTriggerInteraction onSkillRecharging;

    public override int ButtonSubType()
    {
        return (int)subType;
    }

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
