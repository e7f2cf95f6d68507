using Clipborder.Core.Abstractions;
using Clipborder.Core.Pipeline;

namespace Clipborder.Core.Sync;

/// <summary>Outcome of one manual sync round.</summary>
public sealed record SyncStats(int Pushed, int Pulled, int Skipped);

/// <summary>
/// The payment gate is open but the account has no paid server-side plan.
/// The UI should nudge "sync needs a licence" rather than treat it as a failure.
/// </summary>
public sealed class SyncPaymentRequiredException : Exception
{
    public SyncPaymentRequiredException() : base("sync requires a paid plan") { }
}

/// <summary>
/// Manual single-round sync: push every dirty row oldest-first, then pull and
/// merge everything past the stored cursor until the server reports no more.
/// </summary>
public sealed class SyncEngine
{
    private readonly ISyncStore _store;
    private readonly ISyncTransport _transport;
    private readonly ItemPayloadCodec _codec;
    private readonly int _batchSize;

    public SyncEngine(ISyncStore store, ISyncTransport transport, ItemPayloadCodec codec, int batchSize = 100)
    {
        _store = store;
        _transport = transport;
        _codec = codec;
        // A batch size below one is raised to one, so the push and pull loops always request at
        // least one row and the push loop can still drain.
        _batchSize = batchSize < 1 ? 1 : batchSize;
    }

    public async Task<SyncStats> SyncOnceAsync(CancellationToken ct = default)
    {
        // Push runs before pull, so local edits reach the server before remote changes are merged
        // over them in the same round.
        var pushed = await PushAllAsync(ct).ConfigureAwait(false);
        var (pulled, skipped) = await PullAllAsync(ct).ConfigureAwait(false);
        return new SyncStats(pushed, pulled, skipped);
    }

    // Drain the dirty queue in batches: each pushed batch is marked synced,
    // and the loop stops once no dirty rows remain.
    private async Task<int> PushAllAsync(CancellationToken ct)
    {
        var pushed = 0;
        while (true)
        {
            ct.ThrowIfCancellationRequested();
            var dirty = _store.GetDirty(_batchSize);
            if (dirty.Count == 0)
            {
                break;
            }

            // Envelopes are built from the batch rows, so the same dirty list's ids are the ones
            // marked synced once the push returns.
            var envelopes = dirty.Select(ToEnvelope).ToList();
            await _transport.PushAsync(envelopes, ct).ConfigureAwait(false);
            // Rows are marked synced only after PushAsync returns; if it throws, they stay dirty
            // and are sent again on the next round.
            _store.MarkSynced(dirty.Select(d => d.Item.Id).ToList());
            pushed += dirty.Count;
        }

        return pushed;
    }

    // Walk the remote change feed from the stored cursor until has_more is false.
    private async Task<(int Pulled, int Skipped)> PullAllAsync(CancellationToken ct)
    {
        var pulled = 0;
        var skipped = 0;
        var cursor = _store.GetCursor();
        PullPage page;
        do
        {
            ct.ThrowIfCancellationRequested();
            page = await _transport.PullAsync(cursor, _batchSize, ct).ConfigureAwait(false);
            foreach (var envelope in page.Items)
            {
                Models.ClipboardItem item;
                try
                {
                    // Any exception from Decode counts the item as skipped rather than aborting
                    // the page, so one bad payload cannot stall the feed.
                    item = _codec.Decode(envelope.Ciphertext);
                }
                catch
                {
                    skipped++;                    // undecodable / foreign payload: skip, keep pulling
                    continue;
                }

                // Only upserts the store reports as applied count as pulled; a rejected remote
                // record is neither pulled nor skipped.
                if (_store.UpsertFromRemote(new SyncRecord(item, envelope.ClientTs)))
                {
                    pulled++;
                }
            }

            // Advance the cursor after each page so a mid-walk failure
            // resumes where it stopped rather than re-walking the whole feed.
            cursor = page.NextCursor;
            _store.SetCursor(cursor);
        }
        while (page.HasMore);

        return (pulled, skipped);
    }

    private SyncEnvelope ToEnvelope(SyncRecord record) => new()
    {
        ItemId = record.Item.Id,
        DeviceId = record.Item.DeviceId,
        ClientTs = record.UpdatedAtMs,
        Deleted = record.Item.Deleted,
        Ciphertext = _codec.Encode(record.Item),
    };
}
