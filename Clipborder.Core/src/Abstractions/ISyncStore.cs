/*
 * Tracks local sync state: dirty records to push, remote upserts and a pull cursor.
 */
namespace Clipborder.Core.Abstractions;

public interface ISyncStore {
	IReadOnlyList<SyncRecord> GetDirty(int limit);
	void MarkSynced(IEnumerable<string> ids);
	bool UpsertFromRemote(SyncRecord record);
	string GetCursor();
	void SetCursor(string cursor);
}
