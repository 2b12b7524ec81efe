/*
 * Decodes a message with no known field layout straight from the wire into a dictionary keyed by
 * "fieldIndex-" plus the field number, recursing into nested messages and lists. ToString renders
 * that dictionary as JSON with LitJson. The message id is kept only as the "msgId" entry, since
 * the base is constructed with id 0.
 */
using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// 未定义消息
/// </summary>
public class UndefinedMessage : Message
{
    public Dictionary<String, object> values = new Dictionary<String, object>();

    public UndefinedMessage(int msgId) : base(0, 1)
    {
        values.Add("msgId", msgId);
    }

    public override string ToString()
    {
        return JsonMapper.ToJson(values);
    }

    /// <summary>
    /// An exception, including a duplicate field number hitting Dictionary.Add, is logged and
    /// returns false, leaving the fields read so far in values.
    /// </summary>
    public override bool Parse(IoBuffer io)
    {
        try
        {
            //消息版本
            io.Get();

            //消息字段数量,一个字节
            byte fieldCnt = io.Get();
            // Fields are read strictly in the order written, and each kind consumes a different
            // number of bytes, so one misread shifts every later field.
            for (int i = 0; i < fieldCnt; i++)
            {
                //消息字段配置
                byte fieldCfg = io.Get();

                //实际的消息字段标签2-0
                byte fieldWireType = WireFormat.GetTagWireType(fieldCfg);
                //消息字段名称
                String fieldName = WireFormat.ConvFieldName(fieldWireType);
                //消息字段标签5 - 3
                byte fieldNumber = WireFormat.GetTagFieldNumber(fieldCfg);

                //根据字段类型获取对应的消息体
                object val;

                if (fieldWireType == WireFormat.WIRETYPE_VARINT)
                {
                    //注意客户端JAVA写入时顺序原因
                    val = io.GetVarint();
                    // Keys use the field number, so field 3 becomes "fieldIndex-3".
                    values.Add("fieldIndex-" + fieldNumber,val);
                }
                else if (fieldWireType == WireFormat.WIRETYPE_LENGTH_DELIMITED)
                {
                    val = io.GetString();
                    values.Add("fieldIndex-" + fieldNumber,val);
                }
                else if (fieldWireType == WireFormat.WIRETYPE_ZIPZAP_INT)
                {
                    //注意客户端JAVA写入时顺序原因
                    val = io.GetVarintZipzap();
                    values.Add("fieldIndex-" + fieldNumber,val);
                }
                else if (fieldWireType == WireFormat.WIRETYPE_START_GROUP)
                {
                    // A nested message is preceded by two skipped bytes and then its message id. A
                    // failed nested parse is logged, but the partial message is still stored.
                    io.GetInt16();
                    int mid = io.GetVarint();
                    UndefinedMessage uPBMessage = new UndefinedMessage(mid);
                    if (!uPBMessage.Parse(io))
                    {
                        _l.e("解析消息体异常:{0}", mid);
                    }

                    values.Add("fieldIndex-" + fieldNumber,uPBMessage);
                }
                else if (fieldWireType == WireFormat.WIRETYPE_END_GROUP)
                {
                    // A message list carries one shared message id for all its items, read only
                    // when the count is non-zero; a zero count leaves the key absent.
                    io.GetInt16();
                    int size = io.GetVarint();
                    //size == 0 为null
                    if (size != 0)
                    {
                        int mid = io.GetVarint();
                        List<UndefinedMessage> uPBMessages = new List<UndefinedMessage>();
                        for (int j = 0; j < size; j++)
                        {
                            UndefinedMessage uPBMessage = new UndefinedMessage(mid);
                            if (!uPBMessage.Parse(io))
                            {
                                _l.e("解析消息体异常:{0}", mid);
                            }

                            uPBMessages.Add(uPBMessage);
                        }

                        values.Add("fieldIndex-" + fieldNumber,uPBMessages);
                    }
                }
                else if (fieldWireType == WireFormat.WIRETYPE_VARLONG)
                {
                    //注意客户端JAVA写入时顺序原因
                    val = io.GetVarlong();
                    // Long values are boxed as long, unlike the int kinds above.
                    values.Add("fieldIndex-" + fieldNumber,val);
                }
                else if (fieldWireType == WireFormat.WIRETYPE_VARINT_LIST)
                {
                    //注意客户端JAVA写入时顺序原因
                    int size = io.GetVarint();
                    //size == 0 为null
                    if (size != 0)
                    {
                        List<int> varInt = new List<int>();
                        for (int j = 0; j < size; j++)
                        {
                            val = io.GetVarint();
                            if (_v.isNotNull(varInt))
                                varInt.Add((int) val);
                        }

                        values.Add("fieldIndex-" + fieldNumber,varInt);
                    }
                }
                else if (fieldWireType == WireFormat.WIRETYPE_LENGTH_DELIMITED_LIST)
                {
                    //注意客户端JAVA写入时顺序原因
                    int size = io.GetVarint();
                    //size == 0 为null
                    if (size != 0)
                    {
                        List<String> varString = new List<String>();
                        for (int j = 0; j < size; j++)
                        {
                            val = io.GetString();
                            if (_v.isNotNull(varString))
                                varString.Add((String) val);
                        }

                        values.Add("fieldIndex-" + fieldNumber,varString);
                    }
                }
            }
        }
        catch (Exception e)
        {
            _l.e(e);
            return false;
        }

        // True means no exception occurred, even if a nested message reported failure.
        return true;
    }
}
