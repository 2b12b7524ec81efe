/*
 * Computes CRC-32 checksums with SharpZipLib for byte arrays, UTF-8 strings or whole files; the
 * string and file forms convert to bytes and call the array form.
 */
using ICSharpCode.SharpZipLib.Checksum;
using System.IO;

/// <summary>
/// 校验文件是否正确的工具
/// </summary>
public class CrcUtil
{
    #region 统一传入一个字节数组 实现校验方法
    public static long Crc32(byte[] data)
    {
        Crc32 crc32 = new Crc32();
        crc32.Update(data);
        return crc32.Value;
    }
    public static long Crc32(string data)
    {
        return Crc32(System.Text.Encoding.UTF8.GetBytes(data));
    }

    #endregion

    #region 传文件路径
    public static long Crc32File(string filename)
    {
        // A missing file is logged and gives 0, a value a real checksum can also take.
        if (!File.Exists(filename))
        {
            _l.l("Crc32File lua file not exists:" + filename);
            return 0;
        }
        using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            return Crc32(data);
        }
    }
    #endregion
}
