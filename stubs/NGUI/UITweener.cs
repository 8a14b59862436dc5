// Stand-in for NGUI's UITweener, TweenPosition and TweenAlpha: a tween moves its factor from 0 to 1
// over its duration and samples its value at that factor.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    float mFactor;

    public float amountPerDelta
    {
        get { return duration > 0f ? 1f / duration : 1000f; }
    }

    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// This stub has no delay, no Loop or PingPong style and no onFinished call, unlike NGUI's
    /// tweens.
    /// </summary>
    protected virtual void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        mFactor = Mathf.Clamp01(mFactor + amountPerDelta * delta);
        Sample(mFactor, mFactor >= 1f);
        if (mFactor >= 1f) enabled = false;
    }

    public void Sample(float factor, bool isFinished)
    {
        OnUpdate(Mathf.Clamp01(factor), isFinished);
    }

    public void ResetToBeginning()
    {
        mFactor = 0f;
        Sample(mFactor, false);
    }

    public void Reset()
    {
        ResetToBeginning();
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>() ?? go.AddComponent<T>();
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.enabled = true;
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 position
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        position = from * (1f - factor) + to * factor;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    /// <summary>The alpha sampled last.</summary>
    public float value { get; private set; } = 1f;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        // NGUI also sets the widget's alpha; this stub only stores the value.
        value = Mathf.Lerp(from, to, factor);
    }
}
