/*
 * Stores clipboard items in one SQLite table and serves both the local history and snippet views
 * and a push/pull sync loop. The constructor opens the connection and runs schema setup before any
 * query, so every method can assume the items and meta tables exist. Local changes go through
 * Write or targeted UPDATEs that stamp updated_at and set dirty=1. GetDirty and GetDirtyImages
 * read those rows for pushing, MarkSynced clears the flag, and UpsertFromRemote applies incoming
 * rows through the same Write with dirty=0. Rows are normally soft-deleted so the deleted flag can
 * travel as a tombstone; only TrimHistoryTo removes rows, and the sync cursor lives in the meta
 * table.
 */
namespace Clipborder.Core.Storage;

using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;
using Clipborder.Core.Text;
using Microsoft.Data.Sqlite;

public sealed class SqliteItemStore : IItemStore, ISyncStore, IDisposable
{
    /// <summary>
    /// One connection is shared by every command. It is opened in the constructor and closed only
    /// by Dispose.
    /// </summary>
    private readonly SqliteConnection _connection;
    private readonly IClock _clock;

    /// <summary>
    /// The column order must match the ordinals Map reads, from 0 for id to 14 for payload_json.
    /// Queries that append updated_at rely on it landing at ordinal 15.
    /// </summary>
    private const string Columns =
        "id, kind, text, label, ord, preview, source_app, pinned, created_at, created_offset, device_id, deleted, text_hash, content_kind, payload_json";

    /// <summary>
    /// Builds a file-backed connection string from the path and hands it to the private
    /// constructor, which opens it.
    /// </summary>
    public SqliteItemStore(string dbPath, IClock? clock = null)
        : this(new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbPath }.ToString()), clock)
    {
    }

    /// <summary>
    /// Because the connection is opened and the schema initialised here, an unreadable file or a
    /// failed migration surfaces at construction rather than at the first query.
    /// </summary>
    private SqliteItemStore(SqliteConnection connection, IClock? clock)
    {
        _connection = connection;
        _clock = clock ?? SystemClock.Instance;
        _connection.Open();
        SqliteSchema.Initialize(_connection);
    }

    /// <summary>
    /// Each ":memory:" connection is its own empty database, so its data lives only as long as this
    /// store instance.
    /// </summary>
    public static SqliteItemStore CreateInMemory(IClock? clock = null)
        => new(new SqliteConnection("Data Source=:memory:"), clock);

    /// <summary>
    /// Local changes use this as updated_at, in Unix milliseconds, which is the same scale
    /// UpsertFromRemote compares against.
    /// </summary>
    private long NowMs() => _clock.Now.ToUnixTimeMilliseconds();

    public ClipboardItem? GetMostRecentHistory()
    {
        using var cmd = _connection.CreateCommand();
        // kind=0 selects history rows, while kind=1 is what PromoteToSnippet produces. Ties on
        // created_at fall back to id descending, so the pick is deterministic.
        cmd.CommandText = $"SELECT {Columns} FROM items WHERE kind=0 AND deleted=0 ORDER BY created_at DESC, id DESC LIMIT 1;";
        using var reader = cmd.ExecuteReader();
        return reader.Read() ? Map(reader) : null;
    }

    public ClipboardItem? FindHistoryByText(string text)
    {
        // This is the same TextHasher value that BindItem and UpdateText store, so the lookup can
        // use the text_hash index instead of comparing every text.
        var hash = TextHasher.Hash(text);
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = $"SELECT {Columns} FROM items WHERE kind=0 AND deleted=0 AND text_hash=@h ORDER BY created_at DESC, id DESC;";
        cmd.Parameters.AddWithValue("@h", hash);
        using var reader = cmd.ExecuteReader();
        // ハッシュ一致候補から本文が厳密一致するものを返す。誤一致の回避。
        while (reader.Read())
        {
            var item = Map(reader);
            if (string.Equals(item.Text, text, StringComparison.Ordinal))
            {
                return item;
            }
        }

        return null;
    }

    public ClipboardItem? Get(string id)
    {
        using var cmd = _connection.CreateCommand();
        // Unlike the history queries, this does not filter on kind or deleted, so tombstones and
        // snippets are returned as well.
        cmd.CommandText = $"SELECT {Columns} FROM items WHERE id=@id;";
        cmd.Parameters.AddWithValue("@id", id);
        using var reader = cmd.ExecuteReader();
        return reader.Read() ? Map(reader) : null;
    }

    /// <summary>
    /// Write stamps the current clock time. Files items are stored with dirty=0, and GetDirty only
    /// selects content_kind=0, so Files rows are left out of push batches.
    /// </summary>
    public void Add(ClipboardItem item)
    {
        // File 種別は常設のクラウド同期対象外。
        Write(item, NowMs(), dirty: item.ContentKind != ContentKind.Files);
    }

    /// <summary>ローカル操作の共通書き込み。<paramref name="dirty"/> でリモート由来(clean)を区別する。</summary>
    private void Write(ClipboardItem item, long updatedAtMs, bool dirty)
    {
        // On an id conflict the upsert replaces every column, so the same statement serves new
        // rows, local overwrites and remote overwrites alike.
        using var cmd = _connection.CreateCommand();
        cmd.CommandText =
            @"INSERT INTO items (id, kind, text, label, ord, preview, source_app, pinned,
        created_at, created_offset, device_id, deleted, text_hash,
        content_kind, payload_json, updated_at, dirty)
