/*
 * Computes MD5 digests of a UTF-8 string, a byte array, a slice of one, or a file's contents, and
 * returns each as a 32-character lowercase hex string. The one-offset byte overload forwards to
 * the offset-and-count form. The file form returns an empty string when the file cannot be opened
 * or read.
 */
using System.Security.Cryptography;
using System.Text;
using System;
using XLua;
using System.IO;

[LuaCallCSharp]
public class Md5Util
{
	//计算字符串的MD5
	public static string GetFromString(string str)
	{   
        //定义md5
        MD5 md5 =new MD5CryptoServiceProvider();   
               
        //取得字节码
        byte[] hash= md5.ComputeHash(Encoding.UTF8.GetBytes(str));           
               
        //转为string格式的
        StringBuilder ret=new StringBuilder();
        for(int i=0;i<hash.Length;i++)
        {
            // "x2" writes each of the 16 hash bytes as two lowercase hex digits; byte 10 becomes
            // "0a".
            ret.Append(hash[i].ToString("x2"));              
        }
        return ret.ToString();
	}

	public static string GetFromBytes(byte[] bytes)
	{
        //定义md5
        MD5 md5 =new MD5CryptoServiceProvider();
               
        //计算哈希值
        byte[] hash= md5.ComputeHash(bytes);
        

        StringBuilder ret= new StringBuilder();

        for(int i=0;i<hash.Length;i++)
        {
            ret.Append(hash[i].ToString("x2"));               
        }

        return ret.ToString();
	}

	public static string GetFromBytes(byte[] bytes, int offset)
	{
		// Hashes from offset to the end of the array.
		return GetFromBytes(bytes, offset, bytes.Length - offset);
	}

	public static string GetFromBytes(byte[] bytes, int offset, int count)
	{
		MD5 md5 =new MD5CryptoServiceProvider();
		byte[] hash= md5.ComputeHash(bytes, offset, count);

		StringBuilder ret= new StringBuilder();
		for(int i=0;i<hash.Length;i++)
		{
			ret.Append(hash[i].ToString("x2"));               
		}

		return ret.ToString();
	}

    public static string GetMD5HashFromFile(string fileName)
    {
        // The file is opened read-only with shared read access, and any failure, such as a missing
        // file, returns "" instead of throwing.
        try
        {
            FileStream file =new FileStream(fileName,FileMode.Open,FileAccess.Read,FileShare.Read);
            MD5 mD5 =new MD5CryptoServiceProvider();
            byte[] hash= mD5.ComputeHash(file);
            file.Close();
            StringBuilder ret =new StringBuilder();
            
            for(int i=0;i<hash.Length;i++)
            {
                ret.Append(hash[i].ToString("x2"));               
            }
            return ret.ToString();
        }
        catch (Exception)
        {
            return "";
        }
    }
}
