// Stand-in for Unity's Camera (UnityEngine): a perspective projection from the camera's transform,
// field of view and the Screen size that the host sets.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;

        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(); }
        }

        float TanHalf { get { return (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        float Aspect { get { return (float)Screen.width / Screen.height; } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (2f * position.x / Screen.width - 1f) * TanHalf * Aspect;
            float y = (2f * position.y / Screen.height - 1f) * TanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / (local.z * TanHalf * Aspect);
            float y = local.y / (local.z * TanHalf);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}
