using Clipborder.Core.Models;

namespace Clipborder.Core.Abstractions;

/// <summary>Materializes captured file sets under the app data directory.</summary>
public interface IFileStore {
	/// <summary>Copies small files / stages large files under the id's payload folder.</summary>
	FilePayload Materialize(string itemId, IReadOnlyList<CapturedFile> files, long maxBytes);

	/// <summary>Persists image bytes; images are always staged, never inlined.</summary>
	ImagePayload StoreImage(string itemId, CapturedImage image);

	/// <summary>Writes a synced thumbnail; returns its store-relative path.</summary>
	string StoreSyncedThumb(string itemId, byte[] thumbPng);

	/// <summary>Writes a synced on-demand full image; returns its store-relative path.</summary>
	string StoreSyncedFull(string itemId, byte[] pngBytes);

	/// <summary>
	/// Removes every stored payload for this item id, whether copied, staged or synced.
	/// </summary>
	void DeleteFor(string itemId);

	/// <summary>Absolute path for a store-relative payload reference.</summary>
	string ResolveStored(string storedRelative);

	/// <summary>Removes payload folders whose item no longer exists among these ids.</summary>
	void CleanOrphans(IReadOnlySet<string> liveItemIds);
}
