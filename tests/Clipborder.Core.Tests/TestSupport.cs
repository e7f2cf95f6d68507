/*
 * Provides shared test helpers: a clock that steps forward, a pipeline factory with fixed device
 * id and limits, and a disposable temporary directory.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Pipeline;
using Microsoft.Data.Sqlite;

namespace Clipborder.Core.Tests;

// A clock that moves one second forward on every read, so each stamp is later than the last.
internal sealed class SteppingClock : IClock
{
    private DateTimeOffset _now = new(2026, 1, 1, 9, 0, 0, TimeSpan.FromHours(9));

    /// <summary>
    /// Each read moves the clock and returns the new value, so the first read gives 09:00:01 at
    /// +09:00.
    /// </summary>
    public DateTimeOffset Now => _now = _now.AddSeconds(1);
}

internal static class Pipelines
{
    /// <summary>
    /// Each call gets a fresh clock, and files up to 20 bytes may be materialized.
    /// </summary>
    public static StorePipeline For(IItemStore store, IFileStore? files = null, int maxHistory = 100) =>
        new(store, new SteppingClock(), UuidV7IdGenerator.Instance,
            new StorePipelineOptions { DeviceId = "pc1", MaxHistory = maxHistory, FileMaterializeMaxBytes = 20 }, files);
}

internal sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("clipborder-test-").FullName;

    public string File(string name, int size)
    {
        var path = System.IO.Path.Combine(Path, name);
        System.IO.File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep database files open, so the pools are cleared before
        // the directory is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(Path, recursive: true);
    }
}
