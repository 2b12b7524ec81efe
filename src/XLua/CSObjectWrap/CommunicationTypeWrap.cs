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
    public class CommunicationTypeWrap
    {
		public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
		
			Utils.BeginObjectRegister(typeof(CommunicationType), L, translator, 0, 0, 0, 0, -1);
			Utils.EndObjectRegister(typeof(CommunicationType), L, translator, null, null, null,
			    null, null);

	            Utils.BeginClassRegister(typeof(CommunicationType), L, null, 4, 0, 0);
				Utils.RegisterObject(L, translator, -4, "HTTP", CommunicationType.HTTP);
				Utils.RegisterObject(L, translator, -4, "HTTPS", CommunicationType.HTTPS);
				Utils.RegisterObject(L, translator, -4, "SOCKET", CommunicationType.SOCKET);
			
				Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			    Utils.EndClassRegister(typeof(CommunicationType), L, translator);
        }

		[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        private static int __CastFrom(RealStatePtr L)
        {
		    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                translator.PushCommunicationType(L, (CommunicationType)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if(LuaAPI.xlua_is_eq_str(L, 1, "HTTP"))
                {
                    translator.PushCommunicationType(L, CommunicationType.HTTP);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "HTTPS"))
                {
                    translator.PushCommunicationType(L, CommunicationType.HTTPS);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "SOCKET"))
                {
                    translator.PushCommunicationType(L, CommunicationType.SOCKET);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for CommunicationType!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for CommunicationType! Expect number or string, got + " + lua_type);
            }
            
            return 1;
        }
        
		
    }
}
