/*
 * Scores free spawn points by how long each has been free and how far its nearest occupied
 * neighbour is, then picks among them with a random choice driven by that score. Setup copies the
 * point list, hooks an occupancy refresh into the caller's occupy and free delegates, and
 * precomputes for each point up to computePointsCount neighbours with their squared distances.
 * When a point's occupancy changes, every point that keeps it as a neighbour recomputes its
 * nearest busy distance. SelectSpawnPoint and SelectSpawnPoints drop busy, blocked and
 * predicate-rejected points and score the rest as a time part plus an occupancy part. Setup must
 * run before either of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telranex.Math;
using UnityEngine;
namespace Telranex.Spawn
{
    [Serializable]
    public class RelativeSpawnDistributor 
    {
        /// <summary>
        /// Signature of the occupy and free notifications that Setup subscribes to; the argument is
        /// the point whose state changed.
        /// </summary>
        public delegate void EventHandler(ISpawnPoint spawnPoint);

        /// <summary>
        /// The distributor reads position for neighbour distances and block checks, IsBusy to
        /// exclude candidates and find busy neighbours, and FreeTime for the time part of a score.
        /// </summary>
        public interface ISpawnPoint 
        {
            public Vector3 GetPosition();
            bool IsBusy { get; }
            float FreeTime { get; }
        }
        [Serializable]
        public class ComputePoint
        {
            public ISpawnPoint spawnPoint;
            public float sqrDistance;
        }
        /// <summary>
        /// One point's neighbour set, mapping each kept neighbour to its squared distance, plus two
        /// cached figures: the farthest neighbour distance, fixed at construction, and the nearest
        /// busy neighbour distance, where float.MaxValue means no neighbour is busy.
        /// </summary>
        [Serializable]
        public class SpawnPointComputePoints 
        {
            public float NearestBusyPointSqrDistance { get; protected set; } = float.MaxValue;
            public Dictionary<ISpawnPoint, float> ComputePoints { get; private set; }
            public ISpawnPoint SpawnPoint { get; private set; }
            public float FarthestPointSqrDistance 
            {
                get;
                private set;
            } = 0f;


            public SpawnPointComputePoints(
                ISpawnPoint spawnPoint,
                Dictionary<ISpawnPoint, float> computePoints,
                float nearestBusyPointSqrDistance)
            {
                SpawnPoint = spawnPoint;
                ComputePoints = computePoints;
                this.NearestBusyPointSqrDistance = nearestBusyPointSqrDistance;
                // Starting from 0, this keeps the largest distance. For example, neighbours at 4,
                // 9 and 1 give 9, and an empty set, as with a single spawn point, leaves 0.
                foreach (var point in ComputePoints)
                {
                    if (point.Value > FarthestPointSqrDistance)
                    {
                        FarthestPointSqrDistance = point.Value;
                    }
                }
            }
            /// <summary>
            /// Rescans every neighbour from scratch instead of adjusting the old value, so a
            /// neighbour becoming free raises the distance again. For example, busy neighbours at
            /// 16 and 36 give 16, and no busy neighbour gives float.MaxValue.
            /// </summary>
            public void UpdateOccupancy()
            {
                NearestBusyPointSqrDistance = float.MaxValue;
                foreach (var computePoint in ComputePoints)
                {
                    var point = computePoint.Key;
                    var sqrDistance = computePoint.Value;
                    if (point.IsBusy && NearestBusyPointSqrDistance > sqrDistance)
                    {
                        NearestBusyPointSqrDistance = sqrDistance;
                    }
                }
            }
        }
        /// <summary>
        /// Score for one candidate, rebuilt on each selection call. After every update, Priority is
        /// the sum of the latest time part and the latest occupancy part, and each part can be
        /// refreshed on its own.
        /// </summary>
        public class SpawnPointPriority
        {
            public SpawnPointComputePoints SpawnPointComputePoints { get; private set; }
            float priorityFromTime;
            float priorityFromOccupancy;
            public float Priority { get; private set; }

            public SpawnPointPriority(SpawnPointComputePoints spawnPointComputePoints)
            {
                this.SpawnPointComputePoints = spawnPointComputePoints;
            }

            /// <summary>
            /// Runs the time part first and the occupancy part second. The first step still adds
            /// the old occupancy part, which starts at zero, so only the second step leaves the
            /// full sum.
            /// </summary>
            public void CalculatePriority(
                float maxTime,
                float maxOccupancy,
                float timeWeight,
                float occupancyWeight,
                float priorityForZeroMaxTime)
            {
                UpdatePriorityFromTime(maxTime, timeWeight, priorityForZeroMaxTime);
                UpdatePriorityFromOccupancy(maxOccupancy, occupancyWeight);
            }
            public void UpdatePriorityFromTime(float maxTime, float timeWeight, float priorityForZeroMaxTime)
            {
                // Чем дольше свободно, тем выше приоритет
                if (maxTime == 0)
                {
                    // A maxTime of 0 means no spawn point has a positive FreeTime, as on a fresh
                    // start. The fallback then replaces the ratio, which also avoids dividing by
                    // zero.
                    priorityFromTime = priorityForZeroMaxTime;
                }
                else
                {
                    // Example: FreeTime 5, maxTime 10 and weight 1 give 0.5.
                    priorityFromTime = SpawnPointComputePoints.SpawnPoint.FreeTime / maxTime * timeWeight;
                }
                Priority = priorityFromOccupancy + priorityFromTime;
            }
            public void UpdatePriorityFromOccupancy(float maxOccupancy, float occupancyWeight)
            {
                // Чем дальше до ближайшей занятой точки, тем выше приоритет
                if (maxOccupancy != 0 && SpawnPointComputePoints.NearestBusyPointSqrDistance != float.MaxValue)
                {
                    // The busy neighbour is one of the kept neighbours, so with the distributor's
                    // MaxOccupancy its distance never exceeds the divisor and the part stays
                    // within 0..occupancyWeight. Example: 25 over 100 with weight 1 gives 0.25.
                    priorityFromOccupancy = SpawnPointComputePoints.NearestBusyPointSqrDistance / maxOccupancy * occupancyWeight;
                }
                else
                {
                    // With no busy neighbour, or when every farthest distance is zero, the part is
                    // a fixed 1 that occupancyWeight does not scale.
                    priorityFromOccupancy = 1;
                }

                Priority = priorityFromOccupancy + priorityFromTime;
            }
        }

        [Tooltip("Радиус блокировки спавна (по умолчанию центры блокировки в позициях игрока\\ов)")]
        [SerializeField] float spawnBlockRadius = 15;
        [Tooltip("Кол-во соседних точек (к какой либо), которые будут учитываться при определении занятости точки спавна")]
        [SerializeField] protected int computePointsCount = 5;
        [Tooltip("Величина случайности вносимая в стартовый спавн. Если она равна 0, то на старте выбор точки спавна будет зависеть только от дальности до других точек, поскольку время последнего использование у всех точек одинаковое")]
        [Range(0f, 1f)]
        [SerializeField] float startRandomWeight = 1;
        [Tooltip("Влияние от времени последнего использования")]
        [Range(0f, 1f)]
        [SerializeField] float timeWeight = 1;
        [Tooltip("Влияние равномерного распределения")]
        [Range(0f, 1f)]
        [SerializeField] float occupancyWeight = 1;
        [HideInInspector][SerializeField]
        protected Dictionary<ISpawnPoint, SpawnPointComputePoints> spawnPointToComputePoints;
        protected List<ISpawnPoint> spawnPoints;
        float _maxOccupancy;
        bool maxOccupancyInitialized;
        public float SpawnBlockRadius
        {
            get
            {
                return spawnBlockRadius;
            }
        }
        /// <summary>
        /// The largest farthest-neighbour squared distance over all points is computed on first
        /// read, then cached in _maxOccupancy, and divides every occupancy part.
        /// </summary>
        float MaxOccupancy
        {
            get
            {
                if (!maxOccupancyInitialized)
                {
                    _maxOccupancy =
                        spawnPointToComputePoints
                        .Max(x => x.Value.FarthestPointSqrDistance, null).Value.FarthestPointSqrDistance;
                    maxOccupancyInitialized = true;
                }
                return _maxOccupancy;
            }
        }
        /// <summary>
        /// Must run before any selection, since it fills spawnPoints and the neighbour map.
        /// </summary>
        public void Setup(
            IEnumerable<ISpawnPoint> spawnPoints,
            ref EventHandler occupyPointEvent,
            ref EventHandler freePointEvent)
        {
            // Copies the sequence into a new list, so adding or removing items in the caller's
            // collection later does not change selection.
            this.spawnPoints = spawnPoints.ToList();

            // The delegates come by ref because += builds a new delegate object. Only through ref
            // does that new delegate reach the caller's variable, so the caller's later
            // invocations call UpdatePointsOccupancy.
            occupyPointEvent += UpdatePointsOccupancy;
            freePointEvent += UpdatePointsOccupancy;

            CalculateComputePoints();
        }
        void CalculateComputePoints()
        {
            // Rebuilt from scratch; every ordered pair of points is measured, so the cost grows
            // with the square of the point count.
            spawnPointToComputePoints = new Dictionary<ISpawnPoint, SpawnPointComputePoints>();
            foreach (var spawnPoint in spawnPoints)
            {
                Dictionary<ISpawnPoint, float> computePoints = new();

                foreach (var point in spawnPoints)
                {
                    // Interface operands compare by reference here, so a point is never its own
                    // neighbour.
                    if (point != spawnPoint)
                    {
                        var sqrDistance = (point.GetPosition() - spawnPoint.GetPosition()).sqrMagnitude;

                        // A point keeps at most computePointsCount neighbours. Once the set is
                        // full, a newcomer replaces the farthest kept neighbour if that is farther
                        // than it, and is dropped if none is.
                        if (computePoints.Count < computePointsCount)
                        {
                            computePoints.Add(point, sqrDistance);
                        }
                        else
                        {
                            var farthestPoint = IEnumerableExt.Max(computePoints, x => x.Value, x => x.Value > sqrDistance).Key;
                            if (farthestPoint != null)
                            {
                                computePoints.Remove(farthestPoint);
                                computePoints.Add(point, sqrDistance);
                            }
                        }
                    }
                }

                // Each entry starts at float.MaxValue, with no busy neighbour known; busy states
                // present at Setup are seen only after an event fires for a neighbour.
                // Dictionary.Add throws ArgumentException if a spawn point appears twice in the
                // list.
                spawnPointToComputePoints
                        .Add(spawnPoint, new SpawnPointComputePoints(spawnPoint, computePoints, float.MaxValue));
            }
        }
        /// <summary>
        /// Refreshes the nearest busy distance of every point that keeps updatedSpawnPoint as a
        /// neighbour. The updated point's own entry is left alone, since it depends only on its
        /// neighbours. A point that no other point keeps changes nothing.
        /// </summary>
        protected void UpdatePointsOccupancy(ISpawnPoint updatedSpawnPoint)
        {
            foreach (var spawnPoint in spawnPointToComputePoints)
            {
                if (spawnPoint.Value.ComputePoints.ContainsKey(updatedSpawnPoint))
                {
                    spawnPoint.Value.UpdateOccupancy();
                }
            }
        }
        /// <summary>
        /// Priorities are rebuilt on every call. Returns null when no point passes the filters;
        /// otherwise the Random extension receives the candidates with each Priority as its input.
        /// </summary>
        public ISpawnPoint SelectSpawnPoint(Predicate<ISpawnPoint> predicate, params Vector3[] spawnBlockCenters)
        {
            Dictionary<ISpawnPoint, SpawnPointPriority> spawnPointPriorities =
                CalculateSpawnPointPriorities(predicate, spawnBlockCenters);

            if (spawnPointPriorities.Count == 0)
            {
                return null;
            }

            return (spawnPointPriorities).Random(x => x.Value.Priority).Key;
        }
        /// <summary>
        /// True only when every block center is farther than spawnBlockRadius from pos. With no
        /// centers passed, All is true, so every position is allowed.
        /// </summary>
        bool IsSpawnAllowed(Vector3 pos, Vector3[] spawnBlockCenters)
        {
            return spawnBlockCenters.All(x => (x - pos).IsLongerThan(spawnBlockRadius));
        }
        Dictionary<ISpawnPoint, SpawnPointPriority> CalculateSpawnPointPriorities(
            Predicate<ISpawnPoint> predicate,
            params Vector3[] spawnBlockCenters)
        {
            Dictionary<ISpawnPoint, SpawnPointPriority> spawnPointPriorities = new();
            foreach (var point in spawnPoints)
            {
                // A candidate must be free, outside every block radius and accepted by predicate;
                // a null predicate accepts all points.
                if (!point.IsBusy && IsSpawnAllowed(point.GetPosition(), spawnBlockCenters) && (predicate == null || predicate(point)))
                {
                    spawnPointPriorities.Add(point, new (spawnPointToComputePoints[point]));
                }
            }
            // maxTime spans all spawn points, including busy and filtered ones, so a candidate's
            // time part is relative to the whole set. Enumerable.Max throws
            // InvalidOperationException if Setup received no points.
            float maxTime = Enumerable.Max(spawnPointToComputePoints, x => x.Key.FreeTime);
            foreach (var spawnPointPriorityPair in spawnPointPriorities)
            {
                // startRandomWeight is the fallback for maxTime 0. On a fresh start with every
                // FreeTime zero, no busy points and weight 1, each candidate scores 1 + 1 = 2.
                spawnPointPriorityPair.Value.CalculatePriority(
                    maxTime,
                    MaxOccupancy,
                    timeWeight,
                    occupancyWeight,
                    startRandomWeight);
            }
            return spawnPointPriorities;
        }
        /// <summary>
        /// Lazy iterator: the candidate set, block check and time parts are fixed when the first
        /// MoveNext runs. It yields up to spawnPointsCount distinct points and stops early when
        /// candidates run out; a count of zero or less yields nothing.
        /// </summary>
        public IEnumerator<ISpawnPoint> SelectSpawnPoints(int spawnPointsCount, Predicate<ISpawnPoint> predicate, params Vector3[] spawnBlockCenters)
        {
            Dictionary<ISpawnPoint, SpawnPointPriority> spawnPointPriorities =
                 CalculateSpawnPointPriorities(predicate, spawnBlockCenters);
            for (int spawnIndex = 0; spawnIndex < spawnPointsCount; spawnIndex++)
            {
                if (spawnPointPriorities.Count == 0)
                {
                    yield break;
                }

                var chosenSpawnPoint = (spawnPointPriorities).Random(x => x.Value.Priority).Key;

                yield return chosenSpawnPoint;
                // Runs only when the consumer asks for the next point, and it removes the chosen
                // point so it cannot be yielded twice.
                spawnPointPriorities.Remove(chosenSpawnPoint);

                // Neighbours of the chosen point re-read NearestBusyPointSqrDistance. That value
                // changes only if the consumer occupied the point and fired the occupy event
                // before calling MoveNext again; otherwise their priorities stay as they were.
                foreach (var spawnPoint in spawnPointPriorities)
                {
                    if (spawnPointToComputePoints[spawnPoint.Key].ComputePoints.ContainsKey(chosenSpawnPoint))
                    {
                        spawnPointPriorities[spawnPoint.Key].UpdatePriorityFromOccupancy(MaxOccupancy, occupancyWeight);
                    }
                }
            }
        }
    }
}
