using UnityEngine;

public class BezierSpline : MonoBehaviour
{
    // Cubic segments in local space: 3n + 1 points, each segment shares its last point with the next.
    public Vector3[] points;

    public int SegmentCount
    {
        get { return points == null || points.Length < 4 ? 0 : (points.Length - 1) / 3; }
    }

    // The point at t (0..1 over the whole spline) in world space.
    public Vector3 GetPoint(float t)
    {
        int i = points.Length - 4;
        t = Mathf.Clamp01(t);
        if (t < 1f)
        {
            t *= SegmentCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }
        else
        {
            t = 1f;
        }
        float u = 1f - t;
        Vector3 p = points[i] * (u * u * u) + points[i + 1] * (3f * u * u * t) + points[i + 2] * (3f * u * t * t) + points[i + 3] * (t * t * t);
        return transform.TransformPoint(p);
    }

    // Sums the chords between points sampled stepsPerSegment times on each segment.
    public float GetLength(int stepsPerSegment)
    {
        int steps = stepsPerSegment * SegmentCount;
        if (steps <= 0)
            return 0;

        float length = 0;
        Vector3 last = GetPoint(0);
        for (int i = 1; i <= steps; ++i)
        {
            Vector3 point = GetPoint((float)i / steps);
            length += Vector3.Distance(last, point);
            last = point;
        }
        return length;
    }
}
