/*
 * Finds the taskbar window, asks the shell for its edge, bounds and DPI, and moves or resizes it
 * by sending a new rectangle back through the same app-bar message call. Move keeps the saved
 * width and changes the edge. Resize keeps the current edge and stores the new width in the given
 * Preferences without saving it. Widths are in 96-DPI units and become pixels only just before
 * placing, while WidthFromDrag turns pointer travel back into a clamped width.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// Reads the taskbar's edge and size from the shell and places it.
internal static class Backend
{
    private const uint ABM_SETPOS = 3, ABM_GETTASKBARPOS = 5;
    // Side widths in 96-DPI units.
    internal const int MinWidth = 32, MaxWidth = 480;
    // Indexed by the shell's edge numbers.
    private static readonly string[] Edges = { "Left", "Top", "Right", "Bottom" };

    internal sealed class TaskbarInfo
    {
        internal string Position;
        internal Rectangle Bounds;
        internal int Dpi;
        internal IntPtr Handle;
    }

    /// <summary>
    /// Matches exactly against the four edge names, so any difference in case or spacing counts as
    /// invalid.
    /// </summary>
    internal static bool ValidPosition(string position)
    {
        return Array.IndexOf(Edges, position) >= 0;
    }

    internal static TaskbarInfo Taskbar()
    {
        Native.APPBARDATA data = new Native.APPBARDATA { cbSize = Marshal.SizeOf(typeof(Native.APPBARDATA)) };
        data.hWnd = Native.FindWindowW("Shell_TrayWnd", null);
        if (data.hWnd == IntPtr.Zero) throw new InvalidOperationException("No taskbar was found.");
        // A zero result means the shell reported nothing, so the edge and rectangle in data are
        // never used.
        if (Native.SHAppBarMessage(ABM_GETTASKBARPOS, ref data) == IntPtr.Zero) throw new InvalidOperationException("The taskbar's position could not be read.");
        return new TaskbarInfo
        {
            Position = Edges[data.uEdge],
            Bounds = Rectangle.FromLTRB(data.rc.left, data.rc.top, data.rc.right, data.rc.bottom),
            Dpi = (int)Native.GetDpiForWindow(data.hWnd),
            Handle = data.hWnd,
        };
    }

    internal static void Move(Preferences prefs, string position)
    {
        Place(Taskbar(), position, prefs.Width);
    }

    internal static void Resize(Preferences prefs, int width)
    {
        TaskbarInfo bar = Taskbar();
        Place(bar, bar.Position, width);
        // Stored only after Place returns, so a refused position leaves the width unchanged.
        prefs.Width = width;
    }

    // The bar spans the whole edge of the primary screen, width units thick.
    private static void Place(TaskbarInfo bar, string position, int width)
    {
        // Scales 96-DPI units to pixels, so width 48 at 144 DPI gives a 72-pixel strip.
        int thickness = (int)Math.Round(width * bar.Dpi / 96.0);
        Rectangle screen = Screen.PrimaryScreen.Bounds;
        // Any position other than Left, Right or Top gets the bottom strip.
        Rectangle rc = position == "Left" ? new Rectangle(screen.Left, screen.Top, thickness, screen.Height)
            : position == "Right" ? new Rectangle(screen.Right - thickness, screen.Top, thickness, screen.Height)
            : position == "Top" ? new Rectangle(screen.Left, screen.Top, screen.Width, thickness)
            : new Rectangle(screen.Left, screen.Bottom - thickness, screen.Width, thickness);
        Native.APPBARDATA data = new Native.APPBARDATA
        {
            cbSize = Marshal.SizeOf(typeof(Native.APPBARDATA)),
            hWnd = bar.Handle,
            uEdge = (uint)Array.IndexOf(Edges, position),
            rc = new Native.RECT { left = rc.Left, top = rc.Top, right = rc.Right, bottom = rc.Bottom },
        };
        if (Native.SHAppBarMessage(ABM_SETPOS, ref data) == IntPtr.Zero) throw new InvalidOperationException("The shell refused the new position.");
    }

    // A Left bar grows as the pointer moves right, a Right bar as it moves left.
    internal static int WidthFromDrag(string position, int startWidth, int startX, int x, int dpi)
    {
        int travel = position == "Left" ? x - startX : startX - x;
        // Pixel travel is turned back into 96-DPI units: a Right bar at 192 DPI dragged from 100
        // to 50 travels 50 pixels, which adds 25, so 48 becomes 73.
        int width = startWidth + (int)Math.Round(travel * 96.0 / dpi);
        // Clamped to MinWidth..MaxWidth, so a long drag in either direction stops at 32 or 480.
        return Math.Min(MaxWidth, Math.Max(MinWidth, width));
    }
}
