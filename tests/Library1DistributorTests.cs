/*
 * Exercises the Telranex.Spawn distributors on an 8 by 8 map split into four quadrants. The
 * helpers Pairs and Cells place two points in each 2 by 2 cell, and seeded System.Random instances
 * make the picks repeatable. The facts cover GridPointDistributor with and without fake occupancy,
 * GridPointDistributor_Old, RelativePointDistributor and RelativeSpawnDistributor fed by
 * OwnableObject berths. The berth fact clears the static Berth.Instances list first, because
 * instances register there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telranex.Spawn;
using UnityEngine;
using Xunit;
using ISpawnPoint = Telranex.Spawn.RelativeSpawnDistributor.ISpawnPoint;

public class Library1DistributorTests : EngineTest
{
    /// <summary>
    /// A fixed point on the y = 0 plane.
    /// </summary>
    public class Spot : IDistributablePoint
    {
        public Spot(float x, float z) => Position = new Vector3(x, 0, z);

        public Vector3 Position { get; }
    }

    /// <summary>
    /// Takes its position from its transform; owners are strings.
    /// </summary>
    public class Berth : OwnableObject<string, Berth>
    {
        public override Vector3 Position => transform.position;
    }

    private class Neighbours : RelativeSpawnDistributor
    {
        /// <summary>
        /// Exposes the distributor's neighbour table, mapping each neighbour point of a point to a
        /// float weight.
        /// </summary>
        public Dictionary<ISpawnPoint, float> Of(ISpawnPoint point) => spawnPointToComputePoints[point].ComputePoints;
    }

    /// <summary>
    /// Covers x and z from 0 to 8, with flat y.
    /// </summary>
    private static readonly Bounds Map = new Bounds(new Vector3(4, 0, 4), new Vector3(8, 0, 8));

    /// <summary>
    /// Numbers the quadrants 0 to 3, with x ≥ 4 adding 1 and z ≥ 4 adding 2; for example, (4.5,
    /// 0.5) is quadrant 1.
    /// </summary>
    private static int Quadrant(IDistributablePoint p) => (p.Position.x < 4 ? 0 : 1) + (p.Position.z < 4 ? 0 : 2);

    /// <summary>Points at (x + 0.5, z + 0.5) and (x + 1.5, z + 1.5) for each given corner x, z.</summary>
    private static List<IDistributablePoint> Pairs(params (int x, int z)[] corners) =>
        corners.SelectMany(c => new[] { new Spot(c.x + 0.5f, c.z + 0.5f), new Spot(c.x + 1.5f, c.z + 1.5f) })
            .Cast<IDistributablePoint>().ToList();

    /// <summary>Corners of the 2 x 2 cells of the map from x = fromX on.</summary>
    private static IEnumerable<(int, int)> Cells(int fromX) =>
        Enumerable.Range(0, 16).Select(k => (2 * (k / 4), 2 * (k % 4))).Where(c => c.Item1 >= fromX);

    [Fact]
    public void L4_HandsOutLeastOccupiedRegionsLevelByLevel()
    {
        var grid = new GridPointDistributor();
        // Sixteen cells with two points each, 32 points in all, split into 16 regions.
        grid.Initialize(Pairs(Cells(0).ToArray()), 16, Map, new System.Random(1));
        var picks = Enumerable.Range(0, 16).Select(_ => grid.GetPoint(null)).ToList();
        for (int round = 0; round < 4; round++)
        {
            // Within each run of four picks, every quadrant appears exactly once.
            Assert.Equal(4, picks.Skip(round * 4).Take(4).Select(Quadrant).Distinct().Count());
        }
        // Integer division by 2 gives a point's cell, for example 5.5 → 2; sixteen distinct cells
        // means one pick per cell.
        Assert.Equal(16, picks.Select(p => ((int)p.Position.x / 2, (int)p.Position.z / 2)).Distinct().Count());
        Assert.Equal(16, picks.Distinct().Count());
    }

    [Fact]
    public void L4_PredicateOccupyFreeAndFakeOccupancy()
    {
        // Indices 0 and 1 are in quadrant 0, 2 and 3 in quadrant 1, 4 and 5 in quadrant 2, and 6
        // and 7 in quadrant 3.
        var points = Pairs((0, 0), (4, 0), (0, 4), (4, 4));
        var grid = new GridPointDistributor();
        grid.Initialize(points, 4, Map, new System.Random(1));
        Assert.True(grid.OccupyPoint(points[0]));
        // Occupying a busy point fails, and freeing a free point fails too.
        Assert.False(grid.OccupyPoint(points[0]));
        // An occupied point counts toward its quadrant, so the other three quadrants come first.
        Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(_ => Quadrant(grid.GetPoint(null))).OrderBy(q => q));
        Assert.True(grid.FreePoint(points[0]));
        Assert.False(grid.FreePoint(points[0]));
        Assert.Equal(0, Quadrant(grid.GetPoint(null)));
        Assert.Equal(0, Quadrant(grid.GetPoint(p => p.Position.z < 4 && p.Position.x < 4)));
        // Both quadrant 0 points are now busy, so the predicate has nothing left to match.
        Assert.Null(grid.GetPoint(p => p.Position.z < 4 && p.Position.x < 4));

        // Quadrant 0 has points in one of its four cells, quadrant 1 in all four, the rest none.
        var lopsided = Pairs(Enumerable.Repeat((0, 0), 4).Concat(Cells(4).Where(c => c.Item2 < 4)).ToArray());
        int[] Counts(bool fake)
        {
            var distributor = new GridPointDistributor();
            distributor.Initialize(lopsided, 16, Map, new System.Random(1), fake);
            var counts = new int[4];
            for (int i = 0; i < 8; i++) counts[Quadrant(distributor.GetPoint(null))]++;
            return counts;
        }
        // Without fake occupancy, picks alternate between the two quadrants that have points.
        Assert.Equal(new[] { 4, 4, 0, 0 }, Counts(false));
        var withFake = Counts(true);
        // With fake occupancy, picks lean toward quadrant 1, whose cells all hold points.
        Assert.True(withFake[1] > withFake[0], string.Join(",", withFake));

        // Issue 8.2: with fake occupancy every free point still comes out before null.
        for (int seed = 0; seed < 6; seed++)
        {
            var distributor = new GridPointDistributor();
            distributor.Initialize(lopsided, 16, Map, new System.Random(seed), true);
            // Seventeen draws, cut at the first null, give 16 distinct points, so every point
            // comes out once before exhaustion.
            Assert.Equal(16, Enumerable.Range(0, 17).Select(_ => distributor.GetPoint(null)).TakeWhile(p => p != null).Distinct().Count());
        }
    }

    [Fact]
    public void L5_OldDistributorSpreadsOverCells()
    {
        var points = Pairs((0, 0), (4, 0), (0, 4), (4, 4));
        var grid = new GridPointDistributor_Old();
        grid.Initialize(points, 4, Map);
        // The first four picks cover each quadrant once, and GetPoints(4, ...) covers them again
        // with the four remaining points.
        var first = Enumerable.Range(0, 4).Select(_ => grid.GetPoint(0, null)).ToList();
        Assert.Equal(new[] { 0, 1, 2, 3 }, first.Select(Quadrant).OrderBy(q => q));
        var rest = grid.GetPoints(4, 0, null).ToList();
        Assert.Equal(new[] { 0, 1, 2, 3 }, rest.Select(Quadrant).OrderBy(q => q));
        Assert.Equal(8, first.Concat(rest).Distinct().Count());
        // All 8 points are taken, so a single pick returns null and a batch comes back empty.
        Assert.Null(grid.GetPoint(0, null));
        Assert.Empty(grid.GetPoints(2, 0, null));

        Assert.True(grid.FreePoint(points[0]));
        Assert.False(grid.FreePoint(points[0]));
        Assert.True(grid.FreePoint(points[7]));
        // points[7] is the only free point with x > 4, so it comes back, and a second try finds
        // nothing.
        Assert.Same(points[7], grid.GetPoint(0, p => p.Position.x > 4));
        Assert.Null(grid.GetPoint(0, p => p.Position.x > 4));
        // A random point is a free one, and it is occupied too.
        Assert.Same(points[0], grid.GetPoint(1, p => p.Position.x < 4));
        Assert.False(grid.OccupyPoint(points[0]));
        Assert.True(grid.FreePoint(points[0]));
        // Occupying fails while the point is taken and succeeds once it is freed.
        Assert.True(grid.OccupyPoint(points[0]));

        // Issues 12.3 and 12.20: a point on the map's max edge is in the last cell, and GetPoints
        // keeps to the predicate within a cell.
        var few = Pairs((0, 0));
        // Adds a third point on the map's far corner (8, 8).
        few.Add(new Spot(8, 8));
        var other = new GridPointDistributor_Old();
        other.Initialize(few, 4, Map);
        // Only few[1], at x = 1.5, passes the predicate.
        Assert.Same(few[1], Assert.Single(other.GetPoints(1, 0, p => p.Position.x > 1 && p.Position.x < 8)));
        Assert.Same(few[2], other.GetPoint(0, p => p.Position.x == 8));
    }

    [Fact]
    public void L6_RelativeDistributorWeighsNeighboursAndFrees()
    {
        Spot p0 = new Spot(0, 0), p1 = new Spot(4, 0), p2 = new Spot(10, 0);
        // Points at x = 0, 4 and 10 with a radius of 5.
        var distributor = new RelativePointDistributor<Spot>(new List<Spot> { p0, p1, p2 }, 5, new System.Random(1));
        Assert.Same(p0, distributor.GetPoint(0, p => p == p0));
        // p1 carries 1 - 4/5 of the busy p0's weight, p2 none.
        Assert.Same(p2, distributor.GetPoint(0, null));
        // Once freed, p2 is again the lightest point, since p1 still carries weight from the busy
        // p0.
        distributor.FreePoint(p2);
        Assert.Same(p2, distributor.GetPoint(0, null));
        Assert.Same(p1, distributor.GetPoint(0, null));
        // All three points are taken.
        Assert.Null(distributor.GetPoint(0, null));

        // FreeAllPoints frees all three points.
        distributor.FreeAllPoints();
        Assert.Same(p1, distributor.GetPoint(1, p => p == p1));
        // A taken point is not handed out again, even when the predicate allows only it.
        Assert.Null(distributor.GetPoint(0, p => p == p1));
        distributor.FreePoint(p1);
        Assert.Same(p1, distributor.GetPoint(0, p => p == p1));
        // The other two points are both still free, so two picks give two different points.
        Assert.Equal(2, new[] { distributor.GetPoint(0, null), distributor.GetPoint(0, null) }.Distinct().Count());
    }

    [Fact]
    public void L7_SpawnPointsFromOwnableObjectsByPriority()
    {
        // Issue 4.5: OwnableObject instances serve as the distributor's ISpawnPoint points.
        Berth.Instances.Clear();
        var berths = Enumerable.Range(0, 5).Select(i =>
        {
            var go = new GameObject("berth" + i);
            go.transform.position = new Vector3(10 * i, 0, 0);
            return go.AddComponent<Berth>();
        }).ToList();
        // Berths are registered in Berth.Instances by the time the engine has run, in creation
        // order.
        PlayerLoop.Play();
        Assert.Equal(berths, Berth.Instances);
        var distributor = new RelativeSpawnDistributor();
        // Setting startRandomWeight to 0 keeps every point's weight driven only by occupied
        // points.
        MainScene.Set(distributor, "startRandomWeight", 0f);
        RelativeSpawnDistributor.EventHandler occupied = null, freed = null;
        var points = berths.Cast<ISpawnPoint>().ToList();
        // Setup fills in the two handlers, and the test then calls them to report occupying and
        // freeing.
        distributor.Setup(points, ref occupied, ref freed);

        berths[0].SetOwner("crew");
        // A second owner is refused while the first one holds the berth.
        berths[0].SetOwner("other");
        Assert.Equal("crew", berths[0].Owner);
        occupied(points[0]);
        var counts = new int[5];
        for (int i = 0; i < 200; i++) counts[points.IndexOf(distributor.SelectSpawnPoint(null))]++;
        Assert.Equal(0, counts[0]);
        // Berths farther from the busy berth at x = 0 are picked much more often; x = 40 beats x =
        // 10 by more than four to one.
        Assert.True(counts[4] > 4 * counts[1], string.Join(",", counts));

        for (int i = 0; i < 20; i++)
        {
            // With (40, 0, 0) given, picks stay on the berths at 10 and 20, away from both that
            // position and the busy berth at 0.
            Assert.Contains(distributor.SelectSpawnPoint(null, new Vector3(40, 0, 0)), new[] { points[1], points[2] });
        }
        // The berth at x = 0 is busy, so only the one at x = 10 passes the predicate.
        Assert.Same(points[1], distributor.SelectSpawnPoint(p => p.GetPosition().x < 15));
        Assert.Null(distributor.SelectSpawnPoint(p => false));
        var batch = distributor.SelectSpawnPoints(10, null);
        var chosen = new List<ISpawnPoint>();
        while (batch.MoveNext()) chosen.Add(batch.Current);
        // Asking for 10 still yields only the four free berths.
        Assert.Equal(4, chosen.Distinct().Count());
        Assert.DoesNotContain(points[0], chosen);

        Frames(5);
        berths[0].Free();
        // The berth and the distributor are freed separately; both are needed before points[0]
        // returns to the picks.
        freed(points[0]);
        Assert.True(berths[0].IsFree);
        Assert.Equal(0.1f, berths[0].FreeTime, 3);
        Assert.Contains(points[0], Enumerable.Range(0, 50).Select(_ => distributor.SelectSpawnPoint(null)));

        // Issue 13.16: a full set of neighbours gives up its farthest one for a nearer point.
        var line = new[] { 0, 20, 30, 10 }.Select(x =>
        {
            var go = new GameObject("point" + x);
            go.transform.position = new Vector3(x, 0, 0);
            return (ISpawnPoint)go.AddComponent<Berth>();
        }).ToList();
        var nearest = new Neighbours();
        MainScene.Set(nearest, "computePointsCount", 2);
        nearest.Setup(line, ref occupied, ref freed);
        // With room for two neighbours, 20 and 30 fill the slots first, then 10 pushes out 30, the
        // farther one.
        Assert.Equal(new[] { 10f, 20f }, nearest.Of(line[0]).Keys.Select(p => p.GetPosition().x).OrderBy(x => x));
    }
}
