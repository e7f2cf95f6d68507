using System.Security.Cryptography;
using System.Text;

namespace Clipborder.Core.Text;

/// <summary>SHA-256 of the UTF-8 text as lowercase hex: the text_hash column that narrows lookups.</summary>
public static class TextHasher
{
    public static string Hash(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
}
