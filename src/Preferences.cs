/*
 * Loads the side width from a per-user registry key named after the product and falls back to 48
 * when the key or value is absent, then writes it back as a DWORD.
 */
using Microsoft.Win32;
using System.Windows.Forms;

// The saved side width, kept in the current user's registry.
internal sealed class Preferences
{
    internal static readonly string KeyPath = @"Software\" + Application.ProductName;

    // In 96-DPI units.
    internal int Width { get; set; } = 48;

    internal static Preferences Load()
    {
        Preferences prefs = new Preferences();
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
        {
            if (key != null) prefs.Width = (int)key.GetValue("Width", prefs.Width);
        }
        return prefs;
    }

    internal void Save()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath)) key.SetValue("Width", Width, RegistryValueKind.DWord);
    }
}
