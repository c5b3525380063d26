/*
 * Hashes strings with SHA-256 over their UTF-8 bytes and renders the digest as lowercase hex, 64
 * characters for 32 bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace Jalsavo.SeltaVex.Helpers;

public static class CryptoHelper
{
    public static string ToSha256(this string inputString)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(inputString));
        return ConvertBytesToHexString(hash);
    }

    private static string ConvertBytesToHexString(byte[] bytes)
    {
        var sb = new StringBuilder();
        foreach (var b in bytes)
        {
            sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }
    
    /// <summary>
    /// Parameters "a" and "b" hash the text ril-a-b-lir; no parameters hash ril--lir.
    /// </summary>
    public static string GenerateDownloadCode(params string[] parameters)
    {
        return $"ril-{string.Join("-", parameters)}-lir".ToSha256();
    }
}
