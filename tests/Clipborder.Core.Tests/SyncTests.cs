/*
 * Simulates several devices syncing through one in-memory server. Each device has its own
 * in-memory store, pipeline and sync engine, but all of them share one stepping clock and one
 * server. By default they also share one key derived from a passphrase. Each test captures or
 * edits text, then calls SyncOnceAsync on the devices in a chosen order and checks the returned
 * SyncStats and the stores. In SyncStats, pushes count in the first field, pulls in the second,
 * and payloads that could not be read in the third.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Pipeline;
using Clipborder.Core.Security;
using Clipborder.Core.Serialization;
using Clipborder.Core.Storage;
using Clipborder.Core.Sync;
using Clipborder.Core.Text;
using Clipborder.Stubs;

namespace Clipborder.Core.Tests;

public sealed class SyncTests : IDisposable
{
    /// <summary>
    /// A fixed salt makes every device that uses the same passphrase derive the same key.
    /// </summary>
    private static readonly byte[] Salt = "clipborder-sync"u8.ToArray();
    private static readonly byte[] SharedKey = Argon2idKeyDeriver.DeriveKey("shared passphrase", Salt);

    /// <summary>
    /// The clock is shared, so timestamps keep rising across all devices, and the order of edits
    /// decides which edit is later.
    /// </summary>
    private readonly SteppingClock _clock = new();
    /// <summary>
    /// The account starts out paid; the unpaid test switches this off before it builds a device.
    /// </summary>
    private readonly InMemorySyncServer _server = new() { Paid = true };
    private readonly List<IDisposable> _stores = new();

    public void Dispose() => _stores.ForEach(s => s.Dispose());

    private sealed record Device(SqliteItemStore Store, StorePipeline Pipeline, SyncEngine Engine);

    /// <summary>
    /// A null key falls back to the shared key, and batchSize sets how many rows the engine moves
    /// per page.
    /// </summary>
    private Device NewDevice(string name, byte[]? key = null, int batchSize = 100)
    {
        var store = SqliteItemStore.CreateInMemory(_clock);
        _stores.Add(store);
        var pipeline = new StorePipeline(store, _clock, UuidV7IdGenerator.Instance, new StorePipelineOptions { DeviceId = name });
        var codec = new ItemPayloadCodec(JsonItemSerializer.Instance, new AesGcmPayloadProtector(key ?? SharedKey));
        return new Device(store, pipeline, new SyncEngine(store, _server, codec, batchSize));
    }

    [Fact]
    public async Task Texts_captured_on_one_device_appear_on_the_other_page_by_page()
    {
        var a = NewDevice("a");
        // With a batch size of 2 and three items, b must pull two pages, yet one SyncOnceAsync
        // still reports all three.
        var b = NewDevice("b", batchSize: 2);
        foreach (var text in new[] { "one", "two", "three" }) a.Pipeline.Capture(text);

        Assert.Equal(new SyncStats(3, 0, 0), await a.Engine.SyncOnceAsync());
        Assert.Equal(new SyncStats(0, 3, 0), await b.Engine.SyncOnceAsync());

        Assert.Equal(new[] { "three", "two", "one" }, b.Store.GetHistory(10).Select(i => i.Text));
        // Pulled rows are not marked dirty, so b will not push them back.
        Assert.Empty(b.Store.GetDirty(10));
    }

    [Fact]
    public async Task A_deletion_travels()
    {
        var a = NewDevice("a");
        var b = NewDevice("b");
        var id = a.Pipeline.Capture("to delete").Item!.Id;
        await a.Engine.SyncOnceAsync();
        await b.Engine.SyncOnceAsync();

        // The soft delete marks the row dirty again, so a pushes it and b pulls exactly one
        // change.
        a.Store.SoftDelete(id);
        await a.Engine.SyncOnceAsync();
        Assert.Equal(1, (await b.Engine.SyncOnceAsync()).Pulled);

        Assert.True(b.Store.Get(id)!.Deleted);
        Assert.Empty(b.Store.GetHistory(10));
    }

    [Fact]
    public async Task Of_two_edits_the_later_wins_on_both_devices()
    {
        var a = NewDevice("a");
        var b = NewDevice("b");
        var id = a.Pipeline.Capture("draft").Item!.Id;
        await a.Engine.SyncOnceAsync();
        await b.Engine.SyncOnceAsync();

        a.Store.UpdateText(id, "edit on a", PreviewBuilder.Build("edit on a"));
        b.Store.UpdateText(id, "edit on b", PreviewBuilder.Build("edit on b"));
        // b pushes the later edit first; a's older push then loses on the server and on b.
        await b.Engine.SyncOnceAsync();
        await a.Engine.SyncOnceAsync();
        await b.Engine.SyncOnceAsync();

        Assert.Equal("edit on b", a.Store.Get(id)!.Text);
        Assert.Equal("edit on b", b.Store.Get(id)!.Text);
    }

    [Fact]
    public async Task A_payload_under_another_key_is_skipped_and_the_next_sync_resumes_past_it()
    {
        var a = NewDevice("a");
        var stranger = NewDevice("stranger", Argon2idKeyDeriver.DeriveKey("other passphrase", Salt));
        var b = NewDevice("b");
        // The stranger pushes first, so its unreadable payload sits ahead of a's on the server.
        stranger.Pipeline.Capture("unreadable");
        a.Pipeline.Capture("readable");
        await stranger.Engine.SyncOnceAsync();
        await a.Engine.SyncOnceAsync();

        Assert.Equal(new SyncStats(0, 1, 1), await b.Engine.SyncOnceAsync());
        // The second sync pulls and skips nothing, which shows b moved past the unreadable payload
        // rather than retrying it.
        Assert.Equal(new SyncStats(0, 0, 0), await b.Engine.SyncOnceAsync());
        Assert.Equal(new[] { "readable" }, b.Store.GetHistory(10).Select(i => i.Text));
    }

    [Fact]
    public async Task Unpaid_account_is_refused_and_rows_stay_dirty()
    {
        _server.Paid = false;
        var a = NewDevice("a");
        a.Pipeline.Capture("waiting");

        // The refusal surfaces as an exception, and the captured row stays dirty for a later
        // attempt.
        await Assert.ThrowsAsync<SyncPaymentRequiredException>(() => a.Engine.SyncOnceAsync());

        Assert.Single(a.Store.GetDirty(10));
    }
}
