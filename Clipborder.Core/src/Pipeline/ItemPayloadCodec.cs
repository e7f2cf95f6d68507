/*
 * Turns a ClipboardItem into stored bytes by serializing and then protecting, and back by
 * unprotecting and then deserializing. Decode runs the steps in reverse order so that it undoes
 * Encode.
 */
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;

namespace Clipborder.Core.Pipeline;

/// <summary>
/// ClipboardItem のバイト表現＝シリアライズ（JSON）＋ペイロード保護（任意で AES-GCM）。
/// </summary>
public sealed class ItemPayloadCodec
{
    private readonly ISerializer _serializer;
    private readonly IPayloadProtector _protector;

    public ItemPayloadCodec(ISerializer serializer, IPayloadProtector protector)
    {
        _serializer = serializer;
        _protector = protector;
    }

    public byte[] Encode(ClipboardItem item) => _protector.Protect(_serializer.Serialize(item));

    public ClipboardItem Decode(byte[] payload) => _serializer.Deserialize(_protector.Unprotect(payload));
}
