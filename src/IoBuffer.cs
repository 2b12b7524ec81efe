/*
 * Implements a growable byte buffer with one cursor that reads and writes share, used to build and
 * parse wire frames. Writes store at pos and extend dataLen, growing the array through Allocate
 * when capacity runs short. Reads advance the same pos, so callers reposition with Position,
 * ResetMark or PutData before switching between writing and reading. Integers are written
 * big-endian at fixed width, or as base-128 varints, zigzag varints and varlongs. Strings are
 * written as a varint byte length followed by UTF-8 bytes.
 */
using UnityEngine;
using System;
using System.Text;

public class IoBuffer
{
    private byte[] data = null;
    private int pos = 0;
    /// <summary>
    /// Count of valid bytes, i.e. the highest position written; reads stop at this count, not at
    /// the array length.
    /// </summary>
    private int dataLen = 0;
    /// <summary>
    /// Current capacity in bytes; it grows only through Allocate.
    /// </summary>
    private int limitLen = 0;

    private int markIndex = 0;

    public IoBuffer(int allocate = 0)
    {
        pos = 0;
        dataLen = 0;
        if (allocate>= 0)
        {
            this.Allocate(allocate);
        }
    }

    /// <summary>
    /// Adds len bytes of capacity (30 by default) and copies the old contents into the new array,
    /// so new IoBuffer(0) starts empty and grows on its first write.
    /// </summary>
    private void Allocate(int len = 30)
    {
        limitLen += len;
        byte[] newData = new byte[limitLen];
        if (_v.isNotNull(data))
        {
            for (int i = 0; i < data.Length; i++)
            {
                newData[i] = data[i];
            }
        }
        data = newData;
    }

    public void Mark()
    {
        markIndex = pos;
    }
    public void ResetMark()
    {
        pos = markIndex;
    }

    public int GetMark2EndLength()
    {
        return pos - markIndex;
    }

    //pos 默认 0
    public void PutData(byte[] data, int initPos=0)
    {
        this.data = data;
        this.pos = initPos;
        this.dataLen = data.Length;
    }
    public void Position(int pos)
    {
        this.pos = pos;
    }

    public Boolean HasRemaining()
    {
        if (pos >= dataLen)
            return false;
        return true;
    }

    public void Put(byte val)
    {
        // Grows when pos+1 reaches capacity, so at least one spare byte always remains after a
        // write.
        if (pos + 1 >= limitLen)
        {
            this.Allocate();
        }
        if (val < 0 || val > 255)
        {
            _l.e("io buffer put byte error:{0}", val);
			val = 0;
        }
        data[pos++] = val;
        if (pos > dataLen)
        {
            dataLen++;
        }
    }
    public void PutInt32(Int32 val)
    {
        if (pos + 4 >= limitLen)
        {
            this.Allocate();
        }
        // Stores the most significant byte first: 0x01020304 is written as 01 02 03 04.
        data[pos++] = (byte)((val & 0xff000000) >> 24);
        data[pos++] = (byte)((val & 0x00ff0000) >> 16);
        data[pos++] = (byte)((val & 0x0000ff00) >> 8);
        data[pos++] = (byte)((val & 0x000000ff));
        if (pos > dataLen)
        {
            dataLen = pos;
        }
    }

    public void PutInt16(Int16 val)
    {
        if (pos + 2 >= limitLen)
        {
            this.Allocate();
        }
        data[pos++] = (byte)((val & 0xff00) >> 8);
        data[pos++] = (byte)((val & 0x00ff));
        if (pos > dataLen)
        {
            dataLen = pos;
        }
    }
    /// <summary>
    /// Emits 7 bits per byte, lowest group first, and sets the top bit on every byte except the
    /// last; 300 becomes 0xAC 0x02. The unsigned shift makes a negative value finish after five
    /// bytes.
    /// </summary>
    public void PutVarint(Int32 value)
    {
        while (true)
        {
            if ((value & ~0x7f) == 0)
            {
                this.Put((byte)value);
                return;
            }
            else
            {
                this.Put((byte)((value & 0x7f) | 0x80));
                value = (Int32)((UInt32)value >> 7);
            }
        }
    }

    /// <summary>
    /// Zigzag maps signed values to unsigned ones so that small magnitudes stay short: 0→0, -1→1,
    /// 1→2, -2→3.
    /// </summary>
    public void PutVarintZipzap(Int32 val)
    {
        val = val | 0;
        Int32 value = (val << 1) ^ (val >> 31);
        this.PutVarint(value);
    }

