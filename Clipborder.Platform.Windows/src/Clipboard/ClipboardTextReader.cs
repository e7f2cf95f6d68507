/*
 * Opens the clipboard with a few short retries and returns its Unicode text, unless any registered
 * exclusion format is present. The exclusion ids are registered once in the constructor and
 * checked on every read.
 */
using System.Runtime.InteropServices;
using Clipborder.Platform.Windows.Interop;

namespace Clipborder.Platform.Windows.Clipboard;

// クリップボードの CF_UNICODETEXT を読む（除外フラグはファイル側と共通）
public sealed class ClipboardTextReader
{
    private readonly uint[] _excludeFormats;
    private readonly int _maxRetries;
    private readonly int _retryDelayMs;

    public ClipboardTextReader(int maxRetries = 5, int retryDelayMs = 10)
    {
        _maxRetries = maxRetries;
        _retryDelayMs = retryDelayMs;
        // A failed registration returns 0 and is dropped; a name gets the same id in every
        // process, so the check matches formats set by other programs.
        _excludeFormats = ClipboardFileReader.ExcludeFormatNames
            .Select(NativeMethods.RegisterClipboardFormatW)
            .Where(id => id != 0)
            .ToArray();
    }

    public bool TryReadText(nint ownerHwnd, out string text)
    {
        text = string.Empty;

        // Opening fails while another window holds the clipboard; with the defaults it tries 5
        // times, sleeping 10 ms after each failure, about 50 ms in all, then returns false.
        for (int i = 0; i < _maxRetries; i++)
        {
            if (!NativeMethods.OpenClipboard(ownerHwnd))
            {
                Thread.Sleep(_retryDelayMs);
                continue;
            }
            try
            {
                // Any return inside this try still runs the finally, so the clipboard is closed;
                // an excluded format ends the whole read, not only this attempt.
                foreach (var f in _excludeFormats)
                    if (NativeMethods.IsClipboardFormatAvailable(f)) return false;

                if (!NativeMethods.IsClipboardFormatAvailable(NativeMethods.CF_UNICODETEXT)) return false;

                nint hText = NativeMethods.GetClipboardData(NativeMethods.CF_UNICODETEXT);
                if (hText == nint.Zero) return false;

                nint ptr = NativeMethods.GlobalLock(hText);
                if (ptr == nint.Zero) return false;
                // The block holds a null-terminated UTF-16 string; it is unlocked before the
                // clipboard is closed.
                try { text = Marshal.PtrToStringUni(ptr) ?? string.Empty; }
                finally { NativeMethods.GlobalUnlock(hText); }
                // Empty text counts as nothing read.
                return text.Length > 0;
            }
            finally
            {
                NativeMethods.CloseClipboard();
            }
        }
        return false;
    }
}
