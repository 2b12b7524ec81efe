/*
 * Builds a registry of message schemas from attributes. MessageAttribute gives a class its id and
 * version, and MessageFieldAttribute gives each field an index, a type tag and defaults.
 * MessageMgr.AddProtocol reads these by reflection into a MessageInfo whose fields are keyed by
 * index. AddMessageInfo and AddMessageFieldInfo build entries at runtime for types that keep their
 * values in a "values" dictionary. MessageFieldInfo reads and writes a value either through its
 * reflected field or through that dictionary, and NeedGen decides whether a value differs from its
 * default. MessageMgr also maps integer keys to alias names.
 */
using System;
using System.Collections.Generic;


[AttributeUsage(
    AttributeTargets.Class
 , AllowMultiple = false
 , Inherited = true)]
public class MessageAttribute : Attribute
{
    private int msgId;

    private int version;

    public int MsgId
    {
        set
        {
            this.msgId = value;
        }
        get
        {
            return this.msgId;
        }
    }

    public int Version
    {
        set
        {
            this.version = value;
        }
        get
        {
            return this.version;
        }
    }

    /// <summary>
    /// The version defaults to 1 when only the id is given.
    /// </summary>
    public MessageAttribute(int msgId, int version = 1)
    {
        this.msgId = msgId;
        this.version = version;
    }
}

[AttributeUsage(
    AttributeTargets.Field
    , AllowMultiple = false
    , Inherited = true)]
public class MessageFieldAttribute : Attribute
{

    /// <summary>
    /// 所属的消息id
    /// </summary>
    public int MsgId { get; set; }

    /// <summary>
    /// 0:list<string>
    /// 1:int
    /// 2:string
    /// 3:sfixed32
    /// 4:message
    /// 5:list<message>
    /// 6:int64
    /// 7:list<int>
    /// </summary>
    public int FieldTag { get; set; }

    /// <summary>
    /// 下标
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// 默认整形值
    /// </summary>
    public int DefaultIVal { get; set; }

    /// <summary>
    /// 默认字符值
    /// </summary>
    public string DefaultSVal { get; set; }


    /// <summary>
    /// 带下标的构造函数
    /// </summary>
    /// <param name="index">下标</param>
    public MessageFieldAttribute(
          int index
        , int fieldTag
        , int defaultIVal = 0
        , string defaultSVal = ""
        ,int msgId = 0)
    {
        this.Index = index;
        this.FieldTag = fieldTag;
        this.DefaultIVal = defaultIVal;
        this.DefaultSVal = defaultSVal;
        this.MsgId = msgId;
	}

    /// <summary>
    /// Overload resolution picks this constructor for a string third argument, such as (1, STRING,
    /// "x"). The chained call passes "" and this body then sets the real default.
    /// </summary>
    public MessageFieldAttribute(
          int index
        , int fieldTag
        , string defaultSVal=""
        ) : this(index, fieldTag, 0, "", 0)
    {
        this.DefaultSVal = defaultSVal;
    }

    /// <summary>
    /// The third integer means different things by tag: for OBJECT or LIST it is the element
    /// message id, otherwise it is the default value. For example, (2, LIST, 40) sets MsgId 40,
    /// while (2, INT, 40) sets DefaultIVal 40.
    /// </summary>
    public MessageFieldAttribute(
          int index
        , int fieldTag
        , int msgIdOrDefaultVal
        )
        : this(index, fieldTag, 0, "", 0)
    {
        if(fieldTag ==(int)MessageFieldTag.OBJECT || fieldTag==(int)MessageFieldTag.LIST)
        { // message or list<message>
            this.MsgId = msgIdOrDefaultVal;
        }
        else 
        {
            this.DefaultIVal = msgIdOrDefaultVal;
        } 
    }
}

class MessageFieldInfo
{
    /// <summary>
    /// The name is both the reflected field name and the key into a DefMessage's values dictionary.
    /// </summary>
    public string name { get; set; }
	public int msgId { get; set; }
	public int index { get; set; }
	public int fieldTag { get; set; }
	public int defaultIVal { get; set; }
	public string defaultSVal { get; set; }

	/// <summary>
	/// For classes registered with AddProtocol this is the member's own field; for runtime-built
	/// entries it is the type's "values" field.
	/// </summary>
	public System.Reflection.FieldInfo field { private get;  set; }

	public MessageFieldInfo()
	{
		name = "";
        msgId = 0;
		index = 0;
		defaultIVal = 0;
		defaultSVal = "";
	}

