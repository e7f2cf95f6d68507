/*
 * Listens for clipboard-change notifications from a hidden message-only window and turns each
 * change into a capture through the store pipeline. It then raises Captured with the pipeline's
 * result. Each update passes, in order, a one-shot ignore flag, the Paused switch and the
 * foreground-process exclusion list. It then tries files, then a standalone image, then text, and
 * stops at the first reader that succeeds. File and image capture run only while
 * CaptureFilesEnabled is set.
 */
using Clipborder.Core.Pipeline;
using Clipborder.Platform.Windows.Interop;

namespace Clipborder.Platform.Windows.Clipboard;

public sealed class ClipboardCapturedEventArgs : EventArgs
{
    public ClipboardCapturedEventArgs(CaptureResult result)
    {
        Result = result;
    }

    public CaptureResult Result { get; }
}

public sealed class ClipboardCaptureService : IDisposable
{
    private readonly MessageOnlyWindow _window;
    private readonly ClipboardTextReader _reader;
    private readonly ClipboardFileReader _fileReader;
    private readonly ClipboardImageReader _imageReader;
    private readonly StorePipeline _pipeline;
    /// <summary>
    /// Consumed by exactly one update: it is checked before Paused, so that update is dropped and
    /// the flag cleared whatever the other settings are.
    /// </summary>
    private bool _ignoreNextUpdate;

    public bool Paused { get; set; }

    /// <summary>
    /// The default set matches process names case-insensitively; a replacement set brings its own
    /// comparer.
    /// </summary>
    public ISet<string> ExcludedApps { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public bool CaptureFilesEnabled { get; set; }

    public event EventHandler<ClipboardCapturedEventArgs>? Captured;

    public ClipboardCaptureService(
        StorePipeline pipeline,
        ClipboardTextReader? reader = null,
        ClipboardFileReader? fileReader = null,
        ClipboardImageReader? imageReader = null)
    {
        _pipeline = pipeline;
        _reader = reader ?? new ClipboardTextReader(5, 10);
        _fileReader = fileReader ?? new ClipboardFileReader(5, 10);
        _imageReader = imageReader ?? new ClipboardImageReader(20971520L);
        _window = new MessageOnlyWindow();
        _window.ClipboardUpdated += OnClipboardUpdated;
    }

    public void IgnoreNextUpdate()
    {
        _ignoreNextUpdate = true;
    }

    private void OnClipboardUpdated(object? sender, EventArgs e)
    {
        if (_ignoreNextUpdate)
        {
            _ignoreNextUpdate = false;
            return;
        }

        if (Paused) return;

        string? processName = ForegroundApp.GetProcessName();
        // A null process name is never treated as excluded.
        if (processName is not null && ExcludedApps.Contains(processName)) return;

        // ファイル（CF_HDROP）/ 画像を優先キャプチャ
        if (CaptureFilesEnabled && _fileReader.TryReadFiles(_window.Handle, out var files))
        {
            CaptureResult fileResult = _pipeline.CaptureFiles(files, processName);
            Captured?.Invoke(this, new ClipboardCapturedEventArgs(fileResult));
            return;
        }
        // 画像単体（ブラウザ系の "画像をコピー"）
        if (CaptureFilesEnabled && _imageReader.TryReadImage(out var image) && image is not null)
        {
            CaptureResult imageResult = _pipeline.CaptureImage(image, processName);
            Captured?.Invoke(this, new ClipboardCapturedEventArgs(imageResult));
            return;
        }
        // When no text can be read, the update raises no event at all.
        if (!_reader.TryReadText(_window.Handle, out var text)) return;

        var result = _pipeline.Capture(text, processName);
        Captured?.Invoke(this, new ClipboardCapturedEventArgs(result));
    }

    public void Dispose()
    {
        _window.ClipboardUpdated -= OnClipboardUpdated;
        _window.Dispose();
    }
}
