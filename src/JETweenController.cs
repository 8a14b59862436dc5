/*
 * Moves NGUI tweens and object tweens toward fully shown or fully hidden every frame. The
 * direction comes from whether a flag GameObject is active in the hierarchy, or from controlMode
 * when no flag is set. With tracking on, a JETweenControllerFlagTrack on the flag re-enables this
 * component whenever the flag toggles, and UpdateTweens disables it again once all tweens rest at
 * the end the direction points to. onZero, onOne and onTweening report which state a frame ended
 * in.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class JETweenController : MonoBehaviour
{
    public enum FadeController
    {
        flag,
        fadeIn,
        FadeOut
    }

    public bool disableFlagTracking = false;
    private JETweenControllerFlagTrack track;

    private bool forward
    {
        get
        {
            // A flag overrides controlMode; without one, only fadeIn counts as forward, so both
            // flag and FadeOut mean backward.
            if (flag != null)
                return flag.activeInHierarchy;
            if (controlMode == FadeController.fadeIn)
                return true;
            return false;
        }
    }

    public bool runAtStartup;

    [Header("Instant tween if factor is zero or less")]
    public float factor = 1f;
    /// <summary>
    /// Speed multiplier for the backward direction; zero or less snaps fade tweens straight to 0.
    /// </summary>
    public float factorOut = 1f;

    public float GetDeltaTime
    {
        get
        {
            if (ignoreTimeScale)
                return Time.unscaledDeltaTime;
            return Time.deltaTime;
        }
    }
    public bool ignoreTimeScale;
    public bool fadeOutOnDisable;
    public FadeController controlMode;
    public List<UITweener> fadeTweens = new List<UITweener>();
    public List<JEObjectTween> objectTweens = new List<JEObjectTween>();
    public GameObject flag;
    public OnTriggerInteraction onZero;
    public OnTriggerInteraction onOne;
    public OnTriggerInteraction onTweening;

    void OnEnable()
    {
        if(!disableFlagTracking)
            if (track == null && flag != null)
            {
                // The null check on track means the handler is attached only once, however often
                // the component is enabled.
                track = NGUITools.AddMissingComponent<JETweenControllerFlagTrack>(flag);
                track.onChange += TrackingChanged;
            }

        if (runAtStartup)
            UpdateTweens();
    }

    public void TrackingChanged(bool change)
    {
        // A flag change only re-enables the component; Update then reads the flag's new state
        // through forward.
        enabled = true;
    }

    void OnDestroy()
    {
        if (track != null)
            track.onChange -= TrackingChanged;
    }

    void OnDisable()
    {
        if (fadeOutOnDisable)
        {
            // FadeOut is forced for one pass and then restored; when a flag is set, forward still
            // follows the flag.
            var precontrol = controlMode;
            controlMode = FadeController.FadeOut;
            UpdateTweens();
            controlMode = precontrol;
        }
    }

    void Update()
    {
        UpdateTweens();
    }

    public void UpdateTweens()
    {
        // Both start true, and any tween still moving clears one of them. With no tweens, both
        // stay true and the forceGotoZero branch wins.
        var forceGotoZero = true;
        var forceGotoOne = true;

        for (int i = 0; i < fadeTweens.Count; i++)
        {
            if (fadeTweens[i] == null)
            {
                Debug.LogError("Tweencontroller has a broken setup. Empty fadetween", gameObject);
                continue;
            }
            var factorInUse = fadeTweens[i].tweenFactor;
            if (forward)
            {
                // With amountPerDelta 2, deltaTime 0.02 and factor 1, each frame adds 0.04, so 0.9
                // becomes 0.94 and forceGotoOne is cleared.
                factorInUse += fadeTweens[i].amountPerDelta * GetDeltaTime * factor;
                if (factor <= 0f)
                {
                    factorInUse = 1;
                }
                if (factorInUse < 1)
                {
                    forceGotoOne = false;
                }
                factorInUse = Mathf.Min(1, factorInUse);
                forceGotoZero = false;
            }
            else
            {
                forceGotoOne = false;
                factorInUse -= fadeTweens[i].amountPerDelta * GetDeltaTime * factorOut;
                if (factorOut <= 0f)
                {
                    factorInUse = 0;
                }
                if (factorInUse > 0)
                {
                    forceGotoZero = false;
                }
                factorInUse = Mathf.Max(0, factorInUse);
            }
            factorInUse = Mathf.Clamp01(factorInUse);
            fadeTweens[i].Sample(factorInUse, false);
            fadeTweens[i].tweenFactor = factorInUse;
        }
        for (int i = 0; i < objectTweens.Count; i++)
        {
            var factorInUse = objectTweens[i].Factor;
            objectTweens[i].fadeDirection = JEObjectTween.FadeDirection.FadeIn;
            if (forward)
            {
                factorInUse += objectTweens[i].amountPerDelta * GetDeltaTime * factor;
                if (factorInUse < 1)
                {
                    forceGotoOne = false;
                }
                factorInUse = Mathf.Min(1, factorInUse);
                forceGotoZero = false;
            }
            else
            {
                forceGotoOne = false;
                factorInUse -= objectTweens[i].amountPerDelta * GetDeltaTime * factorOut;
                if (factorInUse > 0)
                {
                    forceGotoZero = false;
                }
                factorInUse = Mathf.Max(0, factorInUse);
            }
            factorInUse = Mathf.Clamp01(factorInUse);
            objectTweens[i].Sample(factorInUse, true);
        }

        if (forceGotoZero)
        {
            onZero.Trigger();
            // Disabling stops Update until TrackingChanged runs; with tracking off, the component
            // keeps updating every frame.
            if (!disableFlagTracking)
                if (!forward)
                    enabled = false;

        }
        else if (forceGotoOne)
        {
            onOne.Trigger();
            if (!disableFlagTracking)
                if (forward)
                    enabled = false;
        }
        else
        {
            onTweening.Trigger();
        }
    }
}
