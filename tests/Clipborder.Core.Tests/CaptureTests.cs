/*
 * Runs the capture pipeline against real stores and a temporary folder, checking outcomes,
 * previews, history trimming and what is written to disk for text, files and images. xUnit creates
 * a new instance of the class for each test, so each test gets a fresh TempDir, removed in
 * Dispose.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;
using Clipborder.Core.Pipeline;
using Clipborder.Core.Storage;

namespace Clipborder.Core.Tests;

public sealed class CaptureTests : IDisposable
{
    private readonly TempDir _dir = new();

    public void Dispose() => _dir.Dispose();

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Text_capture_adds_skips_moves_and_trims(bool inMemory)
    {
        // The SQLite store is created in both cases so the using disposes it; the same assertions
        // then run once against the in-memory store and once against SQLite.
        using var sqlite = SqliteItemStore.CreateInMemory();
        IItemStore store = inMemory ? new InMemoryItemStore() : sqlite;
        var pipeline = Pipelines.For(store, maxHistory: 2);

        // "alpha\r\n\tline" previews as "alpha line", since each run of white space collapses to
        // one space.
        var first = pipeline.Capture("alpha\r\n\tline", "notepad");
        Assert.Equal(CaptureOutcome.Added, first.Outcome);
        Assert.Equal("alpha line", first.Item!.Preview);
        // Capturing the text that is already newest is skipped, while an empty string is ignored
        // and yields no item.
        Assert.Equal(CaptureOutcome.SkippedDuplicate, pipeline.Capture("alpha\r\n\tline").Outcome);
        Assert.Equal(CaptureOutcome.Ignored, pipeline.Capture("").Outcome);

        pipeline.Capture("beta");
        // With beta now on top, alpha is not the newest item, so it moves to the top and keeps its
        // original id.
        var moved = pipeline.Capture("alpha\r\n\tline");
        Assert.Equal(CaptureOutcome.MovedToTop, moved.Outcome);
        Assert.Equal(first.Item.Id, moved.Item!.Id);
        Assert.Equal(new[] { "alpha\r\n\tline", "beta" }, store.GetHistory(10).Select(i => i.Text));

        // With maxHistory 2 the history is alpha, beta; adding gamma makes three, so the oldest,
        // beta, is trimmed, removed from the store and reported as the single entry of TrimmedIds.
        var third = pipeline.Capture("gamma");
        var beta = Assert.Single(third.TrimmedIds);
        Assert.Null(store.Get(beta));
        Assert.Equal(2, store.CountHistory());
        // A 200-character text is cut to 120 characters: 119 x's followed by the ellipsis.
        Assert.Equal(new string('x', 119) + "…", pipeline.Capture(new string('x', 200)).Item!.Preview);
    }

    [Fact]
    public void File_capture_copies_small_files_and_lists_big_or_missing_ones()
    {
        using var store = SqliteItemStore.CreateInMemory();
        var files = new FileStore(Path.Combine(_dir.Path, "data"));
        var pipeline = Pipelines.For(store, files);
        var small = new CapturedFile(_dir.File("a.txt", 10), "a.txt", 10, ".txt");
        var big = new CapturedFile(_dir.File("big.bin", 30), "big.bin", 30, ".bin");
        // No file is written at this path, so it stands for a file that disappeared before
        // capture.
        var missing = new CapturedFile(Path.Combine(_dir.Path, "gone.txt"), "gone.txt", 5, ".txt");
        var set = new[] { small, big, missing };

        var result = pipeline.CaptureFiles(set, "explorer");

        Assert.Equal(CaptureOutcome.Added, result.Outcome);
        Assert.Equal(ContentKind.Files, result.Item!.ContentKind);
        // The preview joins the names in the order given, including files that were not copied.
        Assert.Equal("a.txt, big.bin, gone.txt", result.Item.Preview);
        var payload = FilePayloadCodec.Deserialize(store.Get(result.Item.Id)!.PayloadJson)!;
        Assert.Equal(set.Select(f => f.Path), payload.Origins);
        // Only the 10-byte file is copied, so the size limit set by Pipelines.For lies between 10
        // and 30 bytes; the missing file cannot be copied at all.
        Assert.Equal(new[] { true, false, false }, payload.Files.Select(f => f.Materialized));
        Assert.True(File.Exists(files.ResolveStored(payload.Files[0].Stored!)));
        // A file that was not copied has no stored path but keeps its origin in Origins.
        Assert.Null(payload.Files[1].Stored);

        pipeline.Capture("between");
        // The same set captured again after other text is a move, not a new item: the earlier id
        // becomes the newest history row.
        var again = pipeline.CaptureFiles(set, "explorer");
        Assert.Equal(CaptureOutcome.MovedToTop, again.Outcome);
        Assert.Equal(result.Item.Id, store.GetMostRecentHistory()!.Id);
    }

    [Fact]
    public void Image_capture_stores_png_and_skips_the_same_image_in_a_row()
    {
        using var store = SqliteItemStore.CreateInMemory();
        var files = new FileStore(Path.Combine(_dir.Path, "data"));
        var pipeline = Pipelines.For(store, files);
        var image = new CapturedImage([1, 2, 3], [9], 640, 480);

        var result = pipeline.CaptureImage(image, null);

        Assert.Equal(CaptureOutcome.Added, result.Outcome);
        // The preview comes from the pixel size, not from the bytes.
        Assert.Equal("Image 640×480", result.Item!.Preview);
        var payload = FilePayloadCodec.DeserializeImage(result.Item.PayloadJson)!;
        // Sha256 is checked against a fixed hex digest; the full PNG and the thumbnail are stored
        // as separate files whose contents must match the input bytes exactly.
        Assert.Equal("039058c6f2c0cb492c533b0a4d14ef77cc0f78abccced5287d84a1a2011cfb81", payload.Sha256);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(files.ResolveStored(payload.Stored)));
        Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(files.ResolveStored(payload.Thumb)));

        var again = pipeline.CaptureImage(image, null);
        Assert.Equal(CaptureOutcome.SkippedDuplicate, again.Outcome);
        // The skipped repeat must not write a second payload folder, so exactly one directory
        // exists under data/files.
        Assert.Single(Directory.GetDirectories(Path.Combine(_dir.Path, "data", "files")));
    }

    [Fact]
    public void File_store_deletes_an_item_folder_and_cleans_orphans()
    {
        // This FileStore is rooted at the temp folder itself, so each item's folder sits under
        // files/.
        var files = new FileStore(_dir.Path);
        files.StoreSyncedThumb("keep", [1]);
        files.StoreSyncedFull("orphan", [2]);
        files.StoreSyncedThumb("gone", [3]);

        files.DeleteFor("gone");
        // DeleteFor removes gone's folder; CleanOrphans then removes every folder whose id is not
        // in the set, so orphan goes and only keep remains.
        files.CleanOrphans(new HashSet<string> { "keep" });

        Assert.Equal(new[] { "keep" }, Directory.GetDirectories(Path.Combine(_dir.Path, "files")).Select(Path.GetFileName));
    }
}
