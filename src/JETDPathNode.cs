using UnityEngine;

/// <summary>
/// An authored point of a lane; its position is where the lane passes.
/// </summary>
public class JETDPathNode : MonoBehaviour
{
    /// <summary>A point of a lane as units walk it; a fork sends them on along another lane.</summary>
    public class PathNodeData
    {
        /// <summary>Where a fork leads: a lane, the node to join it at, and the fork's weight.</summary>
        public class JETDPathInfo
        {
            public JETDPath path;
            public int nodeIndex;
            public float weight;

            public JETDPathInfo(JETDPath path, int nodeIndex, float weight)
            {
                this.path = path;
                this.nodeIndex = nodeIndex;
                this.weight = weight;
            }
        }

        public Vector3 pos;
        public JETDPathInfo fork;

        public PathNodeData(Vector3 pos)
        {
            this.pos = pos;
        }

        public void SetFork(JETDPathInfo info)
        {
            fork = info;
        }
    }
}
