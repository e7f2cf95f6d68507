/*
 * Runs a clipboard history app: it prepares a per-user data folder, loads settings, opens the item
 * and file stores, and connects the capture pipeline, keyboard hook, sync engine and tray icon.
 * Clipboard changes flow from the capture service through the pipeline into the store. While a
 * sequential mode is on, newly captured text is also queued, and each intercepted Ctrl+V pastes
 * the next queued entry. A Ctrl double tap opens a single picker window, and the chosen item is
 * written back to the clipboard. Each clipboard write the host makes is preceded by
 * IgnoreNextUpdate so that the capture service does not record it.
 */
using System.IO;
using System.Windows;
using Clipborder.App.Localization;
using Clipborder.App.Picker;
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;
using Clipborder.Core.Pipeline;
using Clipborder.Core.Security;
using Clipborder.Core.Sequential;
using Clipborder.Core.Serialization;
using Clipborder.Core.Storage;
using Clipborder.Core.Sync;
using Clipborder.Core.Triggers;
using Clipborder.Platform.Windows.Clipboard;
using Clipborder.Platform.Windows.Hooks;
using Clipborder.Platform.Windows.Paste;
using Clipborder.Stubs;
using Forms = System.Windows.Forms;

namespace Clipborder.App.Host;

/// <summary>
/// Creates the stores, the capture service, the keyboard hook and the tray icon, and joins them.
/// </summary>
public sealed class ClipboardHost
{
    private readonly Application _app;
    private readonly UiStrings _strings;
    private readonly SqliteItemStore _store;
    private readonly FileStore _fileStore;
    private readonly ClipboardCaptureService _capture;
    private readonly KeyboardHook _hook;
    private readonly SyncEngine _sync;
    private readonly Forms.NotifyIcon _tray;
    private readonly Win32Paster _paster = new();
    /// <summary>
    /// Shared by OnCaptured, which fills it, OnPasteIntercepted, which drains it, and the hook,
    /// which only asks whether it is empty.
    /// </summary>
    private readonly SequentialQueue _queue = new();
    /// <summary>
    /// Null while no picker is open. The Closed handler resets it so the next double tap builds a
    /// new window.
    /// </summary>
    private PickerWindow? _picker;

    public ClipboardHost(Application app)
    {
        _app = app;
        var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Clipborder");
        Directory.CreateDirectory(dataDir);
        var settings = AppSettings.Load(Path.Combine(dataDir, "settings.json"));
        _strings = UiStrings.For(settings.LanguageCode());

        _store = new SqliteItemStore(Path.Combine(dataDir, "clipborder.db"));
        _fileStore = new FileStore(dataDir);
        // Deletes stored files whose item ids are no longer in the database, checked against the
        // full id set read at startup.
        _fileStore.CleanOrphans(_store.GetAllIds().ToHashSet());
        // Each item is stamped with the machine name as its device id, and history is capped at
        // the MaxHistory setting.
        var pipeline = new StorePipeline(_store, SystemClock.Instance, UuidV7IdGenerator.Instance,
            new StorePipelineOptions { DeviceId = Environment.MachineName, MaxHistory = settings.MaxHistory }, _fileStore);

        _capture = new ClipboardCaptureService(pipeline) { CaptureFilesEnabled = true, ExcludedApps = settings.ExcludedAppSet() };
        _capture.Captured += OnCaptured;

        _hook = new KeyboardHook(new CtrlDoubleTapDetector(settings.TriggerWindowMs, settings.LongPressMs))
        {
            HasQueuedItems = () => !_queue.IsEmpty,
        };
        _hook.PasteIntercepted += OnPasteIntercepted;
        // The window opens after the hook callback returns, so the system's hook chain never waits on it.
        _hook.DoubleTapDetected += (_, _) => _app.Dispatcher.BeginInvoke(ShowPicker);

        _sync = new SyncEngine(_store, new InMemorySyncServer(),
            new ItemPayloadCodec(JsonItemSerializer.Instance, NoOpPayloadProtector.Instance));
        _tray = CreateTray();
    }

    private void OnCaptured(object? sender, ClipboardCapturedEventArgs e)
    {
        // The history cap can drop items on any capture, whatever the mode, so their stored files
        // are removed here.
        foreach (var id in e.Result.TrimmedIds) _fileStore.DeleteFor(id);
        // Only text that was added or moved to the top while a sequential mode is on joins the
        // queue. Images, files and other outcomes are skipped.
        if (_hook.Mode != SequentialMode.Normal
            && e.Result.Outcome is CaptureOutcome.Added or CaptureOutcome.MovedToTop
            && e.Result.Item is { ContentKind: ContentKind.Text } item)
        {
            _queue.Enqueue(item.Text);
        }
    }

    // The hook has swallowed the user's Ctrl+V: paste the next queued text instead.
    private void OnPasteIntercepted(object? sender, EventArgs e)
    {
        // The current mode tells PopNext which end of the queue to take. Null means the queue is
        // empty, so the swallowed Ctrl+V pastes nothing.
        var text = _queue.PopNext(_hook.Mode);
        if (text is null) return;
        // Without this, the pasted text would be captured as MovedToTop and queued again.
        _capture.IgnoreNextUpdate();
        _paster.SetClipboardText(text);
        _paster.SendPasteV();
    }

