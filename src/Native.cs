/*
 * Declares the user32 and shell32 entry points and the two structures they exchange. The
 * structures are laid out in declaration order so the marshaller passes them as the native
 * structs, and callers set cbSize to the marshalled size before each shell call.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// The Win32 calls that read and place the taskbar and poll the keyboard.
internal static class Native
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int left, top, right, bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct APPBARDATA
    {
        public int cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public uint uEdge;
        public RECT rc;
        public IntPtr lParam;
    }

    [DllImport("user32.dll")]
    internal static extern short GetAsyncKeyState(Keys key);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern IntPtr FindWindowW(string className, string windowName);

    [DllImport("user32.dll")]
    internal static extern uint GetDpiForWindow(IntPtr window);

    [DllImport("shell32.dll")]
    internal static extern IntPtr SHAppBarMessage(uint message, ref APPBARDATA data);
}
