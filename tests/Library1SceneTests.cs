/*
 * Drives SceneChanger and the two singleton bases through the engine test harness and checks what
 * they can be seen to do. Build resets the SceneChanger singleton's static state by reflection,
 * registers two buildable scenes, loads the menu one and subscribes recorders to SceneChanger's
 * static events, so each test reads the resulting event order from log. Dispose has to run after
 * each test to detach those handlers, because the events are static and the handlers capture this
 * instance. The singleton tests use nested subclasses, so their static state stays apart from
 * SceneChanger's and from one another's.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Id = SceneChanger.SceneId;

public class Library1SceneTests : EngineTest, IDisposable
{
    /// <summary>
    /// Counts OnSingletonInitialize calls, so the test can check that initialization happens once,
    /// even after the hidden instance is later activated.
    /// </summary>
    public class Lazy : Singleton<Lazy>
    {
        public int inits;
        protected override void OnSingletonInitialize() => inits++;
        protected override void OnSingletonDestroy() { }
    }

    public class LazyUi : UISingleton<LazyUi>
    {
        public int inits;
        protected override void OnSingletonInitialize() => inits++;
        protected override void OnSingletonDestroy() { }
    }

    /// <summary>
    /// Never created before the first lookups in L2_ExistsSearchesOnlyOnce, so its first Exists and
    /// Instance calls run with no instance in the scene.
    /// </summary>
    public class Absent : Singleton<Absent>
    {
        protected override void OnSingletonInitialize() { }
        protected override void OnSingletonDestroy() { }
    }

    public class AbsentUi : UISingleton<AbsentUi>
    {
        protected override void OnSingletonInitialize() { }
        protected override void OnSingletonDestroy() { }
    }

    /// <summary>
    /// An ordered record of event callbacks. Tests compare it against exact sequences, so any
    /// change in event order or count fails them.
    /// </summary>
    private readonly List<string> log = new List<string>();
    private SceneChanger changer;

    private void Log(string text) => log.Add(text);
    private void OnInit() => Log("init");
    private void OnChanging(Id id) => Log("changing " + id);
    private void OnChanged(Id id) => Log("changed " + id);
    /// <summary>
    /// Records Time.timeScale at load start, which shows whether the request froze time:
    /// ChangeActiveScene logs 0, a plain LoadScene logs 1.
    /// </summary>
    private void OnLoadStart(Id id) => Log("load " + id + " time " + Time.timeScale);
    private void OnUnloaded(Id id) => Log("unloaded " + id);
    /// <summary>
    /// Reads the changer's flag inside the handler, so the log shows the state at the moment the
    /// event was raised, e.g. 'loading True' and then 'loading False'.
    /// </summary>
    private void OnLoading() => Log("loading " + changer.IsSceneLoading);
    private void OnUnloading() => Log("unloading " + changer.IsSceneUnloading);

    /// <summary>Menu_Scene (holding the SceneChanger, listing Menu and Main) is loaded; Main is registered.</summary>
    private void Build()
    {
        // Singleton statics live per closed generic type and survive between tests. Resetting
        // instance, exists and existenceChecked here stops values cached by an earlier test from
        // being seen by this one.
        var type = typeof(Singleton<SceneChanger>);
        foreach (var name in new[] { "instance", "exists", "existenceChecked" })
        {
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, name == "instance" ? null : (object)false);
        }
        type.GetProperty("IsSingletonInitialized").SetValue(null, false);
        // The callback runs when Menu_Scene loads and builds its content. The changer gets the
        // menu and main entries, with their ids and the scene list passed by field name to
        // MainScene.Set.
        SceneManager.AddToBuildSettings("Menu_Scene", () =>
        {
            changer = new GameObject("changer").AddComponent<SceneChanger>();
            var menu = new SceneChanger.SceneData("Menu_Scene");
            MainScene.Set(menu, "_sceneId", Id.Menu);
            var main = new SceneChanger.SceneData("Main");
            MainScene.Set(main, "_sceneId", Id.Main);
            MainScene.Set(changer, "allScenes", new List<SceneChanger.SceneData> { menu, main });
        });
        SceneManager.AddToBuildSettings("Main", () => new GameObject("content"));
        SceneManager.LoadScene("Menu_Scene");
        // Subscribing after LoadScene but before Play attaches the handlers before the first
        // frame, which is when the tests expect the initial switch events.
        Subscribe(true);
        PlayerLoop.Play();
    }

    private void Subscribe(bool on)
    {
        if (on)
        {
            SceneChanger.initializeEvent += OnInit;
            SceneChanger.activeSceneChanging += OnChanging;
            SceneChanger.activeSceneChanged += OnChanged;
            SceneChanger.sceneLoadStartEvent += OnLoadStart;
            SceneChanger.sceneUnloadedEvent += OnUnloaded;
            SceneChanger.changeLoadingStateEvent += OnLoading;
            SceneChanger.changeUnloadingStateEvent += OnUnloading;
            return;
        }
        SceneChanger.initializeEvent -= OnInit;
        SceneChanger.activeSceneChanging -= OnChanging;
        SceneChanger.activeSceneChanged -= OnChanged;
        SceneChanger.sceneLoadStartEvent -= OnLoadStart;
        SceneChanger.sceneUnloadedEvent -= OnUnloaded;
        SceneChanger.changeLoadingStateEvent -= OnLoading;
        SceneChanger.changeUnloadingStateEvent -= OnUnloading;
    }

    /// <summary>
    /// The class lists IDisposable itself, so the interface call xUnit makes after each test maps
    /// to this method and not to EngineTest's Dispose. Unsubscribing first keeps later tests'
    /// events out of this instance's log.
    /// </summary>
    public new void Dispose()
    {
        Subscribe(false);
        base.Dispose();
    }

    [Fact]
    public void L1_StartSwitchToOpenSceneCompletes()
    {
        // Issue 4.3: the listed scene that is open becomes the active one and time runs again.
        Build();
        // Two frames are enough for the start switch: Menu_Scene is already open, so no load
        // events appear, and init follows changed.
        Frames(2);
        Assert.True(changer.IsInitialized);
        Assert.False(changer.IsActiveSceneChanging);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(Id.Menu, changer.CurActiveScene.Id);
        Assert.Same(changer.CurActiveScene, changer.StartScene);
        Assert.Equal(new[] { "changing Menu", "changed Menu", "init" }, log);
        // A switch that needed no loading leaves no running coroutine behind, so a later change is taken.
        changer.ChangeActiveScene(Id.Main, true);
        Frames(5);
        Assert.Equal(Id.Main, changer.CurActiveScene.Id);
    }

    [Fact]
    public void L1_SwitchesAdditiveAsyncThenSingleWithTimeHeld()
    {
        Build();
        bool done = false, refused = false;
        // An additive, asynchronous switch. Time is frozen at once, before any frame runs.
        changer.ChangeActiveScene(Id.Main, true, LoadSceneMode.Additive, () => done = true);
        Assert.Equal(0f, Time.timeScale);
        // A second request made while one is running is refused by invoking its callback
        // immediately, and the first request's callback is left untouched.
        changer.ChangeActiveScene(Id.Menu, true, LoadSceneMode.Additive, () => refused = true);
        Assert.True(refused && !done);
        Frames(6);
        Assert.True(done && changer.IsInitialized);
        Assert.Equal(new[] { "changing Main", "loading True", "load Main time 0", "loading False", "changed Main", "init" }, log);
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal(Id.Main, changer.CurActiveScene.Id);
        Assert.True(changer.HasMultipleLoadedScenes);
        Assert.Equal(1f, Time.timeScale);

        log.Clear();
        // Single mode unloads Main during the switch. The expected log nests the unloading state
        // inside loading and puts 'unloaded Main' after unloading turns false. There is no init,
        // because the changer is already initialized.
        changer.ChangeActiveScene(Id.Menu, false, LoadSceneMode.Single);
        Assert.Equal(0f, Time.timeScale);
        Frames(3);
        Assert.Equal(new[] { "changing Menu", "loading True", "unloading True", "unloading False", "unloaded Main", "loading False", "changed Menu" }, log);
        Assert.Equal("Menu_Scene", SceneManager.GetActiveScene().name);
        Assert.Equal(Id.Menu, Assert.Single(changer.LoadedScenes).Id);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void L1_LoadAndUnloadRules()
    {
        Build();
        Frames(2);
        log.Clear();
        int callbacks = 0;
        // Unloading a scene that is not loaded, and loading one that already is, both complete at
        // once and call back without raising any event.
        changer.UnloadScene(Id.Main, true, () => callbacks++);
        changer.LoadScene(Id.Menu, true, LoadSceneMode.Additive, () => callbacks++);
        Assert.Equal(2, callbacks);
        Assert.Empty(log);

        // The first load of Main is accepted and its callback waits. The second, made while the
        // first is in progress, is answered immediately, hence 2 + 10 = 12 before any frame and 13
        // once the load finishes.
        changer.LoadScene(Id.Main, true, LoadSceneMode.Additive, () => callbacks++);
        changer.LoadScene(Id.Main, true, LoadSceneMode.Additive, () => callbacks += 10);
        Assert.Equal(12, callbacks);
        Frames(4);
        Assert.Equal(13, callbacks);
        Assert.True(SceneManager.GetSceneByName("Main").isLoaded);
        changer.UnloadScene(Id.Main, true, () => callbacks++);
        Frames(3);
        Assert.Equal(14, callbacks);
        Assert.False(SceneManager.GetSceneByName("Main").isLoaded);
        // LoadScene reports time scale 1, unlike ChangeActiveScene, so plain loads and unloads
        // don't freeze time.
        Assert.Equal(new[] { "loading True", "load Main time 1", "loading False", "unloading True", "unloading False", "unloaded Main" }, log);
    }

    /// <summary>
    /// The object is deactivated before the component is added, so Unity defers the component's
    /// Awake until activation, and Instance can only reach it by searching.
    /// </summary>
    private static T Hidden<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void L2_FindsInactiveInstanceLazilyAndDestroysDuplicates()
    {
        int raised = 0;
        EventHandler count = (sender, args) => raised++;
        Lazy.Initialized += count;
        LazyUi.Initialized += count;
        // first and firstUi are created before the active duplicates, and the test expects
        // Instance to return them, not the later ones.
        var first = Hidden<Lazy>();
        var firstUi = Hidden<LazyUi>();
        var second = new GameObject("second").AddComponent<Lazy>();
        var secondUi = new GameObject("secondUi").AddComponent<LazyUi>();
        Assert.Same(first, Lazy.Instance);
        Assert.Same(firstUi, LazyUi.Instance);
        Assert.True(Lazy.IsSingletonInitialized && LazyUi.IsSingletonInitialized);
        PlayerLoop.Play();
        // After activation and two frames, the duplicates second and secondUi are destroyed. inits
        // stays 1, so activation doesn't initialize again, and raised is 2: one Initialized event
        // per type.
        first.gameObject.SetActive(true);
        firstUi.gameObject.SetActive(true);
        Frames(2);
        Assert.True(second == null && secondUi == null);
        Assert.True(first != null && firstUi != null);
        Assert.Same(first, Lazy.Instance);
        Assert.Same(firstUi, LazyUi.Instance);
        Assert.Equal((2, 1, 1), (raised, first.inits, firstUi.inits));

        // Issues 12.18 and 12.22: once the instance is destroyed, a new object becomes the singleton.
        UnityEngine.Object.Destroy(first.gameObject);
        UnityEngine.Object.Destroy(firstUi.gameObject);
        Frames(1);
        var next = new GameObject("next").AddComponent<Lazy>();
        var nextUi = new GameObject("nextUi").AddComponent<LazyUi>();
        Frames(1);
        Assert.True(next != null && nextUi != null);
        Assert.Same(next, Lazy.Instance);
        Assert.Same(nextUi, LazyUi.Instance);
        // Initialized is a static event, so the counter is detached to keep it from counting in
        // other tests.
        Lazy.Initialized -= count;
        LazyUi.Initialized -= count;
    }

    [Fact]
    public void L2_ExistsSearchesOnlyOnce()
    {
        // The first Instance lookup finds nothing, and Exists then answers false from that search.
        Assert.Null(Absent.Instance);
        Assert.False(Absent.Exists);
        Assert.False(AbsentUi.Exists);
        var late = new GameObject("late").AddComponent<Absent>();
        var lateUi = new GameObject("lateUi").AddComponent<AbsentUi>();
        // Exists keeps its cached false even though instances now exist. Instance still finds
        // them, after which Exists reports true.
        Assert.False(Absent.Exists);
        Assert.False(AbsentUi.Exists);
        Assert.Same(late, Absent.Instance);
        Assert.Same(lateUi, AbsentUi.Instance);
        Assert.True(Absent.Exists && AbsentUi.Exists);
    }

    [Fact]
    public void L9_TagsRegisterOnAwakeAndResolveByGuid()
    {
        var system = GUIDReferenceSystem.Instance;
        Guid idA = system.GenerateGUID(), idB = system.GenerateGUID();
        // Tag a gets its GUID through the property and b through the serialized string field,
        // covering both ways a tag can carry its id.
        var a = new GameObject("a").AddComponent<GUIDReferenceTag>();
        a.GUID = idA;
        var b = new GameObject("b").AddComponent<GUIDReferenceTag>();
        MainScene.Set(b, "serializedGUID", idB.ToString());
        var child = new GameObject("child");
        child.transform.SetParent(b.transform);
        var marker = child.AddComponent<GUIDReferenceCategoryTag>();
        // Tags are registered only once the player loop plays, so before Play the id resolves to
        // nothing.
        Assert.Null(system.GetObject(idA));
        PlayerLoop.Play();
        Assert.Same(a.gameObject, system.GetObject(idA));
        Assert.Same(b.gameObject, system.GetObject(idB));
        // The category tag sits on b's child, so GetComponent finds it below the tagged object.
        // The repeated call has to return the same component.
        Assert.Same(marker, system.GetComponent<GUIDReferenceCategoryTag>(idB));
        Assert.Same(marker, system.GetComponent<GUIDReferenceCategoryTag>(idB));
        Assert.Same(a, system.GetComponent<GUIDReferenceTag>(idA));
        var unknown = Guid.NewGuid();
        Assert.Null(system.GetObject(unknown));
        Assert.Null(system.GetComponent<GUIDReferenceCategoryTag>(unknown));

        var fresh = system.GenerateGUID();
        Assert.NotEqual(Guid.Empty, fresh);
        Assert.Null(system.GetObject(fresh));
        // Explicitly registering a second tag with idA replaces the first mapping for both
        // GetObject and GetComponent.
        var replacement = new GameObject("c").AddComponent<GUIDReferenceTag>();
        replacement.GUID = idA;
        system.RegisterReferenceTag(replacement);
        Assert.Same(replacement.gameObject, system.GetObject(idA));
        // Issue 12.2: the cached component of the replaced tag is not handed out again.
        Assert.Same(replacement, system.GetComponent<GUIDReferenceTag>(idA));
    }
}
