/*
 * Copies captured files and writes clipboard images into one folder per item under the data
 * directory's files folder, and returns paths relative to the data directory with forward slashes.
 * ResolveStored turns those relative paths back into full paths on disk. Materialize copies only
 * files that exist and are within the size limit, and gives names that collide a numbered suffix.
 * DeleteFor and CleanOrphans remove item folders, and ignore IO and access errors.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;

namespace Clipborder.Core.Storage;

/// <summary>File-system implementation of <see cref="IFileStore"/>: copies captured files to
/// <c>{dataDir}/files/{itemId}/</c> with guardrails, and writes captured images.</summary>
public sealed class FileStore : IFileStore
{
    private const string FilesDirName = "files";
    /// <summary>
    /// ResolveStored takes the parent of this path as the data directory, so the files folder must
    /// stay directly under it.
    /// </summary>
    private readonly string _root; // {dataDir}/files

    public FileStore(string dataDir) => _root = Path.Combine(dataDir, FilesDirName);

    public FilePayload Materialize(string itemId, IReadOnlyList<CapturedFile> files, long maxBytes)
    {
        var entries = new List<FileEntry>(files.Count);
        var sources = new List<string>(files.Count);
        string? itemDir = null;
        // Names are compared without regard to case, so "a.txt" and "A.TXT" in one call count as a
        // collision.
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var f in files)
        {
            sources.Add(f.Path);
            // Zero-byte files, files over maxBytes and missing paths are not copied; they are
            // still listed with copy false and no stored path.
            var copy = f.Size > 0 && f.Size <= maxBytes && File.Exists(f.Path);
            string? storedRelative = null;
            if (copy)
            {
                try
                {
                    // The item folder is created only once the first file qualifies, so a call
                    // where nothing qualifies creates no folder.
                    itemDir ??= EnsureItemDir(itemId);
                    var name = UniqueName(used, f.Name);
                    var target = Path.Combine(itemDir, name);
                    // Overwriting lets a repeated call for the same item replace files left from
                    // an earlier one.
                    File.Copy(f.Path, target, overwrite: true);
                    // Uses forward slashes on every platform; ResolveStored converts them to the
                    // local separator.
                    storedRelative = $"{FilesDirName}/{itemId}/{name}";
                }
                catch (IOException) { copy = false; }                 // e.g. locked
                catch (UnauthorizedAccessException) { copy = false; }  // ACL-denied source
            }
            entries.Add(new FileEntry(f.Name, f.Size, f.Ext, copy, storedRelative));
        }
        // sources holds every original path in input order, whether or not the file was copied.
        return new FilePayload(entries, sources);
    }

    public ImagePayload StoreImage(string itemId, CapturedImage image)
    {
        var dir = EnsureItemDir(itemId);
        var imagePath = Path.Combine(dir, "image.png");
        var thumbPath = Path.Combine(dir, "thumb.png");
        File.WriteAllBytes(imagePath, image.PngBytes);
        File.WriteAllBytes(thumbPath, image.ThumbPngBytes);

        // The hash covers only the full PNG bytes, not the thumbnail, and is written as lowercase
        // hex.
        var hash = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(image.PngBytes));
        return new ImagePayload(
            Stored: $"{FilesDirName}/{itemId}/image.png",
            Thumb: $"{FilesDirName}/{itemId}/thumb.png",
            Width: image.Width, Height: image.Height,
            Bytes: image.PngBytes.LongLength, Sha256: hash);
    }

    public string StoreSyncedThumb(string itemId, byte[] thumbPng)
    {
        var dir = EnsureItemDir(itemId);
        File.WriteAllBytes(Path.Combine(dir, "thumb.png"), thumbPng);
        return $"{FilesDirName}/{itemId}/thumb.png";
    }

    public string StoreSyncedFull(string itemId, byte[] pngBytes)
    {
        var dir = EnsureItemDir(itemId);
        File.WriteAllBytes(Path.Combine(dir, "image.png"), pngBytes);
        return $"{FilesDirName}/{itemId}/image.png";
    }

    public void DeleteFor(string itemId) => TryDeleteDir(Path.Combine(_root, itemId));

    public string ResolveStored(string storedRelative)
    {
        // For "files/x/a.txt", the result is dataDir combined with files, x and a.txt using the
        // platform separator.
        var dataDir = Path.GetDirectoryName(_root)!;
        var rel = storedRelative.Replace('/', Path.DirectorySeparatorChar);
        return Path.Combine(dataDir, rel);
    }

    public void CleanOrphans(IReadOnlySet<string> liveItemIds)
    {
        if (!Directory.Exists(_root)) return;
        foreach (var dir in Directory.EnumerateDirectories(_root))
        {
            var itemId = Path.GetFileName(dir);
            // Any subfolder whose name is not a live item id is removed, whatever it contains.
            if (!liveItemIds.Contains(itemId)) TryDeleteDir(dir);
        }
    }

    private string EnsureItemDir(string itemId)
    {
        var dir = Path.Combine(_root, itemId);
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static string UniqueName(HashSet<string> used, string name)
    {
        // Given "a.txt" and "a (1).txt" already used, "A.TXT" tries "A (1).TXT", which collides
        // without regard to case, and returns "A (2).TXT".
        if (used.Add(name)) return name;
        var stem = Path.GetFileNameWithoutExtension(name);
        var ext = Path.GetExtension(name);
        for (var i = 1; ; i++)
        {
            var candidate = $"{stem} ({i}){ext}";
            if (used.Add(candidate)) return candidate;
        }
    }

    private static void TryDeleteDir(string dir)
    {
        try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); }
        catch (IOException) { /* best-effort cleanup */ }
        catch (UnauthorizedAccessException) { /* best-effort cleanup */ }
    }
}
