// Stand-in for Unity's AnimationCurve (UnityEngine): only the members the game's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its keys sorted by time and evaluates between neighbouring keys with a cubic Hermite
    /// built from their tangents, holding the end values outside the keys.
    /// </summary>
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Like Unity, the getter hands back a copy; the setter keeps keys ordered by time.
        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>();
                if (value == null)
                    return;
                foreach (Keyframe k in value)
                {
                    int i = m_Keys.Count;
                    while (i > 0 && m_Keys[i - 1].time > k.time)
                        i--;
                    m_Keys.Insert(i, k);
                }
            }
        }

        public int length { get { return m_Keys.Count; } }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0)
                return 0f;
            // Outside the key range this stub always holds the first or last key's value, unlike
            // Unity, where preWrapMode and postWrapMode can also loop or ping-pong the curve.
            if (time <= m_Keys[0].time)
                return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time)
                return m_Keys[n - 1].value;

            int i = 1;
            while (m_Keys[i].time < time)
                i++;
            Keyframe k0 = m_Keys[i - 1];
            Keyframe k1 = m_Keys[i];

            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            // Infinite tangents mean a stepped curve, as in Unity.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;

            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        // Returns the new key's index, or -1 if a key already sits at that time.
        // As in Unity, the new key gets smooth tangents computed from its neighbours.
        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < time)
                i++;
            if (i < m_Keys.Count && m_Keys[i].time == time)
                return -1;
            m_Keys.Insert(i, new Keyframe(time, value));
            SmoothTangents(i);
            return i;
        }

        void SmoothTangents(int index)
        {
            int n = m_Keys.Count;
            if (n < 2)
                return;
            Keyframe k = m_Keys[index];
            float slope;
            if (index == 0)
                slope = Slope(m_Keys[0], m_Keys[1]);
            else if (index == n - 1)
                slope = Slope(m_Keys[n - 2], m_Keys[n - 1]);
            else
                slope = 0.5f * Slope(m_Keys[index - 1], k) + 0.5f * Slope(k, m_Keys[index + 1]);
            k.inTangent = slope;
            k.outTangent = slope;
            m_Keys[index] = k;
        }

        static float Slope(Keyframe a, Keyframe b)
        {
            float dx = b.time - a.time;
            return Math.Abs(dx) > 1e-9f ? (b.value - a.value) / dx : 0f;
        }
    }
}
