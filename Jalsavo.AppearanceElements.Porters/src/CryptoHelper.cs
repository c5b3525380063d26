/*
 * Hashes a byte array with SHA-256 and returns the digest as lowercase hexadecimal text. The bytes
 * are wrapped in a memory stream for the async hashing call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Jalsavo.AppearanceElements.Porters.Base;

public static class CryptoHelper
{
    public static async Task<string> ToSha256(byte[] bytes)
    {
        using var inputStream = new MemoryStream(bytes);

        var hashBytes = await SHA256.HashDataAsync(inputStream);

        return ConvertBytesToHexString(hashBytes);
    }

    private static string ConvertBytesToHexString(byte[] bytes)
    {
        var sb = new System.Text.StringBuilder();

        // Each byte gives two characters, so a 32-byte digest yields 64.
        foreach (var b in bytes)
        {
            // fill string with equivalent hex byte
            sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }

}
