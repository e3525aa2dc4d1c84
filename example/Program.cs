// Example host: loads the main scene on the engine stand-in, starts play, then plays frames for typed commands
// and prints what the screen shows after each one.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    private const float FrameTime = 0.02f;
    private const string Usage = "commands: hold KEY[+KEY] SECONDS | press KEY | mouse DX DY | wait SECONDS | click Return|Quit";

    private static MainScene scene;

    public static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        UnityEngine.Random.InitState(1);
        scene = new MainScene();
        SceneManager.AddToBuildSettings(MainScene.Name, scene.Build);
        SceneManager.LoadScene(MainScene.Name);
        PlayerLoop.Play();
        Play(FrameTime);
        Print("start");

        string line;
        while (PlayerLoop.IsPlaying && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            if (Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))) Print(line.Trim());
            else Console.WriteLine(Usage);
        }
        if (!PlayerLoop.IsPlaying) Console.WriteLine("the game quit");
    }

    private static bool Run(string[] args)
    {
        try
        {
            switch (args[0].ToLowerInvariant())
            {
                case "hold" when args.Length == 3:
                    var keys = args[1].Split('+').Select(x => Enum.Parse<KeyCode>(x, true)).ToArray();
                    float seconds = float.Parse(args[2]);
                    foreach (var key in keys) Input.SetKey(key, true);
                    Play(seconds);
                    foreach (var key in keys) Input.SetKey(key, false);
                    Play(FrameTime);
                    return true;
                case "press" when args.Length == 2:
                    var pressed = Enum.Parse<KeyCode>(args[1], true);
                    Input.SetKey(pressed, true);
                    Play(FrameTime);
                    Input.SetKey(pressed, false);
                    Play(FrameTime);
                    return true;
                case "mouse" when args.Length == 3:
                    Input.SetMouseDelta(float.Parse(args[1]), float.Parse(args[2]));
                    Play(FrameTime);
                    return true;
                case "wait" when args.Length == 2:
                    Play(float.Parse(args[1]));
                    return true;
                case "click" when args.Length == 2 && args[1] == "Return":
                    scene.GameWindow.ReturnToGame();
                    Play(FrameTime);
                    return true;
                case "click" when args.Length == 2 && args[1] == "Quit":
                    scene.GameWindow.Quit();
                    Play(FrameTime);
                    return true;
            }
        }
        catch (FormatException)
        {
        }
        catch (ArgumentException)
        {
        }
        return false;
    }

    private static void Play(float seconds)
    {
        for (int i = 0; i < Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)) && PlayerLoop.IsPlaying; i++) PlayerLoop.Frame(FrameTime);
    }

    private static string On(GameObject go) => go.activeInHierarchy ? "on" : "off";

    private static string Names(Renderer renderer) => string.Join(",", renderer.sharedMaterials.Select(x => x.name));

    private static void Print(string command)
    {
        var s = scene;
        var sub = s.Exterior;
        s.Mixer.GetFloat("SfxVolume", out float sfx);
        Console.WriteLine("> " + command);
        Console.WriteLine($"  HUD: {s.InteractionModeText.text} | {s.HullDurabilityText.text} | interact button {On(s.InteractButton)} | control info {On(s.ControlInfo)}");
        Console.WriteLine($"  panels: welcome {On(s.WelcomePanel)}, escape {On(s.EscapePanel)}, bad ending {On(s.BadEndingPanel)}, good ending {On(s.GoodEndingPanel)}"
            + $" | black screen {(s.BlackScreen.gameObject.activeInHierarchy ? s.BlackScreen.color.a : 0f):0.00} | time scale {Time.timeScale}"
            + $" | cursor {(Cursor.visible ? "visible" : "hidden")} {Cursor.lockState} | SfxVolume {sfx} dB | volume {AudioListener.volume}");
        Console.WriteLine($"  player {s.Player.transform.position} yaw {s.Player.transform.eulerAngles.y:0.0} pitch {s.Player.CameraPitch:0.0}"
            + $" | submarine {sub.Root.transform.position} yaw {sub.Root.transform.eulerAngles.y:0.0} depth {-sub.Root.transform.position.y + SubmarineModel.depthOffset:0.0}"
            + $" | npc {s.Npc.transform.position} {(s.Npc.IsChasingPlayer ? "chasing" : "patrolling")} | main camera {Camera.main.transform.position}");
        Console.WriteLine($"  cabin: lamp {Names(s.Cabin.Lamp)} | wheel {s.Cabin.Wheel.localEulerAngles} handle {s.Cabin.Handle.localPosition.z:0.000}"
            + $" | engine volume {sub.Engine.volume:0.00} pitch {sub.Engine.pitch:0.00} | crash {(sub.Crash.isPlaying ? "playing" : "silent")} volume {sub.Crash.volume:0.00}"
            + $" | alert lamp {Names(s.Cabin.AlertLamp)} light {s.Cabin.AlertLight.intensity:0.0} sounds {s.Cabin.Alert.OneShotCount} | shake {s.Cabin.OverlayShake.Find("_Shake")?.localPosition}");
    }
}
