/*
 * Drives the game's host through Game.Run with a script of commands and checks the text it prints
 * after each one. Steps cuts that transcript at every new prompt, so piece i holds command i's
 * echo and report, and piece 0 holds the start. Num, Vec, Depth and Wheel then read numbers out of
 * a piece by regex in the invariant culture. Each test compares those readings across pieces,
 * often as the change from one command to the next, so its indices follow the order of its command
 * list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The game's jobs G2..G10 through the start command (G1 is in GameStartTests).</summary>
public class GameJobTests
{
    /// <summary>Runs the host; step 0 is the start, step i what command i printed.</summary>
    private static string[] Steps(params string[] commands)
    {
        var output = Game.Run(commands);
        // Splitting on the prompt leaves the leading "> " only on piece 0, so that piece is
        // checked for "> start". Later pieces begin with the bare command, as with G9's "hold
        // Space 0.1".
        var steps = output.Split("\n> ");
        Assert.StartsWith("> start", steps[0]);
        return steps;
    }

    /// <summary>
    /// Parses the first capture of the first match. With no match the capture is empty and
    /// float.Parse throws, so a missing label fails the test instead of reading as zero.
    /// </summary>
    private static float Num(string step, string pattern) =>
        float.Parse(Regex.Match(step, pattern).Groups[1].Value, CultureInfo.InvariantCulture);

    private static Vector3 Vec(string step, string label)
    {
        // Reads the parenthesised list after the label: "player (0.00, 501.00, -1.00)" gives (0,
        // 501, -1). A list of fewer than three numbers throws on indexing.
        var parts = Regex.Match(step, label + @" \(([^)]*)\)").Groups[1].Value.Split(", ")
            .Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(parts[0], parts[1], parts[2]);
    }

    private static float Depth(string step) => Num(step, @"depth (\S+)");

    private static float Wheel(string step) => Vec(step, "wheel").x;

    [Fact]
    public void G2_EscapeOpensPauseMenuEscapeOrReturnResumesQuitQuits()
    {
        // Nine commands plus the start would make ten pieces, but only nine are expected: the
        // trailing wait 1 gets no piece once click Quit has printed that the game quit.
        var s = Steps("press Escape", "press Escape", "wait 1", "press Escape", "press Escape", "click Return", "press Escape", "click Quit", "wait 1");
        Assert.Contains("escape on", s[2]);
        Assert.Contains("time scale 0 | cursor visible Confined | SfxVolume -80 dB", s[2]);
        // With the menu open and time scale 0, a second of waiting must not move the npc.
        Assert.Equal(Vec(s[2], "npc"), Vec(s[3], "npc"));
        foreach (var resumed in new[] { s[4], s[6] })
        {
            Assert.Contains("escape off", resumed);
            Assert.Contains("time scale 1 | cursor hidden Locked | SfxVolume 0 dB", resumed);
        }
        Assert.Contains("escape on", s[5]);
        Assert.Contains("escape on", s[7]);
        Assert.Equal(9, s.Length);
        Assert.EndsWith("the game quit", s[8].TrimEnd());
    }

    [Fact]
    public void G3_PersonWalksRunsTurnsPitchesAndJumpsOnlyWhenUnpaused()
    {
        var s = Steps("hold W 1", "mouse 30 40", "press Escape", "hold S 0.5", "hold S+LeftShift 0.5", "mouse 90 0", "hold A 0.5",
            "mouse 0 50", "mouse 0 100", "mouse 0 -300", "press Space", "wait 0.2", "wait 1");
        // Until the Escape at piece 3, W and the mouse change nothing, so piece 2 still shows the
        // starting pose.
        Assert.Contains("player (0.00, 501.00, -1.00) yaw 0.0 pitch 0.0", s[2]);
        float walked = Vec(s[3], "player").z - Vec(s[4], "player").z;
        float ran = Vec(s[4], "player").z - Vec(s[5], "player").z;
        // Each hold lasts half a second: about 1.5 units backward when walking and 2.5 when
        // running with LeftShift, which is 3 and 5 units per second.
        Assert.InRange(walked, 1.4f, 1.6f);
        Assert.InRange(ran, 2.4f, 2.6f);
        Assert.Contains("yaw 90.0 pitch 0.0", s[6]);
        // A strafes left of the body's heading: +z when facing +x.
        Assert.Equal(1.5f, Vec(s[7], "player").z - Vec(s[6], "player").z, 1);
        Assert.Equal(0f, Vec(s[7], "player").x, 2);
        // Mouse y turns into pitch with the sign flipped, so 0 50 gives -50. Pitch is held within
        // -89..89: a further 100 would reach -150 and stops at -89, then -300 would reach 211 and
        // stops at 89.
        Assert.Contains("pitch -50.0", s[8]);
        Assert.Contains("pitch -89.0", s[9]);
        Assert.Contains("pitch 89.0", s[10]);
        // The jump lifts the body above its starting height of 501. It is still rising 0.2 s later
        // and is back at 501 a second after that.
        Assert.True(Vec(s[11], "player").y > 501f);
        Assert.True(Vec(s[12], "player").y > Vec(s[11], "player").y);
        Assert.Equal(501f, Vec(s[13], "player").y, 2);
    }

    [Fact]
    public void G4_InteractKeyEntersNearestStationAndLeavesButNotAfterDestruction()
    {
        var s = Steps("press Escape", "press F", "hold W 1", "press F", "hold W 0.5", "press F", "hold W 0.5", "press F", "hold E 4", "wait 1", "press F");
        // F with no station near (piece 2) changes nothing. After walking forward the interact
        // button shows, and F enters Submarine mode.
        Assert.Contains("Interaction Mode: Person | Hull Durability: 100 | interact button off | control info off", s[2]);
        Assert.Contains("Interaction Mode: Person | Hull Durability: 100 | interact button on | control info off", s[3]);
        Assert.Contains("Interaction Mode: Submarine | Hull Durability: 100 | interact button off | control info on", s[4]);
        // Steering leaves the body in place; walking leaves the submarine to its own drift.
        Assert.Equal(Vec(s[4], "player"), Vec(s[5], "player"));
        Assert.True(Vec(s[5], "submarine").z > 1f);
        Assert.Contains("Interaction Mode: Person | Hull Durability: 100 | interact button on | control info off", s[6]);
        Assert.True(Vec(s[7], "player").z > Vec(s[6], "player").z + 1f);
        Assert.Contains("Interaction Mode: Submarine", s[8]);
        Assert.Contains("Hull Durability: 0", s[10]);
        // Once the hull is destroyed in Submarine mode, F at piece 11 no longer leaves that mode.
        Assert.Contains("Interaction Mode: Submarine | Hull Durability: 0 | interact button off | control info on", s[11]);
    }

    [Fact]
    public void G5_SubmarineSteersRisesToMinDepthDivesAndPanelAndEngineFollow()
    {
        var s = Steps("press Escape", "hold W 1", "press F", "hold Q 2", "hold Q 6", "hold Q 2", "hold E 1", "hold D 1", "hold W 1", "press F", "wait 1");
        // Q lifts from 1310 toward the minimum 1300; drift carries it a little past, then Q adds nothing.
        Assert.InRange(Depth(s[4]), 1302f, 1308f);
        Assert.Contains("handle 0.039", s[4]);
        Assert.InRange(Depth(s[5]), 1294f, 1300f);
        // Holding Q at the minimum depth moves it by less than half a unit. E at piece 7 then
        // dives more than a unit.
        Assert.InRange(Depth(s[6]), Depth(s[5]) - 0.5f, Depth(s[5]) + 0.5f);
        Assert.True(Depth(s[7]) > Depth(s[6]) + 1f);
        Assert.Contains("handle -0.039", s[7]);
        Assert.InRange(Num(s[8], @"\) yaw (\S+) depth"), 45f, 120f);
        Assert.InRange(Vec(s[8], "wheel").y, 30f, 45f);
        // W pushes along the turned forward.
        var moved = Vec(s[9], "submarine") - Vec(s[8], "submarine");
        float yaw = Num(s[8], @"\) yaw (\S+) depth") * Mathf.Deg2Rad;
        // Projects the move onto the heading (sin yaw, cos yaw) in x and z, where yaw 0 points
        // along +z. More than one unit must lie along it; at yaw 90, only the x change counts.
        Assert.True(moved.x * Mathf.Sin(yaw) + moved.z * Mathf.Cos(yaw) > 1f);
        Assert.Contains("engine volume 0.18 pitch 0.98", s[9]);
        Assert.InRange(Wheel(s[9]), 35f, 45f);
        // Out of Submarine mode the wheel eases back from its own angle, e^-1 per second.
        Assert.Contains("Interaction Mode: Person", s[10]);
        Assert.InRange(Wheel(s[10]), 30f, 40f);
        // Both sides are rounded to whole numbers: a wheel at 35 should become 35 × 0.368 ≈ 12.9,
        // which reads as 13.
        Assert.Equal(Wheel(s[10]) * Mathf.Exp(-1f), Wheel(s[11]), 0);
        Assert.Contains("handle -0.000", s[11]);
        Assert.Contains("engine volume 0.00 pitch 0.80", s[11]);
    }

    [Fact]
    public void G6_RockAndPressureDamageHullWithRoundedHudLampCrashAndShake()
    {
        var s = Steps("press Escape", "hold W 1", "press F", "hold W 4.1", "wait 0.1", "wait 0.6", "hold E 3");
        // The hull is still whole after 4.1 s of W. The hit first shows in the following 0.1 s
        // wait, and the shake is gone 0.6 s later.
        Assert.Contains("Hull Durability: 100", s[4]);
        Assert.Contains("depth 1310.0", s[5]);
        // Crash volume 0.90 means 17.8 damage: hull 82.2 shows rounded up.
        Assert.Contains("Hull Durability: 83", s[5]);
        Assert.Contains("lamp Green,Green,Green,Empty", s[5]);
        Assert.Contains("crash playing volume 0.90", s[5]);
        Assert.NotEqual(Vector3.zero, Vec(s[5], "shake"));
        Assert.Equal(Vector3.zero, Vec(s[6], "shake"));
        // Diving 15-30 past the start costs 10-20 once, with a quieter crash.
        float hull = Num(s[7], @"Hull Durability: (\d+)");
        Assert.InRange(83f - hull, 9f, 21f);
        Assert.InRange(Depth(s[7]), 1315f, 1330f);
        Assert.Contains("lamp Empty,Yellow,Yellow,Empty", s[7]);
        Assert.InRange(Num(s[7], @"crash playing volume (\S+)"), 0.5f, 0.85f);
    }

    [Fact]
    public void G7_CreatureChasesWithAlertLampAndKillsWithoutCrashSound()
    {
        var s = Steps("press Escape", "hold W 1", "press F", "hold E 4", "wait 1");
        // While the creature patrols, the alert lamp is off. Four seconds of diving bring a chase
        // with the light at 20, at least one sound, the npc within 6 units of the main camera, and
        // one hit.
        Assert.Contains("patrolling", s[3]);
        Assert.Contains("alert lamp NoAlert light 0.0 sounds 0", s[3]);
        Assert.Contains("chasing", s[4]);
        Assert.Contains("alert lamp Alert light 20.0", s[4]);
        Assert.True(Num(s[4], @"sounds (\d+)") >= 1f);
        Assert.True(Vector3.Distance(Vec(s[4], "npc"), Vec(s[4], "main camera")) < 6f);
        Assert.Contains("Hull Durability: 83", s[4]);
        Assert.Contains("Hull Durability: 0", s[5]);
        Assert.Contains("lamp Empty,Empty,Red,Empty", s[5]);
        // The kill is an enemy attack: the crash keeps the last hit's volume.
        Assert.Contains("crash playing volume 0.90", s[5]);
    }

    [Fact]
    public void G8_BadEndingFadesToPanelThenSpaceRestartsEverything()
    {
        var s = Steps("press Escape", "hold W 1", "press F", "hold E 4", "wait 1", "wait 1", "wait 1", "press Escape", "hold Space 0.1");
        // Death does not show the panel at once. Time stops, the volume drops and the black screen
        // fades in from at most 0.5, rising by at least 0.2 a second later, before the panel shows
        // fully black.
        Assert.Contains("bad ending off", s[5]);
        Assert.Contains("time scale 0", s[5]);
        Assert.Contains("volume 0", s[5]);
        float fade = Num(s[5], @"black screen (\S+)");
        Assert.InRange(fade, 0f, 0.5f);
        Assert.InRange(Num(s[6], @"black screen (\S+)"), fade + 0.2f, 0.99f);
        Assert.Contains("bad ending on, good ending off | black screen 1.00", s[7]);
        // No pause menu over an ending.
        Assert.Contains("escape off, bad ending on", s[8]);
        var r = s[9];
        // Space on the ending panel restores the start: hull, poses, depth, npc height, lamps and
        // sounds all read as in a fresh game.
        Assert.Contains("Interaction Mode: Person | Hull Durability: 100", r);
        Assert.Contains("welcome off, escape off, bad ending off, good ending off | black screen 0.00 | time scale 1", r);
        Assert.Contains("volume 1", r);
        Assert.Contains("player (0.00, 501.00, -1.00) yaw 0.0 pitch 0.0 | submarine (0.00, -10.00, 0.00) yaw 0.0 depth 1310.0", r);
        Assert.Contains("patrolling", r);
        Assert.Equal(-40f, Vec(r, "npc").y, 1);
        Assert.Contains("lamp Green,Green,Green,Empty", r);
        Assert.Contains("crash silent", r);
        Assert.Contains("alert lamp NoAlert light 0.0", r);
    }

    [Fact]
    public void G9_FinishShowsGoodEndingAndSpaceQuits()
    {
        var s = Steps("press Escape", "hold W 1", "press F", "hold S 6", "wait 1", "press Escape", "hold Space 0.1", "wait 1");
        // Six seconds of S take the submarine past z = -25, where time stops and the volume goes
        // to 0. A second later the good ending shows fully black.
        Assert.Contains("time scale 0", s[4]);
        Assert.Contains("volume 0", s[4]);
        Assert.True(Vec(s[4], "submarine").z < -25f);
        Assert.Contains("bad ending off, good ending on | black screen 1.00", s[5]);
        Assert.Contains("escape off, bad ending off, good ending on", s[6]);
        // Eight commands plus the start would make nine pieces. Space quits from the good ending,
        // so the trailing wait 1 gets no piece.
        Assert.Equal(8, s.Length);
        Assert.StartsWith("hold Space 0.1", s[7]);
        Assert.EndsWith("the game quit", s[7].TrimEnd());
    }

    [Fact]
    public void G10_MainCameraRidesTheExteriorAtThePlayersCabinPose()
    {
        var s = Steps("press Escape", "hold W 1", "press F", "hold D 1", "hold W 1", "hold Q 1", "press F", "hold S 0.5");
        var cabin = new Vector3(0f, 500f, 0f);
        var root = new Vector3(0f, 0.6f, 0f);
        foreach (var step in s)
        {
            // The camera must sit where the player's body would be inside the submarine: the body
            // position plus root, minus cabin, turned by the yaw and added to the submarine
            // position. For the starting pose printed at G8's restart, (0, 501, -1) + (0, 0.6, 0)
            // - (0, 500, 0) = (0, 1.6, -1), which puts the camera at (0, -8.4, -1) beside the
            // submarine at (0, -10, 0).
            var local = Vec(step, "player") + root - cabin;
            // The pattern needs "depth" after the yaw, so it reads the submarine's yaw and not the
            // player's "yaw … pitch".
            var rotation = Quaternion.Euler(0f, Num(step, @"\) yaw (\S+) depth"), 0f);
            var expected = Vec(step, "submarine") + rotation * local;
            Assert.True(Vector3.Distance(expected, Vec(step, "main camera")) < 0.03f, step);
        }
        // D has turned the submarine by 45 to 120 degrees, so the rotation in the check above is
        // not the identity.
        Assert.InRange(Num(s[4], @"\) yaw (\S+) depth"), 45f, 120f);
    }
}
