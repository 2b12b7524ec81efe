#if USE_UNI_LUA
using LuaAPI = UniLua.Lua;
using RealStatePtr = UniLua.ILuaState;
using LuaCSFunction = UniLua.CSharpFunctionDelegate;
#else
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
#endif

using XLua;

namespace XLua.CSObjectWrap
{
    using System;
    using Utils = XLua.Utils;
    public class EnhancedUIEnhancedScrollerEnhancedScrollerTweenTypeWrap
    {
		public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
		
			Utils.BeginObjectRegister(typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType), L, translator, 0, 0, 0, 0, -1);
			Utils.EndObjectRegister(typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType), L, translator, null, null, null,
			    null, null);

	            Utils.BeginClassRegister(typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType), L, null, 34, 0, 0);
				Utils.RegisterEnumType(L, typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType));
			
				Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			    Utils.EndClassRegister(typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType), L, translator);
        }

		[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        private static int __CastFrom(RealStatePtr L)
        {
		    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, (EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                try
                {
                    translator.TranslateToEnumToTop(L, typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType), 1);
                }
                catch(System.Exception e)
                {
				    return LuaAPI.luaL_error(L, "cast to " + typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType) + " exception:" + e);
				}
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType! Expect number or string, got + " + lua_type);
            }
            
            return 1;
        }
        
		
    }
}
