using System.Diagnostics;

namespace Clipborder.Platform.Windows.Interop;

public static class ForegroundApp
{
    /// <summary>
    /// The foreground window's process name as Process.ProcessName gives it (the form the
    /// excluded-apps setting lists), or null when it can't be told.
    /// </summary>
    public static string? GetProcessName()
    {
        var hwnd = NativeMethods.GetForegroundWindow();
        if (hwnd == nint.Zero) return null;
        NativeMethods.GetWindowThreadProcessId(hwnd, out var pid);
        if (pid == 0) return null;
        try
        {
            using var process = Process.GetProcessById((int)pid);
            return process.ProcessName;
        }
        catch (ArgumentException) { return null; }          // the process has exited
        catch (InvalidOperationException) { return null; }
    }
}
