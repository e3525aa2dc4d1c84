/*
 * Runs the whole game with one scripted Escape press and checks the printed state: at start it is
 * paused, with the welcome screen on, time scale 0 and the cursor visible; after Escape the
 * welcome screen is off, time scale is 1 and the cursor is hidden and locked.
 */
using Xunit;

public class GameStartTests
{
    [Fact]
    public void G1_StartShowsWelcomePausedThenEscapeResumes()
    {
        var output = Game.Run("press Escape");
        var start = Game.After(output, "start");
        Assert.Contains("Interaction Mode: Person | Hull Durability: 100", start);
        Assert.Contains("welcome on, escape off", start);
        Assert.Contains("time scale 0 | cursor visible", start);
        var resumed = Game.After(output, "press Escape");
        Assert.Contains("welcome off, escape off", resumed);
        Assert.Contains("time scale 1 | cursor hidden Locked", resumed);
    }
}
