// Stand-in for Unity's Physics, Collider, SphereCollider, Rigidbody, RaycastHit and LayerMask
// (UnityEngine): ray casts against the shapes of the enabled colliders on active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            // The mask -1 in this stub includes the Ignore Raycast layer, which Unity's default
            // mask leaves out.
            return Raycast(ray, out hitInfo, maxDistance, -1);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            return RaycastAll(ray, maxDistance, -1);
        }

        /// <summary>Nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (GameObject go in PlayerLoop.gameObjects.ToArray())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go.components.OfType<Collider>())
                    if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            }
            // Hits are sorted by distance here, while Unity gives RaycastAll hits in no guaranteed
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || !gameObject.activeInHierarchy || !Intersect(ray, out float distance, out Vector3 normal) || distance > maxDistance)
                return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, m_Collider = this };
            return true;
        }

        internal abstract bool Intersect(Ray ray, out float distance, out Vector3 normal);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 scale = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            Vector3 c = transform.TransformPoint(center);
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float disc = b * b - (Vector3.Dot(oc, oc) - r * r);
            distance = 0f;
            normal = Vector3.zero;
            if (disc < 0f) return false;
            float root = Mathf.Sqrt(disc);
            // A ray that starts inside the sphere hits its far side here, while Unity ignores
            // colliders that contain the ray origin.
            distance = -b - root >= 0f ? -b - root : -b + root;
            if (distance < 0f) return false;
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }

        public bool IsSleeping()
        {
            return velocity == Vector3.zero;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            // Mass and position are ignored here, while Unity divides the force by mass and adds
            // torque from the offset.
            if (!isKinematic) velocity = velocity + force * Time.fixedDeltaTime;
        }
    }

    public struct LayerMask
    {
        int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static string LayerToName(int layer)
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
            return layer >= 0 && layer < builtIn.Length ? builtIn[layer] : string.Empty;
        }
    }
}
