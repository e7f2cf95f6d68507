namespace Clipborder.Core.Storage;

using Microsoft.Data.Sqlite;

internal static class SqliteSchema
{
    /// <summary>
    /// Written to meta on every Initialize. Migrate runs each "version &lt; N" block only while the
    /// stored value is below N.
    /// </summary>
    public const int CurrentVersion = 4;

    /// <summary>
    /// Used to turn tick timestamps into Unix milliseconds: subtract this, then divide by 10,000
    /// ticks per millisecond.
    /// </summary>
    private const long UnixEpochTicks = 621355968000000000L; // .NET UnixEpoch の Ticks

    public static void Initialize(SqliteConnection connection)
    {
        using (var pragma = connection.CreateCommand())
        {
            // These settings take effect before any table work: WAL journaling, enforced foreign
            // keys, and up to 5000 ms of waiting when the database is locked.
            pragma.CommandText = "PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON; PRAGMA busy_timeout=5000;";
            pragma.ExecuteNonQuery();
        }

        using (var cmd = connection.CreateCommand())
        {
            // Fresh databases get every column here, so the ColumnExists checks in Migrate skip
            // their ALTERs.
            cmd.CommandText =
                @"CREATE TABLE IF NOT EXISTS items (
  id             TEXT PRIMARY KEY,
  kind           INTEGER NOT NULL,
  text           TEXT NOT NULL,
  label          TEXT,
  ord            INTEGER,
  preview        TEXT NOT NULL,
  source_app     TEXT,
  pinned         INTEGER NOT NULL DEFAULT 0,
  created_at     INTEGER NOT NULL,   -- DateTimeOffset.UtcTicks
  created_offset INTEGER NOT NULL,   -- offset minutes
  device_id      TEXT NOT NULL,
  deleted        INTEGER NOT NULL DEFAULT 0,
  text_hash      TEXT NOT NULL,
  updated_at     INTEGER NOT NULL DEFAULT 0,  -- 変更の論理時刻(unix ms, UTC)
  dirty          INTEGER NOT NULL DEFAULT 1,   -- 未push(1)/同期済(0)
  content_kind   INTEGER NOT NULL DEFAULT 0,   -- 0=Text/1=Files/2=Image
  payload_json   TEXT                          -- 種別ごとの構造化メタ(Files/Image)
);
CREATE INDEX IF NOT EXISTS ix_items_kind_created ON items(kind, created_at DESC);
CREATE INDEX IF NOT EXISTS ix_items_hash        ON items(text_hash);
CREATE TABLE IF NOT EXISTS meta (key TEXT PRIMARY KEY, value TEXT NOT NULL);";
            cmd.ExecuteNonQuery();
        }

        Migrate(connection);
        // The version is written only after Migrate finishes, so a failure partway leaves the old
        // version and the steps run again on the next start.
        SetMeta(connection, "schema_version", CurrentVersion.ToString());
    }

    private static void Migrate(SqliteConnection connection)
    {
        // A database without a schema_version row reads as 1, so a brand-new database also runs
        // every step; on empty tables those steps change no rows.
        var version = ReadSchemaVersion(connection);
        if (version < 2)
        {
            // v1 -> v2: 同期用の updated_at / dirty を追加。
            if (!ColumnExists(connection, "items", "updated_at"))
            {
                Exec(connection, "ALTER TABLE items ADD COLUMN updated_at INTEGER NOT NULL DEFAULT 0;");
            }

            if (!ColumnExists(connection, "items", "dirty"))
            {
                Exec(connection, "ALTER TABLE items ADD COLUMN dirty INTEGER NOT NULL DEFAULT 1;");
            }

            Exec(connection, "CREATE INDEX IF NOT EXISTS ix_items_dirty ON items(dirty);");

            // 既存行の updated_at を created_at (tick) からバックフィル。
            Exec(connection, $"UPDATE items SET updated_at = (created_at - {UnixEpochTicks}) / 10000 WHERE updated_at = 0;");
        }

        if (version < 3)
        {
            // v2 -> v3: ファイル種別(content_kind)・構造化メタ(payload_json)を追加。
            // 既存行はテキスト(ContentKind.Text=0)として扱われる。
            if (!ColumnExists(connection, "items", "content_kind"))
            {
                Exec(connection, "ALTER TABLE items ADD COLUMN content_kind INTEGER NOT NULL DEFAULT 0;");
            }

            if (!ColumnExists(connection, "items", "payload_json"))
            {
                Exec(connection, "ALTER TABLE items ADD COLUMN payload_json TEXT;");
            }

            Exec(connection, "CREATE INDEX IF NOT EXISTS ix_items_content_kind ON items(content_kind);");
        }

        if (version < 4)
        {
            // v3 -> v4: 直近 20 件の未削除画像を dirty=1 に戻し、次回の Push で拾い直す
            // (上限20 の「直近N」ルール)。
            Exec(connection,
                "UPDATE items SET dirty=1 WHERE content_kind=2 AND deleted=0 " +
                "AND id IN (SELECT id FROM items WHERE content_kind=2 AND deleted=0 ORDER BY created_at DESC LIMIT 20);");
        }
    }

    private static int ReadSchemaVersion(SqliteConnection connection)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT value FROM meta WHERE key='schema_version';";
        // A missing or non-numeric value is treated as version 1.
        return int.TryParse(cmd.ExecuteScalar() as string, out var v) ? v : 1;
    }

    private static bool ColumnExists(SqliteConnection connection, string table, string column)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = $"PRAGMA table_info({table});";
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static void Exec(SqliteConnection connection, string sql)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    private static void SetMeta(SqliteConnection connection, string key, string value)
    {
        using var cmd = connection.CreateCommand();
        // An upsert, so rerunning Initialize overwrites the existing key instead of failing on the
        // primary key.
        cmd.CommandText = "INSERT INTO meta(key, value) VALUES(@k, @v) ON CONFLICT(key) DO UPDATE SET value=excluded.value;";
        cmd.Parameters.AddWithValue("@k", key);
        cmd.Parameters.AddWithValue("@v", value);
        cmd.ExecuteNonQuery();
    }
}
