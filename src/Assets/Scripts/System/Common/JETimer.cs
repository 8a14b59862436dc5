using UnityEngine;

namespace Assets.Scripts.System.Common
{
    /// <summary>
    /// Counts game time up to its duration. Factor is the share passed, from 0 to 1.
    /// </summary>
    [global::System.Serializable]
    public class JETimer
    {
        public float time;
        public float Factor;
        float elapsed;
        bool passed;

        public JETimer(float duration)
        {
            time = duration;
        }

        public void Start()
        {
            elapsed = 0f;
            Factor = 0f;
            passed = false;
        }

        public void Reset()
        {
            Start();
        }

        /// <summary>Adds this frame's time; true once when the duration has passed, then false until Start or Reset.</summary>
        public bool CheckAndUpdate()
        {
            elapsed += Time.deltaTime;
            Factor = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
            if (passed || elapsed < time)
                return false;
            return passed = true;
        }
    }
}
