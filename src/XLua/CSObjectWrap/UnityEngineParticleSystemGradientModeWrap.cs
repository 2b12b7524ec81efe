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
    public class UnityEngineParticleSystemGradientModeWrap
    {
		public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
		
			Utils.BeginObjectRegister(typeof(UnityEngine.ParticleSystemGradientMode), L, translator, 0, 0, 0, 0, -1);
			Utils.EndObjectRegister(typeof(UnityEngine.ParticleSystemGradientMode), L, translator, null, null, null,
			    null, null);

	            Utils.BeginClassRegister(typeof(UnityEngine.ParticleSystemGradientMode), L, null, 6, 0, 0);
				Utils.RegisterObject(L, translator, -4, "Color", UnityEngine.ParticleSystemGradientMode.Color);
				Utils.RegisterObject(L, translator, -4, "Gradient", UnityEngine.ParticleSystemGradientMode.Gradient);
				Utils.RegisterObject(L, translator, -4, "TwoColors", UnityEngine.ParticleSystemGradientMode.TwoColors);
				Utils.RegisterObject(L, translator, -4, "TwoGradients", UnityEngine.ParticleSystemGradientMode.TwoGradients);
				Utils.RegisterObject(L, translator, -4, "RandomColor", UnityEngine.ParticleSystemGradientMode.RandomColor);
			
				Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			    Utils.EndClassRegister(typeof(UnityEngine.ParticleSystemGradientMode), L, translator);
        }

		[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        private static int __CastFrom(RealStatePtr L)
        {
		    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                translator.PushUnityEngineParticleSystemGradientMode(L, (UnityEngine.ParticleSystemGradientMode)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if(LuaAPI.xlua_is_eq_str(L, 1, "Color"))
                {
                    translator.PushUnityEngineParticleSystemGradientMode(L, UnityEngine.ParticleSystemGradientMode.Color);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "Gradient"))
                {
                    translator.PushUnityEngineParticleSystemGradientMode(L, UnityEngine.ParticleSystemGradientMode.Gradient);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "TwoColors"))
                {
                    translator.PushUnityEngineParticleSystemGradientMode(L, UnityEngine.ParticleSystemGradientMode.TwoColors);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "TwoGradients"))
                {
                    translator.PushUnityEngineParticleSystemGradientMode(L, UnityEngine.ParticleSystemGradientMode.TwoGradients);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "RandomColor"))
                {
                    translator.PushUnityEngineParticleSystemGradientMode(L, UnityEngine.ParticleSystemGradientMode.RandomColor);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for UnityEngine.ParticleSystemGradientMode!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for UnityEngine.ParticleSystemGradientMode! Expect number or string, got + " + lua_type);
            }
            
            return 1;
        }
        
		
    }
}
