/*
 * Hands out points so that newly taken ones stay away from areas already in use. Each point has an
 * occupancy score, the sum of distance-based weights from taken neighbours within a radius, and
 * the weights are computed once in the constructor. GetPoint either takes a random free point that
 * matches the predicate or one of the lowest-scoring ones, and in the second case adds the chosen
 * point's weights to its neighbours. Random picks are tracked separately, so freeing them leaves
 * the scores untouched, while FreePoint and FreeAllPoints undo the weighted picks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class RelativePointDistributor<Point> where Point : IDistributablePoint
{
    private List<Point> points;
    private HashSet<Point> busyPoints = new HashSet<Point>();
    private HashSet<Point> randomBusyPoints = new HashSet<Point>();
    private HashSet<Point> freePoints;
    private Dictionary<Point, float> pointToOccupancy;
    private Dictionary<Point, Dictionary<Point, float>> pointToNeighborWeights;
    private Random randomGenerator;
    private List<Point> suitablePoints = new List<Point>();
    private List<Point> leastOccupiedPoints = new List<Point>();

    public RelativePointDistributor(List<Point> points, float neighborRadius, Random randomGenerator = null)
    {
        this.points = points;
        if (randomGenerator is not null)
            this.randomGenerator = randomGenerator;
        else
            this.randomGenerator = new Random();
        freePoints = new (points);
        
        pointToNeighborWeights = new();
        pointToOccupancy = new();
        float squaredNeighborRadius = neighborRadius * neighborRadius; 
        foreach (var point in points)
        {
            pointToOccupancy.Add(point, 0);
            Dictionary<Point, float> neighborWeights = new();
            pointToNeighborWeights.Add(point, neighborWeights);
            // The inner loop also reaches the point itself at distance zero, so taking a point
            // raises its own score by 1. Weights fall off linearly: with radius 10 and distance 4
            // the weight is 1 - 4/10 = 0.6, and points at or beyond the radius get no entry.
            foreach (var otherPoint in points)
            {
                float squaredDistance = (point.Position - otherPoint.Position).sqrMagnitude;
                if (squaredDistance < squaredNeighborRadius)
                {
                    var weightOfInfluence = 1 - Mathf.Sqrt(squaredDistance) / neighborRadius;
                    neighborWeights.Add(otherPoint, weightOfInfluence);
                }
            }
        }
    }

    /// <summary>
    /// Chooses points so they will be most rarely used
    /// </summary>
    public Point GetPoint(float randomPointChance, Predicate<Point> predicate)
    {
        // suitablePoints is a reused buffer, filled before either branch; when it stays empty the
        // method returns default and nothing changes.
        foreach ( var point in freePoints)
            if (predicate is null || predicate(point))
                suitablePoints.Add(point);
        Point chosenPoint;
        // A chance of zero or less skips the draw altogether, so the random generator is not
        // advanced.
        if (randomPointChance > 0 && randomGenerator.NextDouble() < randomPointChance)
        {
            if (suitablePoints.Count == 0)
                return default;
            int chosenPointIndex = randomGenerator.Next(0, suitablePoints.Count);
            chosenPoint = suitablePoints[chosenPointIndex];
            suitablePoints.Clear();
            
            freePoints.Remove(chosenPoint);
            // Random picks leave the scores unchanged; recording them here tells FreePoint not to
            // subtract weights.
            randomBusyPoints.Add(chosenPoint);
            busyPoints.Add(chosenPoint);
            
        }
        else
        {
            if (suitablePoints.Count == 0)
                return default;
            // Gathers every suitable point tied for the lowest score, using Mathf.Approximately
            // for ties, and then picks among them uniformly.
            float leastOccupancy = float.MaxValue;
            foreach (var point in suitablePoints)
            {
                var occupancy = pointToOccupancy[point];
                if (occupancy < leastOccupancy)
                {
                    leastOccupancy = occupancy;
                    leastOccupiedPoints.Clear();
                    leastOccupiedPoints.Add(point);
                    continue;
                }

                if (Mathf.Approximately(occupancy, leastOccupancy))
                {
                    leastOccupiedPoints.Add(point);
                }
            }
            int chosenPointIndex = randomGenerator.Next(0, leastOccupiedPoints.Count);
            chosenPoint = leastOccupiedPoints[chosenPointIndex];
            suitablePoints.Clear();
            leastOccupiedPoints.Clear();
            
            foreach (var pointInfluenceWeight in pointToNeighborWeights[chosenPoint])
            {
                var (anotherPoint, weight) = (pointInfluenceWeight.Key, pointInfluenceWeight.Value);
                pointToOccupancy[anotherPoint] += weight;
            }
            freePoints.Remove(chosenPoint);
            busyPoints.Add(chosenPoint);
            
        }
        return chosenPoint;
    }

    public void FreePoint(Point point)
    {
        // A point recorded as neither kind of busy, including one that is already free, passes
        // both checks and is ignored.
        if (randomBusyPoints.Contains(point))
        {
            freePoints.Add(point);
            randomBusyPoints.Remove(point);
            busyPoints.Remove(point);
            return;
        }
        if (busyPoints.Contains(point))
        {
            foreach (var pointInfluenceWeight in pointToNeighborWeights[point])
            {
                var (anotherPoint, weight) = (pointInfluenceWeight.Key, pointInfluenceWeight.Value);
                // Clamping at zero and snapping values below 0.001 to zero keep rounding from
                // leaving small nonzero scores after many take-and-free cycles.
                pointToOccupancy[anotherPoint] = Mathf.Clamp(pointToOccupancy[anotherPoint] - weight, 0, float.MaxValue);
                if (pointToOccupancy[anotherPoint] < 0.001f || Mathf.Approximately(pointToOccupancy[anotherPoint], 0))
                    pointToOccupancy[anotherPoint] = 0;
            }
            freePoints.Add(point);
            busyPoints.Remove(point);
        }
    }

    public void FreeAllPoints()
    {
        // Scores are reset to zero directly instead of subtracting weights, since every point
        // becomes free.
        foreach (var point in points)
        {
            freePoints.Add(point);
            busyPoints.Remove(point);
            randomBusyPoints.Remove(point);
            pointToOccupancy[point] = 0;
        }
    }
}
