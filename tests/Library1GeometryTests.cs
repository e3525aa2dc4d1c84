/*
 * Checks the Telranex helper utilities against hand-worked values. These cover number helpers and
 * conversions, angle, quaternion and vector helpers, bounding shapes with containment and ray
 * hits, and bounds clamping. They also cover sector angles, random points in boxes, drop-force
 * solvers and speed updates. Near compares vectors within 1e-3 and prints both at four decimals
 * when the check fails.
 */
using System;
using System.Linq;
using Telranex;
using UnityEngine;
using Xunit;

public class Library1GeometryTests : EngineTest
{
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected.ToString("F4") + " got " + actual.ToString("F4"));

    [Fact]
    public void L10_NumberHelpersGiveDocumentedResults()
    {
        Assert.Equal(6, MathUtils.GreatestCommonDivisor(12, 18));
        // Signs are ignored: gcd(-4, 6) = 2, and gcd(0, 0) = 0.
        Assert.Equal(2, MathUtils.GreatestCommonDivisor(-4, 6));
        Assert.Equal(0, MathUtils.GreatestCommonDivisor(0, 0));
        // Modify adds a percentage, so 50 ± 20% gives 60 or 40; RemoveModifier undoes it, 60 / 1.2
        // = 50.
        Assert.Equal(60f, MathUtils.Modify(50, 20), 3);
        Assert.Equal(40f, MathUtils.Modify(50, -20), 3);
        Assert.Equal(50f, MathUtils.RemoveModifier(60, 20), 3);
        // x² - 3x + 2 has roots 2 and 1, larger first; a double root is listed once, and no real
        // root gives an empty result.
        Assert.Equal(new[] { 2f, 1f }, MathUtils.SolveQuadraticEquation(1, -3, 2));
        Assert.Equal(new[] { -1f }, MathUtils.SolveQuadraticEquation(1, 2, 1));
        Assert.Empty(MathUtils.SolveQuadraticEquation(1, 0, 1));
        // Both compute a·b/c: 2·6/3 = 4 and 10·3/6 = 5.
        Assert.Equal(4f, MathUtils.Proportion(2, 6, 3), 3);
        Assert.Equal(5f, CalculationsHelpUtils.CalculateProp(10, 3, 6), 3);
        Assert.Equal(220f, MathUtils.CalculatePBF(200, 5, 3), 3);
        Assert.Equal(220f, CalculationsHelpUtils.CalculatePBF(200, 5, 3), 3);
        // A last argument of 0 returns the base 200 unchanged; the two PBF helpers agree at 220.
        Assert.Equal(200f, CalculationsHelpUtils.CalculatePBF(200, 5, 0), 3);
        Assert.Equal(Mathf.PI / 2, MathUtils.ArcCotangent(0), 4);
        Assert.Equal(0.5f, MathUtils.SinSmoothing(0.5f), 4);
        Assert.Equal(1f, MathUtils.SinSmoothing(1f), 4);
        // LerpByParabola peaks at 1 at the midpoint t = 0.5.
        Assert.Equal(1f, MathUtils.LerpByParabola(0.5f), 4);
        // Exponential damping toward 10 over 0.1 at rate 10: exponent -10·0.1 = -1, giving about
        // 6.32.
        Assert.Equal(10f * (1f - Mathf.Exp(-1f)), 0f.Damp(10, 10, 0.1f), 3);
        // Rounds to the nearest multiple of 2: 7.3/2 = 3.65 → 4 → 8, and 6.9/2 = 3.45 → 3 → 6.
        Assert.Equal(8f, MathUtils.Round(7.3f, 2), 3);
        Assert.Equal(6f, MathUtils.Round(6.9f, 2), 3);
        // Issue 13.13: variance 4 spreads the samples with a standard deviation of 2.
        var samples = Enumerable.Range(0, 2000).Select(_ => MathUtils.RandomGaussian(1, 4).Item1).ToList();
        // The mean squared distance from the mean 1 should come close to the variance 4.
        Assert.InRange(samples.Select(x => (x - 1) * (x - 1)).Average(), 3.5f, 4.5f);
        Vector3 a = Vector3.zero, b = new Vector3(5, 5, 0), c = new Vector3(10, 0, 0), d = new Vector3(15, 5, 0);
        Near(c, MathUtils.GetBezierCurvePoint(a, b, c, 1));
        // A quadratic Bézier at t = 0.5 weighs a, b and c as 0.25, 0.5 and 0.25, which gives (5,
        // 2.5, 0).
        Near(new Vector3(5, 2.5f, 0), MathUtils.GetBezierCurvePoint(a, b, c, 0.5f));
        // A Catmull-Rom segment runs from b at t = 0 to c at t = 1.
        Near(b, MathUtils.GetCatmullRomCurvePoint(a, b, c, d, 0));
        Near(c, MathUtils.GetCatmullRomCurvePoint(a, b, c, d, 1));
        // Control points on one line give the straight length 10.
        Assert.Equal(10f, MathUtils.GetBezierCurveLength(a, new Vector3(5, 0, 0), c), 3);
        Assert.Equal(0f, MathUtils.GetBezierCurveLength(a, b, c, 0));

        // ToLong packs two ints and ToInts unpacks them, signs included.
        ConvertUtils.ToInts(ConvertUtils.ToLong(3, -5), out int left, out int right);
        Assert.Equal((3, -5), (left, right));
        // -1 in the high half and -2 in the low half make the bit pattern of -2.
        Assert.Equal(-2L, ConvertUtils.ToLong(-1, -2));
        // Cutoff truncates to two decimals.
        Assert.Equal(1.23f, 1.23456f.Cutoff(2));
        // A difference of 1e-7 counts as equal; 1e-3 does not.
        Assert.True(1f.NearlyEqual(1f + 1e-7f));
        Assert.False(1f.NearlyEqual(1.001f));
    }

    [Fact]
    public void L10_AngleAndVectorHelpersGiveDocumentedResults()
    {
        // Angles fold into the signed range around zero: 270 → -90, 370 → 10, -270 → 90.
        Assert.Equal(-90f, EulerUtils.ToLowestAngle(270), 3);
        Assert.Equal(10f, EulerUtils.ToLowestAngle(370), 3);
        Assert.Equal(90f, EulerUtils.ToLowestAngle(-270), 3);
        Near(new Vector3(-90, 10, 0), new Vector3(270, 370, 0).ToLowestEuler());
        // InvertAngle gives the same direction the other way round: 90 → -270, -90 → 270, and 0 →
        // 360.
        Assert.Equal(-270f, EulerUtils.InvertAngle(90));
        Assert.Equal(270f, EulerUtils.InvertAngle(-90));
        Assert.Equal(360f, EulerUtils.InvertAngle(0));

        float s = Mathf.Sin(30 * Mathf.Deg2Rad), co = Mathf.Cos(30 * Mathf.Deg2Rad);
        // Turning forward 30 degrees toward right gives (sin 30, 0, cos 30).
        Near(new Vector3(s, 0, co), QuaternionUtils.GetRotation(Vector3.forward, Vector3.right, 30) * Vector3.forward);
        // 200 degrees is more than the 90 between the two directions, so the turn stops at right.
        Near(Vector3.right, QuaternionUtils.GetRotation(Vector3.forward, Vector3.right, 200) * Vector3.forward);
        Assert.True(QuaternionUtils.GetRotation(Vector3.forward, Vector3.right, 0) == Quaternion.identity);
        // Going from forward to back about the up axis, 90 degrees lands on right.
        Near(Vector3.right, QuaternionUtils.GetRotation(Vector3.forward, Vector3.back, 90, Vector3.up) * Vector3.forward);
        // Directions that point the same way give identity, whatever the angle.
        Assert.True(QuaternionUtils.GetRotation(Vector3.forward, Vector3.forward * 2, 45, Vector3.up) == Quaternion.identity);
        // Issue 13.15: a full turn between opposite directions maps startDir onto endDir.
        Near(Vector3.left, QuaternionUtils.GetRotation(Vector3.right, Vector3.left, 180, Vector3.up) * Vector3.right);

        // Vector2 rotation by 90 turns (1, 0) counterclockwise into (0, 1).
        Vector2 turned = new Vector2(1, 0).Rotate(90);
        Near(new Vector3(0, 1, 0), turned);
        // A 90-degree turn about up takes right to back in Unity's left-handed frame.
        Near(Vector3.back, Vector3.right.Rotate(90, Vector3.up));
        var v = new Vector3(3, 4, 0);
        // Length 5 is neither strictly shorter nor strictly longer than 5.
        Assert.False(v.IsShorterThan(5));
        Assert.False(v.IsLongerThan(5));
        Assert.True(v.IsShorterThan(5.1f) && v.IsLongerThan(4.9f) && v.IsLowerThan(-5.1f));
        Assert.True(v.IsBiggerThan(Vector3.one) && Vector3.one.IsLowerThan(v));
        // The projection is clamped to the segment, so points past either end land on that end.
        Near(new Vector3(5, 0, 0), new Vector3(5, 3, 0).ProjectOnLineSegment(Vector3.zero, new Vector3(10, 0, 0)));
        Near(Vector3.zero, new Vector3(-4, 1, 0).ProjectOnLineSegment(Vector3.zero, new Vector3(10, 0, 0)));
        Near(new Vector3(10, 0, 0), new Vector3(14, 0, 0).ProjectOnLineSegment(Vector3.zero, new Vector3(10, 0, 0)));

        // The default plane measures from forward toward right; the XY plane measures toward up.
        Near(Vector3.right, VectorUtils.GetVectorFromAngle(90));
        Near(Vector3.up, VectorUtils.GetVectorFromAngle(90, VectorUtils.Vector2Plane.XY));
        // The two diagonals of the 2 by 2 square cross at (1, 1).
        Assert.True(VectorUtils.GetSegmentsIntersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), out var cross));
        Near(new Vector3(1, 1, 0), cross);
        Assert.False(VectorUtils.GetSegmentsIntersection(new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 1), new Vector2(2, 1), out _));
        // The lines would meet at (1, 1), but the first segment stops at (0.5, 0.5).
        Assert.False(VectorUtils.GetSegmentsIntersection(new Vector2(0, 0), new Vector2(0.5f, 0.5f), new Vector2(0, 2), new Vector2(2, 0), out _));
        Assert.True(VectorUtils.GetSegmentsIntersection3D(Vector3.zero, new Vector3(2, 0, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), out var cross3));
        Near(new Vector3(1, 0, 0), cross3);
        // The second segment is offset by 1 in z, so the two segments are skew and never meet.
        Assert.False(VectorUtils.GetSegmentsIntersection3D(Vector3.zero, new Vector3(2, 0, 0), new Vector3(1, -1, 1), new Vector3(1, 1, 1), out _));
        // Issue 13.17: lines that cross beyond both segments.
        Assert.False(VectorUtils.GetSegmentsIntersection3D(Vector3.zero, new Vector3(1, 0, 0), new Vector3(3, 1, 0), new Vector3(3, 2, 0), out _));
    }

    [Fact]
    public void L10_BoundingShapesContainAndIntersect()
    {
        var rect = new BoundingRect(new Vector2(5, 5), new Vector2(10, 10));
        // The rect spans 0..10 in x and y and ignores z.
        Assert.True(rect.Contains(new Vector3(3, 3, 5)));
        Assert.False(rect.Contains(new Vector3(11, 3, 0)));
        Assert.True(new BoundingRect().IsDefault);
        // BoundPoint clamps x from 15 to 10 and keeps z as it is.
        Near(new Vector3(10, 5, 7), rect.BoundPoint(new Vector3(15, 5, 7)));
        // A box spanning 8..12 is pushed back until its max edge reaches 10, which puts its center
        // at 8.
        Near(new Vector3(8, 5, 0), rect.Bound(new Bounds(new Vector3(10, 5), new Vector3(4, 2)), BoundingRect.BoundDirection.ClosestPoint));
        // A box spanning -3..1 is pushed until its min edge reaches 0, which puts its center at 2.
        Near(new Vector3(2, 5, 0), rect.Bound(new Bounds(new Vector3(-1, 5), new Vector3(4, 2)), BoundingRect.BoundDirection.ClosestPoint));
        // Width 12 is more than the rect's 10, so the box is centered on the rect.
        Near(new Vector3(5, 5, 0), rect.Bound(new Bounds(new Vector3(10, 5), new Vector3(12, 2)), BoundingRect.BoundDirection.ClosestPoint));
        Near(new Vector3(9, 5, 0), rect.Bound(new Bounds(new Vector3(10, 5), new Vector3(2, 2)), BoundingRect.BoundDirection.Center));
        Near(new Vector3(5, 5, 0), rect.Bound(new Bounds(new Vector3(10, 5), new Vector3(12, 2)), BoundingRect.BoundDirection.Center));
        // A rect already inside stays where it is.
        var moved = rect.Bound(new BoundingRect(new Vector2(3, 3), new Vector2(2, 2)), BoundingRect.BoundDirection.Center);
        Near(new Vector3(3, 3, 0), moved.Bounds.center);

        // The box is 4 long, rotated onto z, so it spans ±2 in z but only ±1 in x.
        var box = new OrientedBoundingBox(Vector3.zero, new Vector3(4, 2, 2), Quaternion.AngleAxis(90, Vector3.up));
        Assert.True(box.Contains(new Vector3(0, 0, 1.5f)));
        Assert.False(box.Contains(new Vector3(1.5f, 0, 0)));
        Assert.True(box.IntersectRay(new Ray(new Vector3(0, 0, -10), Vector3.forward), out float boxDistance));
        // The ray from z = -10 meets the face at z = -2, 8 away.
        Assert.Equal(8f, boxDistance, 3);
        Assert.True(GeometryUtils.IsInBox(new Vector3(0, 0, 1.5f), Vector3.zero, Quaternion.AngleAxis(90, Vector3.up), new Vector3(4, 2, 2)));
        Assert.False(GeometryUtils.IsInBox(new Vector3(1.5f, 0, 0), Vector3.zero, Quaternion.AngleAxis(90, Vector3.up), new Vector3(4, 2, 2)));

        var sphere = new BoundingSphere(Vector3.zero, 2);
        // A point exactly on the surface counts as inside.
        Assert.True(sphere.Contains(new Vector3(0, 2, 0)));
        Assert.False(sphere.Contains(new Vector3(0, 2.1f, 0)));
        Assert.True(sphere.IntersectRay(new Ray(new Vector3(-5, 0, 0), Vector3.right), out float sphereDistance));
        // The ray from x = -5 meets the sphere at x = -2, 3 away.
        Assert.Equal(3f, sphereDistance, 3);
        Assert.False(sphere.IntersectRay(new Ray(new Vector3(-5, 3, 0), Vector3.right), out _));
        // Issue 12.26: from inside the exit is hit; a sphere behind the origin is not.
        Assert.True(sphere.IntersectRay(new Ray(Vector3.zero, Vector3.right), out sphereDistance));
        Assert.Equal(2f, sphereDistance, 3);
        Assert.False(sphere.IntersectRay(new Ray(new Vector3(5, 0, 0), Vector3.right), out _));
    }

    [Fact]
    public void L10_BoundingCylinderContainsAndHitsNearSide()
    {
        // Issue 4.6: y range 3..7 comes from center.y, Contains is real, the nearer root wins.
        var cylinder = new BoundingCylinder(new Vector3(0, 5, 0), 2, 4);
        Assert.True(cylinder.Contains(new Vector3(1, 6, 1)));
        // Points exactly on the bottom face at full radius count as inside.
        Assert.True(cylinder.Contains(new Vector3(0, 3, 2)));
        Assert.False(cylinder.Contains(new Vector3(0, 7.5f, 0)));
        Assert.False(cylinder.Contains(new Vector3(0, 2.5f, 0)));
        // The radial distance is √4.5 ≈ 2.12, beyond the radius 2.
        Assert.False(cylinder.Contains(new Vector3(1.5f, 5, 1.5f)));
        Assert.True(cylinder.IntersectRay(new Ray(new Vector3(-10, 5, 0), Vector3.right), out float distance));
        // The ray from x = -10 meets the side at x = -2, 8 away; the ray from z = 10 meets it at z
        // = 2, also 8 away.
        Assert.Equal(8f, distance, 3);
        Assert.True(cylinder.IntersectRay(new Ray(new Vector3(0, 6, 10), Vector3.back), out distance));
        Assert.Equal(8f, distance, 3);
        // A ray at y = 8 passes above the top; one at z = 3 passes outside the radius; one
        // pointing away never reaches the cylinder.
        Assert.False(cylinder.IntersectRay(new Ray(new Vector3(-10, 8, 0), Vector3.right), out _));
        Assert.False(cylinder.IntersectRay(new Ray(new Vector3(-10, 5, 3), Vector3.right), out _));
        Assert.False(cylinder.IntersectRay(new Ray(new Vector3(-10, 5, 0), Vector3.left), out _));
    }

    [Fact]
    public void L10_BoundsUtilsMovesChildInsideParent()
    {
        // Issue 4.7: an overflow on the max side ends at the max edge, on the min side at the min edge.
        var parent = new Bounds(new Vector3(5, 5, 5), new Vector3(10, 10, 10));
        var child = new Bounds(new Vector3(10, 5, 5), new Vector3(4, 2, 2));
        BoundsUtils.BoundByParent(ref child, parent);
        // The child spans 8..12 in x and is moved to 6..10; y and z already fit and keep 4..6.
        Near(new Vector3(6, 4, 4), child.min);
        Near(new Vector3(10, 6, 6), child.max);
        child = new Bounds(new Vector3(-1, 5, 11), new Vector3(4, 2, 2));
        BoundsUtils.BoundByParent(ref child, parent);
        // x -3..1 becomes 0..4 (center 2), and z 10..12 becomes 8..10 (center 9).
        Near(new Vector3(2, 5, 9), child.center);
        child = new Bounds(new Vector3(4, 4, 4), new Vector3(2, 2, 2));
        BoundsUtils.BoundByParent(ref child, parent);
        Near(new Vector3(4, 4, 4), child.center);
        child = new Bounds(new Vector3(10, 5, 5), new Vector3(4, 2, 2));
        BoundsUtils.BoundByParent(ref child, parent, BoundsUtils.BoundDirection.ToCenter);
        // ToCenter also ends at x center 8 here.
        Near(new Vector3(8, 5, 5), child.center);
        child = new Bounds(new Vector3(20, 0, 0), new Vector3(12, 2, 2));
        BoundsUtils.BoundByParent(ref child, parent);
        // A child wider than the parent is centered on the parent on all three axes, even y and z,
        // which would fit.
        Near(parent.center, child.center);
        for (int i = 0; i < 5; i++)
        {
            Assert.True(parent.Contains(BoundsUtils.RandomPoint(parent)));
        }
    }

    [Fact]
    public void L10_SectorsDropsAndSpeeds()
    {
        // With zero spread the angles are fixed: 45 then 22.5 for a 90-degree sector.
        Assert.Equal(new[] { 45f, 22.5f }, GeometryUtils.GetSectorRandomAngles(2, 90, 0));
        Assert.Equal(45f, GeometryUtils.GetSectorRandomAngle(90, 0), 3);
        Assert.Equal(90f, GeometryUtils.GetSectorRandomAngle(-1, 0), 3);
        float spread = GeometryUtils.GetSectorRandomAngle(90, 5);
        // A spread of 5 still stays inside the 0..90 sector.
        Assert.InRange(spread, 0f, 90f);
        for (int i = 0; i < 5; i++)
        {
            var p = GeometryUtils.GetRandomPointInBox(Vector3.one, Quaternion.AngleAxis(30, Vector3.up), new Vector3(4, 2, 1));
            // Random points from a rotated box always pass the containment test for that same box.
            Assert.True(GeometryUtils.IsInBox(p, Vector3.one, Quaternion.AngleAxis(30, Vector3.up), new Vector3(4, 2, 1)));
        }

        var arc = SpawnUtils.GetRandomDirectionsInArc(Vector3.forward * 3, 2, 30, 90, 0);
        // The first direction is forward raised by 30 degrees; the second turns toward negative x
        // with the same rise.
        Near(new Vector3(0, 0.5f, Mathf.Cos(30 * Mathf.Deg2Rad)), arc[0]);
        Assert.True(arc[1].x < 0 && arc[1].y > 0.49f);
        // Covering 6 at a horizontal speed of 3 takes 2 s, so under gravity 10 the upward speed is
        // 10·2/2 = 10.
        Near(new Vector3(3, 10, 0), SpawnUtils.CalculateDropForcesByHorizontalSpeed(1, Vector3.zero, new Vector3(6, 0, 0), 0, 3, -10)[0]);
        foreach (var force in SpawnUtils.CalculateDropForcesByHorizontalSpeed(3, Vector3.zero, new Vector3(6, 0, 0), 2, 3, -10))
        {
            // Flight time is 2·vy/g; each landing point ends exactly 2 from the target.
            float flight = 2 * force.y / 10;
            Assert.Equal(2f, (new Vector3(force.x, 0, force.z) * flight - new Vector3(6, 0, 0)).magnitude, 2);
        }
        // A peak height of 5 under gravity 10 needs vy = √(2·10·5) = 10 and a flight of 2 s. The
        // three landings fall between 1 and 3 short of x = 10.
        var heightForces = SpawnUtils.CalculateDropForcesByMaxHeight(3, Vector3.zero, new Vector3(10, 0, 0), 1, 3, 5, -10, 90);
        Assert.Equal(3, heightForces.Count);
        foreach (var force in heightForces)
        {
            Assert.Equal(10f, force.y, 3);
            var landing = new Vector3(force.x, 0, force.z) * 2 - new Vector3(10, 0, 0);
            Assert.InRange(landing.magnitude, 0.999f, 3.001f);
            Assert.True(landing.x < 0);
        }

        float speed = 0;
        MovementUtils.CalculateSpeed(ref speed, out float frameSpeed, 1, 10, 0, 5);
        // Speed reaches the cap 5, while the per-frame value is 3.75, below the cap.
        Assert.Equal((5f, 3.75f), (speed, frameSpeed));
        speed = 7;
        MovementUtils.CalculateSpeed(ref speed, out frameSpeed, 1, 0, 0, 5);
        // With the second argument at 0, a speed of 7 above the cap 5 is left unchanged.
        Assert.Equal((7f, 7f), (speed, frameSpeed));
        // Clamps to 0..10: 5 stays, 20 becomes 10, and -3 becomes 0.
        Assert.Equal(5f, MovementUtils.CalculateSpeedWithCustomBrake(5, 10, 2), 3);
        Assert.Equal(10f, MovementUtils.CalculateSpeedWithCustomBrake(20, 10, 2), 3);
        Assert.Equal(0f, MovementUtils.CalculateSpeedWithCustomBrake(-3, 10, 2), 3);
    }
}
