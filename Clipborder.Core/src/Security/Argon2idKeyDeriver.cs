/*
 * Derives a 32-byte AES-256 key from a passphrase and salt with Argon2id, using fixed cost
 * constants. The same passphrase and salt always give the same key, and changing any constant
 * gives a different key for the same inputs.
 */
using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;

namespace Clipborder.Core.Security;

/// <summary>
/// Argon2id でパスフレーズから鍵を導出。パラメータ:
/// m=65536, t=3, p=1。
/// </summary>
public static class Argon2idKeyDeriver
{
    /// <summary>Argon2id KDF のメモリ量 m（KiB）。</summary>
    public const int MemorySizeKib = 65536;

    /// <summary>Argon2id イテレーション数 t。</summary>
    public const int Iterations = 3;

    /// <summary>Argon2id 並列度 p。</summary>
    public const int DegreeOfParallelism = 1;

    /// <summary>導出鍵のバイト長（AES-256）。</summary>
    public const int KeyBytes = 32;

    /// <param name="passphrase">パスフレーズ（UTF-8）。</param>
    /// <param name="salt">8 bytes 以上。</param>
    public static byte[] DeriveKey(string passphrase, byte[] salt)
    {
        // Null or empty passphrases and salts under 8 bytes are rejected with ArgumentException
        // before any hashing.
        if (string.IsNullOrEmpty(passphrase))
        {
            throw new ArgumentException("passphrase required", nameof(passphrase));
        }
        if (salt is null || salt.Length < 8)
        {
            throw new ArgumentException("salt too short", nameof(salt));
        }

        // UTF-8 encoding makes the key depend on the exact characters, so differently normalized
        // forms of the same visible text give different keys.
        var pwd = Encoding.UTF8.GetBytes(passphrase);
        using var argon = new Argon2id(pwd)
        {
            Salt = salt,
            MemorySize = MemorySizeKib,
            Iterations = Iterations,
            DegreeOfParallelism = DegreeOfParallelism,
        };
        return argon.GetBytes(KeyBytes);
    }
}