VALUES (@id, @kind, @text, @label, @ord, @preview, @source_app, @pinned,
        @created_at, @created_offset, @device_id, @deleted, @text_hash,
        @content_kind, @payload_json, @updated_at, @dirty)
ON CONFLICT(id) DO UPDATE SET
  kind=excluded.kind, text=excluded.text, label=excluded.label, ord=excluded.ord,
  preview=excluded.preview, source_app=excluded.source_app, pinned=excluded.pinned,
  created_at=excluded.created_at, created_offset=excluded.created_offset,
  device_id=excluded.device_id, deleted=excluded.deleted, text_hash=excluded.text_hash,
  content_kind=excluded.content_kind, payload_json=excluded.payload_json,
  updated_at=excluded.updated_at, dirty=excluded.dirty;";
        // BindItem adds every item column, including a freshly computed text_hash. Only the two
        // sync columns are added here, because they depend on whether the write is local or
        // remote.
        BindItem(cmd, item);
        cmd.Parameters.AddWithValue("@updated_at", updatedAtMs);
        cmd.Parameters.AddWithValue("@dirty", dirty ? 1 : 0);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Moves an existing item to a new time, which reorders it in history. updated_at comes from
    /// the given timestamp rather than the clock. The offset is stored in minutes, so +09:00 is
    /// stored as 540.
    /// </summary>
    public void Touch(string id, DateTimeOffset timestamp)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "UPDATE items SET created_at=@ts, created_offset=@off, updated_at=@u, dirty=1 WHERE id=@id;";
        cmd.Parameters.AddWithValue("@ts", timestamp.UtcTicks);
        cmd.Parameters.AddWithValue("@off", (int)timestamp.Offset.TotalMinutes);
        cmd.Parameters.AddWithValue("@u", timestamp.ToUnixTimeMilliseconds());
        cmd.Parameters.AddWithValue("@id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Counts live history rows only; snippets and tombstones are excluded.
    /// </summary>
    public int CountHistory()
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM items WHERE kind=0 AND deleted=0;";
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Returns ids of every row of every kind, including soft-deleted ones.
    /// </summary>
    public IReadOnlyList<string> GetAllIds()
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT id FROM items;";
        var ids = new List<string>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            ids.Add(reader.GetString(0));
        }

        return ids;
    }

    /// <summary>
    /// Returns and hard-deletes the history rows beyond the newest maxItems. LIMIT -1 means no
    /// upper bound in SQLite, so OFFSET skips the kept rows: with 5 rows and maxItems 3, the two
    /// oldest ids come back. Removed rows leave no tombstone to push.
    /// </summary>
    public IReadOnlyList<string> TrimHistoryTo(int maxItems)
    {
        // A negative limit is treated as 0, which removes every live history row.
        if (maxItems < 0)
        {
            maxItems = 0;
        }

        var removed = new List<string>();
        using (var select = _connection.CreateCommand())
        {
            select.CommandText = "SELECT id FROM items WHERE kind=0 AND deleted=0 ORDER BY created_at DESC, id DESC LIMIT -1 OFFSET @max;";
            select.Parameters.AddWithValue("@max", maxItems);
            using var reader = select.ExecuteReader();
            while (reader.Read())
            {
                removed.Add(reader.GetString(0));
            }
        }

        // Ids are collected before any delete runs, so the reader is closed first. Each delete is
        // its own statement, with no surrounding transaction.
        foreach (var id in removed)
        {
            using var del = _connection.CreateCommand();
            del.CommandText = "DELETE FROM items WHERE id=@id;";
            del.Parameters.AddWithValue("@id", id);
            del.ExecuteNonQuery();
        }

        return removed;
    }

    public IReadOnlyList<ClipboardItem> GetHistory(int limit)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = $"SELECT {Columns} FROM items WHERE kind=0 AND deleted=0 ORDER BY created_at DESC, id DESC LIMIT @limit;";
        // The limit goes straight into the SQL LIMIT clause; in SQLite a negative value there
        // means no upper bound.
        cmd.Parameters.AddWithValue("@limit", limit);
        return ReadAll(cmd);
    }

    public IReadOnlyList<ClipboardItem> GetSnippets()
    {
        using var cmd = _connection.CreateCommand();
        // (ord IS NULL) evaluates to 0 or 1, so snippets that have an order come first in
        // ascending ord, and unordered ones follow, newest first.
        cmd.CommandText = $"SELECT {Columns} FROM items WHERE kind=1 AND deleted=0 ORDER BY (ord IS NULL), ord ASC, created_at DESC;";
        return ReadAll(cmd);
    }

    public void PromoteToSnippet(string id)
    {
        using var cmd = _connection.CreateCommand();
        // The subquery places the item after the highest live snippet order, starting at 1 when
        // there are no snippets; existing ords 1 and 4 give 5. The WHERE clause makes promoting an
        // existing snippet, a deleted row or an unknown id do nothing.
        cmd.CommandText = @"UPDATE items SET kind=1, updated_at=@u, dirty=1,
            ord=(SELECT COALESCE(MAX(ord), 0) + 1 FROM items WHERE kind=1 AND deleted=0) WHERE id=@id AND kind=0 AND deleted=0;";
        cmd.Parameters.AddWithValue("@u", NowMs());
        cmd.Parameters.AddWithValue("@id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// The row stays as a tombstone with dirty=1 so the deletion can be pushed. It drops out of
    /// history and snippet queries because they filter on deleted=0.
    /// </summary>
    public void SoftDelete(string id)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "UPDATE items SET deleted=1, updated_at=@u, dirty=1 WHERE id=@id;";
        cmd.Parameters.AddWithValue("@u", NowMs());
        cmd.Parameters.AddWithValue("@id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// The hash is recomputed so that FindHistoryByText matches the edited text. Deleted rows are
    /// left unchanged.
    /// </summary>
    public void UpdateText(string id, string text, string preview)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "UPDATE items SET text=@t, preview=@p, text_hash=@h, updated_at=@u, dirty=1 WHERE id=@id AND deleted=0;";
        cmd.Parameters.AddWithValue("@t", text);
        cmd.Parameters.AddWithValue("@p", preview);
        cmd.Parameters.AddWithValue("@h", TextHasher.Hash(text));
        cmd.Parameters.AddWithValue("@u", NowMs());
        cmd.Parameters.AddWithValue("@id", id);
        cmd.ExecuteNonQuery();
    }

    public IReadOnlyList<SyncRecord> GetDirty(int limit)
    {
        using var cmd = _connection.CreateCommand();
        // Only text items are selected. They come oldest change first, with id breaking ties, so
        // repeated calls return a stable batch.
        cmd.CommandText = $"SELECT {Columns}, updated_at FROM items WHERE dirty=1 AND content_kind=0 ORDER BY updated_at ASC, id ASC LIMIT @limit;";
        cmd.Parameters.AddWithValue("@limit", limit);
        var list = new List<SyncRecord>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            list.Add(new SyncRecord(Map(reader), reader.GetInt64(15)));
        }

        return list;
    }

    /// <summary>
    /// Returns two groups in order: dirty live images limited to the newest maxRecent by
    /// created_at, then every dirty image tombstone. A negative bound is clamped to 0, which
    /// returns tombstones only.
    /// </summary>
    public IReadOnlyList<SyncRecord> GetDirtyImages(int maxRecent)
    {
        if (maxRecent < 0)
        {
            maxRecent = 0;
        }

        var list = new List<SyncRecord>();

        // 未削除の画像: 最新 maxRecent 件のみ送る(直近 N の上限。誤コピーの連鎖流出を防ぐ)。
        using (var cmd = _connection.CreateCommand())
        {
            // The window counts dirty rows only. With maxRecent 20 and 25 dirty live images, the 5
            // oldest are not returned and keep dirty=1.
            cmd.CommandText = $"SELECT {Columns}, updated_at FROM items WHERE dirty=1 AND content_kind=2 AND deleted=0 ORDER BY created_at DESC, id DESC LIMIT @max;";
            cmd.Parameters.AddWithValue("@max", maxRecent);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new SyncRecord(Map(reader), reader.GetInt64(15)));
            }
        }

        // 削除済みの画像(墓石): 件数に関わらず常に送り、対応を他端末へ伝搬させる。
        using (var cmd = _connection.CreateCommand())
        {
            cmd.CommandText = $"SELECT {Columns}, updated_at FROM items WHERE dirty=1 AND content_kind=2 AND deleted=1;";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new SyncRecord(Map(reader), reader.GetInt64(15)));
            }
        }

        return list;
    }

    /// <summary>
    /// Lists live images older than the newest keep, using the same LIMIT -1 OFFSET pattern as
    /// TrimHistoryTo. Nothing is modified here.
    /// </summary>
    public IReadOnlyList<string> GetImageIdsBeyondWindow(int keep)
    {
        if (keep < 0)
        {
            keep = 0;
        }

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT id FROM items WHERE content_kind=2 AND deleted=0 ORDER BY created_at DESC, id DESC LIMIT -1 OFFSET @keep;";
        cmd.Parameters.AddWithValue("@keep", keep);
        var ids = new List<string>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            ids.Add(reader.GetString(0));
        }

        return ids;
    }

    public IReadOnlyList<(string Id, string? PayloadJson)> GetImagePayloads()
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT id, payload_json FROM items WHERE content_kind=2 AND deleted=0;";
        var list = new List<(string, string?)>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            // A NULL payload_json column comes back as null rather than throwing.
            list.Add((reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
        }

        return list;
    }

    /// <summary>
    /// updated_at and dirty are left as they are, so this edit is not pushed. A later remote write
    /// with a newer timestamp replaces it.
    /// </summary>
    public void SetImagePayloadLocal(string id, string payloadJson)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "UPDATE items SET payload_json=@p WHERE id=@id AND content_kind=2;";
        cmd.Parameters.AddWithValue("@p", payloadJson);
        cmd.Parameters.AddWithValue("@id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// All updates share one transaction, so either every id is cleared or none is; ids with no row
    /// match nothing.
    /// </summary>
    public void MarkSynced(IEnumerable<string> ids)
    {
        using var tx = _connection.BeginTransaction();
        foreach (var id in ids)
        {
            using var cmd = _connection.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = "UPDATE items SET dirty=0 WHERE id=@id;";
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
        }

        tx.Commit();
    }

    /// <summary>
    /// Returns true when the record was written. If the local updated_at is 1000, a record at 999
    /// is rejected, one at 1000 is applied only if it is a deletion, and one at 1001 is applied.
    /// Ids not yet stored are always inserted. The record's own timestamp becomes the row's
    /// updated_at, and dirty=0 keeps it out of the next push.
    /// </summary>
    public bool UpsertFromRemote(SyncRecord record)
    {
        // 最終書込み勝ち: 既存の updated_at より大きい場合のみ適用(同着は削除側優先、非削除は弾く)。
        // これにより自エコーが自身を上書きしない。
        long? existing = null;
        using (var find = _connection.CreateCommand())
        {
            find.CommandText = "SELECT updated_at FROM items WHERE id=@id;";
            find.Parameters.AddWithValue("@id", record.Item.Id);
            var scalar = find.ExecuteScalar();
            // updated_at is NOT NULL in the schema, so a null scalar here means no row exists for
            // the id.
            if (scalar != null && scalar != DBNull.Value)
            {
                existing = Convert.ToInt64(scalar);
            }
        }

        if (existing.HasValue && (record.UpdatedAtMs < existing.Value ||
                                  (record.UpdatedAtMs == existing.Value && !record.Item.Deleted)))
        {
            return false;
        }

        Write(record.Item, record.UpdatedAtMs, dirty: false);
        return true;
    }

    public string? GetCursor() => GetMeta("sync_cursor");

    public void SetCursor(string? cursor)
    {
        // meta.value is NOT NULL, so a null cursor is stored by deleting the row; GetCursor then
        // returns null.
        if (cursor is null)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "DELETE FROM meta WHERE key='sync_cursor';";
            cmd.ExecuteNonQuery();
            return;
        }

        using var set = _connection.CreateCommand();
        set.CommandText = "INSERT INTO meta(key, value) VALUES('sync_cursor', @v) ON CONFLICT(key) DO UPDATE SET value=excluded.value;";
        set.Parameters.AddWithValue("@v", cursor);
        set.ExecuteNonQuery();
    }

    private string? GetMeta(string key)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT value FROM meta WHERE key=@k;";
        cmd.Parameters.AddWithValue("@k", key);
        // The cast yields null both when the key is missing and when the stored value is not text.
        return cmd.ExecuteScalar() as string;
    }

    public void Dispose() => _connection.Dispose();

    /// <summary>
    /// The reader is disposed here, but the command stays owned and disposed by the caller.
    /// </summary>
    private static List<ClipboardItem> ReadAll(SqliteCommand cmd)
    {
        var list = new List<ClipboardItem>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            list.Add(Map(reader));
        }

        return list;
    }

    /// <summary>
    /// The parameter names must match Write's VALUES list. Nullable members are bound as DBNull so
    /// that SQLite stores NULL.
    /// </summary>
    private static void BindItem(SqliteCommand cmd, ClipboardItem item)
    {
        cmd.Parameters.AddWithValue("@id", item.Id);
        cmd.Parameters.AddWithValue("@kind", (int)item.Kind);
        cmd.Parameters.AddWithValue("@text", item.Text);
        cmd.Parameters.AddWithValue("@label", (object?)item.Label ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@ord", (object?)item.Order ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@preview", item.Preview);
        cmd.Parameters.AddWithValue("@source_app", (object?)item.SourceApp ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@pinned", item.Pinned ? 1 : 0);
        cmd.Parameters.AddWithValue("@created_at", item.CreatedAt.UtcTicks);
        cmd.Parameters.AddWithValue("@created_offset", (int)item.CreatedAt.Offset.TotalMinutes);
        cmd.Parameters.AddWithValue("@device_id", item.DeviceId);
        cmd.Parameters.AddWithValue("@deleted", item.Deleted ? 1 : 0);
        cmd.Parameters.AddWithValue("@text_hash", TextHasher.Hash(item.Text));
        cmd.Parameters.AddWithValue("@content_kind", (int)item.ContentKind);
        cmd.Parameters.AddWithValue("@payload_json", (object?)item.PayloadJson ?? DBNull.Value);
    }

    /// <summary>
    /// Reads columns by ordinal in Columns order; text_hash at 12 is skipped, and callers read
    /// updated_at at 15 themselves. CreatedAt is rebuilt from UTC ticks and then shifted to the
    /// stored offset, so the instant and the original offset both round-trip: midnight UTC with 540
    /// gives 09:00 at +09:00.
    /// </summary>
    private static ClipboardItem Map(SqliteDataReader r)
    {
        var utcTicks = r.GetInt64(8);
        var offsetMinutes = r.GetInt32(9);
        var utc = new DateTimeOffset(utcTicks, TimeSpan.Zero);
        var createdAt = utc.ToOffset(TimeSpan.FromMinutes(offsetMinutes));

        return new ClipboardItem()
        {
            Id = r.GetString(0),
            Kind = (ItemKind)r.GetInt32(1),
            Text = r.GetString(2),
            Label = r.IsDBNull(3) ? null : r.GetString(3),
            Order = r.IsDBNull(4) ? null : r.GetInt32(4),
            Preview = r.GetString(5),
            SourceApp = r.IsDBNull(6) ? null : r.GetString(6),
            Pinned = r.GetInt32(7) != 0,
            CreatedAt = createdAt,
            DeviceId = r.GetString(10),
            Deleted = r.GetInt32(11) != 0,
            ContentKind = (ContentKind)r.GetInt32(13),
            PayloadJson = r.IsDBNull(14) ? null : r.GetString(14),
        };
    }
}
