using System.Buffers.Binary;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// Builds and reads WPF bitmaps from the kernel's images. An Aesthetix byte array is a 16-byte header (little-endian
/// int32 width, height, channels and bits per channel), then height rows of pixels, each row padded to a multiple of
/// 4 bytes, as in a WriteableBitmap's back buffer.
/// </summary>
public static class SharedImageManipulation
{
    private const int _headerSize = 16;

    private const double _dpi = 96;

    /// <summary>
    /// Creates a frozen-ready bitmap from an Aesthetix byte array. One 8-bit channel is Gray8, or Indexed8 when a
    /// palette is given; one 16-bit channel is Gray16, one 32-bit channel Gray32Float, three and four 8-bit channels
    /// Bgr24 and Bgra32.
    /// </summary>
    /// <returns>The bitmap, or null when the header names no known format or the pixels are short.</returns>
    public static BitmapSource? Create_Image_From_Aesthetix_Byte_Array(byte[] data, BitmapPalette? palette = null)
    {
        if (data.Length < _headerSize ||
            !TryReadHeader(data.AsSpan(0, _headerSize), palette, out var width, out var height, out var format))
        {
            return null;
        }

        var stride = GetStride(width, format);

        if (data.Length - _headerSize < (long)stride * height)
        {
            return null;
        }

        return BitmapSource.Create(width, height, _dpi, _dpi, format, palette, data.AsSpan(_headerSize).ToArray(),
            stride);
    }

    /// <summary>
    /// Cuts a rectangle out of the image. A crop height or width of 0 reaches to the image's edge.
    /// </summary>
    public static BitmapSource Crop_Image_Data(BitmapSource image, int cropX = 0, int cropY = 0, int cropHeight = 0,
        int cropWidth = 0)
    {
        var width = cropWidth > 0 ? cropWidth : image.PixelWidth - cropX;
        var height = cropHeight > 0 ? cropHeight : image.PixelHeight - cropY;

        return new CroppedBitmap(image, new Int32Rect(cropX, cropY, width, height));
    }

    /// <summary>
    /// Returns the pixel values, row by row, as floats: gray values as they are; any other format is read as Gray8.
    /// </summary>
    public static float[] Get_Pixel_Data_As_Float(BitmapSource image)
    {
        var width = image.PixelWidth;
        var height = image.PixelHeight;

        if (image.Format == PixelFormats.Gray32Float)
        {
            var floats = new float[width * height];
            image.CopyPixels(floats, width * 4, 0);
            return floats;
        }

        if (image.Format == PixelFormats.Gray16)
        {
            var shorts = new ushort[width * height];
            image.CopyPixels(shorts, width * 2, 0);
            return shorts.Select(s => (float)s).ToArray();
        }

        var source = image.Format == PixelFormats.Gray8 || image.Format == PixelFormats.Indexed8
            ? image
            : new FormatConvertedBitmap(image, PixelFormats.Gray8, null, 0);
        var bytes = new byte[width * height];
        source.CopyPixels(bytes, width, 0);
        return bytes.Select(b => (float)b).ToArray();
    }

    /// <summary>
    /// Returns the values with the row order reversed, so the last row comes first.
    /// </summary>
    public static float[] Inverse_Data_Y_Axis(float[] data, int height)
    {
        var width = data.Length / height;
        var result = new float[data.Length];

        for (var row = 0; row < height; row++)
        {
            Array.Copy(data, row * width, result, (height - 1 - row) * width, width);
        }

        return result;
    }

    /// <summary>
    /// Returns a writable bitmap for a live frame with the size and format the 16-byte header names. The previous
    /// bitmap is kept when it is still writable (not frozen) and matches; otherwise a new one is made.
    /// </summary>
    public static WriteableBitmap UpdateWritableBitmapPropertiesFromAesthetixByteArray(ReadOnlySpan<byte> header,
        BitmapPalette? palette, WriteableBitmap? previous)
    {
        if (!TryReadHeader(header, palette, out var width, out var height, out var format))
        {
            throw new ArgumentException("The image header names no known pixel format.", nameof(header));
        }

        if (previous is { IsFrozen: false } && previous.PixelWidth == width && previous.PixelHeight == height &&
            previous.Format == format && previous.Palette == palette)
        {
            return previous;
        }

        return new WriteableBitmap(width, height, _dpi, _dpi, format, palette);
    }

    private static bool TryReadHeader(ReadOnlySpan<byte> header, BitmapPalette? palette, out int width,
        out int height, out PixelFormat format)
    {
        width = BinaryPrimitives.ReadInt32LittleEndian(header);
        height = BinaryPrimitives.ReadInt32LittleEndian(header[4..]);
        var channels = BinaryPrimitives.ReadInt32LittleEndian(header[8..]);
        var bitsPerChannel = BinaryPrimitives.ReadInt32LittleEndian(header[12..]);

        format = (channels, bitsPerChannel) switch
        {
            (1, 8) => palette != null ? PixelFormats.Indexed8 : PixelFormats.Gray8,
            (1, 16) => PixelFormats.Gray16,
            (1, 32) => PixelFormats.Gray32Float,
            (3, 8) => PixelFormats.Bgr24,
            (4, 8) => PixelFormats.Bgra32,
            _ => default
        };

        return width > 0 && height > 0 && format != default;
    }

    private static int GetStride(int width, PixelFormat format) => (width * format.BitsPerPixel + 31) / 32 * 4;
}
