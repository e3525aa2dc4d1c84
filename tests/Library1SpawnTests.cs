/*
 * Exercises Telranex's Spawner and Dropping in a simulated scene. A spawner subclass records spawn
 * and unspawn calls as text. The tests move the main camera over a 100 by 100 terrain and compare
 * that record after a number of frames, covering pooling, removal and a change of graphic range.
 * The Dropping tests advance frames by hand at 0.02 s and call each throw's Update, then check its
 * velocity, scale, landing place and completion or timeout callbacks.
 */
using System.Collections.Generic;
using Telranex;
using UnityEngine;
using Xunit;

public class Library1SpawnTests : EngineTest
{
    /// <summary>A spawner of named points, visible within range of the camera; each test closes it over its own type.</summary>
    public abstract class Field<TSelf> : Spawner<TSelf, Field<TSelf>.Item, object> where TSelf : Field<TSelf>
    {
        public class Item : SpawnObjectData
        {
            public string name;
            public Vector3 position;

            /// <summary>
            /// Instance is the singleton of TSelf, so changing range changes visibility for every
            /// item of that spawner. Example: camera (5, 0, 5) and item (1, 0, 1) are about 5.66
            /// apart, which is within 10.
            /// </summary>
            public override bool CheckVisibility() =>
                Vector3.Distance(position, CameraUtils.MainCamera.transform.position) <= Instance.range;

            public override void FillPositions(ref List<Vector3> positions) => positions.Add(position);
        }

        public float range = 10;
        public readonly List<string> log = new List<string>();

        protected override void InitializeSpawner() { }
        protected override void OnSpawnerDestroy() { }
        protected override void OnInitialized() { }
        protected override void FillPool() { }
        protected override int GetMaxObjectsCount() => 8;
        /// <summary>
        /// Returns the live range field, which lets L3_GridIsRebuiltWhenGraphicRangeChanges change
        /// the grid just by assigning range.
        /// </summary>
        protected override float GetGraphicRangeMaximum() => range;
        protected override void OnUpdate() { }

        protected override void SpawnObject(Item data, out object spawnObject)
        {
            // A plain object is enough as the spawned thing, because tests check only the logged
            // names.
            spawnObject = new object();
            log.Add("spawn " + data.name);
        }

        /// <summary>
        /// Looks the name up through SpawnObjectToData, so the mapping must still hold the object
        /// when UnspawnObject is called.
        /// </summary>
        protected override void UnspawnObject(object spawnObject) => log.Add("unspawn " + SpawnObjectToData[spawnObject].name);

        public Item Add(string name, float x, float z)
        {
            // The pooled item is handed back as it comes. L3 checks that an item pushed back by
            // Remove is the one returned by the next Add.
            var item = PullFromPool();
            item.name = name;
            item.position = new Vector3(x, 0, z);
            return item;
        }

        public void Remove(Item item) => PushToPool(item);
    }

    public class WalkField : Field<WalkField> { }

    public class RangeField : Field<RangeField> { }

    private Transform camera;

    /// <summary>A 100 x 100 terrain, a main camera at (5, 0, 5) and the spawner, played for one frame.</summary>
    private T Scene<T>() where T : Component
    {
        // A main camera left from an earlier test is disabled, so the camera made here serves as
        // the main camera.
        var stale = CameraUtils.MainCamera;
        if (stale != null) stale.enabled = false;
        new GameObject("terrain").AddComponent<Terrain>().terrainData = new TerrainData { size = new Vector3(100, 10, 100) };
        var eye = new GameObject("camera") { tag = "MainCamera" };
        eye.AddComponent<Camera>();
        camera = eye.transform;
        camera.position = new Vector3(5, 0, 5);
        var spawner = new GameObject("spawner").AddComponent<T>();
        PlayerLoop.Play();
        // One played frame lets the spawner start before any items are added.
        Frames(1);
        return spawner;
    }

    [Fact]
    public void L3_SpawnsAroundCameraAndUnspawnsLeftCells()
    {
        var field = Scene<WalkField>();
        // Distances from (5, 0, 5) are: near 3, edge about 5.66, mid about 28.3, far about 127.
        // Only near and edge are within range 10.
        var near = field.Add("near", 8, 5);
        var edge = field.Add("edge", 1, 1);
        var mid = field.Add("mid", 25, 25);
        var far = field.Add("far", 95, 95);
        // Nothing spawns in the first four frames; spawning happens on the fifth.
        Frames(4);
        Assert.Empty(field.log);
        Frames(1);
        Assert.True(near.IsObjectSpawned && edge.IsObjectSpawned);
        Assert.False(mid.IsObjectSpawned || far.IsObjectSpawned);

        field.log.Clear();
        // At (9.5, 0, 9.5), edge is about 12.02 away and leaves range, while near stays at about
        // 4.74. At (95, 0, 95), near leaves and far, now at distance 0, spawns.
        camera.position = new Vector3(9.5f, 0, 9.5f);
        Frames(5);
        Assert.Equal(new[] { "unspawn edge" }, field.log);
        camera.position = new Vector3(95, 0, 95);
        Frames(5);
        Assert.Equal(new[] { "unspawn edge", "unspawn near", "spawn far" }, field.log);
        Assert.Same(far, Assert.Single(field.SpawnObjectToData).Value);

        // Removing a spawned item clears its spawned state without adding an unspawn entry to the
        // log. The pool then returns the same item to the next Add, and 'again' at (90, 0, 90) is
        // about 7.07 from the camera, so it spawns.
        field.Remove(far);
        Assert.False(far.IsObjectSpawned);
        Assert.Empty(field.SpawnedObjects);
        Assert.DoesNotContain(far, field.SpawnDatas);
        Assert.Same(far, field.Add("again", 90, 90));
        Frames(5);
        Assert.Equal(new[] { "unspawn edge", "unspawn near", "spawn far", "spawn again" }, field.log);

        // Issue 8.1: a data pulled and pushed back before the next Update takes no cell and never spawns.
        var gone = field.Add("gone", 92, 92);
        field.Remove(gone);
        Frames(5);
        Assert.False(gone.IsObjectSpawned);
        Assert.Single(field.SpawnedObjects);
        Assert.Equal(4, field.log.Count);
    }

