/*
 * Converts angles to direction vectors and finds where two line segments cross, in 2D and in 3D.
 */
using UnityEngine;

namespace Telranex
{
    public class VectorUtils
    {
        public enum Vector2Plane
        {
            XY,
            XZ,
        }

        /// <summary>
        /// z is always the cosine. In XZ, 90 degrees gives (1,0,0); in XY it gives (0,1,0); 0 gives
        /// forward in both.
        /// </summary>
        public static Vector3 GetVectorFromAngle(float angle, Vector2Plane vectorPlane = Vector2Plane.XZ)
        {
            var angleInRad = angle * Mathf.Deg2Rad;
            return new Vector3((vectorPlane == Vector2Plane.XZ) ? Mathf.Sin(angleInRad) : 0,
                (vectorPlane == Vector2Plane.XY) ? Mathf.Sin(angleInRad) : 0,
                Mathf.Cos(angleInRad));
        }

        public static bool GetSegmentsIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection)
        {
            intersection = Vector2.zero;
            // The 2D cross product of the segment directions; it is about zero for parallel or
            // collinear segments, which count as not crossing.
            float denom = ((p2.x - p1.x) * (p4.y - p3.y) - (p2.y - p1.y) * (p4.x - p3.x));

            if (Mathf.Approximately(denom, 0))
            {
                return false;
            }

            // ua and ub are positions along each segment, from 0 to 1. For (0,0)-(2,0) and
            // (1,-1)-(1,1): denom 4, ua 0.5, ub 0.5, giving (1,0).
            float ua = (((p3.x - p1.x) * (p4.y - p3.y) - (p3.y - p1.y) * (p4.x - p3.x))) / denom;
            float ub = (((p3.x - p1.x) * (p2.y - p1.y) - (p3.y - p1.y) * (p2.x - p1.x))) / denom;


            if (ua < 0 || ua > 1 || ub < 0 || ub > 1)
                return false;

            intersection.x = p1.x + ua * (p2.x - p1.x);
            intersection.y = p1.y + ua * (p2.y - p1.y);

            return true;
        }

        public static bool GetSegmentsIntersection3D(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, out Vector3 intersection)
        {
            Vector3 d1 = p2 - p1;
            Vector3 d2 = p4 - p3;
            Vector3 e = p3 - p1;
            Vector3 cross = Vector3.Cross(d1, d2);
            Vector3 crossE = Vector3.Cross(e, d2);
            // The lines meet only if they are coplanar (e·(d1×d2) ≈ 0) and not parallel (cross is
            // non-zero). Then t = ((e×d2)·(d1×d2)) / |d1×d2|² locates the point along d1, and u
            // along d2; both must lie in [0, 1] for the segments to cross.
            if (Mathf.Abs(Vector3.Dot(e, cross)) < 0.0001f && cross.sqrMagnitude > 0.0001f)
            {
                float t = Vector3.Dot(crossE, cross) / cross.sqrMagnitude;
                float u = Vector3.Dot(Vector3.Cross(e, d1), cross) / cross.sqrMagnitude;
                if (t >= 0 && t <= 1 && u >= 0 && u <= 1)
                {
                    intersection = p1 + d1 * t;
                    return true;
                }
            }
            // Non-crossing cases also report a zero point.
            intersection = Vector3.zero;
            return false;
        }
    }
}
