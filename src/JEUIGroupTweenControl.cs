using UnityEngine;

public class JEUIGroupTweenControl : MonoBehaviour
{
    public UITweener[] fadeTweens;
    public float tweenFactor = 0f;
    private bool forward = true;
    public bool useAllChildTweens = true;
    private bool timeAdded;

    /// <summary>
    /// Each tween is reset, disabled and held at tweenFactor so this group alone drives them; the
    /// object then hides until AddTime runs, unless AddTime already ran.
    /// </summary>
    void Start()
    {
        if (useAllChildTweens)
        {
            fadeTweens = this.gameObject.GetComponentsInChildren<UITweener>(true);
        }

        for (int i = 0; i < fadeTweens.Length; i++)
        {
            fadeTweens[i].Reset();
            fadeTweens[i].enabled = false;
            fadeTweens[i].Sample(tweenFactor, false);
            fadeTweens[i].tweenFactor = tweenFactor;
        }
        if (!timeAdded)
            gameObject.SetActive(false);
    }

    void Update()
    {
        UpdateTweens();
    }

    /// <summary>
    /// A time of zero or less sets the direction to backward. The stored factor is clamped to the 0
    /// to 1 range but never passed on to the tweens.
    /// </summary>
    public void AddTime(float time)
    {
        timeAdded = true;
        this.gameObject.SetActive(true);
        forward = time > 0;
        tweenFactor = Mathf.Max(0f, Mathf.Min(1, tweenFactor + time));
    }

    /// <summary>
    /// Only TweenAlpha entries take the new end value; other tweens are left unchanged.
    /// </summary>
    public void SetAlphaTo(float to)
    {

        for (int i = 0; i < fadeTweens.Length; i++)
        {
            var alphaTween = fadeTweens[i] as TweenAlpha;
            if (alphaTween != null)
            {
                alphaTween.to = to;
            }
        }
    }

    /// <summary>
    /// Update calls this once per frame; each call moves every tween by one unscaled-by-factor
    /// delta step.
    /// </summary>
    public void UpdateTweens()
    {
        for (int i = 0; i < fadeTweens.Length; i++)
        {
            float factorInUse = fadeTweens[i].tweenFactor;
            if (forward)
            {
                factorInUse += fadeTweens[i].amountPerDelta * Time.deltaTime;
                factorInUse = Mathf.Min(1, factorInUse);
            }
            else
            {
                factorInUse -= fadeTweens[i].amountPerDelta * Time.deltaTime;
                factorInUse = Mathf.Max(0, factorInUse);
            }
            fadeTweens[i].Sample(factorInUse, false);
            fadeTweens[i].tweenFactor = factorInUse;
        }
    }
}
