// Stand-in for Unity's plain state holders (UnityEngine): lights, renderers, materials, meshes and
// mesh filters hold the values that the scripts set; nothing is drawn.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Color[] m_Colors = new Color[0];

        /// <summary>Reads and writes copies, as Unity does.</summary>
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }

        /// <summary>Keeps no bounds: nothing here reads them.</summary>
        public void RecalculateBounds()
        {
        }
    }

    public class Texture : Object
    {
    }

    /// <summary>A picture of a size; reading screen pixels only records the area read, as nothing is drawn.</summary>
    public sealed class Texture2D : Texture
    {
        public readonly int width, height;
        public Rect lastRead;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            lastRead = source;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>
    /// Holds its clips by name, as saved with the object (and copied by Instantiate), and a state
    /// of its own for each; the host adds the clips that a saved object would hold.
    /// </summary>
    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        System.Collections.Generic.List<string> clipNames = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<AnimationClip> clips = new System.Collections.Generic.List<AnimationClip>();
        [System.NonSerialized]
        System.Collections.Generic.Dictionary<string, AnimationState> states;

        System.Collections.Generic.Dictionary<string, AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new System.Collections.Generic.Dictionary<string, AnimationState>();
                    for (int i = 0; i < clips.Count; i++)
                        states[clipNames[i]] = new AnimationState { name = clipNames[i], length = clips[i].length };
                }
                return states;
            }
        }

        public AnimationState this[string name]
        {
            get { return States.TryGetValue(name, out AnimationState state) ? state : null; }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            clipNames.Add(newName);
            clips.Add(clip);
            States[newName] = new AnimationState { name = newName, length = clip.length };
        }

        /// <summary>Fades to the named state: it takes full weight from its start, the others stop.</summary>
        public void CrossFade(string animation, float fadeLength)
        {
            foreach (AnimationState state in States.Values)
            {
                bool target = state.name == animation;
                state.enabled = target;
                state.weight = target ? 1f : 0f;
                if (target) state.normalizedTime = 0f;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return States.Values.GetEnumerator();
        }
    }

    public sealed class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class TrackedReference
    {
    }

    public sealed class AnimationState : TrackedReference
    {
        public bool enabled { get; set; }
        public float length { get; internal set; }
        public string name { get; set; }
        public float normalizedTime { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    /// <summary>Simulated by time alone: it is alive while its time is within its duration, or while it loops.</summary>
    public sealed class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop;
        public float time { get; private set; }

        public bool IsAlive()
        {
            return loop || time < duration;
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart) time = 0f;
            time += t;
            if (withChildren)
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
                    if (child != this) child.Simulate(t, false, restart);
        }
    }

    /// <summary>Plays in real time, unaffected by the time scale; nothing is heard.</summary>
    public sealed class AudioSource : Behaviour
    {
        float started = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying
        {
            get { return clip != null && (loop ? started > float.NegativeInfinity : Time.realtimeSinceStartup - started < clip.length); }
        }

        public void Play()
        {
            started = Time.realtimeSinceStartup;
        }

        public void Stop()
        {
            started = float.NegativeInfinity;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length = 1f;
    }

    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
