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
    public class SendAdapteTypeWrap
    {
		public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
		
			Utils.BeginObjectRegister(typeof(SendAdapteType), L, translator, 0, 0, 0, 0, -1);
			Utils.EndObjectRegister(typeof(SendAdapteType), L, translator, null, null, null,
			    null, null);

	            Utils.BeginClassRegister(typeof(SendAdapteType), L, null, 3, 0, 0);
				Utils.RegisterObject(L, translator, -4, "DILIGENT", SendAdapteType.DILIGENT);
				Utils.RegisterObject(L, translator, -4, "LAZY", SendAdapteType.LAZY);
			
				Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			    Utils.EndClassRegister(typeof(SendAdapteType), L, translator);
        }

		[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        private static int __CastFrom(RealStatePtr L)
        {
		    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                translator.PushSendAdapteType(L, (SendAdapteType)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if(LuaAPI.xlua_is_eq_str(L, 1, "DILIGENT"))
                {
                    translator.PushSendAdapteType(L, SendAdapteType.DILIGENT);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "LAZY"))
                {
                    translator.PushSendAdapteType(L, SendAdapteType.LAZY);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for SendAdapteType!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for SendAdapteType! Expect number or string, got + " + lua_type);
            }
            
            return 1;
        }
        
		
    }
}
