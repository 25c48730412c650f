using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The save file's format: the text encrypted with AES under the key, preceded by its IV and
/// followed by an HMAC-SHA256 of both, so a changed file is refused.
/// </summary>
public static class EncryptionHelper
{
    private const int IvLength = 16;
    private const int HashLength = 32;

    public static byte[] EncryptWithHash(string text, string key)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = DeriveKey(key, "encrypt");
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            byte[] body = aes.IV.Concat(cipher).ToArray();
            return body.Concat(HMACSHA256.HashData(DeriveKey(key, "hash"), body)).ToArray();
        }
    }

    /// <summary>
    /// The text, or an empty string when the data is not what EncryptWithHash wrote under this key.
    /// </summary>
    public static string DecryptNVerify(byte[] data, string key)
    {
        if (data.Length < IvLength + HashLength)
        {
            return string.Empty;
        }
        byte[] body = data.Take(data.Length - HashLength).ToArray();
        byte[] hash = data.Skip(body.Length).ToArray();
        if (!CryptographicOperations.FixedTimeEquals(hash, HMACSHA256.HashData(DeriveKey(key, "hash"), body)))
        {
            return string.Empty;
        }
        using (var aes = Aes.Create())
        {
            aes.Key = DeriveKey(key, "encrypt");
            return Encoding.UTF8.GetString(aes.DecryptCbc(body.Skip(IvLength).ToArray(), body.Take(IvLength).ToArray()));
        }
    }

    private static byte[] DeriveKey(string key, string purpose)
    {
        return SHA256.HashData(Encoding.UTF8.GetBytes(purpose + ":" + key));
    }
}
