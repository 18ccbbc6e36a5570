/*
 * Win32 constants and user32 imports: hit-test, system-command and hotkey message values, plus
 * checks on window visibility, the foreground window and its process, window bounds, and hotkey
 * registration.
 */
using System.Runtime.InteropServices;
namespace RF4Launcher;

static class Native
{
  /// <summary>
  /// MOD_NOREPEAT stops a held key from sending repeated WM_HOTKEY messages.
  /// </summary>
  public const int WM_NCHITTEST = 0x84, WM_NCLBUTTONDBLCLK = 0xA3, WM_SYSCOMMAND = 0x112,
    WM_HOTKEY = 0x312, HTCAPTION = 2, HTCLIENT = 1, SC_MINIMIZE = 0xF020,
    SC_MAXIMIZE = 0xF030, MOD_NOREPEAT = 0x4000;

  /// <summary>
  /// Sequential layout matches the Win32 RECT, whose Right and Bottom are edges, not a width and
  /// height.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct RECT { public int Left, Top, Right, Bottom; }

  [DllImport("user32.dll")]
  public static extern bool IsWindowVisible(IntPtr window);

  [DllImport("user32.dll")]
  public static extern IntPtr GetForegroundWindow();

  [DllImport("user32.dll")]
  public static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);

  [DllImport("user32.dll")]
  public static extern bool GetWindowRect(IntPtr window, out RECT rect);

  /// <summary>
  /// SetLastError lets a caller read why registration failed, such as a key already taken, through
  /// Marshal.GetLastWin32Error.
  /// </summary>
  [DllImport("user32.dll", SetLastError = true)]
  public static extern bool RegisterHotKey(IntPtr window, int id, int modifiers, int key);

  [DllImport("user32.dll")]
  public static extern bool UnregisterHotKey(IntPtr window, int id);
}
