namespace Clipborder.Core.Abstractions;

/// <summary>
/// Version 7 GUIDs start with a timestamp, so ids made later generally sort after earlier ones.
/// </summary>
public sealed class UuidV7IdGenerator : IIdGenerator {
	/// <summary>Shared generator instance (stateless).</summary>
	public static readonly UuidV7IdGenerator Instance = new();

	// "n" format = 32 contiguous hex chars: cheap to index and compare.
	public string NewId() => Guid.CreateVersion7().ToString("n");
}
