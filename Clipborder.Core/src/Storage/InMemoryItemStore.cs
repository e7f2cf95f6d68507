/*
 * Keeps clipboard items in a dictionary keyed by id, and every query filters and sorts the whole
 * set again on each call. History is the items of kind History that are not soft-deleted, newest
 * first. Trimming removes overflow rows outright, while SoftDelete only sets a flag so that all
 * queries skip the row. Snippets are sorted by an explicit order, and promotion appends them after
 * the current highest order.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;

namespace Clipborder.Core.Storage;

// In-memory IItemStore: only active history counts toward counts/trim; deleted rows are excluded.
public sealed class InMemoryItemStore : IItemStore
{
    /// <summary>
    /// Holds history, snippets and soft-deleted rows together.
    /// </summary>
    private readonly Dictionary<string, ClipboardItem> _items = new();

    public ClipboardItem? GetMostRecentHistory() => HistoryDescending().FirstOrDefault();

    public ClipboardItem? FindHistoryByText(string text) =>
        HistoryDescending().FirstOrDefault(i => string.Equals(i.Text, text, StringComparison.Ordinal));

    public ClipboardItem? Get(string id) => _items.TryGetValue(id, out var it) ? it : null;

    /// <summary>
    /// Adding an existing id replaces the stored item.
    /// </summary>
    public void Add(ClipboardItem item) => _items[item.Id] = item;

    public void Touch(string id, DateTimeOffset timestamp)
    {
        // A later timestamp moves the item to the top of history; this applies whatever the item's
        // kind or deleted flag.
        if (_items.TryGetValue(id, out var it)) _items[id] = it with { CreatedAt = timestamp };
    }

    public int CountHistory() => HistoryDescending().Count();

    public IReadOnlyList<string> TrimHistoryTo(int maxItems)
    {
        // A negative limit is treated as zero, which clears all active history.
        if (maxItems < 0) maxItems = 0;
        var all = HistoryDescending().ToList();
        if (all.Count <= maxItems) return Array.Empty<string>();
        var removedIds = new List<string>();
        // With five history items and maxItems 3, the two oldest are removed from the dictionary
        // and their ids returned, for example so their files can be deleted.
        foreach (var it in all.Skip(maxItems))
        {
            _items.Remove(it.Id);
            removedIds.Add(it.Id);
        }
        return removedIds;
    }

    public IReadOnlyList<ClipboardItem> GetHistory(int limit) =>
        HistoryDescending().Take(limit).ToList();

    /// <summary>
    /// Snippets with no order sort after all ordered ones, with newest first among equal orders.
    /// </summary>
    public IReadOnlyList<ClipboardItem> GetSnippets() =>
        _items.Values
            .Where(i => i.Kind == ItemKind.Snippet && !i.Deleted)
            .OrderBy(i => i.Order ?? int.MaxValue)
            .ThenByDescending(i => i.CreatedAt)
            .ToList();

    public void PromoteToSnippet(string id)
    {
        // Only active history items can be promoted; other ids are ignored.
        if (!_items.TryGetValue(id, out var it) || it.Kind != ItemKind.History || it.Deleted) return;
        var maxOrder = _items.Values
            .Where(i => i.Kind == ItemKind.Snippet && !i.Deleted && i.Order.HasValue)
            .Select(i => i.Order!.Value)
            .DefaultIfEmpty(0)
            .Max();
        _items[id] = it with { Kind = ItemKind.Snippet, Order = maxOrder + 1 };
    }

    public void SoftDelete(string id)
    {
        // The row stays in the dictionary but drops out of counts, trimming and every query.
        if (_items.TryGetValue(id, out var it)) _items[id] = it with { Deleted = true };
    }

    public void UpdateText(string id, string text, string preview)
    {
        if (_items.TryGetValue(id, out var it) && !it.Deleted)
            _items[id] = it with { Text = text, Preview = preview };
    }

    // Newest first, with an ordinal id tiebreak.
    private IEnumerable<ClipboardItem> HistoryDescending() =>
        _items.Values
            .Where(i => i.Kind == ItemKind.History && !i.Deleted)
            .OrderByDescending(i => i.CreatedAt)
            .ThenByDescending(i => i.Id, StringComparer.Ordinal);
}
