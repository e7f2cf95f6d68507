/*
 * Reads the clipboard bitmap through WPF, encodes it as PNG and, only if that PNG fits the byte
 * limit, adds a scaled thumbnail PNG and the pixel size. Reading failures and an empty clipboard
 * give false.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Clipborder.Core.Models;

namespace Clipborder.Platform.Windows.Clipboard;

// クリップボードのビットマップを PNG とサムネイル PNG にする
public sealed class ClipboardImageReader
{
    // The thumbnail is scaled down to fit this box, never enlarged.
    private const int ThumbBox = 256;
    private readonly long _maxBytes;

    public ClipboardImageReader(long maxBytes) => _maxBytes = maxBytes;

    public bool TryReadImage(out CapturedImage? image)
    {
        image = null;
        BitmapSource? bitmap;
        try
        {
            bitmap = System.Windows.Clipboard.ContainsImage() ? System.Windows.Clipboard.GetImage() : null;
        }
        catch (ExternalException) { return false; } // the clipboard is held by another process
        if (bitmap is null) return false;

        var png = EncodePng(bitmap);
        // The limit is checked on the encoded PNG, so the full image is encoded before it can be
        // refused; a refused image returns false with image still null.
        if (png.LongLength > _maxBytes) return false;

        // For 640×480 the scale is min(1, 0.4, 0.533) = 0.4, giving a 256×192 thumbnail; for
        // 100×50 both ratios exceed 1, so the scale stays 1.
        var scale = Math.Min(1.0, Math.Min((double)ThumbBox / bitmap.PixelWidth, (double)ThumbBox / bitmap.PixelHeight));
        var thumb = EncodePng(new TransformedBitmap(bitmap, new ScaleTransform(scale, scale)));
        image = new CapturedImage(png, thumb, bitmap.PixelWidth, bitmap.PixelHeight);
        return true;
    }

    private static byte[] EncodePng(BitmapSource source)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }
}