    [Fact]
    public void L3_GridIsRebuiltWhenGraphicRangeChanges()
    {
        // Issue 4.2: at range 10 the far point sits in a cell outside the camera's window; at
        // range 200 the grid shrinks to one cell and the now visible point spawns.
        var field = Scene<RangeField>();
        var far = field.Add("far", 95, 95);
        // At range 10, the point about 127 away stays unspawned for six frames.
        Frames(6);
        Assert.False(far.IsObjectSpawned);
        field.range = 200;
        Frames(5);
        Assert.True(far.IsObjectSpawned);
        field.range = 10;
        Frames(5);
        Assert.Equal(new[] { "spawn far", "unspawn far" }, field.log);
    }

    /// <summary>
    /// Dropping is driven by hand: each step plays one 0.02 s frame and passes Time.deltaTime to
    /// every throw's Update.
    /// </summary>
    private static void Fly(int frames, params Dropping[] drops)
    {
        for (int i = 0; i < frames; i++)
        {
            PlayerLoop.Frame(0.02f);
            foreach (var drop in drops) drop.Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// The collider and collider events sit on the body itself, and maxScale 2 is the size the
    /// object grows to.
    /// </summary>
    private static Dropping Thrown(string name, Vector3 position, float gravity, out GameObject body)
    {
        body = new GameObject(name);
        body.transform.position = position;
        var drop = new Dropping();
        drop.Setup(new Dropping.SetupArgs
        {
            gravity = gravity,
            collider = body.AddComponent<BoxCollider>(),
            colliderEvents = body.AddComponent<ColliderEvents>(),
            gameObject = body,
            maxScale = Vector3.one * 2,
        });
        return drop;
    }

    [Fact]
    public void L8_ThrownObjectGrowsFallsAndSettlesOrTimesOut()
    {
        bool? refused = null;
        // A Dropping that was never set up refuses Start by calling back with false.
        new Dropping().Start(Vector3.right, ok => refused = ok);
        Assert.False(refused);

        new GameObject("floor").AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        var rock = Thrown("rock", new Vector3(0, 2.5f, 0), -9.8f, out var rockBody);
        var lost = Thrown("lost", new Vector3(100, 0, 0), 9.8f, out _);
        PlayerLoop.Play();
        bool? rockResult = null, lostResult = null;
        rock.Start(Vector3.right, ok => rockResult = ok);
        lost.Start(Vector3.zero, ok => lostResult = ok);
        refused = null;
        // A second Start on a running throw is refused the same way, and the first throw keeps
        // running.
        rock.Start(Vector3.up, ok => refused = ok);
        Assert.False(refused);
        Assert.True(rock.IsStarted);

        Fly(10, rock, lost);
        // After 10 frames, i.e. 0.2 s, the velocity is 9.8 × 0.2 = 1.96 downward for both throws,
        // and the scale is 0.4 on the way to 2.
        Assert.Equal(0.4f, rockBody.transform.localScale.x, 3);
        Assert.Equal(-1.96f, rock.Velocity.y, 3);
        Assert.Equal(-1.96f, lost.Velocity.y, 3);
        Fly(30, rock, lost);
        Assert.Null(rockResult);
        Fly(15, rock, lost);
        Assert.True(rockResult);
        Assert.False(rock.IsStarted);
        Assert.True(rockBody.transform.localScale == Vector3.one * 2);
        // Landed on the floor's top (0.5) near 0.55 s, half grown, and stayed where it settled.
        Assert.InRange(rockBody.transform.position.x, 0.5f, 0.6f);
        Assert.InRange(rockBody.transform.position.y, 1f, 1.1f);
        Assert.True(rockBody.GetComponent<Rigidbody>().isKinematic);
        Assert.False(rockBody.GetComponent<BoxCollider>().enabled);

        // lost, at x 100 beyond the floor, has flown 55 frames so far. It has no result at 225
        // frames (4.5 s) but false by 255 frames (5.1 s), so it times out between the two.
        Fly(170, lost);
        Assert.Null(lostResult);
        Fly(30, lost);
        Assert.False(lostResult);

        // Issue 12.30: a throw that timed out while touching the floor leaves no contact behind,
        // so a hop after it comes back down instead of settling at its top, near 1.77.
        var stuck = Thrown("stuck", new Vector3(-8, 0.5f, 5), -9.8f, out var stuckBody);
        bool? held = null, hopped = null;
        stuck.Start(Vector3.zero, ok => held = ok);
        // 260 frames, i.e. 5.2 s, let the throw resting on the floor's top time out.
        Fly(260, stuck);
        Assert.False(held);
        stuck.Start(Vector3.up * 5, ok => hopped = ok);
        Fly(150, stuck);
        Assert.True(hopped);
        Assert.InRange(stuckBody.transform.position.y, 1f, 1.5f);
    }
}
