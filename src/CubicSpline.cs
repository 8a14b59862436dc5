using UnityEngine;

/// <summary>
/// A natural cubic spline through points: one cubic piece per pair of neighbouring points.
/// </summary>
public static class CubicSpline
{
    /// <summary>One piece: a + b t + c t^2 + d t^3 for t from 0 to 1.</summary>
    public class Cubic
    {
        readonly Vector3 a, b, c, d;

        public Cubic(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public Vector3 GetPointOnSpline(float t)
        {
            return ((d * t + c) * t + b) * t + a;
        }
    }

    /// <summary>The n pieces through points 0..n, with no bend at either end.</summary>
    public static Cubic[] Calculate(int n, Vector3[] points)
    {
        var gamma = new float[n + 1];
        var delta = new Vector3[n + 1];
        var slope = new Vector3[n + 1];
        gamma[0] = 0.5f;
        delta[0] = 3f * (points[1] - points[0]) * gamma[0];
        for (int i = 1; i < n; i++)
        {
            gamma[i] = 1f / (4f - gamma[i - 1]);
            delta[i] = (3f * (points[i + 1] - points[i - 1]) - delta[i - 1]) * gamma[i];
        }
        gamma[n] = 1f / (2f - gamma[n - 1]);
        delta[n] = (3f * (points[n] - points[n - 1]) - delta[n - 1]) * gamma[n];
        slope[n] = delta[n];
        for (int i = n - 1; i >= 0; i--)
            slope[i] = delta[i] - gamma[i] * slope[i + 1];
        var cubics = new Cubic[n];
        for (int i = 0; i < n; i++)
            cubics[i] = new Cubic(points[i], slope[i],
                3f * (points[i + 1] - points[i]) - 2f * slope[i] - slope[i + 1],
                2f * (points[i] - points[i + 1]) + slope[i] + slope[i + 1]);
        return cubics;
    }
}
