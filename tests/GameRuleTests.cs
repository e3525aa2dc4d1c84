/*
 * Checks the game's models and small components inside the engine test harness. Each fact builds
 * plain models or GameObjects with components and sets private serialized fields through
 * MainScene.Set. It then starts the engine with PlayerLoop.Play, steps it with Frames, and asserts
 * on event counts, states and transforms. Components that receive models through Construct get
 * them before PlayerLoop.Play starts them. The controller fact empties the static
 * IInteractionSpot.Collection before and after it runs, so spots from other facts don't leak in.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Mode = PlayerInteractionMode;

/// <summary>Rules of the game's models and small components, in-process.</summary>
public class GameRuleTests : EngineTest
{
    /// <summary>Records what SetInteractionMode does to a spot of one mode.</summary>
    private class Spot : IInteractionSpot
    {
        /// <summary>
        /// Stays null until the controller calls Enable or Disable, so reading On.Value later also
        /// proves that the spot was touched.
        /// </summary>
        public bool? On;
        public Mode MyInteractionMode { get; set; }
        public void Enable() => On = true;
        public void Disable() => On = false;
    }

    /// <summary>
    /// With worldPositionStays false the new object keeps its zero local transform, so it sits
    /// exactly at the parent's position.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// The lamp fact tells the materials apart only by their names, through Shown.
    /// </summary>
    private static Material Mat(string name) => new Material(Shader.Find("Standard")) { name = name };

    /// <summary>
    /// Allows 1e-3 of distance error and prints both vectors when the check fails.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " vs " + actual);

    [Fact]
    public void SubmarineModel_DamageClampsReportsActualAndDestroysOnceRestoreUsesAbsolute()
    {
        // A fresh model starts at 100 hull, as the 70 left after the first hit shows.
        var model = new SubmarineModel();
        var taken = new List<SubmarineModel.DamageTakenArgs>();
        int changed = 0, destroyed = 0, restored = 0;
        model.DamageTaken += (_, e) => taken.Add(e);
        model.HullDurabilityChanged += (_, _) => changed++;
        model.SubmarineDestroyed += (_, _) => destroyed++;
        model.HullDurabilityRestored += (_, _) => restored++;

        // The sign of the amount is ignored, so -30 takes 30 and leaves 70.
        model.TakeDamage(-30f, false);
        Assert.Equal(70f, model.HullDurability);
        // The hit of 90 against 70 left is clamped to 0 and reported as -70, the damage actually
        // applied with its sign flipped, and it destroys the submarine.
        model.TakeDamage(90f, true);
        Assert.Equal(0f, model.HullDurability);
        Assert.True(model.IsDestroyed);
        // Damage after destruction still raises DamageTaken (with 0) and HullDurabilityChanged,
        // but SubmarineDestroyed does not fire again.
        model.TakeDamage(10f, false);
        Assert.Equal(new[] { -30f, -70f, 0f }, taken.Select(x => x.damage));
        Assert.Equal(new[] { false, true, false }, taken.Select(x => x.isEnemyAttack));
        Assert.Equal(1, destroyed);
        // Three changes, one per TakeDamage call, the zero hit included.
        Assert.Equal(3, changed);

        // Restoring also uses the absolute value, so -40 from 0 gives 40.
        model.RestoreHullDurability(-40f);
        Assert.Equal(40f, model.HullDurability);
        // Clamped at 100; each restore raises one more change, so 3 + 2 = 5.
        model.RestoreHullDurability(500f);
        Assert.Equal(100f, model.HullDurability);
        Assert.Equal(5, changed);
        Assert.Equal(2, restored);
        // Callers pass the negated y, so y = -10 is depth 1310.
        Assert.Equal(1310f, model.GetDepthByYPosition(10f));
        // Issue 12.11: setting the depth tells its listeners.
        int depths = 0;
        // The handler is subscribed before the assignment, so the single count comes from that
        // assignment alone.
        model.DepthChanged += (_, _) => depths++;
        model.Depth = 1320f;
        Assert.Equal(1, depths);
    }

    [Fact]
    public void PlayerModel_SpotEventsOnlyOnRealChangeModeEventOnEveryAssignment()
    {
        var model = new PlayerModel();
        int spots = 0, modes = 0;
        model.NearbyInteractionSpotsChanged += (_, _) => spots++;
        model.InteractionModeChanged += (_, _) => modes++;

        // The second add of the same mode is ignored and raises no event.
        model.AddInteractionSpot(Mode.Person);
        model.AddInteractionSpot(Mode.Person);
        Assert.Equal(1, spots);
        // With only Person nearby there is nothing to switch to.
        Assert.False(model.CanChangeInteractionMode);
        model.AddInteractionSpot(Mode.Submarine);
        Assert.True(model.CanChangeInteractionMode);
        // Removing a mode that isn't nearby raises nothing; the count of 2 comes from the
        // Submarine add.
        model.RemoveInteractionSpot(Mode.LeftTurret);
        Assert.Equal(2, spots);
        // Removing Submarine leaves only Person, so switching is off again.
        model.RemoveInteractionSpot(Mode.Submarine);
        Assert.Equal(3, spots);
        Assert.False(model.CanChangeInteractionMode);

        // Every assignment raises InteractionModeChanged, even one that keeps the same value, so
        // there are 2 events.
        model.CurInteractionMode = Mode.Person;
        model.CurInteractionMode = Mode.Person;
        Assert.Equal(2, modes);
    }

    /// <summary>
    /// Gets its PlayerModel only through Zenject's Construct call, so model shows which instance
    /// the container injected.
    /// </summary>
    private class Listener : MonoBehaviour
    {
        public PlayerModel model;

        [Zenject.Inject]
        public void Construct(PlayerModel playerModel) => model = playerModel;
    }

    [Fact]
    public void ProjectInstaller_QueuesHiddenUiOutsideTheContextsScene()
    {
        // Issue 12.8: the scene pass does not reach this UI, so only the installer's queue injects it.
        var ui = new GameObject("UI");
        // The UI root carries UIInitializer, and the listener under it is inactive, so it can only
        // be reached through the installer.
        ui.AddComponent<UIInitializer>();
        var hidden = Child(ui, "Hidden");
        hidden.SetActive(false);
        var listener = hidden.AddComponent<Listener>();
        // RootModel stays in the first scene, and the final Assert.Same requires that the bound
        // PlayerModel is exactly this root's instance.
        var root = new GameObject("Root").AddComponent<RootModel>();
        var context = new GameObject("Context");
        // The context goes into a freshly created scene, which leaves the UI and the root outside
        // it.
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(context, UnityEngine.SceneManagement.SceneManager.CreateScene("Context"));
        // The installer is registered before PlayerLoop.Play, so it is in place when the context
        // installs.
        context.AddComponent<Zenject.SceneContext>().Installers.Add(context.AddComponent<ProjectInstaller>());
        PlayerLoop.Play();
        Assert.Same(root.playerModel, listener.model);
    }

    [Fact]
    public void RootModel_GameFinishedOnceWithTrueAndNeverBack()
    {
        var root = new GameObject("Root").AddComponent<RootModel>();
        var seen = new List<bool>();
        // The handler reads the property while the event is being raised. The two recorded
        // entries, false then true, come from four assignments.
        root.GameFinished += (_, _) => seen.Add(root.IsGameFinished);
        root.IsGameFinished = false;
        root.IsGameFinished = true;
        root.IsGameFinished = false;
        root.IsGameFinished = true;
        Assert.True(root.IsGameFinished);
        Assert.Equal(new[] { false, true }, seen);
    }

    [Fact]
    public void InteractionModeController_NearestStationTogglesSpotsAndStopsWhenDestroyed()
    {
        // The static collection may hold spots from earlier facts, and they would also be toggled.
        IInteractionSpot.Collection.Clear();
        var person = new Spot { MyInteractionMode = Mode.Person };
        var console = new Spot { MyInteractionMode = Mode.Submarine };
        IInteractionSpot.Collection.AddRange(new[] { person, console });
        var playerModel = new PlayerModel();
        var submarineModel = new SubmarineModel();
        var player = new GameObject("Player");
        var controller = player.AddComponent<InteractionModeController>();
        // Sets the key the controller polls for switching modes.
        MainScene.Set(controller, "interactKey", KeyCode.F);
        controller.Construct(playerModel, submarineModel);
        // Builds a trigger box with an InteractionSpotTag of the given mode; the controller learns
        // of it only through OnTriggerEnter.
        Collider Station(Mode mode, Vector3 position)
        {
            var go = new GameObject(mode.ToString());
            go.transform.position = position;
            MainScene.Set(go.AddComponent<InteractionSpotTag>(), "interactionMode", mode);
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            return box;
        }
        // Holds F for one frame and then releases it for one, so each call counts as a single
        // press and the next call starts a fresh one.
        void PressF()
        {
            Input.SetKey(KeyCode.F, true);
            Frames(1);
            Input.SetKey(KeyCode.F, false);
            Frames(1);
        }
        // The seat is at z = 3 on the axis; the turret is at (-4, 0, 6).
        var seat = Station(Mode.Submarine, new Vector3(0f, 0f, 3f));
        var turret = Station(Mode.LeftTurret, new Vector3(-4f, 0f, 6f));
        PlayerLoop.Play();
        // Enables the spot of the current mode, Person, and disables the console; after this both
        // On values are set.
        controller.InitializeInteractionMode();
        // With no station in range, the closest choice falls back to Person.
        Assert.Equal(Mode.Person, controller.FindClosestInteractionSpot(Vector3.zero));
        Assert.Equal((false, true), (console.On.Value, person.On.Value));

        PlayerLoop.SendMessage(player, "OnTriggerEnter", seat);
        // The repeated seat entry adds nothing; the count of 3 is Person plus the two stations.
        PlayerLoop.SendMessage(player, "OnTriggerEnter", seat);
        PlayerLoop.SendMessage(player, "OnTriggerEnter", turret);
        Assert.Equal(3, playerModel.NearbyInteractionSpots.Count);
        // From (-4, 0, 5) the turret is 1 away and the seat about 4.47, so LeftTurret wins.
        Assert.Equal(Mode.LeftTurret, controller.FindClosestInteractionSpot(new Vector3(-4f, 0f, 5f)));
        // At (0, 0, 2) the seat is 1 away and the turret about 5.66, so F switches to Submarine.
        // The console spot is enabled and the person spot disabled.
        playerModel.Position = new Vector3(0f, 0f, 2f);
        PressF();
        Assert.Equal(Mode.Submarine, playerModel.CurInteractionMode);
        Assert.Equal((true, false), (console.On.Value, person.On.Value));
        // The station in use gives Person, so the same key leaves it.
        Assert.Equal(Mode.Person, controller.FindClosestInteractionSpot(playerModel.Position));
        PressF();
        Assert.Equal(Mode.Person, playerModel.CurInteractionMode);

        // Leaving the seat leaves only the turret, so the turret is now the closest.
        PlayerLoop.SendMessage(player, "OnTriggerExit", seat);
        Assert.Equal(Mode.LeftTurret, controller.FindClosestInteractionSpot(playerModel.Position));
        // Destroys the submarine, so the next press no longer switches stations and the mode stays
        // Person.
        submarineModel.TakeDamage(100f, true);
        PressF();
        Assert.Equal(Mode.Person, playerModel.CurInteractionMode);

        // Issue 12.5: a second trigger of a station already near is kept instead of throwing.
        PlayerLoop.SendMessage(player, "OnTriggerEnter", seat);
        // A second Submarine station at (-4, 0, 9) is 0 away from that point, against 3 for the
        // turret.
        PlayerLoop.SendMessage(player, "OnTriggerEnter", Station(Mode.Submarine, new Vector3(-4f, 0f, 9f)));
        Assert.Equal(Mode.Submarine, controller.FindClosestInteractionSpot(new Vector3(-4f, 0f, 9f)));
        // Empties the shared collection again for the facts that follow.
        IInteractionSpot.Collection.Clear();
    }

    [Fact]
    public void HullDurabilityLamp_ExactlyEightyIsYellowExactlyFiftyIsRed()
    {
        var model = new SubmarineModel();
        var go = new GameObject("Lamp");
        var renderer = go.AddComponent<Renderer>();
        // Four slots start empty; the lamp writes the first three and leaves slot 3 as Empty in
        // every expected state.
        renderer.sharedMaterials = new[] { Mat("Empty"), Mat("Empty"), Mat("Empty"), Mat("Empty") };
        var lamp = go.AddComponent<HullDurabilityLamp>();
        MainScene.Set(lamp, "lampRenderer", renderer);
        MainScene.Set(lamp, "greenMaterial", Mat("Green"));
        MainScene.Set(lamp, "yellowMaterial", Mat("Yellow"));
        MainScene.Set(lamp, "redMaterial", Mat("Red"));
        MainScene.Set(lamp, "emptyMaterial", Mat("Empty"));
        lamp.Construct(model);
        PlayerLoop.Play();
        Frames(1);
        string Shown() => string.Join(",", renderer.sharedMaterials.Select(x => x.name));

        // The first entry is the state at full hull, before any damage.
        var shown = new List<string> { Shown() };
        // Hull goes 80.5 (green), 80 (yellow), 50.5 (yellow), 50 (red): exactly 80 already counts
        // as yellow and exactly 50 as red.
        foreach (float damage in new[] { 19.5f, 0.5f, 29.5f, 0.5f })
        {
            model.TakeDamage(damage, false);
            shown.Add(Shown());
        }
        // 50 plus 50 gives 100, so the lamp returns to green.
        model.RestoreHullDurability(50f);
        shown.Add(Shown());
        const string green = "Green,Green,Green,Empty", yellow = "Empty,Yellow,Yellow,Empty", red = "Empty,Empty,Red,Empty";
        Assert.Equal(new[] { green, green, yellow, yellow, red, green }, shown);
    }

    [Fact]
    public void SubmarinePressureController_OneHitPastTheThresholdThenANewOneFromThere()
    {
        // Seed 1 is drawn in the same order the controller is expected to draw, giving the first
        // step, the damage and the next step. The seed is then reset so the controller draws the
        // same values.
        Random.InitState(1);
        float step = Random.Range(15f, 30f), damage = Random.Range(10f, 20f), nextStep = Random.Range(15f, 30f);
        Random.InitState(1);
        var model = new SubmarineModel();
        var taken = new List<float>();
        model.DamageTaken += (_, e) => taken.Add(e.damage);
        new GameObject("Submarine").AddComponent<SubmarinePressureController>().Construct(model);
        PlayerLoop.Play();
        Frames(1);

        float threshold = SubmarineModel.minDepth + step;
        // Being exactly at the threshold is not past it, so nothing is taken.
        model.Depth = threshold;
        Frames(1);
        Assert.Empty(taken);
        // Passing 100 beyond the threshold still gives one hit only, equal to the drawn damage.
        model.Depth = threshold + 100f;
        Frames(2);
        Assert.Single(taken);
        Assert.Equal(-damage, taken[0], 3);
        Assert.Equal(100f - damage, model.HullDurability, 3);

        // The next threshold is measured from the depth where the hit happened, so landing exactly
        // on it does nothing.
        model.Depth = threshold + 100f + nextStep;
        Frames(1);
        Assert.Single(taken);
        // The smallest step past the new threshold brings the second hit, a fresh draw from 10 to
        // 20.
        model.Depth += 0.01f;
        Frames(1);
        Assert.Equal(2, taken.Count);
        Assert.InRange(-taken[1], 10f, 20f);
    }

    [Fact]
    public void G10_SubmarineSetuperMakesKinematicCabinOrPhysicalExterior()
    {
        GameObject Prefab(bool cabin)
        {
            var go = new GameObject(cabin ? "Cabin" : "Exterior");
            var body = go.AddComponent<Rigidbody>();
            var hull = Child(go, "Hull");
            hull.AddComponent<BoxCollider>();
            var floor = Child(go, "Floor");
            floor.AddComponent<BoxCollider>();
            floor.AddComponent<Renderer>();
            Child(go, "Station").AddComponent<BoxCollider>().isTrigger = true;
            var setuper = go.AddComponent<SubmarineSetuper>();
            // This flag alone decides whether the prefab is set up as a cabin or as an exterior.
            MainScene.Set(setuper, "isSubmarineCabin", cabin);
            MainScene.Set(setuper, "rigidbody", body);
            MainScene.Set(setuper, "hullColliderGo", hull);
            // Pivot and SubmarineHull are listed only to be switched off in the cabin.
            MainScene.Set(setuper, "objectsToDisableInCabin", new List<GameObject> { Child(go, "Pivot") });
            MainScene.Set(setuper, "monobehsToDisableInCabin", new List<MonoBehaviour> { go.AddComponent<SubmarineHull>() });
            return go;
        }
        var cabin = Prefab(true);
        var exterior = Prefab(false);
        PlayerLoop.Play();

        // (kinematic, hull active, floor collider, station trigger, floor renderer, pivot active, behaviour enabled)
        (bool, bool, bool, bool, bool, bool, bool) State(GameObject go) => (
            go.GetComponent<Rigidbody>().isKinematic,
            go.transform.Find("Hull").gameObject.activeSelf,
            go.transform.Find("Floor").GetComponent<Collider>().enabled,
            go.transform.Find("Station").GetComponent<Collider>().enabled,
            go.transform.Find("Floor").GetComponent<Renderer>().enabled,
            go.transform.Find("Pivot").gameObject.activeSelf,
            go.GetComponent<SubmarineHull>().enabled);
        // Cabin: kinematic body, Hull object off, Pivot and SubmarineHull off, floor collider and
        // renderer kept.
        Assert.Equal((true, false, true, true, true, false, false), State(cabin));
        // Exterior: physical body, Hull, Pivot and SubmarineHull on, floor collider and renderer
        // off; the Station trigger stays enabled in both.
        Assert.Equal((false, true, false, true, false, true, true), State(exterior));
        Assert.True(exterior.transform.Find("Hull").GetComponent<Collider>().enabled);
    }

    [Fact]
    public void G10_OverlayCameraCopiesMainCameraIntoSubmarineSpacePlusShake()
    {
        var model = new SubmarineModel();
        var submarine = new GameObject("Submarine");
        submarine.transform.position = new Vector3(0f, -10f, 0f);
        // A 90-degree yaw makes the submarine's local forward point along world +x.
        submarine.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(1f, -8f, 2f);
        camera.transform.rotation = Quaternion.Euler(10f, 30f, 0f);
        var rig = Child(submarine, "OverlayRig");
        var overlay = Child(rig, "OverlayCamera").AddComponent<OverlayCamera>();
        overlay.Construct(submarine, model);
        PlayerLoop.Play();
        Frames(1);

        // The camera's offset from the submarine is (1, 2, 2). Undoing the 90-degree yaw turns it
        // into local (-2, 2, 1).
        var local = submarine.transform.InverseTransformPoint(camera.transform.position);
        Near(new Vector3(-2f, 2f, 1f), local);
        Near(local, overlay.transform.localPosition);
        // Local rotation is the camera's rotation with the submarine's yaw removed: 30 - 90 = -60,
        // and the pitch of 10 is kept.
        Assert.True(Quaternion.Angle(Quaternion.Euler(10f, -60f, 0f), overlay.transform.localRotation) < 0.01f);

        // Damage starts the shake; five frames give it time to move off zero.
        model.TakeDamage(10f, false);
        Frames(5);
        // _Shake is a child the overlay sets up under the rig; the test never creates it.
        var shake = rig.transform.Find("_Shake").localPosition;
        Assert.NotEqual(Vector3.zero, shake);
        // The overlay's position is the copied camera offset plus the shake offset.
        Near(local + shake, overlay.transform.localPosition);
        // Restoring the hull stops the shake, and _Shake is back at zero one frame later.
        model.RestoreHullDurability(10f);
        Frames(1);
        Assert.Equal(Vector3.zero, rig.transform.Find("_Shake").localPosition);
        Near(local, overlay.transform.localPosition);
    }
}
