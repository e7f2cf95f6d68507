/*
 * Holds texts in arrival order for sequential pasting, and PopNext takes one at a time from either
 * end.
 */
using Clipborder.Core.Models;

namespace Clipborder.Core.Sequential;

/// <summary>
/// シーケンシャルペースト用のキュー。
/// </summary>
public sealed class SequentialQueue
{
    private readonly LinkedList<string> _items = new();

    public int Count => _items.Count;

    public bool IsEmpty => _items.Count == 0;

    public void Enqueue(string text) => _items.AddLast(text);

    public string? PopNext(SequentialMode mode)
    {
        if (_items.Count == 0) return null;
        // Filo takes the newest entry from the end, while any other mode takes the oldest from the
        // front; an empty queue returns null.
        if (mode == SequentialMode.Filo)
        {
            var value = _items.Last!.Value;
            _items.RemoveLast();
            return value;
        }
        else
        {
            var value = _items.First!.Value;
            _items.RemoveFirst();
            return value;
        }
    }

    public void Clear() => _items.Clear();
}
