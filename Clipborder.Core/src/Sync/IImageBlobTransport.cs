/*
 * Uploads, downloads and deletes image blobs keyed by item id, each asynchronously with
 * cancellation.
 */
namespace Clipborder.Core.Sync;

public interface IImageBlobTransport {
	Task UploadAsync(string itemId, byte[] sealedBytes, CancellationToken ct = default);
	Task<byte[]> DownloadAsync(string itemId, CancellationToken ct = default);
	Task DeleteAsync(string itemId, CancellationToken ct = default);
}
