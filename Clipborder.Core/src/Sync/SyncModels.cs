namespace Clipborder.Core.Sync;

/// <summary>
/// One item as it travels to/from the cloud. The server never sees plaintext,
/// only the encrypted blob plus enough metadata for LWW conflict resolution.
/// </summary>
public sealed record SyncEnvelope
{
    public required string ItemId { get; init; }
    public required string DeviceId { get; init; }
    /// <summary>Client-side modified timestamp (ms since epoch) — used for LWW.</summary>
    public required long ClientTs { get; init; }
    public required bool Deleted { get; init; }
    /// <summary>
    /// Record equality compares this array by reference, so envelopes holding identical bytes in
    /// separate arrays are not equal.
    /// </summary>
    public required byte[] Ciphertext { get; init; }
    /// <summary>
    /// Defaults to an empty array, so an unset nonce is never null.
    /// </summary>
    public byte[] Nonce { get; init; } = [];
}

/// <summary>A page of pulled items plus a cursor for the next page.</summary>
public sealed record PullPage
{
    public required IReadOnlyList<SyncEnvelope> Items { get; init; }
    public string? NextCursor { get; init; }
    public bool HasMore { get; init; }
}
