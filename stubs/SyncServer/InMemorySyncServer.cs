// Stand-in for the cloud sync server, which can't be had here. It does the server's work in
// memory: last-writer-wins by ClientTs per item, a change number for each accepted envelope, and
// paged pulls past a cursor. Like the real server it syncs only for a paid plan, and it answers as
// an unpaid account: only a test's own call sets Paid.
using System.Globalization;
using Clipborder.Core.Sync;

namespace Clipborder.Stubs;

public sealed class InMemorySyncServer : ISyncTransport
{
    private readonly Dictionary<string, (long Change, SyncEnvelope Envelope)> _latest = new();
    private long _lastChange;

    public bool Paid { get; set; }

    public Task PushAsync(IReadOnlyList<SyncEnvelope> items, CancellationToken ct = default)
    {
        RequirePaid();
        foreach (var envelope in items)
        {
            // An envelope older than the one kept for its item loses.
            if (_latest.TryGetValue(envelope.ItemId, out var kept) && envelope.ClientTs < kept.Envelope.ClientTs) continue;
            _latest[envelope.ItemId] = (++_lastChange, envelope);
        }
        return Task.CompletedTask;
    }

    public Task<PullPage> PullAsync(string cursor, int limit, CancellationToken ct = default)
    {
        RequirePaid();
        var after = string.IsNullOrEmpty(cursor) ? 0 : long.Parse(cursor, CultureInfo.InvariantCulture);
        var changed = _latest.Values.Where(e => e.Change > after).OrderBy(e => e.Change).ToList();
        var page = changed.Take(limit).ToList();
        return Task.FromResult(new PullPage
        {
            Items = page.Select(e => e.Envelope).ToList(),
            NextCursor = page.Count > 0 ? page[^1].Change.ToString(CultureInfo.InvariantCulture) : cursor,
            HasMore = changed.Count > page.Count,
        });
    }

    private void RequirePaid()
    {
        if (!Paid) throw new SyncPaymentRequiredException();
    }
}
