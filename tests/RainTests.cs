/*
 * Tests how TDrop drops fall and wrap around the window, then runs the built program under mono
 * and sends keys with xdotool to check that only Escape ends it.
 */
using System.Diagnostics;
using System.Threading;
using rain;
using Xunit;
using static GraphABC.GraphABC;

public class RainTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so init_modules runs before every test.
    /// </summary>
    public RainTests() => Program.init_modules();

    [Fact]
    public void DropsFallByTheirWidthAndDriftWithTheWind()
    {
        Assert.Equal("ru", PABCSystem.PABCSystem.__CONFIG__["locale"]);
        var drop = new TDrop(100, 50, 12, 3);
        drop.render();
        drop.move();
        // With a fourth argument of 3, y goes from 50 to 53 and x from 100 to 99, and x2 stays
        // five below x1.
        Assert.Equal(53, drop.y1);
        Assert.Equal(99, drop.x1);
        Assert.Equal(94, drop.x2);
    }

    [Fact]
    public void ADropPastTheBottomReentersAboveTheTop()
    {
        var drop = new TDrop(100, Window().Height - 1, 12, 1);
        drop.move();
        Assert.InRange(drop.y1, -499, 0);
    }

    [Fact]
    public void ADropPastTheLeftEdgeReentersBeyondTheRight()
    {
        var drop = new TDrop(1, 50, 12, 1);
        drop.move();
        Assert.InRange(drop.x1, Window().Width, Window().Width + 199);
        Assert.Equal(drop.x1 - 5, drop.x2);
    }

    [Fact]
    public void ReleasingEscEndsTheProgramAndOtherKeysDoNot()
    {
        using (var rain = Process.Start("mono", typeof(Program).Assembly.Location))
        {
            // The pause gives the window time to open before keys are sent.
            Thread.Sleep(4000);
            Process.Start("xdotool", "key a").WaitForExit();
            Assert.False(rain.WaitForExit(1000));
            Process.Start("xdotool", "key Escape").WaitForExit();
            Assert.True(rain.WaitForExit(5000));
            Assert.Equal(0, rain.ExitCode);
        }
    }
}
