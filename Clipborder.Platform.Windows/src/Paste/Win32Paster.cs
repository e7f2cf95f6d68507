/*
 * Writes text, file lists or PNG images to the clipboard and injects a V keystroke into the
 * foreground window. Text and file writes use the Win32 clipboard directly. Each opens the
 * clipboard with retries, empties it, fills a movable global block and hands the block over with
 * SetClipboardData. The block is freed only when that hand-over fails. Images go through the WPF
 * clipboard instead. Injected keys carry InjectedSentinel, which KeyboardHook uses to let them
 * pass untouched.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Clipborder.Platform.Windows.Interop;

namespace Clipborder.Platform.Windows.Paste;

public sealed class Win32Paster
{
    private readonly int _maxRetries;
    private readonly int _retryDelayMs;

    public Win32Paster(int maxRetries = 5, int retryDelayMs = 10)
    {
        _maxRetries = maxRetries;
        _retryDelayMs = retryDelayMs;
    }

    // テキストをクリップボードへ書き込む
    public bool SetClipboardText(string text)
    {
        // CF_UNICODETEXT needs UTF-16 with a terminating NUL, so "ab" becomes 6 bytes.
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes(text + "\0");
        for (int i = 0; i < _maxRetries; i++)
        {
            // Only a failed open is retried; any later failure returns false at once, with the
            // finally block closing the clipboard. A zero owner ties the clipboard to the current
            // task.
            if (!NativeMethods.OpenClipboard(nint.Zero)) { Thread.Sleep(_retryDelayMs); continue; }
            try
            {
                // Earlier formats are dropped here, so a failure in a later step leaves the
                // clipboard empty.
                NativeMethods.EmptyClipboard();
                nint hGlobal = NativeMethods.GlobalAlloc(NativeMethods.GMEM_MOVEABLE, (nuint)bytes.Length);
                if (hGlobal == nint.Zero) return false;

                nint ptr = NativeMethods.GlobalLock(hGlobal);
                if (ptr == nint.Zero) { NativeMethods.GlobalFree(hGlobal); return false; }
                try { Marshal.Copy(bytes, 0, ptr, bytes.Length); }
                finally { NativeMethods.GlobalUnlock(hGlobal); }

                // 成功時、その GlobalAlloc メモリの所有権は OS へ移る
                if (NativeMethods.SetClipboardData(NativeMethods.CF_UNICODETEXT, hGlobal) == nint.Zero)
                {
                    NativeMethods.GlobalFree(hGlobal);
                    return false;
                }
                return true;
            }
            finally { NativeMethods.CloseClipboard(); }
        }
        return false;
    }

    // ファイル群（CF_HDROP）をクリップボードへ書き込む
    public bool SetClipboardFiles(IReadOnlyList<string> paths)
    {
        if (paths == null || paths.Count == 0) return false;

        // DROPFILES（20 byte）+ 連結Unicode文字列（各 path+NUL）+ 終端NUL
        int headerSize = Marshal.SizeOf<NativeMethods.DROPFILES>();
        // Worked example: for "C:\a" and "D:\bc", the paths need 5 + 6 chars plus the final NUL,
        // which is 12 chars, so totalSize is headerSize + 24 bytes.
        int charCount = paths.Sum(p => p.Length + 1) + 1;
        int totalSize = headerSize + charCount * 2;

        for (int i = 0; i < _maxRetries; i++)
        {
            if (!NativeMethods.OpenClipboard(nint.Zero)) { Thread.Sleep(_retryDelayMs); continue; }
            try
            {
                NativeMethods.EmptyClipboard();
                nint hGlobal = NativeMethods.GlobalAlloc(NativeMethods.GMEM_MOVEABLE, (nuint)totalSize);
                if (hGlobal == nint.Zero) return false;

                nint ptr = NativeMethods.GlobalLock(hGlobal);
                if (ptr == nint.Zero) { NativeMethods.GlobalFree(hGlobal); return false; }
                try
                {
                    // pFiles is the byte offset from the start of the block to the first path,
                    // which follows the header directly; fWide marks the paths as UTF-16.
                    var header = new NativeMethods.DROPFILES
                    {
                        pFiles = (uint)headerSize,
                        ptX = 0,
                        ptY = 0,
                        fNC = false,
                        fWide = true,
                    };
                    Marshal.StructureToPtr(header, ptr, false);

                    // dataPtr advances by each path's byte length, including its NUL, so the paths
                    // lie back to back.
                    nint dataPtr = ptr + headerSize;
                    foreach (var path in paths)
                    {
                        byte[] pb = System.Text.Encoding.Unicode.GetBytes(path + "\0");
                        Marshal.Copy(pb, 0, dataPtr, pb.Length);
                        dataPtr += pb.Length;
                    }
                    // 終端 NUL（NUL + NUL）
                    Marshal.Copy(new byte[2], 0, dataPtr, 2);
                }
                finally
                {
                    NativeMethods.GlobalUnlock(hGlobal);
                }

                if (NativeMethods.SetClipboardData(NativeMethods.CF_HDROP, hGlobal) == nint.Zero)
                {
                    NativeMethods.GlobalFree(hGlobal);
                    return false;
                }
                return true;
            }
            finally { NativeMethods.CloseClipboard(); }
        }
        return false;
    }

    // 画像をクリップボードへ書き込む（WPF Clipboard 経由で DIB + PNG を設定）
    public bool SetClipboardImage(byte[] pngBytes)
    {
        if (pngBytes is null || pngBytes.Length == 0) return false;
        try
        {
            // OnLoad decodes the whole image now, so disposing ms at return does not affect the
            // frame.
            using var ms = new System.IO.MemoryStream(pngBytes);
            var frame = BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var dataObject = new System.Windows.DataObject();
            dataObject.SetImage(frame);
            // The raw PNG bytes are also offered under a "PNG" format, alongside the image set by
            // SetImage, in a separate stream that the data object keeps.
            dataObject.SetData("PNG", new System.IO.MemoryStream(pngBytes));
            // copy: true keeps the data on the clipboard after the process exits. The WPF
            // clipboard needs an STA thread, and any exception thrown here makes the method return
            // false.
            System.Windows.Clipboard.SetDataObject(dataObject, copy: true);
            return true;
        }
        catch (Exception) { return false; }
    }

    // 前面ウィンドウに Ctrl+V を送信する
    public void SendPasteV()
    {
        // Only V is sent, so it pastes only if Ctrl is already down, as when the user is still
        // holding Ctrl after an intercepted Ctrl+V.
        var inputs = new[]
        {
            KeyInput(0x56, keyUp: false),
            KeyInput(0x56, keyUp: true),
        };
        NativeMethods.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<NativeMethods.INPUT>());
    }

    /// <summary>
    /// The sentinel in dwExtraInfo makes KeyboardHook pass the key on without intercepting it or
    /// feeding it to the detector.
    /// </summary>
    private static NativeMethods.INPUT KeyInput(ushort vk, bool keyUp) => new()
    {
        type = NativeMethods.INPUT_KEYBOARD,
        u = new NativeMethods.INPUTUNION
        {
            ki = new NativeMethods.KEYBDINPUT
            {
                wVk = vk,
                dwFlags = keyUp ? NativeMethods.KEYEVENTF_KEYUP : 0u,
                dwExtraInfo = NativeMethods.InjectedSentinel,
            },
        },
    };
}
