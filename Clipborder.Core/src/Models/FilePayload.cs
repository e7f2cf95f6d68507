namespace Clipborder.Core.Models;

// Structured content for content-kind "files": the file entries and their origins.
public sealed record FilePayload(IReadOnlyList<FileEntry> Files, IReadOnlyList<string> Origins);

// One file: name, size, extension, cached-content presence, and cache path.
public sealed record FileEntry(string Name, long Size, string Ext, bool Materialized, string? Stored);
