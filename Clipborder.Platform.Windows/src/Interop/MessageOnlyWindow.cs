/*
 * Creates a message-only window whose hook turns clipboard-update notifications into a .NET event,
 * and exposes its handle. The listener lives from construction until Dispose.
 */
using System.Windows.Interop;

namespace Clipborder.Platform.Windows.Interop;

/// <summary>
/// A hidden message-only window (parent HWND_MESSAGE) registered as a clipboard format listener;
/// raises ClipboardUpdated on every WM_CLIPBOARDUPDATE.
/// </summary>
public sealed class MessageOnlyWindow : IDisposable
{
    private readonly HwndSource _source;

    public MessageOnlyWindow()
    {
        _source = new HwndSource(new HwndSourceParameters("ClipborderClipboardListener")
        {
            ParentWindow = NativeMethods.HWND_MESSAGE,
            WindowStyle = 0,
        });
        _source.AddHook(WndProc);
        // The listener is registered after the hook is added, so the first notification already
        // reaches WndProc.
        NativeMethods.AddClipboardFormatListener(_source.Handle);
    }

    public event EventHandler? ClipboardUpdated;

    public nint Handle => _source.Handle;

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == NativeMethods.WM_CLIPBOARDUPDATE)
        {
            ClipboardUpdated?.Invoke(this, EventArgs.Empty);
            handled = true;
        }
        return nint.Zero;
    }

    public void Dispose()
    {
        // The listener is removed while the handle still exists, before the source and its window
        // are disposed.
        NativeMethods.RemoveClipboardFormatListener(_source.Handle);
        _source.RemoveHook(WndProc);
        _source.Dispose();
    }
}
