/*
 * Packet envelope holding a tag byte, sequence number, action, client time and a list of
 * InstructData, read by Parse and written by Gen.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 协议数据包
/// 
/// </summary>
internal class ProtocolData
{
    public byte tag = 2;

    public int seq;

    public int act;

    public int clientTime;

    public String key = "";

    public List<InstructData> data = new List<InstructData>();

    public ProtocolData()
    {
    }

    /// <summary>
    /// Expects the buffer positioned at the tag byte. A wrong tag rejects the packet, while an
    /// entry that fails to parse is logged and skipped, and Parse still returns true.
    /// </summary>
    public bool Parse(IoBuffer io)
    {
        byte b = io.Get();
        if (tag != b)
        {
            _l.e("解析协议标识失败");
            return false;
        }

        io.GetInt32();
        seq = io.GetVarint();
        act = io.GetVarint();
        clientTime = io.GetVarint(); //客户端提交时间

        byte count = io.Get();
        for (int i = 0; i < count; i++)
        {
            InstructData instructData = new InstructData();
            if (!instructData.Parse(io))
            {
                _l.e("InstructData 解析协议失败,索引:{0}", i);
                continue;
            }

            data.Add(instructData);
        }

        return true;
    }

    public IoBuffer Gen()
    {
        IoBuffer io = new IoBuffer(50);
        // Length and index are written as zero first and overwritten once the body length is
        // known.
        io.PutInt32(0);
        io.Put(tag);
        io.PutInt32(0);
        io.PutVarint(seq);
        io.PutVarint(act);

        clientTime = WireFormat.GetClientTime();

        io.PutVarint(clientTime);

        int datLen = data.Count;
        // The entry count is one byte, so a count of 256 would be written as 0.
        io.Put((byte) datLen);
        foreach (InstructData instructData in data)
        {
            IoBuffer dio = instructData.Gen();
            io.PutBuffer(dio, 0);
        }

        int length = io.Length; //数据包长度
        int index = 12; //头标识

        //倒带
        io.Position(0); //设置当前缓冲区的position位置

        //数据流的长度
        io.PutInt32(length);

        /**
	     * 协议标志
	     */
        io.Put(tag);

        /**
	     * 数据区索引
	     */
        io.PutInt32(index);
        return io;
    }

    public void Add(InstructData instructData)
    {
        data.Add(instructData);
    }
}
