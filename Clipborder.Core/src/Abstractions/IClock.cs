/*
 * Supplies the current time as a DateTimeOffset through an injectable interface.
 */
namespace Clipborder.Core.Abstractions;

public interface IClock { DateTimeOffset Now { get; } }
