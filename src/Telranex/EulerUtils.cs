/*
 * Normalizes angles in degrees to their smallest-magnitude equivalent and converts an angle to its
 * equivalent on the other side of zero.
 */
using UnityEngine;
namespace Telranex
{
    public static class EulerUtils
    {
        public static Vector3 ToLowestEuler(this Vector3 euler)
        {
            return new Vector3(ToLowestAngle(euler.x), ToLowestAngle(euler.y), ToLowestAngle(euler.z));
        }

        public static Vector3 ToLowestEuler(Vector2 euler)
        {
            // z is left at 0.
            return new Vector3(ToLowestAngle(euler.x), ToLowestAngle(euler.y));
        }

        /// <summary>
        /// Result lies in [-180, 180]. Examples: 270 becomes -90. -200 stays -200 after %, then
        /// becomes 160. At 180 the two candidates tie, so 180 is kept.
        /// </summary>
        public static float ToLowestAngle(float angle)
        {
            angle %= 360f;

            float lowestAngle;
            if (angle > 0)
            {
                lowestAngle = angle - 360f;
            }
            else
            {
                lowestAngle = 360f + angle;
            }

            if (Mathf.Abs(lowestAngle) < Mathf.Abs(angle))
            {
                return lowestAngle;
            }

            return angle;
        }
        /// <summary>
        /// Shifts the angle by a full turn toward the opposite sign: 90 becomes -270, -90 becomes
        /// 270, and 0 becomes 360.
        /// </summary>
        public static float InvertAngle(float angle)
        {
            float invertedAngle = 0;
            if (angle > 0)
            {
                invertedAngle = angle - 360f;
            }
            else
            {
                invertedAngle = 360f + angle;
            }
            return invertedAngle;
        }
    }
}