	public object GetValue(object obj)
	{
		if (_v.isNotNull(obj))
		{
			try{

                // The exact-type comparison sends subclasses of DefMessage down the reflection
                // branch instead.
                if (typeof(DefMessage) == obj.GetType())
				{
					Dictionary<string, object> objValues = ((DefMessage)obj).values;
					if (objValues.ContainsKey(this.name))
					{
						return objValues[this.name];
					}

					else
					{
						// A missing scalar returns its default without storing it, so the
						// dictionary stays without that key.
						if (fieldTag == (int)MessageFieldTag.INT || fieldTag == (int)MessageFieldTag.SYNT)//int
						{
							return this.defaultIVal;
						}
						else if (fieldTag == (int)MessageFieldTag.STRING)//string
						{
							return this.defaultSVal;
						}
						else if (fieldTag == (int)MessageFieldTag.OBJECT) //message
						{
							// A missing nested message, list or array is created and stored before
							// it is returned, so changes made through the returned reference
							// persist in the parent.
							DefMessage msg = new DefMessage();
							msg.init(msgId, 1);
							objValues[this.name] = msg;
							return msg;
						}
						else if (fieldTag == (int)MessageFieldTag.LIST)//list
						{
							List<DefMessage> list = new List<DefMessage>();
							objValues[this.name] = list;
							return list;
						}
						else if (fieldTag == (int)MessageFieldTag.LONG) //long
						{
							return (long)this.defaultIVal;
						}
						else if (fieldTag == (int)MessageFieldTag.INT_ARRAY) //list<int>
						{
							List<int> intList = new List<int>();
							objValues[this.name] = intList;
							return intList;
						}
						else if (fieldTag == (int)MessageFieldTag.STRING_ARRAY) //list<string>
						{
							List<string> stringList = new List<string>();
							objValues[this.name] = stringList;
							return stringList;
						}
					}
					// Tags not handled above yield null; exceptions are logged and also yield
					// null.
					return null;
				}
				else{
					return field.GetValue(obj);
				}
			}catch(Exception e){
				 _l.e(e);
			}
		}
		return null;
	}

	public void SetValue(object obj, object value)
	{
		if (_v.isNotNull(obj))
		{	
			if (typeof(DefMessage) == obj.GetType()){
		 		// The dictionary is reached through the reflected "values" field, so this path
		 		// needs field to have been set by AddMessageFieldInfo.
		 		Dictionary<string,object> objValues =  (Dictionary<string, object>)field.GetValue(obj);
				objValues[this.name] = value;
			}
			else{
		 		field.SetValue(obj, value);
			}
		}
	}

    

	/// <summary>
	/// Returns 1 when the value should be written and 0 when it is null, equals its default or is
	/// an empty collection; val receives the fetched value, so the caller can reuse it. For
	/// example, an INT with default 0 returns 0 for 0 and 1 for 3. A cast failure is logged and
	/// returns 0.
	/// </summary>
	public int NeedGen(object obj, ref object val)
	{
		if (_v.isNotNull(obj))
		{
			try
			{
				val = GetValue(obj);
				if (_v.isNull(val))
				{
					return 0;
				}
				if (fieldTag == (int)MessageFieldTag.INT || fieldTag == (int)MessageFieldTag.SYNT) // int 
				{
					if ((int)val == defaultIVal)
					{
						return 0;
					}
				}
				else if (fieldTag == (int)MessageFieldTag.STRING) // string
				{
					if ((string)val == defaultSVal)
					{
						return 0;
					}
					 else if(((string)val).Equals(defaultSVal)) 
					{
						return 0;
					}
				}

				else if (fieldTag == (int)MessageFieldTag.LIST) // list<message>
				{
					if ((_v.isEmpty((System.Collections.ICollection)val)))
					{
						return 0;
					}
				}
				else if (fieldTag == (int)MessageFieldTag.LONG) // int64
				{
					// The long value is compared with the int default widened; for example, 0L
					// with default 0 is skipped.
					if ((long)val == defaultIVal)
					{
						return 0;
					}
				}
                else if (fieldTag == (int)MessageFieldTag.INT_ARRAY) // list<int>
                {
                    if ((_v.isEmpty((System.Collections.Generic.ICollection<int>)val)))
                    {
                        return 0;
                    }
                }
                else if (fieldTag == (int)MessageFieldTag.STRING_ARRAY) // list<string>
                {
                    if ((_v.isEmpty((System.Collections.Generic.ICollection<string>)val)))
                    {
                        return 0;
                    }
                }
                else if (_v.isNull(val))
                { // message
                    return 0;
                }
                return 1;
			}
			catch (Exception e)
			{
				_l.e(e);
			}
		}
		return 0;
	}
}



class MessageInfo
{
    public string name { get; set; }
    public int msgId { get; set; }
    public int version { get; set; }
    public Type type { get; set; }
    public Dictionary<int, MessageFieldInfo> fields { get; set; }

    public MessageInfo()
    {
        name = "";
        msgId = 0;
        version = 0;
    }

    public Message CreateMsg()
    {
        try
        {
            // The registered type needs a parameterless constructor and must be a Message;
            // otherwise the error is logged and null is returned.
            Message msg = (Message)Activator.CreateInstance(type);
            msg.init(this.msgId, this.version);
            return msg;
        }catch(Exception e){
            _l.e(e);
        }
		return null;
    }

}



class MessageMgr
{
    private Dictionary<int, MessageInfo> messageProtocols = new Dictionary<int, MessageInfo>();
    private Dictionary<int, string> alias = new Dictionary<int, string>();


    static MessageMgr s_instance;

