/*
 * Provides the base for reflection-driven messages whose field layout comes from a MessageInfo
 * that MessageMgr holds under MsgId. Gen writes a version byte and a field count. Then, for each
 * field that NeedGen selects, it writes a tag byte (field number plus wire type) followed by the
 * value. Parse reads that layout back, looks up each field number among the registered fields and
 * stores the values through MessageFieldInfo. Nested messages and lists of messages recurse
 * through the same two methods, so both sides must agree on the registry for each MsgId. Version,
 * type and field-number mismatches are logged, and reading continues.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;

public class Message
{
    public int MsgId { set; get; }

    public int Ver { set; get; }

    public Callback<Message> ResponseCallback { set; get; }

    public Message(int msgId,int ver)
    {
        this.MsgId = msgId;
        this.Ver = ver;
        this.ResponseCallback = null;
    }

    public virtual void init(int msgId, int ver)
    {
        this.MsgId = msgId;
        this.Ver = ver;
    }

    /// <summary>
    /// Returns false when MsgId is unregistered or any read throws. Otherwise it returns true, even
    /// after logged mismatches.
    /// </summary>
    public virtual bool Parse(IoBuffer io)
    {
        try
        {
            MessageInfo mi = MessageMgr.Instance.Get(MsgId);
            if (_v.isNotNull(mi))
            {
                // A version mismatch is only logged; fields are still read using the client's
                // registered layout.
                Byte mVer = io.Get();
                if (Ver != mVer)
                {
                    _l.e("消息体[{0}]版本发生变更 client[{1}] != server[{2}]", MsgId, Ver, mVer);
                }

                // The field count is a single byte, the same byte Gen writes, so a message carries
                // at most 255 fields.
                Byte size = io.Get();
                Dictionary<int, MessageFieldInfo> fields = mi.fields;
                for (int i = 0; i < size; i++)
                {
                    // The wire type from the tag, not the registered field type, decides how many
                    // bytes are consumed. An unknown or mistyped field is therefore still skipped
                    // by its full length, and the next tag stays aligned.
                    Byte tag = io.Get();
                    Byte wireType = WireFormat.GetTagWireType(tag);
                    String typeName = WireFormat.ConvFieldName(wireType);
                    Byte index = WireFormat.GetTagFieldNumber(tag);
                    MessageFieldInfo fieldInfo = null;
                    if (fields.ContainsKey(index))
                    {
                        fieldInfo = fields[index];
                    }
                    if (_v.isNotNull(fieldInfo))
                    {
                        if (wireType != fieldInfo.fieldTag)
                        {
                            _l.e("消息体[{0}]属性[{1}]类型不一致 client[{2}] != server[{3}]",
                                MsgId, fieldInfo.name,
                                WireFormat.ConvFieldName(fieldInfo.fieldTag),
                                typeName
                                );
                        }
                    }
                    else
                    {
                        _l.e("消息体[{0}]协议不一致，未找索引为[{1}:{2}]的属性",
                            MsgId, index, typeName
                            );
                    }
                    // Only the scalar branches set val. The group and list branches fill the field
                    // in place or skip their bytes, and leave val null so the assignment at the
                    // end is skipped.
                    object val = null;

                    if (wireType == WireFormat.WIRETYPE_VARINT)
                    {
                        val = io.GetVarint();
                    }
                    else if (wireType == WireFormat.WIRETYPE_LENGTH_DELIMITED)
                    {
                        val = io.GetString();
                    }
                    else if (wireType == WireFormat.WIRETYPE_ZIPZAP_INT)
                    {
                        val = io.GetVarintZipzap();
                    }
                    else if (wireType == WireFormat.WIRETYPE_START_GROUP)
                    {
                        // Nested layout: skipped 16-bit field, varint id, then the body. The field
                        // must already hold an instance whose MsgId matches; that instance is
                        // parsed in place. Otherwise the body is read as an UndefinedMessage, so
                        // the following fields stay in place. A null field throws here, so the
                        // whole message fails.
                        io.GetInt16();
                        int subMsgId = io.GetVarint();
                        if (_v.isNotNull(fieldInfo) && _v.isNotNull(MessageMgr.Instance.Get(subMsgId)))
                        {
                            Message msg = (Message)fieldInfo.GetValue(this);
                            if (msg.MsgId == subMsgId)
                            {
                                if (!msg.Parse(io))
                                {
                                    _l.e("解析消息体异常:{0}", subMsgId);
                                }
                            }
                            else
                            {
                                _l.e("消息体[{0}]协议不一致，属性[{1}],client[{2}] != server[{3}]",
                                    MsgId, typeName, msg.MsgId, subMsgId);
                                new UndefinedMessage(subMsgId).Parse(io);
                            }

                        }
                        else
                        {
                            UndefinedMessage undef_mgs = new UndefinedMessage(subMsgId);
                            undef_mgs.Parse(io);
                            _l.e("MsgId:[{2}-{3}],对象未注册消息体:{0},数据:{1}", subMsgId, undef_mgs.ToString()
                                ,MsgId,index);
                        }
                    }
                    else if (wireType == WireFormat.WIRETYPE_END_GROUP)
                    {
                        // Repeated nested messages are laid out as a skipped 16-bit field and a
                        // varint count. Only when the count is non-zero do a single varint element
                        // id and that many bodies follow. An empty list ends here, matching Gen,
                        // which writes no id for zero elements.
                        io.GetInt16();
                        int list_len = io.GetVarint();
                        if (list_len == 0)
                        {
                            continue;
                        }
                        int subMsgId = io.GetVarint();
                        MessageInfo subMgsInfo = MessageMgr.Instance.Get(subMsgId);
                        // A list under an unknown field number is read as UndefinedMessages.
                        if (_v.isNotNull(fieldInfo) && _v.isNotNull(subMgsInfo))
                        {
                            // The field must already hold a list object. Add is looked up by name
                            // on that object and called once for each element that parses.
                            object flist = fieldInfo.GetValue(this);
                            MethodInfo method = flist.GetType().GetMethod("Add");
                            for (int j = 0; j < list_len; j++)
                            {
                                Message tmpmsg = subMgsInfo.CreateMsg();
                                // An element that fails to parse is logged and not added; the next
                                // element is read from wherever the failed parse stopped.
                                if (!tmpmsg.Parse(io))
                                {
                                    _l.e("解析消息体异常:{0}", subMsgId);
                                }
                                else
                                {
                                    if (_v.isNotNull(method))
                                    {
                                        method.Invoke(flist, new object[] { tmpmsg });
                                    }
                                }
                            }
                        }
                        else
                        {
                            String unTip = "";
                            for (int j = 0; j < list_len; j++)
                            {
                                UndefinedMessage undef_mgs = new UndefinedMessage(subMsgId);
                                if (!undef_mgs.Parse(io))
                                {
                                    _l.e("解析消息体异常:{0}", subMsgId);
                                }
                                unTip += ("," + undef_mgs.ToString());
                            }
                            _l.e("MsgId:[{2}-{3}],列表未注册消息体:{0},数据:{1}", subMsgId, unTip
                                , MsgId, index);
                        }

                    }
                    else if (wireType == WireFormat.WIRETYPE_VARLONG)
                    {
                        val = io.GetVarlong();
                    }
                    else if (wireType == WireFormat.WIRETYPE_VARINT_LIST)
                    {
                        // Varint lists are a count followed by that many varints. The values are
                        // read even without a matching field, to keep the stream aligned, and are
                        // appended to the existing collection rather than replacing it.
                        int intlist_len = io.GetVarint();
                        if (intlist_len == 0)
                        {
                            continue;
                        }
                        if (_v.isNotNull(fieldInfo))
                        {
                            ICollection<int> intlist = (ICollection<int>)fieldInfo.GetValue(this);
                            for (int j = 0; j < intlist_len; j++)
                            {
                                int tmpint = io.GetVarint();
                                if (_v.isNotNull(intlist))
                                {
                                    intlist.Add(tmpint);
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < intlist_len; j++)
                            {
                                io.GetVarint();
                            }
                        }
                    }
                    else if (wireType == WireFormat.WIRETYPE_LENGTH_DELIMITED_LIST)//字符串类型
                    {
                        // Same layout as the varint list, with each entry read as a
                        // length-prefixed string.
                        int strlist_len = io.GetVarint();
                        if (strlist_len == 0)
                        {
                            continue;
                        }
                        if (_v.isNotNull(fieldInfo))
                        {
                            ICollection<String> strlist = (ICollection<String>)fieldInfo.GetValue(this);
                            for (int j = 0; j < strlist_len; j++)
                            {
                                string str = io.GetString();
                                if (_v.isNotNull(strlist))
                                {
                                    strlist.Add(str);
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < strlist_len; j++)
                            {
                                io.GetString();
                            }
                        }
                    }
                    // A scalar with no matching field is kept only when this object's exact type
                    // is DefMessage, under the key "fieldIndex-" plus the field number. Subclasses
                    // and other types drop it.
                    if (_v.isNotNull(val))
                    {
                        if (_v.isNotNull(fieldInfo))
                        {
                            fieldInfo.SetValue(this, val);
                        }
                        else
                        {
                            if (typeof(DefMessage) == this.GetType())
                            {
                                ((DefMessage)this).values.Add("fieldIndex-"+index, val);
                            }
                        }

                    }
                }
            }
            else
            {
                return false;
            }
        }
        catch (Exception e)
        {
			_l.e(e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Walks the registered fields twice. The first pass sums NeedGen results into the count that
    /// Parse reads as one byte; the second writes each field whose NeedGen is non-zero. Both passes
    /// must select the same fields, or the count will not match the tags written. An unregistered
    /// MsgId writes nothing at all, not even the version byte.
    /// </summary>
    public void Gen(IoBuffer io)
    {
        MessageInfo mi = MessageMgr.Instance.Get(MsgId);
        if (_v.isNotNull(mi))
        {
            io.Put((byte)Ver);
            Dictionary<int, MessageFieldInfo>.ValueCollection fieldInfos = mi.fields.Values;
            int fieldSize = 0;
            foreach (MessageFieldInfo item in fieldInfos)
            {
                object val = null;
                fieldSize += item.NeedGen(this, ref val);
            }

            io.Put((byte)fieldSize);
            foreach(MessageFieldInfo item in fieldInfos)
            {
                object obj = null;
                if (item.NeedGen(this, ref obj) == 0)
                    continue;
                int index = item.index;
                int fieldTag = item.fieldTag;
                String fieldTyp = WireFormat.ConvFieldName(fieldTag);
                Byte tag = WireFormat.MakeTag((Byte)index, (Byte)fieldTag);

                io.Put(tag);
                if (fieldTag == WireFormat.WIRETYPE_VARINT)
                {
                    // Plain varint fields take no negatives: a negative value is logged and sent
                    // as 0, and zigzag fields carry signed values.
                    int value = (int)obj;
                    if (value < 0)
                    {
                        _l.w("消息体[{0}]，属性[{1}:{2}]存在负数，请使用syint类型", MsgId, index, fieldTyp);
                        value = 0;
                    }
                    io.PutVarint(value);
                }
                else if (fieldTag == WireFormat.WIRETYPE_LENGTH_DELIMITED)
                {
                    io.PutString((String)obj);
                }
                else if (fieldTag == WireFormat.WIRETYPE_ZIPZAP_INT)
                {
                    io.PutVarintZipzap((int)obj);
                }
                else if (fieldTag == WireFormat.WIRETYPE_START_GROUP)
                {
                    // Writes the framing Parse expects for a nested message: a zero 16-bit field
                    // and the sub-message id taken from the field metadata, not from the value. A
                    // null value writes the id with no body.
                    io.PutInt16(0);
                    io.PutVarint(item.msgId);
                    Message msg = (Message)obj;
                    if (_v.isNotNull(msg))
                    {
                        msg.Gen(io);
                    }
                }
                else if (fieldTag == WireFormat.WIRETYPE_END_GROUP)
                {
                    // A null or empty list writes count 0 and no element id, so Parse stops after
                    // the count.
                    io.PutInt16(0);
                    ICollection list = (ICollection)obj;
                    int msg_len = 0;
                    if (_v.isNotEmpty(list))
                        msg_len = list.Count;
                    io.PutVarint(msg_len);
                    if (msg_len > 0)
                    {
                        io.PutVarint(item.msgId);
                        foreach (Message msg in list)
                        {
                            msg.Gen(io);
                        }
                    }
                }
                else if (fieldTag == WireFormat.WIRETYPE_VARLONG)
                {
                    // A negative long is logged and written as 0 by putVarlong.
                    io.putVarlong((long)obj);

                }
                else if (fieldTag == WireFormat.WIRETYPE_VARINT_LIST)
                {
                    // Negative entries are written as 0 in their place, so the number of varints
                    // written still equals llist.Count.
                    ICollection<int> llist = (ICollection<int>)obj;
                    io.PutVarint(llist.Count);

                    foreach(int tmpint in llist)
                    {
                        if (tmpint <0)
                        {
                            _l.w("消息体[{0}]，属性[{1}:{2}]存在负数，请使用syint类型", MsgId, index, fieldTyp);
                            io.PutVarint(0);
                            continue;
                        }
                        io.PutVarint(tmpint);
                    }
                }
                else if (fieldTag == WireFormat.WIRETYPE_LENGTH_DELIMITED_LIST)
                {
                    // Null entries are written as empty strings, because PutString replaces null
                    // with "".
                    ICollection<String> llist = (ICollection<String>)obj;
                    io.PutVarint(llist.Count);

                    foreach(String str in llist)
                    {
                        io.PutString(str);
                    }
                }
            }
           
        }
        else
        {
            _l.e("未注册消息体:{0}", MsgId);
        }
    }
}
