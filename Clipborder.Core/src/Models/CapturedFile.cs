namespace Clipborder.Core.Models;

// One file read from the clipboard: full path, file name, size in bytes and lower-case extension.
public sealed record CapturedFile(string Path, string Name, long Size, string Ext);
