/*
 * Random sampling and containment checks for oriented boxes, plus spreading random angles across a
 * sector. GetSectorRandomAngles works with two helpers. It temporarily adds the sector borders,
 * repeatedly picks the widest gap between the angles so far via GetAnglesWithBiggestGap, and
 * places a new angle near that gap's middle via GetSectorRandomAngle. It then removes the borders
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Telranex
{
    public static class GeometryUtils
    {
        public const float rightAngle = 90;

        /// <summary>
        /// boxPosition is the box center. The offset is taken in the box's local frame, then
        /// rotated and translated into world space.
        /// </summary>
        public static Vector3 GetRandomPointInBox(Vector3 boxPosition, Quaternion boxRotation, Vector3 boxSize)
        {
            //Расчитывает случайную точку внутри коробки
            float x = UnityEngine.Random.Range(-boxSize.x / 2, boxSize.x / 2);
            float y = UnityEngine.Random.Range(-boxSize.y / 2, boxSize.y / 2);
            float z = UnityEngine.Random.Range(-boxSize.z / 2, boxSize.z / 2);
            Vector3 boxPoint = new Vector3(x, y, z);
            boxPoint = boxRotation * boxPoint;
            boxPoint += boxPosition;
            return boxPoint;
        }

        public static bool IsInBox(Vector3 sourcePosition, Vector3 boxPosition, Quaternion boxRotation, Vector3 boxSize)
        {
            //Проверка нахождения точки в коробке
            Bounds bound = new Bounds(boxPosition, boxSize);
            // Rotates the point into the box's local frame about its center. It can then be tested
            // against an axis-aligned Bounds at the same center.
            Vector3 localPosition = Quaternion.Inverse(boxRotation) * (sourcePosition - boxPosition);
            return bound.Contains(boxPosition + localPosition);
        }

        /// <summary>
        /// Example with anglesCount 3, sectorAngle 90 and dispersion 0: gap 0–90 gives 45, then the
        /// first of the equal gaps (0–45) gives 22.5, then 45–90 gives 67.5, returning [22.5, 45,
        /// 67.5].
        /// </summary>
        public static List<float> GetSectorRandomAngles(int anglesCount, float sectorAngle, float dispersion)
        {
            //Расчитывает список равномерных углов из сектора
            //sectorAngle подается в градусах

            List<float> angles = new List<float>();

            AddTempAngles();

            for (int i = 0; i < anglesCount; i++)
            {
                var biggestGap = GetAnglesWithBiggestGap(angles);
                var gap = biggestGap.right - biggestGap.left;
                var calculatedAngle = biggestGap.left + GetSectorRandomAngle(gap, dispersion);
                angles.Add(calculatedAngle);
            }
            // Each call to GetAnglesWithBiggestGap sorts the list, but the last angle added is
            // appended afterwards, so the result is only sorted up to its final element.
            RemoveTempAngles();

            return angles;

            void AddTempAngles()
            {
                angles.Add(0f);
                angles.Add(sectorAngle);
            }

            void RemoveTempAngles()
            {
                angles.Remove(0f);
                angles.Remove(sectorAngle);
            }
        }

        /// <summary>
        /// Sorts the caller's list in place. Because the comparison is strict, the earliest of
        /// equal widest gaps wins. The list must hold at least one element for the last-index read.
        /// </summary>
        static (float left, float right) GetAnglesWithBiggestGap(List<float> angles)
        {
            angles.Sort((x, y) => x.CompareTo(y));

            float left = 0;
            float right = angles[angles.Count - 1];
            float gap = 0;

            for (int i = 0; i < angles.Count - 1; i++)
            {
                float currentAngle = angles[i];
                float delta = angles[i + 1] - currentAngle;
                if (delta > gap)
                {
                    left = angles[i];
                    right = angles[i + 1];
                    gap = delta;
                }
            }
            return (left, right);
        }

        /// <summary>
        /// Returns a random angle around the middle of [0, sectorRange]. The spread is noisePart
        /// times half the range. Example: range 60 with noise 0.5 gives middle 30 and a result
        /// between 15 and 45.
        /// </summary>
        public static float GetSectorRandomAngle(float sectorRange, float noisePart)
        {
            //Расчитывает случайный угол из сектора
            if (noisePart > 1 || noisePart < 0)
            {
                Debug.Log("Noise out of range");
                noisePart = Mathf.Clamp(noisePart, 0, 1);
            }

            if (sectorRange <= 0)
            {
                Debug.Log("sectorAngle out of range");
                // A non-positive range is replaced by 180 degrees after logging.
                sectorRange = 180;
            }

            var middle = sectorRange / 2;
            var noiseAngle = middle * noisePart;

            return UnityEngine.Random.Range(middle - noiseAngle, middle + noiseAngle);
        }
    }
}
