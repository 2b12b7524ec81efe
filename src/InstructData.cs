/*
 * Models one instruction frame: a module byte, an action code, a server-name byte and a session
 * string, optionally followed by a registered message body. Parse reads the fields from an
 * IoBuffer in the same order that Gen writes them, so the two methods must change together. Gen
 * writes a zero length first and overwrites it once the whole frame is written.
 */
using UnityEngine;
public class InstructData
{
    //模块
    public byte model;
    //指令
    public short action;
    //消息体
    public Message message;
    //指令区
    public byte serverName;

    //标识
    public string sessionid = "";

	public SendAdapteType SendAdapte = SendAdapteType.LAZY;

    public InstructData()
    {
    }
    public InstructData(byte model, short action)
    {
        this.model = model;
        this.action = action;
    }

    /// <summary>
    /// Reads and discards the 16-bit frame length, ignores the version byte, and discards the
    /// 16-bit field before the body id. Returns false only when a registered body fails to parse.
    /// An unregistered id is consumed as an UndefinedMessage so its bytes are skipped, and the
    /// result is still true.
    /// </summary>
    public bool Parse(IoBuffer io)
    {
        io.GetInt16();
        model = io.Get();
        action = io.GetInt16();
        serverName = io.Get();
        int ver = io.Get();
        sessionid = io.GetString();

        io.GetInt16();
        int msgId = io.GetVarint();
        {
            // Id 0 means a frame without a body; this matches the zero byte that Gen writes for a
            // null message.
            if (msgId == 0)
            {
                return true;
            }
            MessageInfo mi = MessageMgr.Instance.Get(msgId);
            if (_v.isNotNull(mi))
            {
                message = mi.CreateMsg();
                if (_v.isNull(message) || !message.Parse(io))
                {
                    _l.e("解析消息体异常:{0}", msgId);
                    return false;
                }
            }
            else
            {
                UndefinedMessage undef_mgs = new UndefinedMessage(msgId);
                undef_mgs.Parse(io);
                _l.e("未注册消息体:{0},数据:{1}", msgId, undef_mgs.ToString());
            }

        }

        return true;
    }

    public IoBuffer Gen()
    {
        IoBuffer io = new IoBuffer(0);
        io.PutInt16(0);
        io.Put(model);
        io.PutInt16(action);
        io.Put(serverName);
        io.Put((byte)0);
        io.PutString(sessionid);

        // Writes a zero 16-bit field and a single zero byte, which Parse reads back as varint
        // message id 0.
        if (_v.isNull(message))
        {
            io.PutInt16(0);
            io.Put(0);//消息长度
        }
        else
        {
            io.Mark();
            io.PutInt16(0);
            io.PutVarint(message.MsgId);
            message.Gen(io);

        }
        // The length counts every byte, including the 2-byte length field itself; a frame of 20
        // bytes gets 20 written back at position 0.
        int contentSze = io.Length;
        io.Position(0);
        io.PutInt16((short)contentSze);

        return io;
    }

    public Message getMessage()
    {
        return this.message;
    }

	public string toModelName()
	{
		return model + "-" + action;
	}
}
