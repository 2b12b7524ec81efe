/*
 * Lets Lua create RockerEventListener objects and call their OnPointerClick. __Register adds one
 * instance method and a class table whose constructor callback builds an object only when Lua
 * passes no arguments. The click wrapper reads the listener from slot 1 and a PointerEventData
 * from slot 2, and returns nothing.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;
    public class RockerEventListenerWrap 
    {
        public static void __Register(IntPtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			System.Type type = typeof(RockerEventListener);
			Utils.BeginObjectRegister(type, L, translator, 0, 1, 0, 0, -1);
			
			
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "OnPointerClick", _m_OnPointerClick);
			
			Utils.EndObjectRegister(type, L, translator, null, null,
			    null, null, null);

		    Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
			
            Utils.EndClassRegister(type, L, translator);
        }
		
		
		[MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int __CreateInstance(IntPtr L)
        {
            
            try {
                var translator = ObjectTranslatorPool.Instance.Find(L);
				// A stack top of 1 means only the class itself is on the stack, that is, a
				// constructor call with no arguments. Any other count falls through to the
				// invalid-arguments error.
				if(LuaAPI.lua_gettop(L) == 1)
				{
					RockerEventListener gen_ret = new RockerEventListener();
					translator.Push(L, gen_ret);
                    
					return 1;
				}
				
			} catch(System.Exception gen_e) {
				return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
			}
            return LuaAPI.luaL_error(L, "invalid arguments to RockerEventListener constructor!");
            
        }
        
        
        
        
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_OnPointerClick(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                RockerEventListener __cs_obj = (RockerEventListener)translator.FastGetCSObj(L, 1);
                // GetObject is given the target type so it can convert the slot 2 value; the cast
                // throws if the result is some other type, and the catch turns that into a Lua
                // error.
                UnityEngine.EventSystems.PointerEventData _eventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                __cs_obj.OnPointerClick( _eventData );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
            
        }
        
		
		
		
    }
}
