/*
 * Implements IPayloadProtector as identity: both directions return the very array passed in, not a
 * copy.
 */
using Clipborder.Core.Abstractions;

namespace Clipborder.Core.Security;

/// <summary>
/// 暗号化を行わないペイロード保護。入力をそのまま返す。
/// </summary>
public sealed class NoOpPayloadProtector : IPayloadProtector
{
    public static readonly NoOpPayloadProtector Instance = new();

    public byte[] Protect(byte[] plaintext) => plaintext;

    public byte[] Unprotect(byte[] sealedData) => sealedData;
}
