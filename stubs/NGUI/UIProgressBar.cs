// Stand-in for NGUI's UIProgressBar and UISlider: a value from 0 to 1, in numberOfSteps steps when
// that is above 1; nothing is drawn.
using UnityEngine;

public class UIProgressBar : UIWidget
{
    public int numberOfSteps;
    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (numberOfSteps > 1)
                v = Mathf.RoundToInt(v * (numberOfSteps - 1)) / (float)(numberOfSteps - 1);
            mValue = v;
        }
    }
}

public class UISlider : UIProgressBar
{
    public float sliderValue
    {
        get { return value; }
        set { this.value = value; }
    }

    /// <summary>The value the slider moves to; here it is there at once.</summary>
    public float animateValue
    {
        get { return value; }
        set { this.value = value; }
    }
}
