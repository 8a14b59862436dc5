/*
 * Cross-fades from the shared static track1 to this object's track2 by evaluating one curve per
 * track over elapsed unscaled time, so the fade also runs while the game is paused. When both
 * curves have run their course, the object deactivates itself, stops the old clip and makes track2
 * the new shared track1.
 */
using Assets.Scripts;
using Assets.Scripts.System.Security;

using UnityEngine;

public class JESoundClipFade:MonoBehaviour
{
    public JESoundClip track2;
    public static JESoundClip track1;
    public static JESoundClipFade track1Fade;

    /// <summary>
    /// With the default keys, track1 gets 1 at time 0, 0.5 at 0.5 and 0 at 1.
    /// </summary>
    public AnimationCurve track1Curve =
        new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0.5f), new Keyframe(1, 0));

    public AnimationCurve track2Curve =
        new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.5f), new Keyframe(1, 1));

    [ShowOnly]
    public float time;
    private float curve1TotalTime;
    private float curve2TotalTime;

    // Use this for initialization
    void Start()
    {
        
    }

    void OnEnable()
    {
        time = 0;
        curve1TotalTime = track1Curve.AnimationCurveTotalTime();
        curve2TotalTime = track2Curve.AnimationCurveTotalTime();
        track2.PlayClip();
        if (track1 != null)
            track1.UpdateClip(track1Curve.Evaluate(time));
        track2.UpdateClip(track2Curve.Evaluate(time));
    }


	
	// Update is called once per frame
	void Update () {
        
        // Both curves must have finished; the update below still runs once more on this frame.
        if (curve2TotalTime < time && curve1TotalTime < time)
        {
            gameObject.SetActive(false);

            //hide or stop clip
            if (track1 != null && track1 != track2)
                track1.StopClip();

            track1 = track2;
            track1Fade = this;
        }

        if (track1 != null)
            track1.UpdateClip(track1Curve.Evaluate(time));
        track2.UpdateClip(track2Curve.Evaluate(time));
        
        time += Time.unscaledDeltaTime;
	}
}
