/*
 * Implements IClock with DateTimeOffset.Now, so each read returns the current local time.
 */
namespace Clipborder.Core.Abstractions;

public sealed class SystemClock : IClock {
	/// <summary>Shared clock instance (stateless).</summary>
	public static readonly SystemClock Instance = new();

	public DateTimeOffset Now => DateTimeOffset.Now;
}
