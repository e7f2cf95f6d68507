using Clipborder.Core.Models;

namespace Clipborder.Core.Abstractions;

/// <summary>
/// Persistence for history and snippet items; history and snippets share one id space.
/// </summary>
public interface IItemStore {
	ClipboardItem? GetMostRecentHistory();
	ClipboardItem? FindHistoryByText(string text);
	ClipboardItem? Get(string id);
	void Add(ClipboardItem item);
	/// <summary>
	/// Sets a new timestamp on an existing item so a repeated copy moves it to the top.
	/// </summary>
	void Touch(string id, DateTimeOffset timestamp);
	int CountHistory();

	/// <summary>Soft-deletes the oldest history items above the cap; keeps newest-first order. Returns the trimmed ids (for payload cleanup).</summary>
	IReadOnlyList<string> TrimHistoryTo(int maxItems);

	IReadOnlyList<ClipboardItem> GetHistory(int limit);
	IReadOnlyList<ClipboardItem> GetSnippets();
	void PromoteToSnippet(string id);
	void SoftDelete(string id);
	/// <summary>
	/// Text and preview are passed together so the list preview always matches the stored text.
	/// </summary>
	void UpdateText(string id, string text, string preview);
}
