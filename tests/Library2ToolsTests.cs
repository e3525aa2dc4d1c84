/*
 * Tests static helpers for cameras, meshes, navigation, physics casts, timers, hashing and
 * connectivity on the test engine. The projection numbers show a 1920 by 1080 screen and a 60
 * degree vertical field of view. Each test builds its scene in code, and the navigation tests walk
 * on a 20 by 20 area around the origin. Geometry is checked vertex by vertex with Near. The
 * connection test points both process-wide HTTP proxies at a local TcpListener served on a
 * background task, and restores them and its static event handler in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Timer = Telranex.Timer;
using Telranex;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class Library2ToolsTests : EngineTest
{
    /// <summary>
    /// Passes when the two vectors differ by less than 1e-3 in length; on failure both are printed
    /// with four decimals.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected.ToString("F4") + " got " + actual.ToString("F4"));

    private static Camera MainCamera(Vector3 position)
    {
        // The MainCamera tag is what makes this camera Camera.main.
        var go = new GameObject("Camera") { tag = "MainCamera" };
        go.transform.position = position;
        return go.AddComponent<Camera>();
    }

    private static NavMeshAgent Agent()
    {
        // The walkable area is flat, 20 by 20 and centred on the origin, where new agents start.
        NavMesh.AddWalkableArea(new Bounds(Vector3.zero, new Vector3(20, 0, 20)));
        return new GameObject("Agent").AddComponent<NavMeshAgent>();
    }

    [Fact]
    public void L11_ProjectsOnScreenOrOntoTheBorderTowardsTheTarget()
    {
        var camera = MainCamera(Vector3.zero);
        // A point straight ahead at 10 projects to the screen centre; a point 100 to the right is
        // clamped onto the right border at centre height.
        Near(new Vector3(960, 540, 0), CameraUtils.WorldToScreenBounded(camera, new Vector3(0, 0, 10)));
        Near(new Vector3(1920, 540, 0), CameraUtils.WorldToScreenBounded(camera, new Vector3(100, 0, 10)));
        // Behind the camera the mirrored projection (960, 72) is on screen; the border above is returned instead.
        Near(new Vector3(960, 1080, 0), CameraUtils.WorldToScreenBounded(camera, new Vector3(0, 5, -10)));
        Near(new Vector3(0, 540, 0), CameraUtils.WorldToScreenBounded(camera, new Vector3(0, 0, -10)));

        // GUI y runs down: 2 up at 10 ahead is 187 px above the centre on screen.
        var gui = GUIUtils.WorldToGUIPoint(new Vector3(0, 2, 10));
        Assert.Equal(960f, gui.x, 2);
        // The offset is 540 * 2 / (10 * tan 30): half the screen height, scaled by the point's
        // height over the view's half-height at distance 10.
        Assert.Equal(540f - 540f * 2f / (10f * Mathf.Tan(30f * Mathf.Deg2Rad)), gui.y, 2);

        // A disabled cached camera is replaced by the current Camera.main.
        camera.enabled = false;
        var other = MainCamera(new Vector3(0, 2, 0));
        Assert.Same(other, CameraUtils.MainCamera);
        // The new camera is 2 up, level with the point, so the point lands on the centre line at
        // 540.
        Assert.Equal(540f, GUIUtils.WorldToGUIPoint(new Vector3(0, 2, 10)).y, 2);
    }

    [Fact]
    public void L12_BuildsFlatAndThickSectors()
    {
        // Angle 90, radius 2 and 4 arc points: vertex 0 is the centre and the arc runs through
        // -45, -15, 15 and 45 degrees, 30 apart, about +z.
        var flat = MeshUtils.CreateSector(90, 2, 4);
        var v = flat.vertices;
        Assert.Equal(5, v.Length);
        Near(new Vector3(-Mathf.Sqrt(2), 0, Mathf.Sqrt(2)), v[1]);
        Near(2 * new Vector3(Mathf.Sin(-15 * Mathf.Deg2Rad), 0, Mathf.Cos(15 * Mathf.Deg2Rad)), v[2]);
        Near(new Vector3(Mathf.Sqrt(2), 0, Mathf.Sqrt(2)), v[4]);
        // The triangles fan out from the centre, one per pair of neighbouring arc points.
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 0, 3, 4 }, flat.triangles.Take(9));
        // One arc point is raised to two, the sector's ends.
        Assert.Equal(3, MeshUtils.CreateSector(60, 1, 1).vertices.Length);

        // Each of the 3 arc points has four vertices, 12 in all: inner bottom, inner top, outer
        // bottom, outer top. The half-height grows with the radius: 5 at radius 10 and 5 * 2 / 10
        // = 1 at radius 2.
        var thick = MeshUtils.CreateSectorVolume(90, 2, 10, 3, 5);
        v = thick.vertices;
        var t = thick.triangles;
        Assert.Equal(12, v.Length);
        Assert.Equal(48, t.Length);
        var start = new Vector3(-Mathf.Sqrt(0.5f), 0, Mathf.Sqrt(0.5f));
        Near(start * 2 - Vector3.up, v[0]);
        Near(start * 2 + Vector3.up, v[1]);
        Near(start * 10 - Vector3.up * 5, v[2]);
        Near(start * 10 + Vector3.up * 5, v[3]);
        Near(new Vector3(0, 5, 10), v[7]);
        // The first 24 indices are the end cap at the first arc point (0..3), then the top (1, 3,
        // 7, 5), inner (5, 4, 0, 1) and outer (3, 2, 6, 7) quads up to the middle point, v[7]
        // being its outer top at 0 degrees; the last six close the cap at the last point (8..11).
        Assert.Equal(new[] { 1, 0, 2, 1, 2, 3, 1, 3, 7, 1, 7, 5, 5, 4, 0, 5, 0, 1, 3, 2, 6, 3, 6, 7 }, t.Take(24));
        Assert.Equal(new[] { 11, 10, 8, 11, 8, 9 }, t.Skip(42));

        // No thickness: the flat sector at the outer radius. 90 degrees of thickness at radius 10: 10 * tan(45) * 2.
        var outer = MeshUtils.CreateSectorVolume(90, 2, 10, 3).vertices;
        // The flat sector has four vertices: the centre plus three arc points at radius 10.
        Assert.Equal(4, outer.Length);
        Assert.Equal(10f, outer[1].magnitude, 3);
        Assert.Equal(20f, MeshUtils.CreateSectorVolumeByAngle(90, 2, 10, 3, 90).vertices[3].y, 3);
    }

    [Fact]
    public void L13_SamplePositionIterativeWidensTheRadiusUntilItHits()
    {
        NavMesh.AddWalkableArea(new Bounds(Vector3.zero, new Vector3(20, 0, 20)));
        var source = new Vector3(15, 0, 0);
        // The source is 5 beyond the area's edge at x 10, so it needs a radius of at least 5: this
        // is reached with a maximum of 9 and 5 steps, and never with a maximum of 4.
        Assert.True(NavMeshUtils.SamplePositionIterative(source, out var hit, 1, 9, 5, NavMesh.AllAreas));
        Near(new Vector3(10, 0, 0), hit.position);
        Assert.False(NavMeshUtils.SamplePositionIterative(source, out hit, 1, 4, 4, NavMesh.AllAreas));
        Assert.False(hit.hit);
        // One iteration tries only the minimum; two try both ends.
        Assert.False(NavMeshUtils.SamplePositionIterative(source, out _, 1, 9, 1, NavMesh.AllAreas));
        // Two tries use the radii 1 and 5, so the edge is reached; area mask 1 matches the area
        // and 1 << 3 doesn't.
        Assert.True(NavMeshUtils.SamplePositionIterative(source, out _, 1, 5, 2, new NavMeshQueryFilter { areaMask = 1 }));
        Assert.False(NavMeshUtils.SamplePositionIterative(source, out _, 1, 9, 5, new NavMeshQueryFilter { areaMask = 1 << 3 }));
        // Guarded arguments: negative distance, no iterations, empty mask.
        Assert.False(NavMeshUtils.SamplePositionIterative(source, out _, -1, 9, 5, NavMesh.AllAreas));
        Assert.False(NavMeshUtils.SamplePositionIterative(source, out _, 1, 9, 0, NavMesh.AllAreas));
        Assert.False(NavMeshUtils.SamplePositionIterative(source, out _, 1, 9, 5, 0));
    }

    [Fact]
    public void L13_Issue4_8_CloseToDestinationTheSteeredVelocityReachesAgentAndCache()
    {
        var agent = Agent();
        PlayerLoop.Play();
        Frames(1);
        // The destination is only 0.3 ahead while the agent moves sideways at 3.
        agent.destination = new Vector3(0, 0, 0.3f);
        agent.velocity = new Vector3(3, 0, 0);
        Vector3 velocity = new Vector3(3, 0, 0);
        float speed = 3;
        NavMeshAgentUtils.UpdateVelocity(agent, ref velocity, ref speed, 0.02f, 90, 50);

        // Steers from (3,0,0) toward desired (0,0,3.5) by acceleration 8 * deltaTime 0.02.
        var expected = new Vector3(3, 0, 0) + new Vector3(-3, 0, 3.5f).normalized * 0.16f;
        Near(expected, velocity);
        Near(expected, agent.velocity);
        // The speed passed by ref is set to the new velocity's magnitude.
        Assert.Equal(expected.magnitude, speed, 3);
    }

    [Fact]
    public void L13_AgentHelpersAccelerateBrakeAndDetectArrival()
    {
        var agent = Agent();
        PlayerLoop.Play();
        Frames(1);
        agent.destination = new Vector3(0, 0, 10);
        Vector3 velocity = Vector3.zero;
        float speed = 0;
        // From rest along the heading: 0.8 at the frame's end, 0.4 on average over it.
        NavMeshAgentUtils.UpdateVelocity(agent, ref velocity, ref speed, 0.1f, 90, 50);
        Near(new Vector3(0, 0, 0.8f), velocity);
        Near(new Vector3(0, 0, 0.4f), agent.velocity);
        // With acceleration 0 the velocity doesn't change, so the speed stays at 0.8.
        agent.acceleration = 0;
        NavMeshAgentUtils.UpdateVelocity(agent, ref velocity, ref speed, 0.1f, 90, 50);
        Assert.Equal(0.8f, speed, 4);
        Assert.False(NavMeshAgentUtils.HasReachedDestination(agent));

        // Far: accelerate by 2 * 0.5; 3 left of brake distance 6: half speed; none left: stop.
        NavMeshAgentUtils.UpdateSpeedCustom(agent, 6, 2, 3, 0.5f);
        // The agent's speed starts from 3.5, the desired speed in the previous test, and 3.5 + 1 =
        // 4.5.
        Assert.Equal(4.5f, agent.speed, 4);
        Assert.True(NavMeshAgentUtils.CheckForCustomSpeedControl(agent));
        agent.destination = new Vector3(0, 0, 3);
        NavMeshAgentUtils.UpdateSpeedCustom(agent, 6, 2, 3, 0.5f);
        Assert.Equal(3f, agent.speed, 4);
        // Brake distance 4 * 3 / 2 = 6: half of 4 at 3 left.
        NavMeshAgentUtils.UpdateSpeedWithCustomBrake(agent, 4, 3);
        Assert.Equal(2f, agent.speed, 4);
        agent.destination = Vector3.zero;
        NavMeshAgentUtils.UpdateSpeedCustom(agent, 6, 2, 3, 0.5f);
        Assert.Equal(0f, agent.speed);
        Frames(2);
        Assert.False(NavMeshAgentUtils.CheckForCustomSpeedControl(agent));
        Assert.False(NavMeshAgentUtils.CheckForCustomSpeedControl(new GameObject().AddComponent<NavMeshAgent>()));

        agent.destination = new Vector3(0, 0, 5);
        agent.stoppingDistance = 6;
        // A destination 5 away lies within a stopping distance of 6, so it counts as reached.
        Assert.True(NavMeshAgentUtils.HasReachedDestination(agent));
        agent.stoppingDistance = 0;
        agent.isStopped = true;
        Assert.True(NavMeshAgentUtils.HasReachedDestination(agent));
        agent.isStopped = false;
        agent.destination = new Vector3(0, 0, 50);
        // A destination outside the 20 by 20 area counts as reached, and so does an agent moved
        // off the area.
        Assert.True(NavMeshAgentUtils.HasReachedDestination(agent));
        agent.destination = new Vector3(0, 0, 5);
        agent.transform.position = new Vector3(40, 0, 0);
        Assert.True(NavMeshAgentUtils.HasReachedDestination(agent));
    }

    [Fact]
    public void L14_AttachesToTheSurfaceNearestTheOrigin()
    {
        var floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.size = new Vector3(10, 1, 10);
        var shelf = new GameObject("Shelf").AddComponent<BoxCollider>();
        shelf.size = new Vector3(10, 1, 10);
        shelf.transform.position = new Vector3(0, 3, 0);
        shelf.gameObject.layer = 8;
        // The floor's top is at 0.5 and the shelf spans 2.5..3.5 on layer 8; the origin at 1.5
        // lies between them.
        var origin = new Vector3(1, 1.5f, 1);

        // The shelf is met first from above, but the floor's top is nearer to the origin.
        var (found, position, hit) = PhysicsUtils.AttachPoint(origin, Vector3.down, 6, ~0);
        Assert.True(found);
        // The floor point straight below is 1 away, against 2 for the shelf's top.
        Near(new Vector3(1, 0.5f, 1), position);
        Assert.Same(floor, hit.collider);
        (found, position, hit) = PhysicsUtils.AttachPoint(origin, Vector3.down, 6, 1 << 8);
        Assert.Same(shelf, hit.collider);
        Near(new Vector3(1, 3.5f, 1), position);
        (_, position, _) = PhysicsUtils.AttachPoint(origin, Vector3.down * 3, 6, ~0, h => h.collider != floor);
        Near(new Vector3(1, 3.5f, 1), position);
        (found, position, _) = PhysicsUtils.AttachPoint(origin, Vector3.down, 6, ~0, h => false);
        Assert.False(found);
        Near(origin, position);

        // The box's centre rests half its height on the floor.
        (found, position, hit) = PhysicsUtils.AttachBox(origin, Vector3.one * 0.5f, Quaternion.identity, Vector3.down, 6, ~0);
        Assert.True(found);
        // Half extents of 0.5 put the box centre at 0.5 + 0.5 = 1 on the floor, and at 3.5 + 0.5 =
        // 4 on the shelf.
        Near(new Vector3(1, 1, 1), position);
        Assert.Same(floor, hit.collider);
        (found, position, _) = PhysicsUtils.AttachBox(origin, Vector3.one * 0.5f, Quaternion.identity, Vector3.down, 6, 1 << 8);
        Near(new Vector3(1, 4, 1), position);
        (found, position, _) = PhysicsUtils.AttachBox(origin, Vector3.one * 0.5f, Quaternion.identity, Vector3.down, 6, 1 << 9);
        Assert.False(found);
        Near(origin, position);
    }

    [Fact]
    public void L15_TimerFirstPassPauseRestartAndExpiry()
    {
        // A new timer starts expired, and ticking an expired timer leaves 0 time left rather than
        // going negative.
        var timer = new Timer(2);
        Assert.True(timer.Expired);
        timer.Tick(0.5f);
        Assert.True(timer.Expired);
        Assert.Equal(0f, timer.TimeLeft);

        timer.Restart();
        Assert.False(timer.Expired);
        timer.Tick(0.5f);
        // 0.5 of 2 has passed: 1.5 left, 0.75 left normalized and 0.25 passed normalized.
        Assert.Equal(1.5f, timer.TimeLeft, 4);
        Assert.Equal(0.75f, timer.TimeLeftNormalized, 4);
        Assert.Equal(0.25f, timer.TimePassedNormalized, 4);
        timer.Pause();
        // Ticks are ignored while the timer is paused.
        timer.Tick(1);
        Assert.Equal(1.5f, timer.TimeLeft, 4);
        timer.Resume();
        // A negative tick adds time, but only up to the duration of 2.
        timer.Tick(-5);
        Assert.Equal(2f, timer.TimeLeft, 4);
        // A tick of 3 overshoots, and the time left clamps to 0.
        timer.Tick(3);
        Assert.True(timer.Expired);
        Assert.Equal(0f, timer.TimeLeft);

        // A timer serialized to start full counts down from the first tick.
        var full = new Timer(2);
        // startState is set by name, as if it had been serialized.
        MainScene.Set(full, "startState", Timer.StartState.Full);
        Assert.False(full.Expired);
        full.Tick(0.5f);
        Assert.Equal(1.5f, full.TimeLeft, 4);
        full.ResetToZero();
        Assert.True(full.Expired);
    }

    [Fact]
    public void L15_TimerRestartOverloadsAndZeroInterval()
    {
        // The second argument is the time left at the start: 0.5 - 0.2 = 0.3.
        var timer = new Timer(2, 0.5f);
        timer.Tick(0.2f);
        Assert.Equal(0.3f, timer.TimeLeft, 4);
        timer.Pause();
        // Restart(5, 2) keeps the pause and leaves 5 - 2 = 3; a second value of 7, above the
        // duration, expires the timer; the one-argument Restart unpauses it with the full 4.
        timer.Restart(5, 2);
        Assert.Equal(3f, timer.TimeLeft, 4);
        Assert.True(timer.IsPaused);
        timer.Restart(5, 7);
        Assert.True(timer.Expired);
        timer.Restart(4);
        Assert.False(timer.IsPaused);
        Assert.Equal(4f, timer.TimeLeft);

        // With zero duration, the normalized values come out as 1 and 0 rather than from a
        // division by zero.
        var zero = new Timer(0, 0);
        Assert.Equal(1f, zero.TimePassedNormalized);
        Assert.Equal(0f, zero.TimeLeftNormalized);
        Assert.True(zero.Expired);
    }

    [Fact]
    public void L16_HashUtilsComputesAndComparesSha256()
    {
        // The result is a 32-byte SHA-256 digest, and its hex form is compared in lower case.
        var hash = HashUtils.Compute(Encoding.ASCII.GetBytes("abc"));
        Assert.Equal(32, HashUtils.HashSizeByte());
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Convert.ToHexString(hash).ToLowerInvariant());
        // The int overload hashes equal inputs to equal digests.
        Assert.True(HashUtils.Compare(HashUtils.Compute(7), HashUtils.Compute(7)));
        Assert.False(HashUtils.Compare(HashUtils.Compute(7), HashUtils.Compute(8)));
        // Arrays of different lengths compare as false, and so do two nulls.
        Assert.False(HashUtils.Compare(hash, hash.Take(31).ToArray()));
        Assert.False(HashUtils.Compare(null, null));
    }

    [Fact]
    public void L16_ChecksTheConnectionBlockingAndAsCoroutine()
    {
        // The sites are fixed in InternetUtils, so both clients are sent through a proxy on 127.0.0.1 that answers 200.
        var server = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint to
        // build the proxy address.
        server.Start();
        var seen = new List<string>();
        var serving = System.Threading.Tasks.Task.Run(() => Serve(server, seen));
        var proxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
        // Both the HttpClient and the WebRequest defaults are replaced so that every request goes
        // through the proxy; the old values are put back in finally.
        IWebProxy oldDefault = HttpClient.DefaultProxy, oldWeb = WebRequest.DefaultWebProxy;
        HttpClient.DefaultProxy = proxy;
        WebRequest.DefaultWebProxy = proxy;
        int checkedCount = 0;
        // Counts raises of the static event; the handler is detached in finally.
        EventHandler count = (s, e) => checkedCount++;
        InternetUtils.InternetConnectionChecked += count;
        try
        {
            var host = new GameObject("Host").AddComponent<InternetUtils>();
            PlayerLoop.Play();
            // Each answer is delayed 0.2 s, which sets the lower bound on both ping times.
            Assert.True(InternetUtils.CheckConnection());
            Assert.InRange(InternetUtils.LastUnitySitePingTime, 0.2f, 5f);
            Assert.InRange(InternetUtils.LastGoogleSitePingTime, 0.2f, 5f);
            Assert.True(CheckAsync(host));
            // The server task writes to seen, so it is read under the same lock. Through a proxy,
            // the request line carries the absolute URL, which is why the full form is recorded.
            lock (seen)
            {
                Assert.Equal(new[] { "GET http://unity3d.com/", "GET http://google.com/", "HEAD http://unity3d.com/" }, seen);
            }

            // Once the listener is stopped and the server task has ended, nothing answers, so both
            // checks must fail.
            server.Stop();
            serving.Wait(5000);
            Assert.False(InternetUtils.CheckConnection());
            Assert.False(CheckAsync(host));
            // Two raises in total are expected across the four checks above.
            Assert.Equal(2, checkedCount);
        }
        finally
        {
            InternetUtils.InternetConnectionChecked -= count;
            server.Stop();
            HttpClient.DefaultProxy = oldDefault;
            WebRequest.DefaultWebProxy = oldWeb;
        }
    }

    private static bool CheckAsync(MonoBehaviour host)
    {
        bool? result = null;
        host.StartCoroutine(InternetUtils.CheckInternetConnectionAsync(x => result = x, 5));
        // Polls up to 1000 times, sleeping 10 ms and running one frame each time, so the coroutine
        // advances until its callback sets result.
        for (int i = 0; i < 1000 && result == null; i++)
        {
            System.Threading.Thread.Sleep(10);
            Frames(1);
        }
        // Fails if the callback never ran within the polls.
        Assert.NotNull(result);
        return result.Value;
    }

    /// <summary>Answers every request with an empty 200 after 0.2 s and records its request line (method and URL).</summary>
    private static void Serve(TcpListener server, List<string> seen)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = server.AcceptTcpClient();
            }
            catch (SocketException)
            {
                // Stopping the listener makes the blocked accept throw, which ends the loop.
                return;
            }
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // The line is empty when the client closed without sending one.
                var line = reader.ReadLine() ?? "";
                lock (seen)
                {
                    // Drops the last space-separated part, the HTTP version, keeping the method
                    // and URL; with no space, LastIndexOf gives -1 and Math.Max turns that into an
                    // empty string.
                    seen.Add(line.Substring(0, Math.Max(0, line.LastIndexOf(' '))));
                }
                // Reads header lines until the blank line that ends them.
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                // The delay gives each ping a measurable time of at least 0.2 s.
                System.Threading.Thread.Sleep(200);
                // The answer is an empty 200 with Connection: close, and disposing the client at
                // the end of the using closes the connection.
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
        }
    }
}
