/*
 * Pushes sync envelope batches and pulls pages from a cursor with a size limit.
 */
namespace Clipborder.Core.Sync;

public interface ISyncTransport {
	Task PushAsync(IReadOnlyList<SyncEnvelope> items, CancellationToken ct = default);
	Task<PullPage> PullAsync(string cursor, int limit, CancellationToken ct = default);
}
