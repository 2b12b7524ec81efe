/*
 * With CSharpCallLua, XLua lets C# call a Lua table through this interface.
 */
using XLua;

/**
 * LuaBehaviour 绑定的 Lua 类
 */
[CSharpCallLua]
public interface LuaScriptItf
{
    void start(LuaTable param);

    void restart(LuaTable param);

    void update();

    void lateUpdate();

    void ondestroy();

    void onAnimEvent(string param);
}
