/*
 * Seals and opens byte payloads with AES-256-GCM under one fixed key. Protect draws a fresh random
 * nonce per call and packs nonce, tag and ciphertext into one array; Unprotect splits that array
 * at the same offsets and decrypts. Any change to the offsets in one method must be mirrored in
 * the other.
 */
using System.Security.Cryptography;
using Clipborder.Core.Abstractions;

namespace Clipborder.Core.Security;

/// <summary>
/// AES-GCM によるペイロード暗号化。各暗号化で新規ナンス。
/// 形式: [nonce(12)][tag(16)][ciphertext]
/// </summary>
public sealed class AesGcmPayloadProtector : IPayloadProtector
{
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private readonly byte[] _key;

    public AesGcmPayloadProtector(byte[] key)
    {
        // Only 32-byte keys are accepted, so the cipher is always AES-256.
        if (key is null || key.Length != 32)
        {
            throw new ArgumentException("key must be 32 bytes (AES-256)", nameof(key));
        }
        _key = key;
    }

    public byte[] Protect(byte[] plaintext)
    {
        var nonce = new byte[NonceSize];
        RandomNumberGenerator.Fill(nonce);

        // GCM keeps ciphertext the same length as plaintext, so a 100-byte plaintext yields a
        // 128-byte output (12 + 16 + 100).
        var cipher = new byte[plaintext.Length];
        var tag = new byte[TagSize];

        using (var aes = new AesGcm(_key, TagSize))
        {
            aes.Encrypt(nonce, plaintext, cipher, tag);
        }

        var output = new byte[NonceSize + TagSize + cipher.Length];
        Buffer.BlockCopy(nonce, 0, output, 0, NonceSize);
        Buffer.BlockCopy(tag, 0, output, NonceSize, TagSize);
        Buffer.BlockCopy(cipher, 0, output, NonceSize + TagSize, cipher.Length);
        return output;
    }

    public byte[] Unprotect(byte[] sealedData)
    {
        // Fewer than 28 bytes cannot hold nonce and tag and are rejected; exactly 28 bytes
        // decrypts to an empty array.
        if (sealedData is null || sealedData.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("sealed data too short");
        }

        var nonce = new byte[NonceSize];
        var tag = new byte[TagSize];
        var cipherLen = sealedData.Length - NonceSize - TagSize;
        var cipher = new byte[cipherLen];

        Buffer.BlockCopy(sealedData, 0, nonce, 0, NonceSize);
        Buffer.BlockCopy(sealedData, NonceSize, tag, 0, TagSize);
        Buffer.BlockCopy(sealedData, NonceSize + TagSize, cipher, 0, cipherLen);

        var plain = new byte[cipherLen];
        using (var aes = new AesGcm(_key, TagSize))
        {
            // Decrypt throws a CryptographicException when the tag does not verify, for example
            // with a wrong key or altered bytes, so no plaintext is returned.
            aes.Decrypt(nonce, cipher, tag, plain);
        }
        return plain;
    }
}
