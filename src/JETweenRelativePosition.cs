/*
 * NGUI tweener that sets localPosition by linear interpolation from rFrom to rTo. Begin adds and
 * returns a standard TweenPosition rather than this type.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Tween/Position")]
public class JETweenRelativePosition : UITweener
{
    public Vector3 instantiatePosition;

    public Vector3 rFrom;
    public Vector3 rTo;
    Transform mTrans;

    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null)
                mTrans = transform;
            return mTrans;
        }
    }

    public Vector3 position
    {
        get { return cachedTransform.localPosition; }
        set { cachedTransform.localPosition = value; }
    }

    /// <summary>
    /// Tween's update function.
    /// </summary>

    override protected void OnUpdate(float factor, bool isFinished)
    {
        // Factor 0 gives rFrom and 1 gives rTo; 0.25 with rFrom (0,0,0) and rTo (4,0,0) yields
        // (1,0,0).
        cachedTransform.localPosition = rFrom * (1f - factor) + rTo * factor;
    }

    static public TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
        comp.from = comp.position;
        comp.to = pos;

        // A duration of zero or less jumps straight to the end value and stops the tween.
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
