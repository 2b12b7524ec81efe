#if USE_UNI_LUA
using LuaAPI = UniLua.Lua;
using RealStatePtr = UniLua.ILuaState;
using LuaCSFunction = UniLua.CSharpFunctionDelegate;
#else
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
#endif

namespace XLua.CSObjectWrap
{
    using XLua;
    public class EnhancedUIEnhancedScrollerIEnhancedScrollerDelegateBridge : LuaBase, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
    {
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new EnhancedUIEnhancedScrollerIEnhancedScrollerDelegateBridge(reference, luaenv);
        }
        

        public EnhancedUIEnhancedScrollerIEnhancedScrollerDelegateBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        
        
        
		int EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate.GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
        {
            RealStatePtr L = luaEnv.L;
            int err_func = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            
            ObjectTranslator translator = luaEnv.translator;
        LuaAPI.lua_getref(L, luaReference);
			LuaAPI.xlua_pushasciistring(L, "GetNumberOfCells");
		if (0 != LuaAPI.xlua_pgettable(L, -2))
        {
            luaEnv.ThrowExceptionFromError(err_func - 1);
		}
        if (!LuaAPI.lua_isfunction(L, -1))
        {
            LuaAPI.xlua_pushasciistring(L, "no such function GetNumberOfCells");
            luaEnv.ThrowExceptionFromError(err_func - 1);
        }
        LuaAPI.lua_pushvalue(L, -2);
        LuaAPI.lua_remove(L, -3);
			translator.Push(L, scroller);
				
        if (LuaAPI.lua_pcall(L, 2, 1, err_func) != 0)
            luaEnv.ThrowExceptionFromError(err_func - 1);
                
                
        int __gen_ret = LuaAPI.xlua_tointeger(L, err_func + 1);
        LuaAPI.lua_settop(L, err_func - 1);
        return __gen_ret;
        }
        
        float EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate.GetCellViewSize(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex)
        {
            RealStatePtr L = luaEnv.L;
            int err_func = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            
            ObjectTranslator translator = luaEnv.translator;
        LuaAPI.lua_getref(L, luaReference);
			LuaAPI.xlua_pushasciistring(L, "GetCellViewSize");
		if (0 != LuaAPI.xlua_pgettable(L, -2))
        {
            luaEnv.ThrowExceptionFromError(err_func - 1);
		}
        if (!LuaAPI.lua_isfunction(L, -1))
        {
            LuaAPI.xlua_pushasciistring(L, "no such function GetCellViewSize");
            luaEnv.ThrowExceptionFromError(err_func - 1);
        }
        LuaAPI.lua_pushvalue(L, -2);
        LuaAPI.lua_remove(L, -3);
			translator.Push(L, scroller);
			LuaAPI.xlua_pushinteger(L, dataIndex);
				
        if (LuaAPI.lua_pcall(L, 3, 1, err_func) != 0)
            luaEnv.ThrowExceptionFromError(err_func - 1);
                
                
        float __gen_ret = (float)LuaAPI.lua_tonumber(L, err_func + 1);
        LuaAPI.lua_settop(L, err_func - 1);
        return __gen_ret;
        }
        
        EnhancedUI.EnhancedScroller.EnhancedScrollerCellView EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate.GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            RealStatePtr L = luaEnv.L;
            int err_func = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            
            ObjectTranslator translator = luaEnv.translator;
        LuaAPI.lua_getref(L, luaReference);
			LuaAPI.xlua_pushasciistring(L, "GetCellView");
		if (0 != LuaAPI.xlua_pgettable(L, -2))
        {
            luaEnv.ThrowExceptionFromError(err_func - 1);
		}
        if (!LuaAPI.lua_isfunction(L, -1))
        {
            LuaAPI.xlua_pushasciistring(L, "no such function GetCellView");
            luaEnv.ThrowExceptionFromError(err_func - 1);
        }
        LuaAPI.lua_pushvalue(L, -2);
        LuaAPI.lua_remove(L, -3);
			translator.Push(L, scroller);
			LuaAPI.xlua_pushinteger(L, dataIndex);
			LuaAPI.xlua_pushinteger(L, cellIndex);
				
        if (LuaAPI.lua_pcall(L, 4, 1, err_func) != 0)
            luaEnv.ThrowExceptionFromError(err_func - 1);
                
                
        EnhancedUI.EnhancedScroller.EnhancedScrollerCellView __gen_ret = (EnhancedUI.EnhancedScroller.EnhancedScrollerCellView)translator.GetObject(L, err_func + 1, typeof(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView));
        LuaAPI.lua_settop(L, err_func - 1);
        return __gen_ret;
        }
        
        
    }

}
