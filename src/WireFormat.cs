/*
 * Defines the wire-type codes and tag packing used by the message classes, plus big-endian integer
 * readers and a client clock. A tag is one byte: the low three bits hold the wire type and the
 * upper five hold the field number. MakeTag and the two getters invert each other.
 */
using System;

// 编解码过程中通知具体类型的方法
internal class WireFormat   {
    // wire type
    public const byte INT = 1;
    public const byte STRING = 2;
    public const byte SYINT = 3;
    public const byte OBJECT = 4;
    public const byte LIST = 5;
    public const byte LONG = 6;

    public const byte INT_ARRAY = 7;
    public const byte STRING_ARRAY = 0;

    // the same wire types under the names the message classes use
    public const byte WIRETYPE_VARINT = INT;
    public const byte WIRETYPE_LENGTH_DELIMITED = STRING;
    public const byte WIRETYPE_ZIPZAP_INT = SYINT;
    public const byte WIRETYPE_START_GROUP = OBJECT;
    public const byte WIRETYPE_END_GROUP = LIST;
    public const byte WIRETYPE_VARLONG = LONG;
    public const byte WIRETYPE_VARINT_LIST = INT_ARRAY;
    public const byte WIRETYPE_LENGTH_DELIMITED_LIST = STRING_ARRAY;

    // field
    private const byte TAG_TYPE_BITS = 3;
    private const byte TAG_TYPE_MASK = (1 << TAG_TYPE_BITS) -1;


    // 一个tag包含一个number和一个wiretype（用于描述值）
    public static byte GetTagWireType(byte tag) {
        return (byte)(tag & TAG_TYPE_MASK);
    }
    // 通过tag右移3位获取编号number
    public static byte GetTagFieldNumber(byte tag)
    {
        return RightMove(tag, TAG_TYPE_BITS);
    }


    // pack wiretype and number pair
    public static byte MakeTag(byte fieldNumber, byte wireType)
    {
        // Field numbers must be 0 to 31 because the shifted value is cast to byte; for example,
        // field 2 with wire type 2 gives 16|2 = 18.
        return (byte)((fieldNumber << TAG_TYPE_BITS) | wireType);
    }


    public static string ConvFieldName(int type)
    {
        if (type == INT) {
            return "int";
        } else if (type == SYINT) {
            return "syint";
        } else if (type == STRING) {
            return "string";
        } else if (type == LIST) {
            return "list";
        } else if (type == OBJECT) {
            return "object";
        } else if (type == LONG) {
            return "long";
        } else if (type == INT_ARRAY)
        {
            return "int[]";
        } else if (type == STRING_ARRAY)
        {
            return "string[]";
        } else {
            return type + "";
        }
    }



    /// <summary>
    /// Shifts one bit, keeps the low eight bits, then shifts the rest, which for a tag byte equals
    /// value &gt;&gt; pos; for 18 and 3 this gives 9, 9, then 2.
    /// </summary>
    private static byte RightMove(int value, byte pos)
    {
        if (pos != 0)
        {
            int mask = 0xff;
            value >>= 1;
            value &= mask;
            value >>= (pos - 1);
        }
        return (byte)value;
    }
    // 大端编码获取4字节的值
    public static int GetInt32(byte[] data, int offset)
    {
        // Reads four bytes from offset, most significant first, so 00 00 01 02 gives 258; offset+3
        // must lie inside data.
        return (Int32)((data[offset++] << 24) & 0xff000000)
            | ((data[offset++] << 16) & 0x00ff0000)
            | ((data[offset++] << 8) & 0x0000ff00)
            | ((data[offset++]) & 0x000000ff);
    }

    public static Int16 GetInt16(byte[] data, int offset)
    {
        return (Int16)(0
            | ((Int16)((data[offset++] << 8) & 0xff00))
            | ((Int16)(data[offset++] & 0x00ff)));//b1左移8两次，拼出32位的int再强转成int16 ，里面精度不丢失
    }

    private static long today = 0L;
    public static int GetClientTime()
    {
        System.DateTime get_day = System.DateTime.Now;
        if (today == 0)
        {
            today = new DateTime(get_day.Year, get_day.Month, get_day.Day, 0, 0, 0, 0).Ticks;
        }
        // Ticks are 100 ns, so dividing by 1000 counts 0.1 ms units since the midnight cached on
        // the first call; one second later gives 10000, and the count keeps rising past later
        // midnights.
        return (int)((get_day.Ticks - today) / 1000);
    }
}
