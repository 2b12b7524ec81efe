/*
 * Exposes the SkyForceMgr singleton to Lua. Lua reads it through the static Instance getter,
 * cannot construct it, and calls checkClickEnemy with a point. That wrapper reads self from slot 1
 * and a Vector2 from slot 2, then pushes the integer result.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;
    public class SkyForceMgrWrap 
    {
        public static void __Register(IntPtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			System.Type type = typeof(SkyForceMgr);
			Utils.BeginObjectRegister(type, L, translator, 0, 1, 0, 0, -1);
			
			
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "checkClickEnemy", _m_checkClickEnemy);
			
			Utils.EndObjectRegister(type, L, translator, null, null,
			    null, null, null);

		    Utils.BeginClassRegister(type, L, __CreateInstance, 1, 1, 0);
			Utils.RegisterFunc(L, Utils.CLS_GETTER_IDX, "Instance", _g_get_Instance);
			
            Utils.EndClassRegister(type, L, translator);
        }
		
		
		[MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int __CreateInstance(IntPtr L)
        {
            // Construction is always refused, so Lua reaches the manager only through Instance.
            return LuaAPI.luaL_error(L, "SkyForceMgr does not have a constructor!");
        }
		
		
		
		[MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_checkClickEnemy(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                SkyForceMgr __cs_obj = (SkyForceMgr)translator.FastGetCSObj(L, 1);
                // Vector2 is a value type, so it is read through translator.Get with an out
                // parameter rather than cast from an object. In mgr:checkClickEnemy(pos), pos
                // lands in slot 2.
                UnityEngine.Vector2 _point;translator.Get(L, 2, out _point);
                    
                    var gen_ret = __cs_obj.checkClickEnemy( _point );
                    // The int result goes back as a Lua number. Since 0 is truthy in Lua, callers
                    // must compare the value rather than test it directly.
                    LuaAPI.xlua_pushinteger(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
            
        }
        
        
        
        
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _g_get_Instance(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    translator.Push(L, SkyForceMgr.Instance);
                
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
            return 1;
        }
    }
}
