/*
 * Declares the user32, kernel32 and shell32 entry points with the Win32 structures and constants
 * they take. SetLastError on most imports lets callers read the failure code with
 * Marshal.GetLastWin32Error right after a call.
 */
using System.Runtime.InteropServices;

namespace Clipborder.Platform.Windows.Interop;

/// <summary>Win32 calls, structs and constants used by the clipboard, hook and paste code.</summary>
internal static class NativeMethods
{
    /// <summary>
    /// Standard clipboard format ids: Unicode text, and a file drop list (a global block holding a
    /// DROPFILES header followed by the paths).
    /// </summary>
    public const uint CF_UNICODETEXT = 13;
    public const uint CF_HDROP = 15;
    /// <summary>
    /// Memory handed to SetClipboardData must be allocated movable; once that call succeeds the
    /// system owns the block, and it must not be freed.
    /// </summary>
    public const uint GMEM_MOVEABLE = 0x0002;

    /// <summary>
    /// The low-level keyboard hook id; such a hook sees key events system-wide, not only this
    /// program's.
    /// </summary>
    public const int WH_KEYBOARD_LL = 13;
    public const int WM_KEYDOWN = 0x0100;
    public const int WM_KEYUP = 0x0101;
    /// <summary>
    /// While Alt is held, key events arrive as these system messages instead of WM_KEYDOWN and
    /// WM_KEYUP, so a Ctrl press during Alt comes through them.
    /// </summary>
    public const int WM_SYSKEYDOWN = 0x0104;
    public const int WM_SYSKEYUP = 0x0105;
    public const int WM_CLIPBOARDUPDATE = 0x031D;
    /// <summary>
    /// A low-level hook reports the side-specific codes for left and right Ctrl; VK_CONTROL is the
    /// side-neutral code.
    /// </summary>
    public const uint VK_CONTROL = 0x11;
    public const uint VK_LCONTROL = 0xA2;
    public const uint VK_RCONTROL = 0xA3;

    public const uint INPUT_KEYBOARD = 1;
    public const uint KEYEVENTF_KEYUP = 0x0002;

    /// <summary>
    /// HWND_MESSAGE as a parent makes a window message-only: never shown and not reached by
    /// broadcast messages.
    /// </summary>
    public static readonly nint HWND_MESSAGE = -3;

    // Marks keystrokes sent by Win32Paster so KeyboardHook can let them pass untouched.
    public const nint InjectedSentinel = 0x43424452;

    /// <summary>
    /// A delegate passed as a hook callback must stay referenced for as long as the hook is set, or
    /// the garbage collector may collect it while Windows still calls into it.
    /// </summary>
    public delegate nint HookProc(int nCode, nint wParam, nint lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct KBDLLHOOKSTRUCT
    {
        public uint vkCode;
        public uint scanCode;
        public uint flags;
        public uint time;
        public nint dwExtraInfo;
    }

    // Windows' DROPFILES is 20 bytes: its BOOLs are 4-byte Win32 BOOLs.
    [StructLayout(LayoutKind.Sequential)]
    public struct DROPFILES
    {
        /// <summary>
        /// Offset in bytes from the start of this header to the path list, each path
        /// null-terminated with an extra null ending the list; fWide true means the paths are
        /// UTF-16.
        /// </summary>
        public uint pFiles;
        public int ptX;
        public int ptY;
        [MarshalAs(UnmanagedType.Bool)] public bool fNC;
        [MarshalAs(UnmanagedType.Bool)] public bool fWide;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INPUT
    {
        public uint type;
        public INPUTUNION u;
    }

    // MOUSEINPUT is the largest member, so it sets the size SendInput expects (40 bytes on x64).
    [StructLayout(LayoutKind.Explicit)]
    public struct INPUTUNION
    {
        [FieldOffset(0)] public MOUSEINPUT mi;
        [FieldOffset(0)] public KEYBDINPUT ki;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEINPUT
    {
        public int dx;
        public int dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public nint dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBDINPUT
    {
        /// <summary>
        /// KEYEVENTF_KEYUP in dwFlags makes the entry a release, otherwise a press; dwExtraInfo is
        /// passed on to low-level hooks in KBDLLHOOKSTRUCT, which is how InjectedSentinel reaches
        /// KeyboardHook.
        /// </summary>
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public nint dwExtraInfo;
    }

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool OpenClipboard(nint hWndNewOwner);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool CloseClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EmptyClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    public static extern nint SetClipboardData(uint uFormat, nint hMem);

    /// <summary>
    /// Needs the clipboard open; the returned handle belongs to the clipboard, so it may be locked
    /// and unlocked but not freed.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern nint GetClipboardData(uint uFormat);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsClipboardFormatAvailable(uint format);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern uint RegisterClipboardFormatW(string lpszFormat);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool AddClipboardFormatListener(nint hwnd);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool RemoveClipboardFormatListener(nint hwnd);

    /// <summary>
    /// For WH_KEYBOARD_LL, dwThreadId is 0 and hmod names a loaded module, such as
    /// GetModuleHandleW(null) for the running executable.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern nint SetWindowsHookExW(int idHook, HookProc lpfn, nint hmod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UnhookWindowsHookEx(nint hhk);

    /// <summary>
    /// A hook that returns this call's result lets the key go on to later hooks and the target
    /// window; returning a nonzero value instead swallows the key.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern nint CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

    /// <summary>
    /// Returns how many inputs were inserted; 0 means none were sent, which also happens when
    /// cbSize is not the size of INPUT.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

    [DllImport("user32.dll")]
    public static extern nint GetForegroundWindow();

    /// <summary>
    /// Returns the thread id and writes the owning process id through the out parameter.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint GetModuleHandleW(string? lpModuleName);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern nint GlobalAlloc(uint uFlags, nuint dwBytes);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern nint GlobalLock(nint hMem);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GlobalUnlock(nint hMem);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern nint GlobalFree(nint hMem);

    /// <summary>
    /// With iFile 0xFFFFFFFF it returns the file count; with a null buffer it returns the length
    /// the path needs in characters, not counting the terminating null.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    public static extern uint DragQueryFileW(nint hDrop, uint iFile, [Out] char[]? lpszFile, uint cch);
}
