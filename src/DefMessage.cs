/*
 * Represents a protocol message whose fields live in a name-keyed dictionary instead of typed
 * members, with the field layout looked up at runtime from MessageMgr by message id. init sets the
 * id and version and creates the dictionary, so it must run before ConvCsharp fills values from a
 * Lua table. ConvLua goes the other way, walking the registered field list and turning nested
 * messages and lists into Lua tables. SetCallback routes a response Message through callback,
 * which hands Lua either a converted DefMessage or a three-key table built from a NoticeMssage.
 * The typed getters and ToString read the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using XLua;

/// <summary>
/// 设计消息 支持可变版本号
/// </summary>
public class DefMessage : Message
{
    /// <summary>
    /// Maps a field name to its value: an int or long for integer kinds, a string, a nested
    /// DefMessage, or a List&lt;DefMessage&gt;, List&lt;int&gt; or List&lt;string&gt;. It stays
    /// null until init runs.
    /// </summary>
    public Dictionary<string, object> values;
    public Action<LuaTable> LuaResponseCallback { get; set; }

    public void SetCallback(Action<LuaTable> callBack)
    {
        this.LuaResponseCallback = callBack;
        // The Lua action is stored first because callback reads it when the base response callback
        // fires.
        this.ResponseCallback = new Callback<Message>(callback);
    }

    /// <summary>
    /// A response that is neither a DefMessage nor exactly a NoticeMssage reaches neither branch,
    /// so the Lua callback is not invoked.
    /// </summary>
    private void callback(Message msgData)
    {
        DefMessage msg = msgData as DefMessage;
        if (_v.isNotNull(msg))
        {
            LuaTable luaTable = msg.ConvLua(true);
            LuaResponseCallback(luaTable);
            // The C# handle to the table is released right after the Lua callback returns.
            luaTable.Dispose();
        }
        else
        {
            // This is an exact type comparison, so a subclass of NoticeMssage would not match.
            if (msgData.GetType() == typeof(NoticeMssage))
            {
                NoticeMssage notice = msgData as NoticeMssage;
                LuaTable luaTable1 = LuaMgr.Instance.Env.NewTable();
                luaTable1.Set("msgId", notice.MsgId);
                luaTable1.Set("code", notice.code);
                luaTable1.Set("description", notice.description);
                LuaResponseCallback(luaTable1);
                luaTable1.Dispose();
            }
        }
    }

    /// <summary>
    /// Starts as message id 0, version 1; init replaces both for a real message.
    /// </summary>
    public DefMessage() : base(0, 1)
    {
    }

    /// <summary>
    /// 转 lua table
    /// </summary>
    /// <param name="setId"></param>
    /// <returns></returns>
    public LuaTable ConvLua(bool setId)
    {
        // Every table gets msgId. When values is null, or no field layout is registered for MsgId,
        // that single key is all the table holds.
        LuaTable luaTable = LuaMgr.Instance.Env.NewTable();
        luaTable.Set("msgId", MsgId);
        if (_v.isNotNull(values))
        {
            MessageInfo info = MessageMgr.Instance.Get(MsgId);
            if (_v.isNull(info))
            {
                _l.e("conv lua can't find msgId:{0}", MsgId);
                return luaTable;
            }
            // Output keys come from the registered field list, not from values. Entries in values
            // without a registered field are dropped, and registered fields without a value get
            // defaults.
            foreach (MessageFieldInfo msgFieldInfo in info.fields.Values)
            {
                String name = msgFieldInfo.name;
                object val = null;
                if (values.ContainsKey(name))
                {
                    val = values[name];
                }
                // All three integer kinds, including the long one, fall back to defaultIVal.
                if (msgFieldInfo.fieldTag == WireFormat.WIRETYPE_VARINT || msgFieldInfo.fieldTag == WireFormat.WIRETYPE_ZIPZAP_INT || msgFieldInfo.fieldTag == WireFormat.WIRETYPE_VARLONG)
                {
                    if (_v.isNotNull(val))
                        luaTable.Set(name, val);
                    else
                        luaTable.Set(name, msgFieldInfo.defaultIVal);
                }
                else if (msgFieldInfo.fieldTag == WireFormat.WIRETYPE_LENGTH_DELIMITED)
                {
                    if (_v.isNotNull(val))
                        luaTable.Set(name, val);
                    else
                        luaTable.Set(name, msgFieldInfo.defaultSVal);
                }
                else if (msgFieldInfo.fieldTag == WireFormat.WIRETYPE_START_GROUP)
                {
                    if (_v.isNotNull(val))
                    {
                        // A single nested message converts recursively and appears as a sub-table
                        // that carries its own msgId.
                        LuaTable luaTable1 = ((DefMessage) val).ConvLua(false);
                        luaTable.Set(name, luaTable1);
                    }
                    else
                        luaTable.Set(name, LuaMgr.Instance.Env.NewTable());
                }
                else if (msgFieldInfo.fieldTag == WireFormat.WIRETYPE_END_GROUP)
                {
                    // This tag holds a list of messages; each becomes a sub-table stored at Lua
                    // indexes 1, 2 and so on, and a missing list becomes an empty table rather
                    // than nil.
                    if (_v.isNotNull(val))
                    {
                        List<DefMessage> msgs = val as List<DefMessage>;
                        LuaTable luaTable1 = LuaMgr.Instance.Env.NewTable();
                        int i = 1;
                        foreach (DefMessage message in msgs)
                        {
                            LuaTable luaTable2 = message.ConvLua(false);
                            luaTable1.Set(i++, luaTable2);
                        }
                        luaTable.Set(name, luaTable1);
                    }
                    else
                        luaTable.Set(name, LuaMgr.Instance.Env.NewTable());
                }
                else if (msgFieldInfo.fieldTag == WireFormat.WIRETYPE_VARINT_LIST)
                {
                    // Lua arrays start at 1, so List<int>{7, 9} becomes {[1]=7, [2]=9}.
                    if (_v.isNotNull(val))
                    {
                        List<int> varInt = val as List<int>;
                        LuaTable luaTable1 = LuaMgr.Instance.Env.NewTable();
                        int i = 1;
                        foreach (int i1 in varInt)
                        {
                            luaTable1.Set(i++, i1);
                        }

                        luaTable.Set(name, luaTable1);
                    }
                    else
                        luaTable.Set(name, LuaMgr.Instance.Env.NewTable());
                }
                else if (msgFieldInfo.fieldTag == WireFormat.WIRETYPE_LENGTH_DELIMITED_LIST)
                {
                    if (_v.isNotNull(val))
                    {
                        List<string> varstrings = val as List<string>;
                        LuaTable luaTable1 = LuaMgr.Instance.Env.NewTable();
                        int i = 1;
                        foreach (String varstring in varstrings)
                        {
                            luaTable1.Set(i++, varstring);
                        }

                        luaTable.Set(name, luaTable1);
                    }
                    else
                        luaTable.Set(name, LuaMgr.Instance.Env.NewTable());
                }
            }
        }

        return luaTable;
    }

    /// <summary>
    /// 转c#对象
    /// </summary>
    /// <param name="msg"></param>
    public void ConvCsharp(LuaTable msg)
    {
        // Requires init to have run first, because values is created there. Add throws on a name
        // already present, so a second call on the same instance without a new init fails.
        MessageInfo info = MessageMgr.Instance.Get(MsgId);
        if (_v.isNotNull(info))
        {
            foreach (MessageFieldInfo msgFieldInfo in info.fields.Values)
            {
                // Only keys present in the Lua table are copied; absent fields stay out of values
                // and the getters then return their defaults.
                if (msg.ContainsKey(msgFieldInfo.name))
                {
                    switch (msgFieldInfo.fieldTag)
                    {
                        case WireFormat.WIRETYPE_START_GROUP:
                        {
                            LuaTable luaTable = msg.Get<LuaTable>(msgFieldInfo.name);
                            // A nested table may give its own ver; without it the child is built
                            // as version 1, with its message id taken from the field definition.
                            int ver = 1;
                            if (luaTable.ContainsKey("ver"))
                            {
                                ver = luaTable.Get<int>("ver");
                            }
                            DefMessage defMessage = new DefMessage();
                            defMessage.init(msgFieldInfo.msgId,ver);
                            defMessage.ConvCsharp(luaTable);
                            this.values.Add(msgFieldInfo.name,defMessage);
                            break;
                        }
                        case WireFormat.WIRETYPE_END_GROUP:
                        {
                            List<DefMessage> messageList = new List<DefMessage>();
                            LuaTable luaTable = msg.Get<LuaTable>(msgFieldInfo.name);
                            // Reads Lua indexes 1 through luaTable.Length into the list in the
                            // same order.
                            for (int i = 0; i < luaTable.Length; i++)
                            {
                                LuaTable luaTable1 = luaTable.Get<int, LuaTable>(i + 1);
                                int ver = 1;
                                if (luaTable1.ContainsKey("ver"))
                                {
                                    ver = luaTable1.Get<int>("ver");
                                }
                                DefMessage defMessage = new DefMessage();
                                defMessage.init(msgFieldInfo.msgId, ver);
                                defMessage.ConvCsharp(luaTable1);
                                messageList.Add(defMessage);
                            }
                            this.values.Add(msgFieldInfo.name,messageList);
                            break;
                        }
                        case WireFormat.WIRETYPE_VARINT_LIST:
                        {
                            List<int> varts = new List<int>();
                            LuaTable luaTable = msg.Get<LuaTable>(msgFieldInfo.name);
                            for (int i = 0; i < luaTable.Length; i++)
                            {
                                int val = luaTable.Get<int, int>(i + 1);
                                varts.Add(val);
                            }
                            this.values.Add(msgFieldInfo.name, varts);
                            break;
                        }
                        case WireFormat.WIRETYPE_LENGTH_DELIMITED_LIST:
                        {
                            List<string> varts = new List<string>();
                            LuaTable luaTable = msg.Get<LuaTable>(msgFieldInfo.name);
                            for (int i = 0; i < luaTable.Length; i++)
                            {
                                String val = luaTable.Get<int, String>(i + 1);
                                varts.Add(val);
                            }
                            this.values.Add(msgFieldInfo.name, varts);
                            break;
                        }
                        // Both of these integer kinds are stored boxed as int, while VARLONG below
                        // is boxed as long, which matters to GetI.
                        case WireFormat.WIRETYPE_VARINT:
                        case WireFormat.WIRETYPE_ZIPZAP_INT:
                        {
                            int val = msg.Get<int>(msgFieldInfo.name);
                            this.values.Add(msgFieldInfo.name, val);
                            break;
                        }
                        case WireFormat.WIRETYPE_VARLONG:
                        {
                            long val = msg.Get<long>(msgFieldInfo.name);
                            this.values.Add(msgFieldInfo.name, val);
                            break;
                        }
                        case WireFormat.WIRETYPE_LENGTH_DELIMITED:
                        {
                            String val = msg.Get<String>(msgFieldInfo.name);
                            this.values.Add(msgFieldInfo.name, val);
                            break;
                        }
                        default:
                        {
                            // Other tags keep whatever object xLua returns for the key.
                            this.values.Add(msgFieldInfo.name, msg.Get<object>(msgFieldInfo.name));
                            break;
                        }
                    }
                }
            }
        }
    }

    public override void init(int msgId, int ver)
    {
        this.MsgId = msgId;
        this.Ver = ver;
        // Each init creates a fresh dictionary, so re-initialising discards earlier values.
        values = new Dictionary<string, object>();
    }

    /// <summary>
    /// A missing name, or any exception such as values still being null before init, gives null.
    /// </summary>
    public object Get(string name)
    {
        try
        {
            if (values.ContainsKey(name))
            {
                return values[name];
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        return null;
    }

    /// <summary>
    /// Unboxing needs an exact int. A value stored as long (VARLONG) throws InvalidCastException,
    /// which is caught and logged, so the call returns 0; a null values before init also ends in 0.
    /// </summary>
    public int GetI(string name)
    {
        try
        {
            if (values.ContainsKey(name))
            {
                return (int) values[name];
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        return 0;
    }

    /// <summary>
    /// Returns an empty string, not null, when the name is absent or the stored value is not a
    /// string.
    /// </summary>
    public string GetS(string name)
    {
        try
        {
            if (values.ContainsKey(name))
            {
                return (string) values[name];
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        return "";
    }

    public DefMessage GetObj(string name)
    {
        try
        {
            if (values.ContainsKey(name))
            {
                return (DefMessage) values[name];
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        return null;
    }

    public List<DefMessage> GetList(string name)
    {
        try
        {
            if (values.ContainsKey(name))
            {
                // Only a List<DefMessage> casts here; the int and string lists stored for the
                // other list tags fail the cast and give null after logging.
                return (List<DefMessage>) values[name];
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        return null;
    }

    /// <summary>
    /// Writes key : value pairs joined by ", ", with lists as bracketed comma-joined items and
    /// nested messages wrapped in braces recursively. For example, a = 1 and b = List&lt;int&gt;{2,
    /// 3} give "a : 1, b : [2,3]".
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder(20);
        if (_v.isNotNull(values))
        {
            bool first = true;
            foreach (var kv in values)
            {
                if (!first)
                {
                    sb.Append(", ");
                }
                String val = "";
                // Uses exact type comparisons, so only these concrete list types get bracket
                // formatting; any other value uses its own ToString.
                if (kv.Value.GetType() == typeof(List<int>))
                {
                    List<int> list = (List<int>) kv.Value;
                    val += "[";
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i != 0)
                        {
                            val += ",";
                        }

                        val += list[i];
                    }

                    val += "]";
                }
                else if (kv.Value.GetType() == typeof(List<string>))
                {
                    List<string> list = (List<string>) kv.Value;
                    val += "[";
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i != 0)
                        {
                            val += ",";
                        }

                        val += list[i];
                    }

                    val += "]";
                }
                else if (kv.Value.GetType() == typeof(List<DefMessage>))
                {
                    List<DefMessage> list = (List<DefMessage>) kv.Value;
                    val += "[";
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i != 0)
                        {
                            val += ",";
                        }

                        val += "{" + list[i].ToString() + "}";
                    }

                    val += "]";
                }
                else if (kv.Value.GetType() == typeof(DefMessage))
                {
                    val += "{" + kv.Value.ToString() + "}";
                }
                else
                {
                    val = kv.Value.ToString();
                }

                sb.AppendFormat("{0} : {1}", kv.Key, val);
                first = false;
            }
        }

        return sb.ToString();
    }
}
