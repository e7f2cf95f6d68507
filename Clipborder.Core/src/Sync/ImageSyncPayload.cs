/*
 * Positional record bundling image dimensions, byte count, hash, thumbnail and key.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Clipborder.Core.Sync;
/// <summary>
/// Record equality compares ThumbPng by array reference, not contents.
/// </summary>
public sealed record ImageSyncPayload(int V, int Width, int Height, long Bytes, string Sha256, byte[] ThumbPng, string S3Key);
