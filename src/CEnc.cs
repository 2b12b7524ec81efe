/*
 * Reverses a keyed byte transform in place on at most the first 256 bytes of a buffer: DecHead
 * fixes the 16-byte static key, then XORs with it, maps each byte through the inverse table, and
 * XORs again with the same key. The key lives in one static field shared by all calls.
 */
using System;

public class CEnc {
    // 256-byte substitution table (placeholder)
    private static readonly byte[] permutebox = new byte[256];
    // inverse of permutebox (placeholder)
    private static readonly byte[] inversepermutationbox = new byte[256];
    private const int lenSec = 16;
    private static byte[] Key = null;
    private const int lenHead = 256;
    public static void SetKey()
    {
        Key = GetPrivateKey();
    }
    /// <summary>
    /// Only the first key takes effect, and later calls return at once. A key of 16 or more bytes
    /// gives its first 16. A shorter one overwrites the start of the default, so 5 given bytes are
    /// followed by default bytes 5..15.
    /// </summary>
    public static void SetKey(byte[] key)
    {
        if (Key != null) {
            return;
        }
        if(key == null)
        {
            Key = GetPrivateKey();
        }
        else
        {
            Key = new byte[lenSec];
            if(key.Length >= lenSec)
            {
                Array.Copy(key, 0, Key, 0, lenSec);
            }
            else
            {
                Array.Copy(permutebox, 170, Key, 0, lenSec);
                Array.Copy(key, 0, Key, 0, key.Length);
            }
        }
    }
    /// <summary>
    /// The default key is the 16 table bytes from index 170 onward.
    /// </summary>
    private static byte[] GetPrivateKey()
    {
        byte[] key = new byte[lenSec];
        Array.Copy(permutebox, 170, key, 0, lenSec);
        return key;
    }
    public static void Enc(ref byte[] data)
    {
    }
    public static void Dec(ref byte[] data)
    {
    }

    public static void DecHead(ref byte[] data, byte[] key)
    {
        SetKey(key);
        DH(ref data);
    }

    private static void E(ref byte[] data)
    {
    }

    private static void D(ref byte[] data)
    {
    }

    private static void DH(ref byte[] data)
    {
        // A 1000-byte buffer changes only in bytes 0..255, and a 40-byte buffer changes in all 40.
        int len = data.Length > lenHead ? lenHead : data.Length;
        Round(ref data, len);
        InvSubByte(ref data, len);
        // 轮密钥加
        Round(ref data, len);
    }
    private static void SubByte(ref byte[] data, int len)
    {
        for (int i = 0; i < len; i++)
        {
            data[i] = permutebox[data[i]];
        }
    }

    private static void InvSubByte(ref byte[] data, int len)
    {
        for (int i = 0; i < len; i++)
        {
            data[i] = inversepermutationbox[data[i]];
        }
    }

    /// <summary>
    /// The key repeats every 16 bytes, and Key must be set before this runs.
    /// </summary>
    private static void Round(ref byte[] data, int len)
    {
        for (int i = 0; i < len; i++)
        {
            data[i] = (byte)(data[i] ^ Key[i % lenSec]);
        }
    }
}
