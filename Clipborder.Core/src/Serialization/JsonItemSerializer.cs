/*
 * Serializes ClipboardItem to UTF-8 JSON bytes and back, writing enums as their names and leaving
 * out null properties. Renaming an enum member therefore stops older bytes from reading back.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;

namespace Clipborder.Core.Serialization;

public sealed class JsonItemSerializer : ISerializer
{
    public static readonly JsonItemSerializer Instance = new();

    private static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    public byte[] Serialize(ClipboardItem item)
        => JsonSerializer.SerializeToUtf8Bytes(item, Options);

    /// <summary>
    /// A JSON null literal deserializes to null and is turned into InvalidOperationException, so
    /// this method never returns null.
    /// </summary>
    public ClipboardItem Deserialize(byte[] bytes)
        => JsonSerializer.Deserialize<ClipboardItem>(bytes, Options)
           ?? throw new InvalidOperationException("ClipboardItem のデシリアライズに失敗しました。");
}
