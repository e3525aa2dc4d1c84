/*
 * Produces random horizontal spreads of directions and ballistic launch velocities for dropped
 * elements. GetRandomDirectionsInArc fans angles from GeometryUtils.GetSectorRandomAngles across
 * an arc centred on the flattened source direction, then tilts each one. The two force calculators
 * aim at random points around a destination. One fixes the horizontal speed and solves the
 * vertical speed; the other fixes the apex height and solves the horizontal speed. Gravity is a
 * signed vertical acceleration and is expected to be negative.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Telranex
{
    public class SpawnUtils
    {
        public static List<Vector3> GetRandomDirectionsInArc(Vector3 sourceDirection, int directionsCount,
                                                                    float verticalAngle, float horizontalAngle = 180, float dispersion = 0.5f)
        {
            var sectorAngles = GeometryUtils.GetSectorRandomAngles(directionsCount, horizontalAngle, dispersion);
            return GetDropDirections(sourceDirection, sectorAngles,
                                                        horizontalAngle, verticalAngle);
        }

        static List< Vector3> GetDropDirections(Vector3 sourceDirection, List<float> sectorAngles,
                                                float sectorRange, float verticalAngle)
        {
            var directions = new List<Vector3>();

            // Only the horizontal heading is used; a vertical sourceDirection flattens to zero
            // here.
            var normalizedDirection = Vector3.ProjectOnPlane(sourceDirection, Vector3.up).normalized;
            var halfSectorRange = sectorRange / 2;
            Vector3 dropDirection;
            foreach (var dropAngle in sectorAngles)
            {
                // Angles run from 0 to sectorRange and are shifted by half, so the arc is centred
                // on the source heading: with range 180, angle 45 becomes -45 degrees.
                dropDirection = Quaternion.AngleAxis(dropAngle - halfSectorRange, Vector3.up) * normalizedDirection;
                var axis = Vector3.Cross(Vector3.up, dropDirection); //vertical right
                // Cross(up, forward) gives right, and a negative turn about right lifts the
                // direction, so a positive verticalAngle aims above the horizon.
                dropDirection = Quaternion.AngleAxis(-verticalAngle, axis) * dropDirection;
                directions.Add(dropDirection);
            }

            return directions;
        }


        public static List<Vector3> CalculateDropForcesByHorizontalSpeed(int dropElementsCount, Vector3 sourcePosition,
            Vector3 destinationCenter, float spreadRadius, float horizontalSpeed, float gravity)
        {
            var dropElementsForces = new List<Vector3>();

            for (int i = 0; i < dropElementsCount; i++)
            {
                // The offset is normalised, so each destination lies on the circle of radius
                // spreadRadius around the centre, not inside it.
                var destination = destinationCenter + (new Vector3(Random.Range(-1f, 1f), 0,
                    Random.Range(-1f, 1f))).normalized * spreadRadius;
                var destinationDirection = destination - sourcePosition;
                var horizontalDirection = new Vector3(destinationDirection.x, 0, destinationDirection.z);

                var heightDifference = destinationDirection.y;
                var flyingTime = horizontalDirection.magnitude / horizontalSpeed;
                // Solves dy = v t + g t²/2 for v. For dy 0, g -10 and t 2: v = (0 + 20) / 2 = 10,
                // which rises and returns to height 0 at t = 2.
                var verticalSpeed = (heightDifference - gravity * flyingTime * flyingTime / 2) / flyingTime;
                var dropForce = horizontalDirection.normalized * horizontalSpeed + Vector3.up * verticalSpeed;
                dropElementsForces.Add(dropForce);
            }

            return dropElementsForces;
        }


        public static List<Vector3> CalculateDropForcesByMaxHeight(int dropElementsCount, Vector3 sourcePosition,
            Vector3 destinationCenter, float dropMinRadius, float dropMaxRadius, float maxHeight, float gravity,
            float sectorAngle)
        {
            // The sector faces from the destination back toward the source, with each offset
            // between dropMinRadius and dropMaxRadius.
            var dropDirections = GetRandomDirectionsInSector(sourcePosition - destinationCenter, dropElementsCount,
                sectorAngle, dropMinRadius, dropMaxRadius);
            var dropElementsForces = new List<Vector3>();

            for (int i = 0; i < dropElementsCount; i++)
            {
                var destination = destinationCenter + dropDirections[i];

                var destinationDirection = destination - sourcePosition;
                var horizontalDirection = new Vector3(destinationDirection.x, 0, destinationDirection.z);
                // Time to apex is sqrt(2h / -g), which is real only for negative gravity: h 5 and
                // g -10 give 1.
                var upTime = Mathf.Sqrt(maxHeight / (-.5f * gravity));
                // With h 5, g -10 and t 1: v = (5 + 5) / 1 = 10, whose apex is exactly h.
                var verticalSpeed = (maxHeight - gravity * upTime * upTime / 2) / upTime;
                // The fall is taken as equal to the rise, so the landing height is treated as the
                // launch height and the destination's y is not used.
                var downTime = upTime;
                var totalTime = upTime + downTime;
                // The horizontal distance is spread over the whole flight: 6 units over 2 seconds
                // gives 3.
                var horizontalSpeed = horizontalDirection.magnitude / totalTime;
                var dropForce = horizontalDirection.normalized * horizontalSpeed + Vector3.up * verticalSpeed;
                dropElementsForces.Add(dropForce);
            }

            return dropElementsForces;
        }

        static List<Vector3> GetRandomDirectionsInSector(Vector3 sourceDirection, int directionsCount,
            float horizontalAngle, float minRadius, float maxRadius)
        {
            var resultDirections = new List<Vector3>();
            var currentDirections = new List<Vector3>();
            var normalizedDirection = Vector3.ProjectOnPlane(sourceDirection, Vector3.up).normalized;
            // A source directly above or below the destination has no horizontal heading, so
            // forward is used instead.
            if (normalizedDirection == Vector3.zero)
            {
                normalizedDirection = Vector3.forward;
            }

            float sectorAngle;

            for (int i = 0; i < directionsCount; i++)
            {
                // Three random candidates are drawn for each element.
                for (int j = 0; j < 3; j++)
                {
                    sectorAngle = Random.Range(0, horizontalAngle);
                    var sectorRadius = Random.Range(minRadius, maxRadius);
                    var localDirection = (Quaternion.AngleAxis(sectorAngle - horizontalAngle / 2, Vector3.up) *
                                          normalizedDirection) * sectorRadius;
                    currentDirections.Add(localDirection);
                }

                if (resultDirections.Count > 0)
                {
                    // Each candidate is scored by its squared distance to the nearest offset
                    // already chosen, and IEnumerableExt.Max picks by that score, spreading
                    // landing points apart.
                    var result = IEnumerableExt.Max(currentDirections, dir => Enumerable.Min(resultDirections, p => (p - dir).sqrMagnitude), null);
                    resultDirections.Add(result);
                }
                else
                {
                    // The first element has nothing to keep apart from, so it takes any candidate.
                    resultDirections.Add(currentDirections.Random());
                }
            }

            return resultDirections;
        }
    }
}
