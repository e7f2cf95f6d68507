/*
 * Exercises the SQLite item store through a capture pipeline, using in-memory stores for snippet
 * order, soft delete and text edits, and database files for reopening and schema migration. Each
 * test captures text through the pipeline, changes rows through the store's own methods, and then
 * checks the store's queries. The file-based tests keep their databases under a per-instance
 * temporary directory that is removed when the test class is disposed.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;
using Clipborder.Core.Pipeline;
using Clipborder.Core.Storage;
using Clipborder.Core.Text;
using Microsoft.Data.Sqlite;

namespace Clipborder.Core.Tests;

public sealed class SqliteItemStoreTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own directory and database
    /// files.
    /// </summary>
    private readonly TempDir _dir = new();

    public void Dispose() => _dir.Dispose();

    [Fact]
    public void Snippets_keep_promotion_order_and_leave_history()
    {
        using var store = SqliteItemStore.CreateInMemory();
        var pipeline = Pipelines.For(store);
        var a = pipeline.Capture("a").Item!.Id;
        var b = pipeline.Capture("b").Item!.Id;
        pipeline.Capture("c");

        store.PromoteToSnippet(b);
        // Promoting the same id twice must not add a second snippet or renumber it: b keeps order
        // 1 and a keeps order 2.
        store.PromoteToSnippet(a);
        store.PromoteToSnippet(a);

        Assert.Equal(new[] { ("b", 1), ("a", 2) }, store.GetSnippets().Select(s => (s.Text, s.Order!.Value)));
        // Promoted items drop out of history, so only the never-promoted "c" remains.
        Assert.Equal(new[] { "c" }, store.GetHistory(10).Select(i => i.Text));
    }

    [Fact]
    public void Soft_delete_hides_the_row_and_edit_is_found_by_new_text()
    {
        using var store = SqliteItemStore.CreateInMemory();
        var pipeline = Pipelines.For(store);
        var kept = pipeline.Capture("draft").Item!.Id;
        var gone = pipeline.Capture("secret").Item!.Id;

        store.SoftDelete(gone);
        // The preview is built from the new text, and the later assertion expects "final text",
        // with the newline shown as a space.
        store.UpdateText(kept, "final\ntext", PreviewBuilder.Build("final\ntext"));

        Assert.True(store.Get(gone)!.Deleted);
        // A soft-deleted row is invisible to text lookup, and the old text of an edited row no
        // longer matches.
        Assert.Null(store.FindHistoryByText("secret"));
        Assert.Null(store.FindHistoryByText("draft"));
        Assert.Equal("final text", store.FindHistoryByText("final\ntext")!.Preview);
        // Because the deleted row no longer matches by text, capturing the same text again is
        // reported as Added.
        Assert.Equal(CaptureOutcome.Added, pipeline.Capture("secret").Outcome);
    }

    [Fact]
    public void Database_file_survives_reopening()
    {
        var path = Path.Combine(_dir.Path, "clipborder.db");
        string id;
        // The inner using block closes the first store before the same file is opened again.
        using (var store = new SqliteItemStore(path))
        {
            id = Pipelines.For(store).Capture("kept").Item!.Id;
        }

        using var reopened = new SqliteItemStore(path);
        Assert.Equal("kept", reopened.Get(id)!.Text);
        Assert.Equal(new[] { id }, reopened.GetAllIds());
    }

    [Fact]
    public void Old_database_without_sync_and_kind_columns_is_migrated()
    {
        var path = Path.Combine(_dir.Path, "old.db");
        // Created at UTC midnight; the row stores offset 540, which the store reads back as a
        // nine-hour offset.
        var created = new DateTimeOffset(2025, 5, 1, 0, 0, 0, TimeSpan.Zero);
        using (var connection = new SqliteConnection($"Data Source={path}"))
        {
            connection.Open();
            using var cmd = connection.CreateCommand();
            // The legacy table has no column for an update time, so opening it through the store
            // must add one and fill it from created_at.
            cmd.CommandText =
                @"CREATE TABLE items (id TEXT PRIMARY KEY, kind INTEGER NOT NULL, text TEXT NOT NULL, label TEXT,
  ord INTEGER, preview TEXT NOT NULL, source_app TEXT, pinned INTEGER NOT NULL DEFAULT 0,
  created_at INTEGER NOT NULL, created_offset INTEGER NOT NULL, device_id TEXT NOT NULL,
  deleted INTEGER NOT NULL DEFAULT 0, text_hash TEXT NOT NULL);
INSERT INTO items (id, kind, text, preview, created_at, created_offset, device_id, text_hash)
VALUES (@id, 0, @text, @text, @created, 540, 'old-pc', @hash);";
            cmd.Parameters.AddWithValue("@id", "old1");
            cmd.Parameters.AddWithValue("@text", "legacy");
            cmd.Parameters.AddWithValue("@created", created.UtcTicks);
            // The hash comes from the same hasher the store uses, so FindHistoryByText can match
            // the legacy row.
            cmd.Parameters.AddWithValue("@hash", TextHasher.Hash("legacy"));
            cmd.ExecuteNonQuery();
        }

        using var store = new SqliteItemStore(path);

        var item = Assert.Single(store.GetHistory(10));
        Assert.Equal(ContentKind.Text, item.ContentKind);
        Assert.Equal(created, item.CreatedAt);
        Assert.Equal(TimeSpan.FromHours(9), item.CreatedAt.Offset);
        // The migrated row counts as dirty, and its UpdatedAtMs equals the creation time in Unix
        // milliseconds.
        Assert.Equal(created.ToUnixTimeMilliseconds(), Assert.Single(store.GetDirty(10)).UpdatedAtMs);
        Assert.Equal("old1", store.FindHistoryByText("legacy")!.Id);
    }
}
