namespace Clipborder.Core.Models;

// A clipboard image: its PNG bytes, a small PNG thumbnail and the pixel size of the full image.
public sealed record CapturedImage(byte[] PngBytes, byte[] ThumbPngBytes, int Width, int Height);
