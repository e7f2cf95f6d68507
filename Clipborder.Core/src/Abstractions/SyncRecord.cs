/*
 * Pairs a clipboard item with its update time, held as a long millisecond count.
 */
using Clipborder.Core.Models;

namespace Clipborder.Core.Abstractions;

public sealed record SyncRecord(ClipboardItem Item, long UpdatedAtMs);
