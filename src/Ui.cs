/*
 * Builds the window that chooses the taskbar's screen edge and lets a side taskbar be resized by
 * dragging. MainWindow polls Backend.Taskbar every 250 ms. It pushes the reported edge into
 * EdgePreview and places or hides ResizeGrip. EdgePreview paints a 636×228 scene from a
 * PreviewFrame that PreviewMotion eases toward over 300 ms. Clicks on the picture and the edge
 * buttons go through MoveTo to Backend.Move, then re-read the taskbar. ResizeGrip turns drags into
 * widths with Backend.WidthFromDrag and writes them on a 150 ms timer. Palette supplies the shared
 * colours and rounded outlines.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// ── Brand and shared chrome ─────────────────────────────────────────────────
// Colours and rounded boxes shared by the logo, the preview and the window.
internal static class Palette
{
    internal static readonly Color Background = Color.FromArgb(12, 20, 35);
    internal static readonly Color Panel = Color.FromArgb(20, 33, 54);
    internal static readonly Color Border = Color.FromArgb(54, 75, 103);
    internal static readonly Color Muted = Color.FromArgb(133, 153, 181);
    internal static readonly Color Accent = Color.FromArgb(255, 219, 66);

    /// <summary>
    /// Builds the outline from four corner arcs of diameter 2×radius, clockwise from the top-left
    /// at 180°, 270°, 0° and 90°. CloseFigure supplies the straight edges between them. The caller
    /// owns the returned path and must dispose it.
    /// </summary>
    internal static GraphicsPath Rounded(float x, float y, float width, float height, float radius)
    {
        float d = radius * 2;
        GraphicsPath path = new GraphicsPath();
        path.AddArc(x, y, d, d, 180, 90);
        path.AddArc(x + width - d, y, d, d, 270, 90);
        path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
        path.AddArc(x, y + height - d, d, d, 90, 90);
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// Fills first and strokes second, so the one-pixel border lies on top of the fill. Disposes
    /// its path, brush and pen before returning.
    /// </summary>
    internal static void Box(Graphics g, Color fill, Color border, float x, float y, float width, float height, float radius)
    {
        using (GraphicsPath path = Rounded(x, y, width, height, radius))
        using (SolidBrush brush = new SolidBrush(fill))
        using (Pen pen = new Pen(border))
        {
            g.FillPath(brush, path);
            g.DrawPath(pen, path);
        }
    }
}

// The mark: an arrow pointing at a bar on a rounded yellow square, drawn as
// vectors on a 48-unit grid scaled to the control.
internal sealed class BrandMark : Control
{
    public BrandMark()
    {
        DoubleBuffered = true;
        TabStop = false;
        AccessibleRole = AccessibleRole.Graphic;
        AccessibleName = "Rightbar logo";
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Maps the 48-unit drawing onto the control. A 52×52 control scales by 52/48 ≈ 1.083 on
        // each axis, and a non-square control stretches the mark.
        g.ScaleTransform(Width / 48f, Height / 48f);
        // The 0.5 offset and 47 size keep the square's one-unit stroke inside the 48-unit grid.
        Palette.Box(g, Color.FromArgb(255, 210, 55), Color.FromArgb(255, 231, 83), 0.5f, 0.5f, 47f, 47f, 10f);
        using (SolidBrush brush = new SolidBrush(Palette.Background))
        {
            // Seven-point arrow: a shaft from x 8 to 20 and a head whose tip is at (33, 24), the
            // vertical middle of the grid.
            g.FillPolygon(brush, new[]
            {
                new PointF(8f, 19f), new PointF(20f, 19f), new PointF(20f, 11f),
                new PointF(33f, 24f), new PointF(20f, 37f), new PointF(20f, 29f),
                new PointF(8f, 29f),
            });
        }
        // The bar the arrow points at, five units wide, from x 37 to 42.
        Palette.Box(g, Palette.Background, Palette.Background, 37f, 11f, 5f, 26f, 2f);
    }
}

// Scene coordinates: the monitor is 106..530 × 16..212 and the taskbar sits in
// a 34-pixel strip along the edge it names.
internal sealed class PreviewMotion
{
    /// <summary>
    /// Length of one transition in milliseconds, on the same clock as the now values passed in.
    /// </summary>
    internal const double Duration = 300;
    /// <summary>
    /// Transitions run from the frame that was on screen when one began to the settled frame for
    /// Position. started is the now value given to Select.
    /// </summary>
    private PreviewFrame from, to;
    private double started;
    private bool moving;

    internal string Position { get; private set; }

    internal PreviewMotion(string position)
    {
        Position = position;
        from = to = PreviewFrame.At(position);
    }

    /// <summary>
    /// True only between an animated Select and 300 ms later. Finish or a non-animated Select makes
    /// it false at once.
    /// </summary>
    internal bool Running(double now) { return moving && now - started < Duration; }

    // A cubic-bezier(0.25, 0.1, 0.25, 1) ease, solved for x by bisection.
    private static float Ease(double progress)
    {
        // Each of the 18 halvings narrows t, so middle ends within 2^-18 of the point where the
        // curve's x equals progress. Bisection works because x rises steadily from 0 to 1.
        double low = 0, high = 1, middle = 0;
        for (int i = 0; i < 18; i++)
        {
            middle = (low + high) / 2;
            if (CurveX(middle) < progress) low = middle; else high = middle;
        }
        // Evaluates the curve's y at that t, with y control points 0.1 and 1, so the result stays
        // between 0 and 1.
        return (float)(3 * (1 - middle) * (1 - middle) * middle * 0.1 + 3 * (1 - middle) * middle * middle + middle * middle * middle);
    }

    /// <summary>
    /// x of the curve at parameter t, with both x control points at 0.25.
    /// </summary>
    private static double CurveX(double t) { return 3 * (1 - t) * (1 - t) * t * 0.25 + 3 * (1 - t) * t * t * 0.25 + t * t * t; }

    internal PreviewFrame Sample(double now)
    {
        // Once idle or past the duration, the settled target is returned, so a late paint never
        // overshoots.
        if (!Running(now)) return to;
        // A now earlier than started is clamped to 0. For example, started 1000 and now 1150 give
        // progress 0.5, which then passes through Ease.
        double progress = Math.Max(0, (now - started) / Duration);
        return progress == 0 ? from : PreviewFrame.Between(from, to, Ease(progress));
    }

    internal void Select(string position, double now, bool animate)
    {
        // Repeating the current edge is ignored, so the 250 ms polling in MainWindow does not
        // restart a running transition.
        if (position == Position) return;
        // Starts from the frame shown right now. A change in mid-flight then bends away from the
        // bar's current spot instead of jumping back.
        PreviewFrame current = Sample(now);
        Position = position;
        to = PreviewFrame.At(position);
        from = current;
        started = now;
        // With animate false, moving is false, so Sample returns the new target straight away.
        moving = animate;
    }

    /// <summary>
    /// Snaps to the target; Running is false afterwards.
    /// </summary>
    internal void Finish()
    {
        from = to;
        moving = false;
    }
}

internal sealed class PreviewFrame
{
    internal RectangleF Bar, Window;
    internal PointF[] Icons;
    internal PointF Clock;

    /// <summary>
    /// Lays out the settled scene for an edge. Vertical bars are 34×180 at x 114 (Left) or 488
    /// (Right). Horizontal bars are 408×34 at y 24 (Top) or 170 (any other value). The window
    /// shifts away from the bar: x 191 for Left and 166 for Right, y 73 for Top and 42 for Bottom.
    /// Otherwise it uses 178 and 53.
    /// </summary>
    internal static PreviewFrame At(string edge)
    {
        bool vertical = edge == "Left" || edge == "Right";
        RectangleF bar = vertical
            ? new RectangleF(edge == "Left" ? 114 : 488, 24, 34, 180)
            : new RectangleF(114, edge == "Top" ? 24 : 170, 408, 34);
        RectangleF window = new RectangleF(
            edge == "Left" ? 191 : edge == "Right" ? 166 : 178,
            edge == "Top" ? 73 : edge == "Bottom" ? 42 : 53, 278, 123);
        PointF[] icons = new PointF[4];
        // Icons sit 27 apart along the bar, 8 in from its start corner. For Right they fall at
        // (496,32), (496,59), (496,86) and (496,113), and the clock at (492,185).
        for (int i = 0; i < 4; i++)
            icons[i] = new PointF(bar.X + 8 + (vertical ? 0 : i * 27), bar.Y + 8 + (vertical ? i * 27 : 0));
        return new PreviewFrame
        {
            Bar = bar, Window = window, Icons = icons,
            Clock = vertical ? new PointF(bar.X + 4, bar.Bottom - 19) : new PointF(bar.Right - 36, bar.Y + 11),
        };
    }

    /// <summary>
    /// Linear blend: t 0 gives a, t 1 gives b.
    /// </summary>
    private static float Mix(float a, float b, float t) { return a + (b - a) * t; }

    private static PointF Mix(PointF a, PointF b, float t)
    {
        return new PointF(Mix(a.X, b.X, t), Mix(a.Y, b.Y, t));
    }

    private static RectangleF Mix(RectangleF a, RectangleF b, float t)
    {
        return new RectangleF(Mix(a.X, b.X, t), Mix(a.Y, b.Y, t), Mix(a.Width, b.Width, t), Mix(a.Height, b.Height, t));
    }

    internal static PreviewFrame Between(PreviewFrame a, PreviewFrame b, float t)
    {
        PointF[] icons = new PointF[4];
        icons[0] = Mix(a.Icons[0], b.Icons[0], t);
        // The direction from icon 0 to icon 1 is blended, then divided by its length to become a
        // unit vector. Right to Bottom at t 0.5 mixes (0,27) and (27,0) into (13.5,13.5), with
        // length ≈ 19.09. The icons then step diagonally, 27 apart. The directions these frames
        // carry have no negative component, so the blend never cancels to zero length.
        float dx = Mix(a.Icons[1].X - a.Icons[0].X, b.Icons[1].X - b.Icons[0].X, t);
        float dy = Mix(a.Icons[1].Y - a.Icons[0].Y, b.Icons[1].Y - b.Icons[0].Y, t);
        float step = (float)Math.Sqrt(dx * dx + dy * dy);
        for (int i = 1; i < 4; i++) icons[i] = new PointF(icons[0].X + 27 * i * dx / step, icons[0].Y + 27 * i * dy / step);
        return new PreviewFrame { Bar = Mix(a.Bar, b.Bar, t), Window = Mix(a.Window, b.Window, t), Icons = icons, Clock = Mix(a.Clock, b.Clock, t) };
    }
}

// Clicking an edge of the picture raises EdgeSelected.
// Animation follows the platform's motion preference, queried live.
internal sealed class EdgePreview : Control
{
    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
    private static extern bool SystemParametersInfo(uint action, uint parameter, out int value, uint flags);
    internal static bool AnimationsEnabled
    {
        // Reads the platform's animation preference on every call, so a change made while the
        // window is open takes effect. If the query fails, animations count as on.
        get { int on; return !SystemParametersInfo(0x1042, 0, out on, 0) || on != 0; }
    }
    /// <summary>
    /// Starts at Right until MainWindow's first Follow reports the real edge.
    /// </summary>
    private readonly PreviewMotion motion = new PreviewMotion("Right");
    /// <summary>
    /// Gives the millisecond timeline shared by Select, Running and Sample.
    /// </summary>
    private readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// A tick every 16 ms, about 60 a second. Ticks only invalidate; OnPaint samples the motion
    /// itself.
    /// </summary>
    private readonly Timer animation = new Timer { Interval = 16 };
    private string hover;

    internal string Position
    {
        get { return motion.Position; }
        set
        {
            // Values Backend rejects are ignored, so DrawScene and PreviewFrame.At only see
            // accepted edges.
            if (!Backend.ValidPosition(value)) return;
            // Animates only once the control exists on screen with animations allowed. The Follow
            // call made while MainWindow is being built therefore sets the starting edge without a
            // transition.
            motion.Select(value, clock.Elapsed.TotalMilliseconds, IsHandleCreated && Visible && AnimationsEnabled);
            AccessibleDescription = "Taskbar on the " + value.ToLowerInvariant() + " edge.";
            // Runs the ticker only while a transition is in progress. A jump needs just the single
            // Invalidate below.
            if (motion.Running(clock.Elapsed.TotalMilliseconds)) animation.Start(); else animation.Stop();
            Invalidate();
        }
    }
    internal event Action<string> EdgeSelected;

    public EdgePreview()
    {
        DoubleBuffered = true;
        SetStyle(ControlStyles.ResizeRedraw, true);
        TabStop = false;
        AccessibleRole = AccessibleRole.Graphic;
        AccessibleName = "Desktop preview. Choose an edge with the position buttons below.";
        BackColor = Palette.Background;
        animation.Tick += (s, e) =>
        {
            // Turning animations off mid-transition snaps to the target.
            if (!AnimationsEnabled) motion.Finish();
            // Stops once the duration has passed, but still invalidates so the settled frame is
            // painted.
            if (!motion.Running(clock.Elapsed.TotalMilliseconds)) animation.Stop();
            Invalidate();
        };
    }

    // The ticker must not spin on an invisible control.
    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (!Visible) { animation.Stop(); motion.Finish(); }
    }

    /// <summary>
    /// Stops the ticker and settles before base handling, so no tick arrives for a control without
    /// a window.
    /// </summary>
    protected override void OnHandleDestroyed(EventArgs e)
    {
        animation.Stop();
        motion.Finish();
        base.OnHandleDestroyed(e);
    }

    protected override void Dispose(bool disposing)
    {
        // The timer is not one of the child controls, so it is disposed here.
        if (disposing) animation.Dispose();
        base.Dispose(disposing);
    }

    private string Hit(Point point)
    {
        // Converts the mouse point to scene units. Left and Right cover the full monitor height,
        // corners included. Top and Bottom span only x 148 to 488 between them. Each strip is 42
        // deep, wider than the 34-unit bar. With a 636×228 control, (500,100) maps unchanged and
        // hits Right.
        float x = point.X * 636f / Width, y = point.Y * 228f / Height;
        if (x >= 106 && x <= 148 && y >= 16 && y <= 212) return "Left";
        if (x >= 488 && x <= 530 && y >= 16 && y <= 212) return "Right";
        if (x >= 148 && x <= 488 && y >= 16 && y <= 58) return "Top";
        if (x >= 148 && x <= 488 && y >= 170 && y <= 212) return "Bottom";
        return null;
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        string edge = Hit(e.Location);
        // Repaints and swaps the cursor only when the hovered edge changes, not on every move.
        if (edge != hover) { hover = edge; Cursor = edge == null ? Cursors.Default : Cursors.Hand; Invalidate(); }
    }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover = null; Invalidate(); }
    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        string edge = Hit(e.Location);
        // Only reports the chosen edge. Position changes later, when the owner moves the taskbar
        // and reads it back.
        if (e.Button == MouseButtons.Left && edge != null && EdgeSelected != null) EdgeSelected(edge);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.ScaleTransform(Width / 636f, Height / 228f);
        DrawScene(g, motion.Sample(clock.Elapsed.TotalMilliseconds), Position, hover);
    }

    /// <summary>
    /// Static and given everything it needs, so it can draw the full scene in 636×228 units onto
    /// any Graphics.
    /// </summary>
    internal static void DrawScene(Graphics g, PreviewFrame frame, string position, string hover)
    {
        Palette.Box(g, Palette.Panel, Palette.Border, 0.5f, 0.5f, 635f, 227f, 16f);

        // Monitor: gradient screen, bezel and dot grid.
        using (LinearGradientBrush screenBrush = new LinearGradientBrush(new Rectangle(106, 16, 424, 196), Color.FromArgb(30, 54, 78), Color.FromArgb(15, 27, 45), 55f))
        using (GraphicsPath screen = Palette.Rounded(106, 16, 424, 196, 10))
            g.FillPath(screenBrush, screen);
        using (Pen bezel = new Pen(Color.FromArgb(68, 88, 115)))
        using (GraphicsPath screen = Palette.Rounded(106, 16, 424, 196, 10)) g.DrawPath(bezel, screen);
        // A faint dot every 15 units across the screen interior.
        using (SolidBrush dot = new SolidBrush(Color.FromArgb(57, 79, 102)))
            for (int x = 119; x < 523; x += 15)
                for (int y = 29; y < 207; y += 15) g.FillEllipse(dot, x, y, 1, 1);

        RectangleF window = frame.Window;
        // Title strip with a divider 23 units down, three control dots and a caption; below them,
        // text-like bars to the right of the logo well.
        Palette.Box(g, Color.FromArgb(23, 38, 60), Color.FromArgb(89, 113, 143), window.X, window.Y, window.Width, window.Height, 7);
        using (Pen divider = new Pen(Color.FromArgb(61, 80, 106))) g.DrawLine(divider, window.X + 1, window.Y + 23, window.Right - 1, window.Y + 23);
        using (SolidBrush control = new SolidBrush(Palette.Muted))
            for (int i = 0; i < 3; i++) g.FillEllipse(control, window.X + 11 + i * 9, window.Y + 10, 3, 3);
        using (Font tiny = new Font("Segoe UI", 7, FontStyle.Regular, GraphicsUnit.Pixel))
        using (SolidBrush muted = new SolidBrush(Palette.Muted))
            g.DrawString("A LITTLE SHIFT. A BETTER FIT.", tiny, muted, window.Right - 139, window.Y + 7);
        using (SolidBrush line = new SolidBrush(Color.FromArgb(66, 96, 126)))
        {
            g.FillRectangle(line, window.X + 121, window.Y + 47, 130, 4);
            g.FillRectangle(line, window.X + 121, window.Y + 63, 96, 4);
            g.FillRectangle(line, window.X + 121, window.Y + 79, 130, 4);
        }
        using (SolidBrush line = new SolidBrush(Color.FromArgb(163, 191, 210))) g.FillRectangle(line, window.X + 121, window.Y + 95, 78, 4);

        // The R mark and arrow in the window's left well.
        Palette.Box(g, Palette.Accent, Color.FromArgb(255, 230, 129), window.X + 18, window.Y + 40, 83, 66, 3);
        using (Font large = new Font("Segoe UI", 55, FontStyle.Bold, GraphicsUnit.Pixel))
        using (SolidBrush dark = new SolidBrush(Palette.Background)) g.DrawString("R", large, dark, window.X + 26, window.Y + 37);
        using (Font arrow = new Font("Segoe UI", 21, FontStyle.Bold, GraphicsUnit.Pixel))
        using (SolidBrush dark = new SolidBrush(Palette.Background)) g.DrawString("↗", arrow, dark, window.X + 75, window.Y + 38);

        // Outlines where the hovered edge's bar would settle. It is drawn before the bar, so it
        // never covers the current one.
        if (hover != null && hover != position)
        {
            RectangleF area = PreviewFrame.At(hover).Bar;
            using (Pen soft = new Pen(Color.FromArgb(120, 117, 208, 255)))
            using (GraphicsPath path = Palette.Rounded(area.X, area.Y, area.Width, area.Height, 6)) g.DrawPath(soft, path);
        }
        RectangleF bar = frame.Bar;
        // A 5-wide translucent stroke drawn before the fill. Its inner half shows through only
        // while swell lowers the fill's alpha.
        using (Pen glow = new Pen(Color.FromArgb(45, 46, 122, 241), 5f))
        using (GraphicsPath path = Palette.Rounded(bar.X, bar.Y, bar.Width, bar.Height, 6)) g.DrawPath(glow, path);

        // Mid-transition, while the bar is thicker than its settled 34 pixels,
        // its fill becomes more transparent.
        float swell = Math.Min(1f, Math.Max(0f, (Math.Min(bar.Width, bar.Height) - 34f) / 40f));
        // This value goes into the fill's alpha. A settled 34-pixel bar gives swell 0 and alpha
        // 255. A bar at least 74 thick gives swell 1 and alpha 175. A thickness of 54 gives
        // swell 0.5 and alpha 215.
        int alpha = (int)(255 - swell * 80);
        Palette.Box(g, Color.FromArgb(alpha, 15, 23, 40), Color.FromArgb(105, 155, 222), bar.X, bar.Y, bar.Width, bar.Height, 6);
        // frame.Icons always holds four points, matching the four glyphs in DrawIcon.
        for (int i = 0; i < 4; i++) DrawIcon(g, frame.Icons[i], i);
        using (Font small = new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Pixel))
        using (SolidBrush bright = new SolidBrush(Color.FromArgb(228, 237, 251)))
            g.DrawString("09:41", small, bright, frame.Clock);
        using (Font caption = new Font("Segoe UI", 13, FontStyle.Bold, GraphicsUnit.Pixel))
        using (Font arrowFont = new Font("Segoe UI", 30, FontStyle.Regular, GraphicsUnit.Pixel))
        using (SolidBrush accent = new SolidBrush(Palette.Accent))
        using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        {
            // Edge name in the scene's left margin and a matching arrow in the right margin. Any
            // value other than Left, Top or Bottom gets the right arrow.
            g.DrawString(position.ToUpperInvariant(), caption, accent, new RectangleF(3, 96, 100, 30), format);
            g.DrawString(position == "Left" ? "←" : position == "Top" ? "↑" : position == "Bottom" ? "↓" : "→", arrowFont, accent, new RectangleF(543, 89, 81, 45), format);
        }
    }

    /// <summary>
    /// Draws an 18×18 dark rounded tile with a gradient border. index picks the glyph: 0 a 2×2
    /// grid, 1 a folder, 2 a ring with an inner arc, anything else the brand arrow and bar.
    /// </summary>
    private static void DrawIcon(Graphics g, PointF at, int index)
    {
        float x = at.X, y = at.Y;
        using (LinearGradientBrush fill = new LinearGradientBrush(new RectangleF(x, y, 18, 18), Color.FromArgb(148, 190, 225), Color.FromArgb(60, 103, 143), 90f))
        using (Pen border = new Pen(fill))
        using (GraphicsPath path = Palette.Rounded(x, y, 18, 18, 3))
        {
            using (SolidBrush dark = new SolidBrush(Color.FromArgb(26, 43, 64))) g.FillPath(dark, path);
            g.DrawPath(border, path);
        }
        if (index == 0) using (SolidBrush blue = new SolidBrush(Color.FromArgb(133, 186, 255)))
                for (int i = 0; i < 2; i++) for (int j = 0; j < 2; j++) g.FillRectangle(blue, x + 4 + i * 6, y + 4 + j * 6, 4.5f, 4.5f);
        else if (index == 1) using (SolidBrush folder = new SolidBrush(Palette.Accent))
            { g.FillRectangle(folder, x + 3, y + 6, 12, 8); g.FillRectangle(folder, x + 3, y + 4, 6, 3); }
        else if (index == 2) using (Pen accent = new Pen(Color.FromArgb(137, 219, 202), 2))
            { g.DrawEllipse(accent, x + 4, y + 4, 10, 10); g.DrawArc(accent, x + 7, y + 7, 5, 5, 0, 260); }
        else using (SolidBrush yellow = new SolidBrush(Palette.Accent))
            { g.FillPolygon(yellow, new[] { new PointF(x + 3, y + 7), new PointF(x + 8, y + 7), new PointF(x + 8, y + 4), new PointF(x + 13, y + 9), new PointF(x + 8, y + 14), new PointF(x + 8, y + 11), new PointF(x + 3, y + 11) }); g.FillRectangle(yellow, x + 14, y + 4, 1.5f, 10); }
    }
}

// A thin topmost strip on the taskbar's side edge: dragging it resizes the
// taskbar, Escape during a drag restores the starting width.
internal sealed class ResizeGrip : Form
{
    /// <summary>
    /// Set by Follow; drags are refused until it is set.
    /// </summary>
    private Backend.TaskbarInfo bar;
    private bool dragging;
    /// <summary>
    /// startX is the screen x at press and startWidth is prefs.Width at press. pending holds the
    /// latest computed width, and lastWritten the last width Backend.Resize accepted.
    /// </summary>
    private int startX, startWidth, pending, lastWritten;
    internal bool Dragging { get { return dragging; } }
    /// <summary>
    /// Showing or re-placing the strip does not take focus from the main window.
    /// </summary>
    protected override bool ShowWithoutActivation { get { return true; } }
    protected override CreateParams CreateParams
    {
        get { CreateParams p = base.CreateParams; p.ExStyle |= 0x08000000 | 0x00000080; return p; }
    }
    private readonly Preferences prefs;
    private readonly Action saved;
    private readonly Action<string> error;
    /// <summary>
    /// Coalesces mouse moves, so Backend.Resize runs at most about seven times a second during a
    /// drag.
    /// </summary>
    private readonly Timer flush = new Timer { Interval = 150 };

    internal ResizeGrip(Preferences prefs, Action saved, Action<string> error)
    {
        this.prefs = prefs;
        this.saved = saved;
        this.error = error;
        Text = "Rightbar resize edge";
        AccessibleName = "Drag to resize taskbar";
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false; TopMost = true; AutoScaleMode = AutoScaleMode.None;
        // Follow places the strip itself; the default start position would move it on first show.
        StartPosition = FormStartPosition.Manual;
        BackColor = Color.FromArgb(41, 64, 75); Cursor = Cursors.SizeWE;
        flush.Tick += (s, e) =>
        {
            // Reads the global key state, because the strip never takes focus. Holding Escape
            // cancels the drag and restores the starting width.
            if ((Native.GetAsyncKeyState(Keys.Escape) & 0x8000) != 0) { EndDrag(true); return; }
            FlushWidth();
        };
    }

    internal void Follow(Backend.TaskbarInfo bar)
    {
        this.bar = bar;
        // 5 pixels at 96 dpi, scaled and never thinner than 5. 120 dpi gives 6.25, rounded to 6;
        // 144 dpi gives 7.5, rounded to 8.
        int size = Math.Max(5, (int)Math.Round(5 * bar.Dpi / 96.0));
        // Sits on the bar's inner edge: the right side of a Left bar, otherwise the left side. It
        // spans the full bar height.
        Bounds = new Rectangle(bar.Position == "Left" ? bar.Bounds.Right - size : bar.Bounds.Left, bar.Bounds.Top, size, bar.Bounds.Height);
        if (!Visible) Show();
    }

    internal void BeginDrag(int x)
    {
        if (bar == null) return;
        // pending and lastWritten both start at the current width, so nothing is written until the
        // computed width actually changes.
        startX = x; startWidth = prefs.Width; pending = lastWritten = startWidth;
        // Capturing the mouse keeps moves coming after the pointer leaves the thin strip.
        dragging = true; Capture = true; BackColor = Color.FromArgb(87, 213, 194);
        flush.Start();
    }
    internal void ContinueDrag(int x)
    {
        // Only records the target; the timer or EndDrag writes it. The formula depends on the side
        // and dpi.
        if (dragging) pending = Backend.WidthFromDrag(bar.Position, startWidth, startX, x, bar.Dpi);
    }

    private void FlushWidth()
    {
        if (!dragging || pending == lastWritten) return;
        // lastWritten moves only after a successful write. A failure stops the drag without
        // calling saved. Clearing Capture here triggers OnMouseCaptureChanged, which does nothing
        // because dragging is already false.
        try { Backend.Resize(prefs, pending); lastWritten = pending; }
        catch (Exception x) { dragging = false; flush.Stop(); Capture = false; error("Could not resize: " + x.Message); }
    }

    internal void EndDrag(bool cancel)
    {
        if (!dragging) return;
        // Cancelling writes the starting width back, unless that is what was last written.
        if (cancel) pending = startWidth;
        // Must run before dragging is cleared, since FlushWidth does nothing when not dragging.
        FlushWidth();
        // dragging is cleared before Capture, so the capture-change handler does not call EndDrag
        // again.
        dragging = false; flush.Stop(); Capture = false; BackColor = Color.FromArgb(41, 64, 75);
        // Called on cancel too, so preferences are saved either way.
        saved();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Uses screen coordinates because MainWindow's Follow may re-place the strip while the
        // taskbar resizes, which would shift client coordinates.
        if (e.Button == MouseButtons.Left) BeginDrag(Control.MousePosition.X);
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        ContinueDrag(Control.MousePosition.X);
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // Takes the release position and flushes it at once instead of waiting for the next tick.
        if (e.Button == MouseButtons.Left) { ContinueDrag(Control.MousePosition.X); EndDrag(false); }
    }
    protected override void OnMouseCaptureChanged(EventArgs e)
    {
        base.OnMouseCaptureChanged(e);
        // Losing the mouse capture ends the drag at the width reached so far.
        if (dragging && !Capture) EndDrag(false);
    }
    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e); BackColor = Color.FromArgb(87, 213, 194);
    }
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (!dragging) BackColor = Color.FromArgb(41, 64, 75);
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing) { dragging = false; flush.Dispose(); }
        base.Dispose(disposing);
    }
}

// The main window: logo, title, the desktop preview with a button per edge
// below it, and a status line. A timer keeps the preview and the grip on the
// taskbar, so moves made elsewhere and a running resize are followed.
internal sealed class MainWindow : Form
{
    /// <summary>
    /// Loaded once and shared by the grip and every Backend call.
    /// </summary>
    private readonly Preferences prefs = Preferences.Load();
    private readonly EdgePreview preview = new EdgePreview { Bounds = new Rectangle(20, 84, 636, 228) };
    private readonly Label status = new Label { Bounds = new Rectangle(20, 372, 636, 20), ForeColor = Palette.Muted, Text = "Click an edge of the picture or a button to move the taskbar." };
    private readonly Timer follow = new Timer { Interval = 250 };
    private readonly ResizeGrip grip;

    internal MainWindow()
    {
        Text = "Taskbar edge";
        FormBorderStyle = FormBorderStyle.FixedSingle; MaximizeBox = false;
        BackColor = Palette.Background; ForeColor = Color.White;
        ClientSize = new Size(676, 404);
        // The grip saves preferences when a drag ends and shows any resize error in the status
        // line.
        grip = new ResizeGrip(prefs, () => { prefs.Save(); status.Text = "Width saved."; }, message => status.Text = message);
        Controls.Add(new BrandMark { Bounds = new Rectangle(20, 16, 52, 52) });
        Controls.Add(new Label { Text = "Taskbar position", Bounds = new Rectangle(88, 28, 400, 30), Font = new Font("Segoe UI", 15f) });
        Controls.Add(preview);
        Controls.Add(status);
        preview.EdgeSelected += MoveTo;
        string[] edges = { "Left", "Top", "Bottom", "Right" };
        // Each iteration declares its own edge, so each button's handler moves to its own edge.
        // Spacing of 162 makes four 150-wide buttons span 636 units, the preview's width.
        for (int i = 0; i < edges.Length; i++)
        {
            string edge = edges[i];
            Button button = new Button { Text = edge, Bounds = new Rectangle(20 + i * 162, 324, 150, 32), FlatStyle = FlatStyle.Flat, BackColor = Palette.Panel };
            button.FlatAppearance.BorderColor = Palette.Border;
            button.Click += (s, e) => MoveTo(edge);
            Controls.Add(button);
        }
        follow.Tick += (s, e) => Follow();
        // Runs once right away so the preview and grip are placed before the first tick.
        Follow();
        follow.Start();
    }

    private void MoveTo(string edge)
    {
        try
        {
            Backend.Move(prefs, edge);
            status.Text = "Taskbar moved to the " + edge.ToLowerInvariant() + " edge.";
        }
        catch (Exception x) { status.Text = "Could not move: " + x.Message; }
        // Runs even when the move failed, so the preview shows the edge Backend actually reports.
        Follow();
    }

    private void Follow()
    {
        try
        {
            // Any failure goes to the status line and replaces the last message. The next tick
            // tries again.
            Backend.TaskbarInfo bar = Backend.Taskbar();
            preview.Position = bar.Position;
            // The grip belongs on side bars only.
            if (bar.Position == "Left" || bar.Position == "Right") grip.Follow(bar); else grip.Hide();
        }
        catch (Exception x) { status.Text = x.Message; }
    }

    protected override void Dispose(bool disposing)
    {
        // The timer and the separate grip form are not child controls, so they are disposed here.
        if (disposing) { follow.Dispose(); grip.Dispose(); }
        base.Dispose(disposing);
    }
}
