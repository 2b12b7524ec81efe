/*
 * Encrypts and decrypts strings with TripleDES in ECB mode, producing and accepting Base64 text;
 * the key string is hashed with MD5 to get the cipher key, and overloads without a key use
 * defaultKey.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public class DEncrypt
{
    public static readonly string defaultKey = "REPLACE_WITH_DEFAULT_KEY";

    public static string Encrypt(string original)
    {
        return Encrypt(original, defaultKey);
    }

    public static string Encrypt(string original, string key)
    {
        // Text and key use Encoding.Default here and in Decrypt, so both sides must run with the
        // same system encoding to round-trip non-ASCII text.
        byte[] buffer = Encoding.Default.GetBytes(original);
        byte[] keyBuffer = Encoding.Default.GetBytes(key);
        return Convert.ToBase64String(Encrypt(buffer, keyBuffer));
    }

    public static string Decrypt(string original)
    {
        return Decrypt(original, defaultKey, Encoding.Default);
    }

    public static string Decrypt(string original, string key)
    {
        return Decrypt(original, key, Encoding.Default);
    }

    private static string Decrypt(string encrypted, string key, Encoding encoding)
    {
        byte[] toEncryptArray = null;
        try
        {
            toEncryptArray = Convert.FromBase64String(encrypted);
            byte[] keyArray = Encoding.Default.GetBytes(key);
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            // MD5 always yields 16 bytes, a valid two-key TripleDES length, so a key string of any
            // length works.
            des.Key = MakeMD5(keyArray);
            des.Mode = CipherMode.ECB;

            ICryptoTransform cTransform = des.CreateDecryptor();
            toEncryptArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        }
        catch (Exception e)
        {
            // Bad Base64, a wrong key or broken padding all end here as an empty string, which the
            // caller cannot tell apart from an encrypted empty string.
            return string.Empty;
        }
        return encoding.GetString(toEncryptArray);
    }

    private static byte[] MakeMD5(byte[] original)
    {
        MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
        return hashmd5.ComputeHash(original);
    }

    private static byte[] Encrypt(byte[] original, byte[] key)
    {
        TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
        des.Key = MakeMD5(key);
        des.Mode = CipherMode.ECB;

        return des.CreateEncryptor().TransformFinalBlock(original, 0, original.Length);
    }
}
