using UnityEngine;

namespace Assets.Scripts.Algorithm
{
    /// <summary>
    /// Straightens a path of square centres: it keeps the start, the points where the way turns,
    /// and the end.
    /// </summary>
    public static class JEFunnelCalculator
    {
        public static void Funnel(BetterList<Vector3> vertices, Vector3 from, Vector3 to, BetterList<Vector3> result)
        {
            result.Clear();
            result.Add(from);
            for (int i = 1; i + 1 < vertices.size; i++)
            {
                Vector3 before = (vertices[i] - vertices[i - 1]).normalized, after = (vertices[i + 1] - vertices[i]).normalized;
                if (Vector3.Distance(before, after) > 0.001f)
                    result.Add(vertices[i]);
            }
            result.Add(to);
        }
    }
}
