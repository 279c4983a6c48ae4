/*
 * Drives MainWindow through its buttons and the resize grip and checks the taskbar rectangle, the
 * saved registry width and the preview afterwards. It then tests the preview animation, position
 * validation and drag arithmetic on their own. The tests share the taskbar and the registry key,
 * so each sets up the state it relies on first.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Runs against the shell stand-in in stubs/, whose taskbar lives for the whole run.
public sealed class JobTests
{
    private static EdgePreview PreviewOf(MainWindow window)
    {
        // Single throws unless the window holds exactly one preview, which fails the test.
        return window.Controls.OfType<EdgePreview>().Single();
    }

    private static void Click(MainWindow window, string text)
    {
        window.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
    }

    // Lets the window's timers tick.
    private static void Pump(int milliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            // Processes queued messages so timer ticks run on this thread, and the sleep keeps the
            // loop from spinning.
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void StartShowsTheTaskbarsEdge()
    {
        Backend.Move(new Preferences(), "Top");
        using (MainWindow window = new MainWindow())
        {
            window.Show();
            Assert.Equal("Top", PreviewOf(window).Position);
        }
    }

    [Fact]
    public void PositionButtonMovesTheBarAtTheSavedWidth()
    {
        new Preferences { Width = 60 }.Save();
        // A fresh Preferences has width 48, so the asserted 60-pixel strip can only come from the
        // Right click using the saved width, and it assumes 96 DPI.
        Backend.Move(new Preferences(), "Bottom");
        using (MainWindow window = new MainWindow())
        {
            window.Show();
            Click(window, "Right");
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            Backend.TaskbarInfo bar = Backend.Taskbar();
            Assert.Equal("Right", bar.Position);
            Assert.Equal(new Rectangle(screen.Right - 60, screen.Top, 60, screen.Height), bar.Bounds);
            Assert.Equal("Right", PreviewOf(window).Position);
        }
    }

    [Fact]
    public void DraggingTheGripResizesAndSavesAndCancelRestores()
    {
        // Removing the key, without throwing if it is absent, makes the default 48 apply.
        Registry.CurrentUser.DeleteSubKeyTree(Preferences.KeyPath, false);
        Assert.Equal(48, Preferences.Load().Width);
        using (MainWindow window = new MainWindow())
        {
            window.Show();
            Click(window, "Right");
            ResizeGrip grip = Application.OpenForms.OfType<ResizeGrip>().Single();
            Assert.Equal(Backend.Taskbar().Bounds.Left, grip.Left);

            grip.BeginDrag(1000);
            grip.ContinueDrag(900);
            grip.EndDrag(false);
            // At 96 DPI a Right bar dragged from 1000 to 900 travels 100, so 48 becomes 148.
            Assert.Equal(148, Backend.Taskbar().Bounds.Width);
            Assert.Equal(148, Preferences.Load().Width);
            Assert.Contains(window.Controls.OfType<Label>(), l => l.Text == "Width saved.");
            // The follow timer keeps the strip on the bar's inner edge.
            Pump(400);
            Assert.Equal(Backend.Taskbar().Bounds.Left, grip.Left);

            grip.BeginDrag(1000);
            grip.ContinueDrag(1040);
            // Cancelling a drag that would have given 108 must leave the width at 148.
            grip.EndDrag(true);
            Assert.Equal(148, Backend.Taskbar().Bounds.Width);
        }
    }
}

public sealed class RuleTests
{
    [Fact]
    public void PreviewMotionSnapsWithoutAnimationAndReversesFromTheShownFrame()
    {
        PreviewMotion motion = new PreviewMotion("Bottom");
        motion.Select("Top", 0, false);
        // Selecting without animation snaps, so nothing runs and the target frame shows at once.
        Assert.False(motion.Running(0));
        Assert.Equal(PreviewFrame.At("Top").Bar, motion.Sample(0).Bar);

        motion.Select("Left", 100, true);
        RectangleF shown = motion.Sample(250).Bar;
        Assert.NotEqual(PreviewFrame.At("Left").Bar, shown);
        // Reversing mid-way starts from the frame already shown instead of jumping.
        motion.Select("Right", 250, true);
        Assert.Equal(shown, motion.Sample(250).Bar);
        Assert.Equal(PreviewFrame.At("Right").Bar, motion.Sample(250 + PreviewMotion.Duration).Bar);
    }

    [Fact]
    public void PreviewIgnoresAnInvalidPosition()
    {
        using (EdgePreview preview = new EdgePreview())
        {
            preview.Position = "Left";
            preview.Position = "Middle";
            Assert.Equal("Left", preview.Position);
        }
    }

    [Theory]
    [InlineData("Left", 100, 150, 96, 98)]
    [InlineData("Right", 100, 50, 96, 98)]
    [InlineData("Right", 100, 50, 192, 73)]
    [InlineData("Left", 100, 3000, 96, Backend.MaxWidth)]
    [InlineData("Right", 100, 3000, 96, Backend.MinWidth)]
    public void WidthFromDragFollowsThePointerWithinBounds(string position, int startX, int x, int dpi, int expected)
    {
        Assert.Equal(expected, Backend.WidthFromDrag(position, 48, startX, x, dpi));
    }
}
