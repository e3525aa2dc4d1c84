/*
 * Tests UI and scene components on the test engine. Each test builds GameObjects in code and
 * assigns private serialized fields by name through MainScene.Set. It then starts the player loop,
 * advances frames, and asserts on fill amounts, texts, positions or event logs. Frames called
 * without a delta step by 0.02 s, as the bar test's 10 frames for 0.2 s show, and the timing
 * traces below count from that. Static state that a test touches is reset before the test ends:
 * the quitting flag, the static trigger-disable event, Application.targetFrameRate and the Gizmos
 * matrix and colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Telranex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Library2ComponentsTests : EngineTest
{
    /// <summary>
    /// xUnit creates a new class instance for every test, so these fields hold only what MakeBar
    /// built for the current test.
    /// </summary>
    private Bar bar;
    private Image main, decreaseMask, decreaseFill, increaseMask, increaseFill, blink;
    private TextMeshProUGUI text;

    /// <summary>
    /// The child is parented with worldPositionStays false, so it keeps its own local transform
    /// instead of compensating for the parent's world transform; the added component is returned.
    /// </summary>
    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>A bar with both underlays (each a mask holding its fill), a value text and a blink image.</summary>
    private void MakeBar(float rounding = 1)
    {
        var go = new GameObject("Bar");
        bar = go.AddComponent<Bar>();
        main = Child<Image>(go, "Main");
        decreaseMask = Child<Image>(go, "DecreaseMask");
        decreaseFill = Child<Image>(decreaseMask.gameObject, "Fill");
        increaseMask = Child<Image>(go, "IncreaseMask");
        increaseFill = Child<Image>(increaseMask.gameObject, "Fill");
        blink = Child<Image>(go, "Blink");
        text = Child<TextMeshProUGUI>(go, "Text");
        // Only the masks are assigned to the bar's fields; the two fills are parented under their
        // masks and are not assigned to any field.
        foreach (var (field, value) in new (string, object)[] { ("mainMask", main), ("decreaseMask", decreaseMask),
            ("increaseMask", increaseMask), ("blinkImage", blink), ("valueText", text), ("rounding", rounding) })
        {
            MainScene.Set(bar, field, value);
        }
        // The loop is started and one frame is run before returning, so every bar test begins
        // after the bar's first frame.
        PlayerLoop.Play();
        Frames(1);
    }

    /// <summary>
    /// Each call makes a new 1x1 texture and sprite, so two calls give distinct objects that
    /// Assert.Same can tell apart.
    /// </summary>
    private static Sprite Sprite() => UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    /// <summary>
    /// StartState true makes the toggle start on, StateAtInitialize captures IsToggleOn at the
    /// moment the init hook runs, and Switched records every OnSwitch argument in order.
    /// </summary>
    private class SoundToggle : Telranex.UI.Toggle
    {
        public readonly List<bool> Switched = new List<bool>();
        public bool StateAtInitialize;

        protected override bool StartState => true;

        protected override void OnInitializeUI() => StateAtInitialize = IsToggleOn;

        protected override void OnSwitch(bool isToggleOn) => Switched.Add(isToggleOn);
    }

    [Fact]
    public void L19_BarFallsAtOnceAndRisesAfterTheDelayWithUnderlays()
    {
        MakeBar();
        // The instant set writes 80 of 100 to the main fill as 0.8 in the same call, with no
        // frames run.
        bar.SetValueInstantly(80, 100);
        Assert.Equal(0.8f, main.fillAmount, 3);
        Assert.Equal("80", text.text);

        // The text jumps to the target at once while the shown value drains.
        bar.SetValue(30, 100);
        Assert.Equal("30", text.text);
        Frames(10);
        // One bar per second: 0.2 s drained; the main fill shows the target, the decrease underlay the rest.
        Assert.Equal(60f, bar.CurValue, 1);
        Assert.Equal(0.3f, main.fillAmount, 3);
        // In the underlay the fill takes the higher fraction (the current 60/100) and the mask
        // takes one minus the lower (1 - 0.3 = 0.7).
        Assert.Equal(0.6f, decreaseFill.fillAmount, 2);
        Assert.Equal(0.7f, decreaseMask.fillAmount, 3);
        // 20 more frames are 0.4 s, enough to drain from 60 past 30, so the value settles at the
        // target 30 instead.
        Frames(20);
        Assert.Equal(30f, bar.CurValue, 2);

        // Rising waits: after 0.4 s the value is still 30, while the increase underlay already has
        // fill 0.7 for the target and mask 1 - 0.3.
        bar.SetValue(70, 100);
        Frames(20);
        Assert.Equal(30f, bar.CurValue, 2);
        Assert.Equal(0.7f, increaseFill.fillAmount, 3);
        Assert.Equal(0.7f, increaseMask.fillAmount, 3);
        Frames(15);
        // At one bar per second, 15 frames (0.3 s) could add at most 30; the 46..54 range allows
        // for the rise starting partway through them.
        Assert.InRange(bar.CurValue, 46f, 54f);

        // Without an active underlay for the direction the value jumps.
        decreaseMask.gameObject.SetActive(false);
        bar.SetValue(10, 100);
        Assert.Equal(10f, bar.CurValue);
        // A new maximum keeps the shown fraction: 10 of 100 becomes 5 of 50, rising to 10.
        bar.SetValue(10, 50);
        Assert.Equal(5f, bar.CurValue, 3);
    }

    [Fact]
    public void L19_BarTextModesPotentialValueAndBlink()
    {
        // With rounding 5, a value of 42 is shown as 45 and RoundValue(-12) gives -10; both
        // results fit rounding up to the next multiple of 5.
        MakeBar(5);
        bar.SetValueInstantly(42, 100);
        Assert.Equal("45", text.text);
        Assert.Equal(-10f, bar.RoundValue(-12));
        // The display mode is switched by field between instant sets, and each set writes the text
        // in the current mode: 50 of 200 gives 25%, 60 of 200 a ratio, and None deactivates the
        // text object.
        MainScene.Set(bar, "valueDisplay", Bar.ValueDisplay.Percent);
        bar.SetValueInstantly(50, 200);
        Assert.Equal("25%", text.text);
        MainScene.Set(bar, "valueDisplay", Bar.ValueDisplay.Ratio);
        bar.SetValueInstantly(60, 200);
        Assert.Equal("60/200", text.text);
        MainScene.Set(bar, "valueDisplay", Bar.ValueDisplay.None);
        bar.SetValueInstantly(70, 100);
        Assert.False(text.gameObject.activeSelf);

        // A potential value above the current one (90 over 70) uses the increase underlay: fill
        // 0.9, mask 1 - 0.7 = 0.3.
        bar.SetPotentialValue(90);
        Assert.Equal(0.9f, increaseFill.fillAmount, 3);
        Assert.Equal(0.3f, increaseMask.fillAmount, 3);
        // Below the current value the decrease underlay is used: fill 0.7 for the current value,
        // mask 1 - 0.4 = 0.6.
        bar.SetPotentialValue(40);
        Assert.Equal(0.7f, decreaseFill.fillAmount, 3);
        Assert.Equal(0.6f, decreaseMask.fillAmount, 3);
        bar.RemovePotentialValue();
        Assert.False(bar.IsPotentialValueActive);
        Assert.Equal(0f, decreaseMask.fillAmount);

        // Below 5 percent blinking starts at the next whole second, and stops at the first one back above.
        bar.SetValueInstantly(2, 100);
        // Time is 0.02 s after MakeBar and 0.12 s after these 5 frames, so no whole second has
        // been reached yet.
        Frames(5);
        Assert.False(bar.CurBlinkState);
        // 55 more frames bring the time to 1.22 s, past the 1 s mark.
        Frames(55);
        Assert.True(bar.CurBlinkState);
        Assert.InRange(blink.color.g, 0.4f, 0.7f);
        bar.SetValueInstantly(50, 100);
        // 45 frames take the time from 1.22 s to 2.12 s, crossing 2 s, where blinking stops and
        // the image colour is set back to exactly white.
        Frames(45);
        Assert.False(bar.CurBlinkState);
        Assert.True(blink.color == Color.white);
    }

    [Fact]
    public void L19_ToggleScrollRectAndRectVisibility()
    {
        // The player loop isn't started here; initialization is triggered by hand through
        // IInitializableUI.
        var toggle = new GameObject("Toggle").AddComponent<SoundToggle>();
        var image = toggle.gameObject.AddComponent<Image>();
        Sprite on = Sprite(), off = Sprite();
        MainScene.Set(toggle, "onSprite", on);
        MainScene.Set(toggle, "offSprite", off);
        MainScene.Set(toggle, "toggleImage", image);
        ((IInitializableUI)toggle).OnInitializeUI();
        Assert.True(toggle.StateAtInitialize);
        Assert.Same(on, image.sprite);
        // Initialization showed the on sprite without reporting a switch.
        Assert.Empty(toggle.Switched);
        toggle.Switch();
        Assert.Same(off, image.sprite);
        // Setting the state the toggle already has still calls OnSwitch, so both Switch and
        // SetState(false) add false.
        toggle.SetState(false);
        Assert.Equal(new[] { false, false }, toggle.Switched);

        // There is no layout here, only sizeDelta values: the content is 1000 wide in a 200 wide
        // viewport.
        var scroll = new GameObject("Scroll").AddComponent<ScrollRect>();
        scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
        scroll.viewport = (RectTransform)new GameObject("Viewport", typeof(RectTransform)).transform;
        scroll.content.sizeDelta = new Vector2(1000, 0);
        scroll.viewport.sizeDelta = new Vector2(200, 100);
        scroll.verticalNormalizedPosition = 0.3f;
        // Horizontal range 100..900 of the content; no vertical content leaves that axis alone.
        scroll.CenterPosition(new Vector2(-500, 30));
        // The -500 counts by its size: (500 - 100) / 800 = 0.5.
        Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 4);
        Assert.Equal(0.3f, scroll.verticalNormalizedPosition);
        // Issue 12.9: 0 is the left edge, so an element near the left start scrolls left.
        scroll.CenterPosition(new Vector2(300, 0));
        // (300 - 100) / 800 = 0.25.
        Assert.Equal(0.25f, scroll.horizontalNormalizedPosition, 4);
        // A content height of 600 over a viewport height of 100 lets the vertical axis scroll too,
        // over the range 50..550.
        scroll.content.sizeDelta = new Vector2(1000, 600);
        var element = (RectTransform)new GameObject("Element", typeof(RectTransform)).transform;
        element.anchoredPosition = new Vector2(-900, -300);
        // The element's anchored position gives (900 - 100) / 800 = 1 across and (300 - 50) / 500
        // = 0.5 down.
        scroll.CenterPosition(element);
        Assert.Equal(1f, scroll.horizontalNormalizedPosition, 4);
        Assert.Equal(0.5f, scroll.verticalNormalizedPosition, 4);

        // (100, 100) is on screen, x -5 is left of it and y 1081 is one pixel above the 1080 high
        // screen.
        element.position = new Vector3(100, 100, 0);
        Assert.True(element.IsCenterVisibleOnScreen());
        element.position = new Vector3(-5, 100, 0);
        Assert.False(element.IsCenterVisibleOnScreen());
        element.position = new Vector3(100, 1081, 0);
        Assert.False(element.IsCenterVisibleOnScreen());
    }

    [Fact]
    public void L20_TriggerEventsPairEnterWithExitUnlessQuitting()
    {
        // The trigger box is 2 units wide at the origin, so the mover's unit box overlaps it at x
        // 0 and is clear of it at x 10.
        var zone = new GameObject("Zone");
        var box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * 2;
        var events = zone.AddComponent<TriggerEvents>();
        var mover = new GameObject("Mover");
        mover.AddComponent<BoxCollider>();
        // Unity reports trigger contacts only when one of the pair has a rigidbody; the body is
        // kinematic so it doesn't fall between the moves.
        mover.AddComponent<Rigidbody>().isKinematic = true;
        var log = new List<string>();
        events.TriggerEntered += (s, e) => log.Add("in " + e.OtherCollider.name);
        events.TriggerExited += (s, e) => log.Add("out " + e.OtherCollider.name);
        // Each move teleports the mover and runs one frame, so the trigger state is updated once
        // per move.
        void MoveTo(float x)
        {
            mover.transform.position = new Vector3(x, 0, 0);
            Frames(1);
        }
        PlayerLoop.Play();
        // Out, in, out, in: two enters and one exit are logged before the component is disabled
        // while the mover is inside.
        MoveTo(10);
        MoveTo(0);
        MoveTo(10);
        MoveTo(0);
        // Disabling pairs the open enter with an exit.
        events.enabled = false;
        Assert.Equal(new[] { "in Mover", "out Mover", "in Mover", "out Mover" }, log);

        // The property is looked up before the try so the finally can set it back through
        // reflection.
        var quitting = typeof(ApplicationQuittingChecker).GetProperty("IsQuitting");
        try
        {
            // While the component is disabled the mover leaves without a log entry; after
            // re-enabling, moving back in opens a new enter, and the log is cleared so only a
            // later exit would show.
            MoveTo(10);
            events.enabled = true;
            MoveTo(0);
            log.Clear();
            // Once quitting, disabling no longer closes the open enter, so the log stays empty.
            Application.Quit();
            Assert.True(ApplicationQuittingChecker.IsQuitting);
            events.enabled = false;
            Assert.Empty(log);
        }
        finally
        {
            // The flag would otherwise stay set for every later test in this process.
            quitting.SetValue(null, false);
        }
    }

    [Fact]
    public void L20_ColliderEventsReportCollisionStartAndStop()
    {
        // The wall has no rigidbody; only the ball's body moves, with gravity off so it travels
        // straight along x.
        var wall = new GameObject("Wall");
        wall.AddComponent<BoxCollider>();
        var events = wall.AddComponent<ColliderEvents>();
        var ball = new GameObject("Ball");
        ball.AddComponent<BoxCollider>();
        var body = ball.AddComponent<Rigidbody>();
        body.useGravity = false;
        ball.transform.position = new Vector3(3, 0, 0);
        var log = new List<string>();
        // s == events logs True when the sender is the ColliderEvents component itself.
        events.CollisionStarted += (s, c) => log.Add((s == events) + " start " + c.collider.name);
        events.CollisionStopped += (s, c) => log.Add((s == events) + " stop " + c.collider.name);
        PlayerLoop.Play();
        // At 10 units per second, 15 frames (0.3 s) would carry the ball from 3 to 0, but it stops
        // at 1, where the two unit boxes touch (0.5 + 0.5).
        body.linearVelocity = new Vector3(-10, 0, 0);
        Frames(15);
        Assert.Equal(1f, ball.transform.position.x, 3);
        Assert.Equal(new[] { "True start Ball" }, log);
        // Teleporting to 5 separates the boxes, and one frame is enough for the stop to be
        // reported.
        ball.transform.position = new Vector3(5, 0, 0);
        Frames(1);
        Assert.Equal(new[] { "True start Ball", "True stop Ball" }, log);
    }

    [Fact]
    public void L20_StartTimeComponentsDisableDestroySimulateAndMoveToCoreScene()
    {
        // Each object gets one component that acts on its own object after the loop starts; all of
        // them are checked after a single frame.
        var door = new GameObject("Door");
        var doorBox = door.AddComponent<BoxCollider>();
        door.AddComponent<TriggerDisableCallback>();
        var hidden = new GameObject("Hidden");
        hidden.AddComponent<AutoDisable>();
        var temporary = new GameObject("Temporary");
        temporary.AddComponent<SelfDestroy>();
        var editorOnly = new GameObject("EditorOnly");
        // The field's type is read by reflection so that Enum.ToObject can box the 0 as that enum
        // for MainScene.Set.
        var field = typeof(SelfDestroy).GetField("destroyTime", BindingFlags.NonPublic | BindingFlags.Instance);
        MainScene.Set(editorOnly.AddComponent<SelfDestroy>(), "destroyTime", Enum.ToObject(field.FieldType, 0));
        var smoke = new GameObject("Smoke");
        var particles = smoke.AddComponent<ParticleSystem>();
        smoke.AddComponent<ParticlesAutoSimulate>().simulateTime = 5;
        var core = new[] { new GameObject("Core1"), new GameObject("Core2") };
        Array.ForEach(core, x => x.AddComponent<CoreSceneObject>());
        PlayerLoop.Play();
        Frames(1);

        Assert.False(hidden.activeSelf);
        Assert.True(temporary == null);
        // Unity's overloaded == treats destroyed objects as null, so the temporary object was
        // destroyed and editorOnly was not.
        Assert.False(editorOnly == null);
        Assert.Equal(5f, particles.time);
        Assert.True(particles.isPlaying);
        // Both core objects end up in one scene named CoreScene, and the test's own scene stays
        // loaded beside it, two scenes in total.
        Assert.Equal("CoreScene", core[0].scene.name);
        Assert.Equal(core[0].scene, core[1].scene);
        Assert.Equal(2, SceneManager.sceneCount);

        Collider disabled = null;
        // The event is static; the handler keeps the collider it receives and is removed in
        // finally, so it can't fire in later tests.
        TriggerDisableCallback.TriggerExitHandler handler = x => disabled = x;
        TriggerDisableCallback.triggerDisableEvent += handler;
        try
        {
            // Deactivating the door raises the event with the door's own BoxCollider.
            door.SetActive(false);
            Assert.Same(doorBox, disabled);
        }
        finally
        {
            TriggerDisableCallback.triggerDisableEvent -= handler;
        }
    }

    [Fact]
    public void L20_TextureScrollMovesItsOwnMaterialInTheChosenUpdate()
    {
        // The assertions read renderer.material and keep the shared material apart, showing that
        // the scroll writes only to the renderer's own material.
        var water = new GameObject("Water");
        var renderer = water.AddComponent<Renderer>();
        var shared = new Material(Shader.Find("Standard"));
        renderer.sharedMaterial = shared;
        var scroll = water.AddComponent<Telranex.TextureScroll>();
        PlayerLoop.Play();
        // 0.05 per second in fixed steps over 1 s.
        Frames(10, 0.1f);
        Assert.Equal(0.05f, renderer.material.mainTextureOffset.x, 3);
        Assert.Equal(0.05f, renderer.material.mainTextureOffset.y, 3);
        Assert.Equal(Vector2.zero, shared.mainTextureOffset);
        // With per-frame updates, 4 frames of 0.1 s add 0.4 * 0.05 = 0.02, giving 0.07.
        MainScene.Set(scroll, "useFixedUpdate", false);
        Frames(4, 0.1f);
        Assert.Equal(0.07f, renderer.material.mainTextureOffset.x, 3);
        // A material swapped in later is picked up.
        renderer.material = new Material(Shader.Find("Standard"));
        // The new material starts from zero, and 2 frames of 0.1 s give 0.01.
        Frames(2, 0.1f);
        Assert.Equal(0.01f, renderer.material.mainTextureOffset.y, 3);
    }

    [Fact]
    public void L20_DOTweenAnimationPlayerLoopsAndStops()
    {
        var door = new GameObject("Door");
        // Only the end value and a linear ease are set; the timings below fit a 1 s move from z 0
        // to z 2.
        var animation = door.AddComponent<DOTweenAnimation>();
        animation.endValue = new Vector3(0, 0, 2);
        animation.easeType = Ease.Linear;
        var player = door.AddComponent<DOTweenAnimationPlayer>();
        MainScene.Set(player, "autoPlay", true);
        PlayerLoop.Play();
        // 25 frames are 0.5 s, halfway through the move, so z is 1.
        Frames(25);
        Assert.Equal(1f, door.transform.localPosition.z, 2);
        // Done at 1 s, then restarted from the start.
        Frames(30);
        // 30 more frames reach 1.1 s, 0.1 s into the restarted move, so z is about 0.2.
        Assert.InRange(door.transform.localPosition.z, 0.1f, 0.3f);
        // Issue 12.27: Stop holds a looping animation at its start.
        player.Stop();
        Assert.Equal(0f, door.transform.localPosition.z);
        // Five frames later the position is still held at the start.
        Frames(5);
        Assert.Equal(0f, door.transform.localPosition.z);
    }

    [Fact]
    public void L20_AverageDeltaAnimatorHashAndRenderModes()
    {
        var average = new GameObject("Average").AddComponent<AverageTimeDeltaCalculator>();
        // The average is taken over a window of the last 4 deltas.
        MainScene.Set(average, "timeDeltasCount", 4);
        PlayerLoop.Play();
        // The deltas are 0.02, 0.02, 0.02, 0.1 and 0.1; only the last four count: (0.02 + 0.02 +
        // 0.1 + 0.1) / 4 = 0.06.
        Frames(3, 0.02f);
        Frames(2, 0.1f);
        Assert.Equal(0.06f, average.AverageDeltaTime, 4);

        Assert.Equal(Animator.StringToHash("Idle"), new AnimatorHash("Idle").Value);
        // The two-name constructor hashes the names joined by an arrow, and the struct converts to
        // int implicitly.
        int transition = new AnimatorHash("Idle", "Run");
        Assert.Equal(Animator.StringToHash("Idle -> Run"), transition);
        var hash = new AnimatorHash("Idle");
        // Changing _name after Value has been read doesn't change Value, because the hash is kept
        // once computed.
        MainScene.Set(hash, "_name", "Run");
        Assert.Equal(Animator.StringToHash("Idle"), hash.Value);
        // As loaded from the inspector: hashed from the name on first read.
        MainScene.Set(hash, "initialized", false);
        Assert.Equal(Animator.StringToHash("Run"), hash.Value);

        // Mode packs the source blend, destination blend, ZWrite and render queue into one tuple
        // for comparison.
        var material = new Material(Shader.Find("Standard"));
        (int, int, int, int) Mode() =>
            (material.GetInt("_SrcBlend"), material.GetInt("_DstBlend"), material.GetInt("_ZWrite"), material.renderQueue);
        // Each change also switches shader keywords, so the next modes check that the previous
        // mode's keyword was turned off.
        material.ChangeRenderMode(StandardShaderExt.BlendMode.Fade);
        Assert.Equal((5, 10, 0, 3000), Mode());
        Assert.True(material.IsKeywordEnabled("_ALPHABLEND_ON"));
        material.ChangeRenderMode(StandardShaderExt.BlendMode.Cutout);
        Assert.Equal((1, 0, 1, 2450), Mode());
        Assert.True(material.IsKeywordEnabled("_ALPHATEST_ON"));
        Assert.False(material.IsKeywordEnabled("_ALPHABLEND_ON"));
        material.ChangeRenderMode(StandardShaderExt.BlendMode.Transparent);
        Assert.Equal((1, 10, 0, 3000), Mode());
        Assert.True(material.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON"));
        Assert.False(material.IsKeywordEnabled("_ALPHATEST_ON"));
        // An undefined mode value of 9 leaves the queue at the 3000 that Transparent set.
        material.ChangeRenderMode((StandardShaderExt.BlendMode)9);
        Assert.Equal(3000, material.renderQueue);
        material.ChangeRenderMode(StandardShaderExt.BlendMode.Opaque);
        // Opaque puts the queue back to -1 and turns off the premultiply keyword.
        Assert.Equal((1, 0, 1, -1), Mode());
        Assert.False(material.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON"));
    }

    [Fact]
    public void L21_FpsCounterAndFrameRateTargets()
    {
        var counter = new GameObject("FPS");
        var fps = counter.AddComponent<DG_FPS>();
        var label = Child<Text>(counter, "Label");
        var silent = new GameObject("Silent");
        // With debug false, the second counter deactivates its own object in the first frame.
        silent.AddComponent<DG_FPS>().debug = false;
        new GameObject("Unlock").AddComponent<DG_UnlockFPS>().targetFps = 75;
        try
        {
            PlayerLoop.Play();
            Frames(1, 0.25f);
            // The smoothed delta starts at a tenth of the frame: 1 / 0.025.
            Assert.Equal(40f, fps.fps, 3);
            Assert.Equal("40", label.text);
            Assert.False(silent.activeSelf);
            Assert.Equal(75, Application.targetFrameRate);
            // For the next three frames fps stays at 40; on the fifth frame it is recomputed from
            // the delta smoothed over all five frames, replayed below.
            Frames(3, 0.25f);
            Assert.Equal(40f, fps.fps, 3);
            Frames(1, 0.25f);
            float smoothed = 0;
            // Each 0.25 s delta moves the estimate 10 percent of the way from its current value,
            // starting at 0, so the first step gives 0.025.
            for (int i = 0; i < 5; i++)
            {
                smoothed += (0.25f - smoothed) * 0.1f;
            }
            Assert.Equal(1 / smoothed, fps.fps, 3);
            // The label shows the rate rounded to two decimals, formatted with the current
            // culture.
            Assert.Equal(Math.Round(1 / smoothed, 2).ToString(), label.text);

            // DG_FPSTest changes the target rate while running, and the rate is sampled once per
            // frame over 20 frames.
            new GameObject("Test").AddComponent<DG_FPSTest>();
            var targets = new List<int>();
            for (int i = 0; i < 20; i++)
            {
                Frames(1);
                targets.Add(Application.targetFrameRate);
            }
            // The first sample is left out; the rest must have a size of 30..40, and both signs
            // must occur among the samples.
            Assert.All(targets.Skip(1), x => Assert.InRange(Math.Abs(x), 30, 40));
            Assert.Contains(targets, x => x < 0);
            Assert.Contains(targets, x => x > 0);
        }
        finally
        {
            // targetFrameRate is shared by the whole process; -1 puts back the default.
            Application.targetFrameRate = -1;
        }
    }

    [Fact]
    public void L21_GizmoCubeRestoresTheMatrixAndWorldTextDraws()
    {
        var before = Matrix4x4.TRS(new Vector3(1, 2, 3), Quaternion.identity, Vector3.one);
        Gizmos.matrix = before;
        // The cube is drawn with its own rotation, so the matrix must be put back afterwards while
        // the colour stays red.
        Telranex.GizmosUtils.DrawCube(Vector3.one, Quaternion.Euler(0, 45, 0), Vector3.one * 2, Color.red, true);
        Assert.Equal(before, Gizmos.matrix);
        Assert.Equal(Color.red, Gizmos.color);
        // Gizmos state is global, so it is reset by hand for later tests.
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.color = Color.white;

        // The camera is tagged as main for the world text; the test only checks that Draw
        // completes without throwing.
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var text = new GameObject("Label").AddComponent<DG_WorldGUIText>();
        text.transform.position = new Vector3(0, 0, 5);
        text.text = "Hello";
        text.Draw();
    }
}
