/*
 * Converts file and image payload records to and from compact JSON and builds the Text and Preview
 * strings that StorePipeline stores on Files and Image history items. Null properties are left out
 * when writing, and a null or empty JSON string reads back as null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Clipborder.Core.Models;
using Clipborder.Core.Text;

namespace Clipborder.Core.Pipeline;

/// <summary>
/// ファイル・画像項目の payload JSON とテキスト表現。</summary>
public static class FilePayloadCodec
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public static string Serialize(FilePayload payload) => JsonSerializer.Serialize(payload, Options);

    /// <summary>
    /// Null or empty input returns null without calling the serializer, so callers must handle a
    /// missing payload; malformed JSON is left to throw from System.Text.Json.
    /// </summary>
    public static FilePayload? Deserialize(string? json)
        => string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<FilePayload>(json, Options);

    /// <summary>1行1パスのテキスト表現（貼り付け可能パスのみを渡す）。</summary>
    public static string BuildText(IReadOnlyList<string> origins) => string.Join('\n', origins);

    /// <summary>プレビューは実ファイル名を「, 」区切り（可視文字スペース）。後段で PreviewBuilder に通す。</summary>
    public static string BuildPreview(IReadOnlyList<string> names) => PreviewBuilder.Build(string.Join(", ", names), 120);

    public static string SerializeImage(ImagePayload payload) => JsonSerializer.Serialize(payload, Options);

    public static ImagePayload? DeserializeImage(string? json)
        => string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ImagePayload>(json, Options);

    /// <summary>
    /// For example, 640 and 480 give "Image 640×480", which StorePipeline uses as both Text and
    /// Preview of an image item.
    /// </summary>
    public static string BuildImageText(int width, int height) => $"Image {width}×{height}";
}
