namespace Clipborder.Core.Models;

/// <summary>
/// Immutable record with value equality; changes are made by copying with a with-expression.
/// </summary>
public sealed record ClipboardItem
{
    public required string Id { get; init; }
    public required ItemKind Kind { get; init; }
    /// <summary>
    /// Not required, so an item built without it gets the enum's zero value.
    /// </summary>
    public ContentKind ContentKind { get; init; }
    // Textual form used for search/match (the copied text, or a file/image name).
    public required string Text { get; init; }
    // Kind-specific payload JSON.
    public string? PayloadJson { get; init; }
    public string? Label { get; init; }
    public int? Order { get; init; }
    public required string Preview { get; init; }
    public string? SourceApp { get; init; }
    public bool Pinned { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public required string DeviceId { get; init; }
    public bool Deleted { get; init; }
}