    private void ShowPicker()
    {
        // At most one picker exists. A second double tap only brings the open one to the front.
        if (_picker is not null)
        {
            _picker.Activate();
            return;
        }
        _picker = new PickerWindow(_store, WriteToClipboard);
        _picker.Closed += (_, _) => _picker = null;
        _picker.Show();
        _picker.Activate();
    }

    /// <summary>Puts a picked item on the clipboard without capturing it again.</summary>
    private void WriteToClipboard(ClipboardItem item)
    {
        _capture.IgnoreNextUpdate();
        switch (item.ContentKind)
        {
            case ContentKind.Files:
                WriteFiles(item);
                break;
            case ContentKind.Image:
                var image = FilePayloadCodec.DeserializeImage(item.PayloadJson);
                var path = image is null ? null : _fileStore.ResolveStored(image.Stored);
                if (path is not null && File.Exists(path)) _paster.SetClipboardImage(File.ReadAllBytes(path));
                break;
            default:
                _paster.SetClipboardText(item.Text);
                break;
        }
    }

    // Each file comes from its origin if that still exists, else from its stored copy.
    private void WriteFiles(ClipboardItem item)
    {
        // A payload that cannot be read becomes empty, so the loop is skipped and the text
        // fallback below runs.
        var payload = FilePayloadCodec.Deserialize(item.PayloadJson) ?? new FilePayload([], []);
        var found = new List<string>();
        // Origins is indexed in step with Files. For example, with two files where the first
        // origin was deleted but its stored copy exists and the second origin is present, found
        // holds the copy and the second origin, and no balloon is shown.
        for (var i = 0; i < payload.Files.Count; i++)
        {
            var stored = payload.Files[i].Stored is { } relative ? _fileStore.ResolveStored(relative) : null;
            // Path.Exists also accepts directories, so folder origins count, while stored copies
            // must be files.
            if (Path.Exists(payload.Origins[i])) found.Add(payload.Origins[i]);
            else if (stored is not null && File.Exists(stored)) found.Add(stored);
        }

        if (found.Count == 0)
        {
            _paster.SetClipboardText(item.Text);
            ShowBalloon(_strings.FilesNotFound);
            return;
        }
        _paster.SetClipboardFiles(found);
        if (found.Count < payload.Files.Count) ShowBalloon(_strings.FilesSomeMissing);
    }

    private Forms.NotifyIcon CreateTray()
    {
        // CheckOnClick flips Checked on each click, and the handler mirrors that state into the
        // capture service and the tray tooltip.
        var pause = new Forms.ToolStripMenuItem(_strings.TrayPause) { CheckOnClick = true };
        pause.CheckedChanged += (_, _) =>
        {
            _capture.Paused = pause.Checked;
            // _tray is assigned only after CreateTray returns. That is safe because this handler
            // runs only on a later click.
            _tray.Text = _strings.AppName + (pause.Checked ? _strings.PausedSuffix : "");
        };

        var seq = new Forms.ToolStripMenuItem(_strings.SeqMenu);
        AddModeItem(seq, SequentialMode.Normal, _strings.ModeNormal);
        AddModeItem(seq, SequentialMode.Fifo, _strings.ModeFifo);
        AddModeItem(seq, SequentialMode.Filo, _strings.ModeFilo);

        var menu = new Forms.ContextMenuStrip();
        menu.Items.Add(pause);
        menu.Items.Add(seq);
        menu.Items.Add(_strings.TraySyncNow, null, async (_, _) => await SyncNowAsync());
        menu.Items.Add(_strings.TrayExit, null, (_, _) => Exit());
        return new Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = _strings.AppName,
            ContextMenuStrip = menu,
            Visible = true,
        };
    }

    private void AddModeItem(Forms.ToolStripMenuItem seq, SequentialMode mode, string label)
    {
        // The initial check mark reflects the hook's mode when the menu is built.
        var item = new Forms.ToolStripMenuItem(label) { Checked = mode == _hook.Mode };
        item.Click += (_, _) =>
        {
            _hook.Mode = mode;
            _queue.Clear(); // a new mode starts from an empty queue
            // Keeps exactly one mode checked, like a radio group.
            foreach (Forms.ToolStripMenuItem other in seq.DropDownItems) other.Checked = other == item;
        };
        seq.DropDownItems.Add(item);
    }

    private async Task SyncNowAsync()
    {
        ShowBalloon(_strings.SyncRunning);
        try
        {
            var stats = await _sync.SyncOnceAsync();
            ShowBalloon(string.Format(_strings.SyncDoneFormat, stats.Pushed, stats.Pulled));
        }
        catch (SyncPaymentRequiredException)
        {
            ShowBalloon(_strings.SyncPaymentRequired);
        }
        catch (Exception)
        {
            ShowBalloon(_strings.SyncError);
        }
    }

    /// <summary>
    /// The balloon shows for 3000 milliseconds.
    /// </summary>
    private void ShowBalloon(string text) => _tray.ShowBalloonTip(3000, _strings.AppName, text, Forms.ToolTipIcon.None);

    /// <summary>
    /// The hook and capture service stop before the store is disposed, so no new keyboard or
    /// clipboard event reaches a closed store.
    /// </summary>
    private void Exit()
    {
        _picker?.Close();
        _hook.Dispose();
        _capture.Dispose();
        _store.Dispose();
        _tray.Dispose();
        _app.Shutdown();
    }
}
