using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 암호화 (AES-256-CBC, 키는 SHA256(key), IV는 MD5(key), 결과는 Base64)
/// </summary>
public class Security
{
    /// <summary>
    /// 암호화
    /// </summary>
    public static string AES_encrypt(string text, string key)
    {
        using (Aes aes = CreateAes(key))
        using (ICryptoTransform encryptor = aes.CreateEncryptor())
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
        }
    }

    /// <summary>
    /// 복호화
    /// </summary>
    public static string AES_decrypt(string text, string key)
    {
        using (Aes aes = CreateAes(key))
        using (ICryptoTransform decryptor = aes.CreateDecryptor())
        {
            byte[] data = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
        }
    }

    static Aes CreateAes(string key)
    {
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);
        Aes aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.Key = SHA256.HashData(keyBytes);
        aes.IV = MD5.HashData(keyBytes);
        return aes;
    }
}
