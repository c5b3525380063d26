using Jalsavo.Sdk.Porter.Business;
using System;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Jalsavo.AppearanceElements.Porters.Base;

public static class CompressionHelper
{
    /// <summary>
    /// Compresses the given data using the GZip algorithm and the specified compression level.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="exportCompressionLevel"></param>
    /// <returns></returns>
    public static async Task<byte[]> CompressGZip(byte[] data, ExportCompressionLevel exportCompressionLevel)
    {
        // Any level without its own case falls through to no compression, so the output is still a
        // valid GZip stream.
        var compressionLevel = exportCompressionLevel switch
        {
            ExportCompressionLevel.High => CompressionLevel.SmallestSize,
            ExportCompressionLevel.Highest => CompressionLevel.SmallestSize,
            ExportCompressionLevel.Medium => CompressionLevel.Optimal,
            _ => CompressionLevel.NoCompression,
        };

        using var outputStream = new System.IO.MemoryStream();

        // The GZip stream must be disposed before the buffer is read. Disposal writes the final
        // block and the trailer, and without it ToArray returns a truncated stream.
        await using (var gzipStream = new GZipStream(outputStream, compressionLevel))
        {
            await gzipStream.WriteAsync(data);
        }

        return outputStream.ToArray();
    }

    /// <summary>
    /// Decompresses the given data using the GZip algorithm.
    /// </summary>
    /// <param name="compressedData"></param>
    /// <returns></returns>
    public static async Task<byte[]> UncompressGZip(byte[] compressedData)
    {
        // Create a stream containing our compressed bytes
        using var inputStream = new System.IO.MemoryStream(compressedData);
        // Build our GZipStream, specifying for decompression
        await using var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress);
        // Initiate our destination stream
        using var outputStream = new System.IO.MemoryStream();
        // Decompress our binary data now
        await gzipStream.CopyToAsync(outputStream);

        // Corrupt or non-GZip input throws while copying. An empty array also fails here, because
        // there is no header to read.
        return outputStream.ToArray();
    }
}