    /// <summary>
    /// Heartbeat and notice messages are registered as soon as the singleton is created, before any
    /// other protocol.
    /// </summary>
    private MessageMgr()
    {
        AddProtocol(typeof(HeartRequest));
        AddProtocol(typeof(NoticeMssage));
    }



    public static MessageMgr Instance
    {

        get
        {
            if (s_instance == null)
            {
                s_instance = new MessageMgr();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Clearing the instance means the next Instance access builds a fresh registry with only the
    /// two built-in messages.
    /// </summary>
    public void Dispose()
    {
        messageProtocols.Clear();
        alias.Clear();
        s_instance = null;
    }

    /// <summary>
    /// Only public instance fields are examined, and attributes on base classes are not considered.
    /// A type without MessageAttribute is ignored silently, and a duplicate message id is warned
    /// about and skipped.
    /// </summary>
    public void AddProtocol(System.Type msgType)
    {
        if (msgType.IsDefined(typeof(MessageAttribute), false))
        {
            MessageAttribute attr = (MessageAttribute)msgType.GetCustomAttributes(
                typeof(MessageAttribute), false)[0];
            // 消息Id
            if (_v.isNotNull(attr))
            {
                if (_v.isNotNull(Get(attr.MsgId)))
                {
                    _l.w("消息体[{0}]已添加", attr.MsgId);
                    return;
                }

                MessageInfo info = new MessageInfo();

                info.name = msgType.Name;
                info.msgId = attr.MsgId;
                info.version = attr.Version;
                info.type = msgType;

                info.fields = new Dictionary<int, MessageFieldInfo>();

                // 消息字段
                System.Reflection.FieldInfo[] fields = msgType.GetFields();
                foreach (System.Reflection.FieldInfo fieldInfo in fields)
                {
                    if (fieldInfo.IsDefined(
                        typeof(MessageFieldAttribute), false))
                    {
                        MessageFieldAttribute fieldAttr =
                            (MessageFieldAttribute)
                            fieldInfo.GetCustomAttributes(
                            typeof(MessageFieldAttribute), false)[0];
                        if (_v.isNull(fieldAttr))
                        {
                            continue;
                        }

                        MessageFieldInfo fieldMsg = new MessageFieldInfo();

                        fieldMsg.name = fieldInfo.Name;
                        fieldMsg.index = fieldAttr.Index;
                        fieldMsg.fieldTag = fieldAttr.FieldTag;
                        fieldMsg.defaultIVal = fieldAttr.DefaultIVal;
                        fieldMsg.defaultSVal = fieldAttr.DefaultSVal;
                        fieldMsg.msgId = fieldAttr.MsgId;
                        fieldMsg.field = fieldInfo;
                        // Two fields with the same index make Dictionary.Add throw, which aborts
                        // the registration.
                        info.fields.Add(fieldMsg.index, fieldMsg);
                    }
                }

                messageProtocols.Add(info.msgId, info);
            }
        }
    }

    public MessageInfo Get(int msgId)
    {
        if (messageProtocols.ContainsKey(msgId))
        {
            return messageProtocols[msgId];
        }

        return null;
    }

	public bool AddMessageInfo(MessageInfo msg)
    {
        if (!messageProtocols.ContainsKey(msg.msgId))
        {
            // Any fields already on the passed object are replaced by an empty map; add fields
            // afterwards with AddMessageFieldInfo.
            msg.fields = new Dictionary<int, MessageFieldInfo>();
			messageProtocols.Add(msg.msgId, msg);
            return true;
        }
        _l.e("消息体[{0}] 标识 {1} 已存在", msg.name,msg.msgId);
        return false;
    }

	public void AddMessageFieldInfo(int msgId, MessageFieldInfo msgField)
    {
		MessageInfo msgInfo = this.Get(msgId);
        if(_v.isNotNull(msgInfo))
        {
			// Every runtime field shares the type's "values" field, and values are told apart by
			// name inside that dictionary.
			System.Reflection.FieldInfo fieldInfo = msgInfo.type.GetField("values");
			msgField.field = fieldInfo;
			msgInfo.fields.Add(msgField.index,msgField);
		}
		else {
			_l.e("未找到消息体[{0}] ", msgId);
		}
	}

	public void AddAlias(int key, string value)
    {
        // The first alias for a key wins; later ones are logged and ignored.
        if (alias.ContainsKey(key))
        {
            _l.w("alias name exist:key:" + key + ",name:" + value);
            return;
        }
        alias.Add(key, value);
    }

    public void AddModAlias(int key, string value) {
        // Module aliases are stored under the key plus 100000, so module key 7 is kept at 100007.
        key +=100000;
        if(alias.ContainsKey(key)){
            _l.w("alias name exist:key:"+key+",name:"+value);
            return;
        }
        alias.Add(key,value);
    }
    public string GetAlias(int key)
    {
        if(alias.ContainsKey(key))
        {
            return alias[key];
        }
        // An unknown key comes back as its own decimal text, for example "7".
        return key+"";
    }

    public string GetModAlias(int key)
    {
        key += 100000;
        if(alias.ContainsKey(key))
        {
            return alias[key];
        }
        // The fallback uses the shifted key, so an unknown module key 7 returns "100007".
        return key+"";
    }
}
