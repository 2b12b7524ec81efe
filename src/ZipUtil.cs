using System.IO;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Zipped script files (*.luac): a zip archive whose first entry is the script.
/// </summary>
public static class ZipUtil
{
    public static byte[] unzip(byte[] data)
    {
        using (ZipInputStream zip = new ZipInputStream(new MemoryStream(data)))
        using (MemoryStream output = new MemoryStream())
        {
            zip.GetNextEntry();
            zip.CopyTo(output);
            return output.ToArray();
        }
    }
}
