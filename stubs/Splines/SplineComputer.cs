// Small working replacement for Dreamteck Splines: a polyline spline through world-space points.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    public struct SplinePoint
    {
        public Vector3 position;

        public SplinePoint(Vector3 position)
        {
            this.position = position;
        }
    }

    /// <summary>A point on the spline: where, facing along the spline, and at what percent of its length.</summary>
    public class SplineSample
    {
        public Vector3 position;
        public Quaternion rotation;
        public double percent;
    }

    /// <summary>Straight segments through its points (world space), parameterised by arc length.
    /// Repeat the first point at the end for a closed loop.</summary>
    public class SplineComputer : MonoBehaviour
    {
        SplinePoint[] points = new SplinePoint[0];
        float[] lengths = { 0f };

        public void SetPoints(SplinePoint[] newPoints)
        {
            points = (SplinePoint[])newPoints.Clone();
            lengths = new float[Math.Max(points.Length, 1)];
            for (int i = 1; i < points.Length; i++)
            {
                lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1].position, points[i].position);
            }
        }

        /// <summary>Total length of the spline.</summary>
        internal float Length() => lengths[lengths.Length - 1];

        public SplineSample Evaluate(double percent)
        {
            percent = Math.Clamp(percent, 0.0, 1.0);
            var s = new SplineSample { percent = percent, rotation = Quaternion.identity };
            if (points.Length == 0)
            {
                s.position = transform.position;
                return s;
            }
            float d = (float)percent * Length();
            int i = 1;
            while (i < points.Length - 1 && lengths[i] < d)
            {
                i++;
            }
            if (points.Length == 1)
            {
                s.position = points[0].position;
                return s;
            }
            float seg = lengths[i] - lengths[i - 1];
            s.position = Vector3.Lerp(points[i - 1].position, points[i].position, seg > 0f ? (d - lengths[i - 1]) / seg : 0f);
            Vector3 forward = Direction(i);
            if (forward != Vector3.zero)
            {
                s.rotation = Quaternion.LookRotation(forward);
            }
            return s;
        }

        // Direction of segment i (ending at point i), or of the nearest non-degenerate one.
        Vector3 Direction(int i)
        {
            for (int k = 0; k < points.Length - 1; k++)
            {
                foreach (int j in new[] { i + k, i - k })
                {
                    if (j >= 1 && j < points.Length && lengths[j] > lengths[j - 1])
                    {
                        return (points[j].position - points[j - 1].position).normalized;
                    }
                }
            }
            return Vector3.zero;
        }

        /// <summary>The sample at the point of the spline nearest to <paramref name="position"/>.</summary>
        public SplineSample Project(Vector3 position)
        {
            float total = Length(), best = float.MaxValue, bestD = 0f;
            for (int i = 1; i < points.Length; i++)
            {
                Vector3 a = points[i - 1].position, ab = points[i].position - a;
                float len2 = ab.sqrMagnitude;
                float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / len2) : 0f;
                float dist = (a + ab * t - position).sqrMagnitude;
                if (dist < best)
                {
                    best = dist;
                    bestD = lengths[i - 1] + t * (lengths[i] - lengths[i - 1]);
                }
            }
            return Evaluate(total > 0f ? bestD / total : 0.0);
        }
    }
}
