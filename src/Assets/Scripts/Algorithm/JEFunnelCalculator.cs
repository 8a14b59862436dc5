using UnityEngine;

namespace Assets.Scripts.Algorithm
{
    /// <summary>
    /// Straightens a path through its portals (pairs of corners, one pair a step): it keeps the
    /// start, the portal middles where the way turns, and the end.
    /// </summary>
    public static class JEFunnelCalculator
    {
        public static void Funnel(BetterList<Vector3> vertices, Vector3 from, Vector3 to, BetterList<Vector3> result)
        {
            var points = new BetterList<Vector3>();
            points.Add(from);
            for (int i = 0; i + 1 < vertices.size; i += 2)
                points.Add((vertices[i] + vertices[i + 1]) * 0.5f);
            points.Add(to);
            result.Clear();
            result.Add(from);
            for (int i = 1; i + 1 < points.size; i++)
            {
                Vector3 before = (points[i] - points[i - 1]).normalized, after = (points[i + 1] - points[i]).normalized;
                if (Vector3.Distance(before, after) > 0.001f)
                    result.Add(points[i]);
            }
            result.Add(to);
        }
    }
}