    /// <summary>
    /// A negative value would never shift down to zero under the arithmetic shift below, so it is
    /// logged and written as 0.
    /// </summary>
    public void putVarlong(Int64 val)
    {
        if (val < 0)
        {
            _l.e("输入数值为负数");
            val = 0;
        }
        Int64 value = val;
        while (true)
        {
            if ((value & ~0x7f) == 0)
            {
                this.Put((byte)value);
                return;
            }
            else
            {
                this.Put((byte)((value & 0x7f) | 0x80));
                value >>= 7;
            }
        }
    }
    public void PutString(String val)
    {
        //初始化 string
        if (_v.isNull(val))
        {
            val = "";
        }
        byte[] content = System.Text.Encoding.UTF8.GetBytes(val);
        int length = content.Length;
        //压入长度
        this.PutVarint(length);
        ////压入类容
        this.PutBytes(content, length);
    }

    /// <summary>
    /// Copies val[offset] through val[offset+len-1] to pos, growing capacity by len when those
    /// bytes would reach the current limit.
    /// </summary>
    public void PutBytes(byte[] val, Int32 len, Int32 offset = 0)
    {
        if (pos + len >= limitLen)
        {
            this.Allocate(len);
        }
        for (int i = 0; i < len; i++)
        {
            data[pos++] = val[i + offset];
        }
        if (pos > dataLen)
        {
            dataLen = pos;
        }
    }
    /// <summary>
    /// Copies the other buffer's Length bytes, starting at offset within its array.
    /// </summary>
    public void PutBuffer(IoBuffer io, Int32 offset = 0)
    {
        Int32 len = io.Length;
        byte[] src = io.data;
        this.PutBytes(src, len, offset);
    }

    /// <summary>
    /// Gives valid bytes, not capacity; DataBuffer can be longer, so senders pass Length alongside
    /// it.
    /// </summary>
    public int Length
    {
        get{
            return this.dataLen;
        }
    }
    public byte[] DataBuffer
    {
        get
        {
            return this.data;
        }
    }

    /// <summary>
    /// Reads do no bound check; reading past the array throws, which Message.Parse catches and
    /// turns into a false result.
    /// </summary>
    public byte Get()
    {
        return data[pos++];
    }

    public Int32 GetInt32()
    {
        Int32 tmp = WireFormat.GetInt32(this.data, this.pos);
        this.pos += 4;
        return tmp;
    }

    public Int16 GetInt16()
    {
        Int16 result = WireFormat.GetInt16(this.data, this.pos);
        this.pos += 2;
        return result;
    }

    /// <summary>
    /// Stops at the first byte without the top bit, so 0xAC 0x02 yields 300. Groups after the fifth
    /// are consumed but ignored.
    /// </summary>
    public Int32 GetVarint()
    {
        int shift = 0;
        Int32 result = 0;
        byte val;
        do
        {
            val = data[pos++];
            if (shift < 5 * 7)
                result |= (val & 0x7F) << shift * 7;
            shift += 1;
        } while ((val & 0x80) != 0);
        result = result | 0;
        return result;
    }

    /// <summary>
    /// Reverses zigzag: 3 gives (3&gt;&gt;1) ^ -(3&amp;1) = 1 ^ -1 = -2.
    /// </summary>
    public Int32 GetVarintZipzap()
    {
        Int32 value = GetVarint();
        Int32 result = (Int32)((UInt32)value >> 1) ^ -(value & 1);
        return result | 0;
    }

    /// <summary>
    /// Reads at most ten 7-bit groups and returns 0 if every one of them carries the continuation
    /// bit.
    /// </summary>
    public Int64 GetVarlong()
    {
        int shift = 0;

        Int64 result = 0;
        while (shift < 64)
        {
            byte b = data[pos++];
            result |= (Int64)(b & 0x7F) << shift;
            if ((b & 0x80) == 0)
            {
                return result;
            }
            shift += 7;
        }
        return 0;
    }

    public String GetString()
    {
        int len = GetVarint();
        // A zero or negative length returns an empty string without reading any bytes.
        if (len > 0)
        {
            byte[] content = GetBytes(len);
            return System.Text.Encoding.UTF8.GetString(content);
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Returns fewer than len bytes when fewer remain, so a truncated string decodes from the bytes
    /// present instead of throwing.
    /// </summary>
    public byte[] GetBytes(int len)
    {
        int available = dataLen - pos;
        if (available < 0)
            available = 0;
        byte[] result = new byte[len > available ? available : len];
        for (int i = 0; i < result.Length; i++)
        {
            if (pos >= dataLen)
                break;
            result[i] = this.data[pos++];
        }
        return result;
    }

    public void Print()
    {
        _l.printBytes(data, dataLen);
    }
}
