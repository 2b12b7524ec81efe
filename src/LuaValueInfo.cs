/// <summary>
/// 查看lua对应的值
/// </summary>
public class LuaValueInfo
{	
	/// <summary>
	/// 节点名
	/// </summary>
	public string name;
	/// <summary>
	/// 节点类型
	/// </summary>
	public string valueType;
	/// <summary>
	/// 节点值
	/// </summary>
	public string valueStr;
	/// <summary>
	/// 是否有数值
	/// </summary>
	public bool isValue = false;
}

public class SearchValueInfo
{
    public object value;
    public string key;

    public LuaValueInfo luaValueInfo;
}
