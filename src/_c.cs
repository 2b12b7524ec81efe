/*
 * Static helpers for time, lenient number parsing, UTF-8 conversion and byte-size labels; bad or
 * null input gives 0, an empty array or an empty string instead of throwing.
 */
using UnityEngine;
using System;
using System.Text;

public class _c
{
    public static long GetCurrentTime()
    {
        // Milliseconds of local time counted from DateTime's zero point, useful for differences
        // but not a Unix timestamp.
        return System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
    }


    public static long ToLong(object str)
    {
        if (str == null)
            return 0;
        return ToLong(str.ToString());
    }

    public static long ToLong(string str)
    {
        try
        {
            long result = 0;
            // TryParse leaves 0 on failure, so "12abc" or an out-of-range value returns 0.
            long.TryParse(str, out result);
            return result;
        }
        catch (Exception e)
        {
            return 0;
        }
    }


    public static int ToInt(object str)
    {
        if (str == null)
            return 0;
        // Only a boxed int is returned directly; a double 3.7 becomes "3.7", which fails to parse
        // and gives 0.
        if (str is int)
            return (int)str;
        return ToInt(str.ToString());
    }

    public static int ToInt(string str)
    {
        try
        {
            int result = 0;
            Int32.TryParse(str, out result);
            return result;
        }
        catch (Exception e)
        {
            return 0;
        }
    }

    public static byte[] ToByte(string content)
    {
        return content != null && content.Length > 0 ?
            Encoding.UTF8.GetBytes(content) : new byte[0];
    }

    public static string ToStr(byte[] bytes)
    {
        return bytes != null && bytes.Length > 0 ?
            Encoding.UTF8.GetString(bytes) : "";
    }

    public static string ToStr(object obj)
    {
        if (obj is string)
            return (string)obj;
        if (obj == null)
            return "";
        else
            return obj.ToString();
    }

    public static string ToNetSize(float size)
    {
        return ToNetSize((int)size);
    }
    public static string ToNetSize(int size)
    {
        // Bounds are exclusive: exactly 1024 shows as "1024B", not "1.00K".
        if(size>1048576)
        {
            // Divides by 1024 as integers first, dropping leftover bytes: 2000000 becomes 1953 /
            // 1024.0, shown as 1.91M.
            return string.Format("{0:N2}M", size / 1024 / 1024.0);
        }
        else if (size > 1024)
        {
            return string.Format("{0:N2}K", size / 1024.0);
        }
        else
        {
            return string.Format("{0}B", size);
        }
            
    }

}
