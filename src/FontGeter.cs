using UnityEngine;
using XLua;

/// <summary>
/// Fonts by tag for Lua: fonts[i] belongs to fontTagList[i].
/// </summary>
[LuaCallCSharp]
public class FontGeter
{
    public string[] fontTagList;
    public Font[] fonts;

    public Font getFont(string key)
    {
        int index = System.Array.IndexOf(fontTagList, key);
        return index < 0 ? null : fonts[index];
    }
}
