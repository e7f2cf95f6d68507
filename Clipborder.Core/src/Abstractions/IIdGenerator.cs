/*
 * Produces string identifiers; UuidV7IdGenerator returns 32-hex-character version-7 GUIDs.
 */
namespace Clipborder.Core.Abstractions;

public interface IIdGenerator { string NewId(); }
