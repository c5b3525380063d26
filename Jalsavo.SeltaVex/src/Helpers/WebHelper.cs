using System.Net.Http.Headers;

namespace Jalsavo.SeltaVex.Helpers;

public static class WebHelper
{
    /// <summary>
    /// Sends a file over a HTTP-encoded request to a URL via a POST request. 
    /// </summary>
    /// <param name="filepath"></param>
    /// <param name="inputName"></param>
    /// <param name="url"></param>
    /// <returns>the raw HTTP response</returns>
    public static async Task<HttpResponseMessage> SendFile(string filepath, string inputName, string url)
    {
        // Create an HttpClient
        using var client = new HttpClient();
        // Create the multipart form data request
        using var content = new MultipartFormDataContent();
        // Open the file to be uploaded
        await using var loadedFile =
            new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // Create a byte array from the file
        byte[] fileData;
        using (var reader = new BinaryReader(loadedFile))
        {
            // The cast to int limits uploads to files under 2 GiB, and the whole file is held in
            // memory.
            fileData = reader.ReadBytes((int)loadedFile.Length);
        }

        var byteContent = new ByteArrayContent(fileData);

        // Set the content type header to indicate the file type
        byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");

        // Add the file content to the multipart form data
        content.Add(byteContent, inputName, Path.GetFileName(filepath));

        // Send the request
        return await client.PostAsync(url, content);
    }
    
    /// <summary>
    /// Sends a file over a HTTP-encoded request to a URL via a POST request. 
    /// </summary>
    /// <param name="files"></param>
    /// <param name="inputName"></param>
    /// <param name="url"></param>
    /// <returns>the raw HTTP response</returns>
    public static async Task<HttpResponseMessage> SendFiles(IEnumerable<string> files, string inputName, string url)
    {
        // Create an HttpClient
        using var client = new HttpClient();
        // Create the multipart form data request
        using var content = new MultipartFormDataContent();
        // Starts at -1 so the first existing file gets field suffix 0; missing files are skipped
        // without consuming an index, so the names stay contiguous.
        int fileIndex = -1;
        foreach(var filePath in files)
        {
            if (!File.Exists(filePath)) continue;
            fileIndex++;
            // Open the file to be uploaded
            await using var loadedFile =
                new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Create a byte array from the file
            byte[] fileData;
            using (var reader = new BinaryReader(loadedFile))
            {
                fileData = reader.ReadBytes((int)loadedFile.Length);
            }

            var byteContent = new ByteArrayContent(fileData);

            // Set the content type header to indicate the file type
            byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");

            // Add the file content to the multipart form data
            content.Add(byteContent, (inputName + fileIndex), Path.GetFileName(filePath));
        }
        // Send the request
        return await client.PostAsync(url, content);
    }
    
    public static async Task<string> DownloadFile(
        string url,
        string destinationFilePath,
        bool overwrite = false,
        IDictionary<string, string>? headers = null,
        TimeSpan? timeout = null,
        IProgress<(long bytesRead, long? totalBytes)>? progress = null,
        CancellationToken ct = default)
    {
        // A bare file name has no directory part, and nothing is created for it.
        var dir = Path.GetDirectoryName(destinationFilePath);
        if (!string.IsNullOrWhiteSpace(dir))
            Directory.CreateDirectory(dir);

        // The existing file is deleted before the download starts, so a failed download with
        // overwrite set leaves no file behind.
        if (File.Exists(destinationFilePath))
        {
            if (!overwrite)
                throw new IOException($"Destination file already exists: {destinationFilePath}");
            File.Delete(destinationFilePath);
        }

        using var client = new HttpClient();
        if (timeout is not null) client.Timeout = timeout.Value; // default 100s

        if (headers is not null)
        {
            foreach (var kv in headers)
            {
                // Removing first makes a caller header replace, rather than add to, any existing
                // value.
                client.DefaultRequestHeaders.Remove(kv.Key);
                client.DefaultRequestHeaders.TryAddWithoutValidation(kv.Key, kv.Value);
            }
        }

        // IMPORTANT: stream the body (don’t buffer whole file)
        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        // Throws on a non-success status before the destination file is created.
        response.EnsureSuccessStatusCode();

        long? totalBytes = response.Content.Headers.ContentLength; // may be null if unknown

        await using var network = await response.Content.ReadAsStreamAsync(ct);
        await using var file = new FileStream(
            destinationFilePath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.Read,
            bufferSize: 81920,
            useAsync: true);

        var buffer = new byte[81920];
        long totalRead = 0;

        while (true)
        {
            var read = await network.ReadAsync(buffer, ct);
            // A read of 0 means the end of the stream.
            if (read <= 0) break;

            await file.WriteAsync(buffer.AsMemory(0, read), ct);
            totalRead += read;

            // totalBytes is null when the server sends no Content-Length, so progress consumers
            // must handle an unknown total.
            progress?.Report((totalRead, totalBytes));
        }

        return destinationFilePath;
    }
    
    public static async Task<byte[]> DownloadFileBytes(
        string url,
        IDictionary<string, string>? headers = null,
        TimeSpan? timeout = null,
        IProgress<(long bytesRead, long? totalBytes)>? progress = null,
        CancellationToken ct = default)
    {
        using var client = new HttpClient();
        if (timeout is not null) client.Timeout = timeout.Value;

        if (headers is not null)
        {
            foreach (var kv in headers)
            {
                client.DefaultRequestHeaders.Remove(kv.Key);
                client.DefaultRequestHeaders.TryAddWithoutValidation(kv.Key, kv.Value);
            }
        }

        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();

        var totalBytes = response.Content.Headers.ContentLength;

        await using var network = await response.Content.ReadAsStreamAsync(ct);
        // The stream is pre-sized only for a known length that fits in an int; otherwise it starts
        // empty and grows as data arrives.
        await using var ms = new MemoryStream(totalBytes is > 0 and <= int.MaxValue ? (int)totalBytes : 0);

        var buffer = new byte[81920];
        long totalRead = 0;
        int read;

        while ((read = await network.ReadAsync(buffer, ct)) > 0)
        {
            await ms.WriteAsync(buffer.AsMemory(0, read), ct);
            totalRead += read;
            progress?.Report((totalRead, totalBytes));
        }

        return ms.ToArray();
    }
}
