namespace Clipborder.Core.Models;

// Structured content for content-kind "image": the stored image, a thumbnail and the dimensions.
// S3Key is the object key of the uploaded image, once it has been uploaded.
public sealed record ImagePayload(string Stored, string Thumb, int Width, int Height, long Bytes,
                                  string? Sha256)
{
    /// <summary>
    /// Not a constructor parameter; set it with an initializer or a with-expression.
    /// </summary>
    public string? S3Key { get; init; }
}
