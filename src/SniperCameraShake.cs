/*
 * Shakes this transform by random offsets around a saved pose, with the shake strength summed from
 * one-off, timed and repeating requests. The static Shake forwards to whichever instance last ran
 * Start. DoShake with a time of zero adds straight to ShakeIntensity. A positive time queues a
 * SimpleShake that feeds its strength in evenly over that time. ContinousShakeInstance entries add
 * a burst once per cycle. Update applies the offset while intensity is above zero, decays it, and
 * restores the saved pose once it runs out.
 */
using UnityEngine;
using System.Collections.Generic;

public class SniperCameraShake : MonoBehaviour
{
    public class ContinousShakeInstance
    {
        public float deltaTime;

        public float cCurrentTime;
        public float distanceShakeCycle;
        public float shakeStrength;
        public bool playing;
    }


    public class SimpleShake
    {
        public float shakeIntensinty;
        public float time;
        public float shakePerTime;

        public SimpleShake(float t, float s)
        {
            // This is a rate per second. For example, s 2 over t 0.5 gives 4 per second, so the
            // per-frame increments over 0.5 s add up to about 2.
            shakePerTime = s / t;
            time = t;
            shakeIntensinty = s;
        }
    }

    public bool Shaking;
    private List<SimpleShake> shakeRequests = new List<SimpleShake>();
    private List<ContinousShakeInstance> shakeInstances = new List<ContinousShakeInstance>();
    private float ShakeDecay;
    private float ShakeIntensity;
    private Vector3 OriginalPos;

    private Quaternion OriginalRot;

    private static SniperCameraShake Active = null;

    private void Start()
    {
        Active = this;
        Shaking = false;
    }

    /// <summary>
    /// The returned instance can be paused by setting playing to false, which holds its timer at
    /// deltaTime. Nothing in this class removes it from the list.
    /// </summary>
    public ContinousShakeInstance Create(float deltaTime, float cycleTime, float shakeStrength)
    {
        ContinousShakeInstance instance = new ContinousShakeInstance();
        instance.shakeStrength = shakeStrength;
        instance.cCurrentTime = instance.deltaTime = deltaTime;
        instance.distanceShakeCycle = cycleTime;
        instance.playing = true;

        shakeInstances.Add(instance);
        return instance;
    }


    private void Update()
    {
        // While the game is paused or time is stopped, no timer advances and the camera keeps its
        // current offset.
        if (JEEnginePause.SystemPaused)
            return;

        if (Time.timeScale <= 0.0f)
            return;

        for (int a = shakeInstances.Count - 1; a >= 0; --a)
        {
            ContinousShakeInstance cShake = shakeInstances[a];

            if (!cShake.playing)
            {
                cShake.cCurrentTime = cShake.deltaTime;
                continue;
            }

            cShake.cCurrentTime -= Time.deltaTime;
            // Trace with deltaTime 0.2 and cycleTime 1. The timer starts at 0.2 and fires when it
            // reaches -0.8, after 1 s. Adding 1 - 0.2 + 0.2 brings it back to 0.2, giving one
            // burst per cycleTime.
            if (cShake.cCurrentTime <= -(cShake.distanceShakeCycle - cShake.deltaTime))
            {
                cShake.cCurrentTime += cShake.distanceShakeCycle - (cShake.deltaTime) + cShake.deltaTime;

                DoShake(0f, cShake.shakeStrength);
            }
        }

        // The loop runs backwards so that RemoveAt does not skip the next entry.
        for (int a = shakeRequests.Count - 1; a >= 0; --a)
        {
            shakeRequests[a].time -= Time.deltaTime;
            DoShake(0, shakeRequests[a].shakePerTime * Time.deltaTime);
            if (shakeRequests[a].time <= 0f)
            {
                shakeRequests.RemoveAt(a);
            }
        }

        if (ShakeIntensity > 0)
        {
            transform.position = OriginalPos + Random.insideUnitSphere * ShakeIntensity;
            // Each raw component of the saved rotation gets noise of up to 0.2 times the current
            // intensity.
            transform.rotation = new Quaternion(OriginalRot.x + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f, OriginalRot.y + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f, OriginalRot.z + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f, OriginalRot.w + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f);
            // DoShake always sets ShakeDecay to 0.01, so intensity falls by 1 per second. A burst
            // of 0.5 therefore lasts about half a second.
            ShakeIntensity -= ShakeDecay * 100f * Time.deltaTime;
        }
        else if (Shaking)
        {
            transform.position = OriginalPos;
            transform.rotation = OriginalRot;
            Shaking = false;
        }
    }

    public static void Shake(float time, float shakeIntensity)
    {
        if (Active != null)
            Active.DoShake(time, shakeIntensity);
    }

    public void DoShake(float time, float shakeIntensity)
    {
        if (time > 0f)
        {
            shakeRequests.Add(new SimpleShake(time, shakeIntensity));
            return;
        }
        // The pose is captured only when a shake starts, so overlapping shakes still return to the
        // unshaken pose.
        if (!Shaking)
        {
            OriginalPos = transform.position;
            OriginalRot = transform.rotation;
        }
        ShakeIntensity += shakeIntensity;
        ShakeDecay = 0.01f;
        Shaking = true;
    }
}
