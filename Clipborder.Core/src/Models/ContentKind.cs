namespace Clipborder.Core.Models;

/// <summary>Classification of a clipboard item's content.</summary>
public enum ContentKind { Text = 0, Files = 1, Image = 2 }
