// Stand-in for the XLua runtime's code-generation attributes (LuaCallCSharp, CSharpCallLua, BlackList, GenFlag); here they only mark code.
using System;

namespace XLua
{
    public enum GenFlag { No = 0 }

    [AttributeUsage(AttributeTargets.All)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class CSharpCallLuaAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class BlackListAttribute : Attribute { }
}
