using Clipborder.Core.Models;

namespace Clipborder.Core.Pipeline;

/// <summary>
/// What a capture did, the item it concerns (null only when ignored), and the ids trimmed from
/// history so their payload folders can be removed.
/// </summary>
public sealed record CaptureResult(CaptureOutcome Outcome, ClipboardItem? Item, IReadOnlyList<string> TrimmedIds)
{
    public static readonly CaptureResult Ignored = new(CaptureOutcome.Ignored, null, Array.Empty<string>());
}
