/*
 * Checks that a passphrase-derived key seals an item so that only the same key opens it, and that
 * the no-op protector round-trips an item as well.
 */
using System.Security.Cryptography;
using Clipborder.Core.Models;
using Clipborder.Core.Pipeline;
using Clipborder.Core.Security;
using Clipborder.Core.Serialization;

namespace Clipborder.Core.Tests;

public sealed class SealingTests
{
    /// <summary>
    /// A fixed salt makes every derivation in the test repeatable.
    /// </summary>
    private static readonly byte[] Salt = "clipborder-salt"u8.ToArray();

    [Fact]
    public void Item_sealed_with_passphrase_key_opens_only_with_that_key()
    {
        var key = Argon2idKeyDeriver.DeriveKey("correct horse", Salt);
        Assert.Equal(32, key.Length);
        // The same passphrase and salt must give the same 32-byte key on a second call.
        Assert.Equal(key, Argon2idKeyDeriver.DeriveKey("correct horse", Salt));

        var item = new ClipboardItem
        {
            Id = "id1", Kind = ItemKind.Snippet, Text = "secret", Preview = "secret", Order = 3,
            CreatedAt = DateTimeOffset.UnixEpoch, DeviceId = "pc1",
        };
        var codec = new ItemPayloadCodec(JsonItemSerializer.Instance, new AesGcmPayloadProtector(key));
        var sealedBytes = codec.Encode(item);

        // The decoded item must equal the original, so every compared field survives sealing and
        // opening.
        Assert.Equal(item, codec.Decode(sealedBytes));
        var otherKey = Argon2idKeyDeriver.DeriveKey("wrong horse", Salt);
        var other = new ItemPayloadCodec(JsonItemSerializer.Instance, new AesGcmPayloadProtector(otherKey));
        // A different passphrase gives a different key; ThrowsAny also accepts subclasses of
        // CryptographicException, such as the tag-mismatch error AES-GCM raises on a failed check.
        Assert.ThrowsAny<CryptographicException>(() => other.Decode(sealedBytes));
        var plain = new ItemPayloadCodec(JsonItemSerializer.Instance, NoOpPayloadProtector.Instance);
        Assert.Equal(item, plain.Decode(plain.Encode(item)));
    }
}
