/*
 * Records clipboard captures as history items. Text, file lists and images go through Capture,
 * CaptureFiles or CaptureImage, each of which skips a repeat of the most recent entry. Otherwise
 * it adds a new item and trims history to MaxHistory, returning the outcome with the trim result.
 * Text and file captures also move an older entry of the same kind and text to the top by touching
 * its time. File and image content goes through the optional IFileStore.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;
using Clipborder.Core.Text;

namespace Clipborder.Core.Pipeline;

public sealed class StorePipelineOptions
{
    /// <summary>
    /// Stamped on every item that the three capture methods create.
    /// </summary>
    public required string DeviceId { get; init; }

    /// <summary>履歴保存件数上限（設定）。超過時は古い順に削除。</summary>
    public int MaxHistory { get; set; } = 100;

    /// <summary>ファイル内容物の取り込み上限（バイト）。超えたファイルは実体を保存しない。</summary>
    public long FileMaterializeMaxBytes { get; set; } = 20_971_520;
}

/// <summary>
/// テキスト履歴とファイル履歴を保存するパイプライン。
/// ファイルは Files 種別の履歴項目として <see cref="IItemStore"/> に保存する。
/// 暗号化は <see cref="ItemPayloadCodec"/> の責務。</summary>
public sealed class StorePipeline
{
    private readonly IItemStore _store;
    private readonly IClock _clock;
    private readonly IIdGenerator _ids;
    private readonly StorePipelineOptions _options;
    /// <summary>
    /// Optional; when null, CaptureImage ignores every image and CaptureFiles records file metadata
    /// without materializing content.
    /// </summary>
    private readonly IFileStore? _fileStore;

    public StorePipeline(IItemStore store, IClock clock, IIdGenerator ids, StorePipelineOptions options, IFileStore? fileStore = null)
    {
        _store = store;
        _clock = clock;
        _ids = ids;
        _options = options;
        _fileStore = fileStore;
    }

    /// <summary>スレッド安全性は <see cref="IItemStore"/> の実装依存。</summary>
    public CaptureResult Capture(string? text) => Capture(text, null);

    public CaptureResult Capture(string? text, string? sourceApp)
    {
        // Null and empty text both return Ignored before any store call, so this path never stores
        // an empty text item.
        if (string.IsNullOrEmpty(text))
        {
            return CaptureResult.Ignored;
        }

        // 直前1件と同一なら何もしない。Files / Image 項目の Text と一致しても重複にしない。
        var latest = _store.GetMostRecentHistory();
        if (latest is not null && latest.ContentKind == ContentKind.Text && string.Equals(latest.Text, text, StringComparison.Ordinal))
        {
            return new CaptureResult(CaptureOutcome.SkippedDuplicate, latest, Array.Empty<string>());
        }

        // An older text entry with the same text is moved by updating its time instead of adding a
        // copy. Trimming is skipped because the count does not change.
        var existing = _store.FindHistoryByText(text);
        // FindHistoryByText may return a Files or Image item with the same Text; the kind check
        // makes such a match fall through to adding a new text item.
        if (existing is not null && existing.ContentKind == ContentKind.Text)
        {
            var now = _clock.Now;
            // Touch changes only the stored time; the returned record is a copy built with `with`,
            // so existing itself keeps its old CreatedAt.
            _store.Touch(existing.Id, now);
            // 日時を現在時刻に更新した状態を呼び出し元に返す（UI 同期のため）
            return new CaptureResult(CaptureOutcome.MovedToTop, existing with { CreatedAt = now }, Array.Empty<string>());
        }

        var item = new ClipboardItem
        {
            Id = _ids.NewId(),
            Kind = ItemKind.History,
            Text = text,
            Preview = PreviewBuilder.Build(text),
            SourceApp = sourceApp,
            CreatedAt = _clock.Now,
            DeviceId = _options.DeviceId,
            Pinned = false,
            Deleted = false,
        };
        _store.Add(item);

        // Trimming runs after Add so the new item counts toward the limit; with MaxHistory 100 and
        // 100 stored items, Add makes 101 and the trim brings it back to 100.
        var trimmed = _store.TrimHistoryTo(_options.MaxHistory);
        return new CaptureResult(CaptureOutcome.Added, item, trimmed);
    }

    /// <summary>
    /// コピーされたファイルを履歴項目（<see cref="ContentKind.Files"/>）として保存する。
    /// 同一パス集合の既存はトップへ移動（重複にしない）。</summary>
    public CaptureResult CaptureFiles(IReadOnlyList<CapturedFile> files, string? sourceApp)
    {
        // A null or empty list returns Ignored before the store is touched.
        if (files is null || files.Count == 0)
        {
            return CaptureResult.Ignored;
        }

        // Paths keep their given order, so ["a","b"] gives "a\nb" and ["b","a"] gives "b\na"; the
        // same files copied in another order do not match as duplicates.
        var origins = files.Select(f => f.Path).ToList();
        var names = files.Select(f => f.Name).ToList();
        var text = FilePayloadCodec.BuildText(origins);

        // 処理順序: (a) text 組み立て → (b) 保存前の最近履歴と同一ならスキップ → (c) 同一集合の既存があれば
        // トップへ（重複にしない）→ (d) Materialize / ID 採番 → payload 構築 → Add → 上限トリム。
        // item.Id は Materialize で使う itemId と同じにする。(b)(c) の既存判定は新規 ID 採番より前に行う。
        var latest = _store.GetMostRecentHistory();
        if (latest is not null && latest.ContentKind == ContentKind.Files && string.Equals(latest.Text, text, StringComparison.Ordinal))
        {
            return new CaptureResult(CaptureOutcome.SkippedDuplicate, latest, Array.Empty<string>());
        }

        var existing = _store.FindHistoryByText(text);
        if (existing is not null && existing.ContentKind == ContentKind.Files)
        {
            var now = _clock.Now;
            _store.Touch(existing.Id, now);
            return new CaptureResult(CaptureOutcome.MovedToTop, existing with { CreatedAt = now }, Array.Empty<string>());
        }

        var itemId = _ids.NewId();
        // Without a file store each entry keeps only name, size and extension, with false and null
        // for the remaining fields, so no file content is saved.
        var payload = _fileStore is not null
            ? _fileStore.Materialize(itemId, files, _options.FileMaterializeMaxBytes)
            : new FilePayload(files.Select(f => new FileEntry(f.Name, f.Size, f.Ext, false, null)).ToList(), origins);
        // Preview shows file names while Text holds the full paths; duplicate and move-to-top
        // checks compare Text only.
        var item = new ClipboardItem
        {
            Id = itemId,
            Kind = ItemKind.History,
            ContentKind = ContentKind.Files,
            Text = text,
            Preview = FilePayloadCodec.BuildPreview(names),
            PayloadJson = FilePayloadCodec.Serialize(payload),
            SourceApp = sourceApp,
            CreatedAt = _clock.Now,
            DeviceId = _options.DeviceId,
            Pinned = false,
            Deleted = false,
        };
        _store.Add(item);
        var trimmed = _store.TrimHistoryTo(_options.MaxHistory);
        return new CaptureResult(CaptureOutcome.Added, item, trimmed);
    }

    /// <summary>
    /// クリップボードの画像を履歴項目（<see cref="ContentKind.Image"/>）として保存する。
    /// ファイルストアに保存して sha256 を得て、直前1件と同一画像なら保存しない。
    /// </summary>
    public CaptureResult CaptureImage(CapturedImage? image, string? sourceApp)
    {
        // Returns Ignored when there is no image, no PNG bytes, or no file store, because the hash
        // used for comparison comes only from StoreImage.
        if (image is null || image.PngBytes.Length == 0 || _fileStore is null)
        {
            return CaptureResult.Ignored;
        }

        var itemId = _ids.NewId();
        // The image is written under the new itemId before the duplicate check because StoreImage
        // supplies the Sha256 compared below; on a skip that write is removed with DeleteFor.
        var payload = _fileStore.StoreImage(itemId, image);

        // 直前1件と同一（同一画像の連続転送）→ 何もしない。
        // 保存→取得は Protect/Unprotect を経るため、生バイトではなく復号済みのハッシュで比較する。
        var latest = _store.GetMostRecentHistory();
        // Only the latest item is compared, with no older-entry lookup, so an image seen earlier
        // than the latest item is added again as a new item.
        if (latest is not null && latest.ContentKind == ContentKind.Image)
        {
            // A latest item whose PayloadJson is null or empty deserializes to null and never
            // counts as a duplicate.
            var latestPayload = FilePayloadCodec.DeserializeImage(latest.PayloadJson);
            if (latestPayload is not null && string.Equals(latestPayload.Sha256, payload.Sha256, StringComparison.Ordinal))
            {
                _fileStore.DeleteFor(itemId); // 孤児ファイルを残さない
                return new CaptureResult(CaptureOutcome.SkippedDuplicate, latest, Array.Empty<string>());
            }
        }

        var text = FilePayloadCodec.BuildImageText(image.Width, image.Height);
        var item = new ClipboardItem
        {
            Id = itemId,
            Kind = ItemKind.History,
            ContentKind = ContentKind.Image,
            Text = text,
            Preview = text,
            PayloadJson = FilePayloadCodec.SerializeImage(payload),
            SourceApp = sourceApp,
            CreatedAt = _clock.Now,
            DeviceId = _options.DeviceId,
            Pinned = false,
            Deleted = false,
        };
        _store.Add(item);
        var trimmed = _store.TrimHistoryTo(_options.MaxHistory);
        return new CaptureResult(CaptureOutcome.Added, item, trimmed);
    }
}
