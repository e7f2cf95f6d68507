/*
 * Reads the file paths placed on the clipboard as CF_HDROP and turns each into a CapturedFile with
 * its name, lower-cased extension and size. Opening the clipboard is retried after a short sleep,
 * and every attempt that opens it closes it again in the finally block. If any registered
 * exclusion format is present, nothing is read.
 */
using System.IO;
using Clipborder.Core.Models;
using Clipborder.Platform.Windows.Interop;

namespace Clipborder.Platform.Windows.Clipboard;

// クリップボードの CF_HDROP からファイルパス一覧を読む
public sealed class ClipboardFileReader
{
    private readonly uint[] _excludeFormats;
    private readonly int _maxRetries;
    private readonly int _retryDelayMs;

    public ClipboardFileReader(int maxRetries = 5, int retryDelayMs = 10)
    {
        _maxRetries = maxRetries;
        _retryDelayMs = retryDelayMs;
        // RegisterClipboardFormatW returns 0 on failure, and such names are dropped so format 0 is
        // never tested as an exclusion flag.
        _excludeFormats = ExcludeFormatNames
            .Select(NativeMethods.RegisterClipboardFormatW)
            .Where(id => id != 0)
            .ToArray();
    }

    // パスワードマネージャー等が立てる除外フラグ（テキスト側と共通）
    internal static readonly string[] ExcludeFormatNames =
    {
        "Clipboard Viewer Ignore",
        "ExcludeClipboardContentFromMonitorProcessing",
    };

    public bool TryReadFiles(nint ownerHwnd, out IReadOnlyList<CapturedFile> files)
    {
        files = Array.Empty<CapturedFile>();

        // Only a failed OpenClipboard leads to another attempt; every other false result returns
        // at once. With maxRetries of 0 the method returns false without trying.
        for (int i = 0; i < _maxRetries; i++)
        {
            if (!NativeMethods.OpenClipboard(ownerHwnd))
            {
                Thread.Sleep(_retryDelayMs);
                continue;
            }
            try
            {
                foreach (var f in _excludeFormats)
                    if (NativeMethods.IsClipboardFormatAvailable(f)) return false;

                if (!NativeMethods.IsClipboardFormatAvailable(NativeMethods.CF_HDROP)) return false;

                nint hDrop = NativeMethods.GetClipboardData(NativeMethods.CF_HDROP);
                if (hDrop == nint.Zero) return false;

                var list = ReadPaths(hDrop);
                // An empty drop list counts as no capture, so files stays the empty array.
                if (list.Count == 0) return false;
                files = list;
                return true;
            }
            finally
            {
                NativeMethods.CloseClipboard();
            }
        }
        return false;
    }

    private static List<CapturedFile> ReadPaths(nint hDrop)
    {
        // Passing 0xFFFFFFFF as the index makes DragQueryFileW return the number of files rather
        // than a path.
        uint count = NativeMethods.DragQueryFileW(hDrop, 0xFFFFFFFF, null, 0);
        var list = new List<CapturedFile>((int)count);
        for (uint i = 0; i < count; i++)
        {
            uint len = NativeMethods.DragQueryFileW(hDrop, i, null, 0);
            if (len == 0) continue;
            // The length query excludes the terminating NUL, so one more char is allocated: an
            // 8-char path gets a 9-char buffer, and actual comes back as 8.
            var buf = new char[len + 1];
            uint actual = NativeMethods.DragQueryFileW(hDrop, i, buf, len + 1);
            if (actual == 0) continue;
            string path = new string(buf, 0, (int)actual);
            list.Add(ToCapturedFile(path));
        }
        return list;
    }

    private static CapturedFile ToCapturedFile(string path)
    {
        string name = Path.GetFileName(path);
        // A root such as C:\ has no file-name part, so the full path is used as the name.
        if (string.IsNullOrEmpty(name)) name = path;
        string ext = Path.GetExtension(path).ToLowerInvariant();
        long size = 0;
        try
        {
            // Directories, missing paths and paths that throw on access keep a size of 0.
            if (File.Exists(path)) size = new FileInfo(path).Length;
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        return new CapturedFile(path, name, size, ext);
    }
}
