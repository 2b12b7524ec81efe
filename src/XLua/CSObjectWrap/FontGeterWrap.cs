/*
 * Exposes FontGeter to Lua through xLua: __Register installs a constructor, one instance method
 * and getter/setter pairs for fontTagList and fonts in the type's Lua tables. Each member callback
 * looks up the ObjectTranslator for the calling Lua state and reads the target FontGeter from Lua
 * stack slot 1. Results are pushed back onto the stack. Any C# exception is turned into a Lua
 * error carrying the exception text. The callbacks keep no state of their own between calls.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    public class FontGeterWrap
    {
        public static void __Register(System.IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            System.Type type = typeof(FontGeter);
            // The trailing counts 0, 1, 2, 2 match what follows: no metamethods, one method, two
            // getters and two setters.
            Utils.BeginObjectRegister(type, L, translator, 0, 1, 2, 2);
            
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getFont", _m_getFont);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "fontTagList", _g_get_fontTagList);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "fonts", _g_get_fonts);
            
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "fontTagList", _s_set_fontTagList);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "fonts", _s_set_fonts);
            
			Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);

			// Installs __CreateInstance as the constructor behind the Lua-side class table; there
			// are no static getters or setters.
			Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
			
			Utils.EndClassRegister(type, L, translator);
        }
        
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CreateInstance(System.IntPtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Calling the class table from Lua passes the table itself as the only argument.
                // So FontGeter() with no extra arguments is the only accepted form, and anything
                // else falls through to the invalid-arguments error below.
                if (LuaAPI.lua_gettop(L) == 1)
                {
                    var gen_ret = new FontGeter();
                    translator.Push(L, gen_ret);
                    return 1;
                }
            }
            catch(System.Exception gen_e) 
            {
                // luaL_error raises a Lua error rather than returning normally; the int return
                // only satisfies the C# signature.
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
            }
            return LuaDLL.Lua.luaL_error(L, "invalid arguments to FontGeter constructor!");
            
        }
        
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_getFont(System.IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                
                    FontGeter gen_to_be_invoked = (FontGeter)translator.FastGetCSObj(L, 1);
                    // A Lua number in slot 2 is converted to its string form here before being
                    // used as the lookup key.
                    string _key = LuaAPI.lua_tostring(L, 2);
                    
                        UnityEngine.Font gen_ret = gen_to_be_invoked.getFont( _key );
                        translator.Push(L, gen_ret);
                    
                    
                    
                    // One result is reported, so Lua receives the pushed Font as the call's single
                    // return value.
                    return 1;
                
            }
            catch(System.Exception gen_e) {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
            }
        }
        
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_fontTagList(System.IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                FontGeter gen_to_be_invoked = (FontGeter)translator.FastGetCSObj(L, 1);
                translator.Push(L, gen_to_be_invoked.fontTagList);
            } catch(System.Exception gen_e) {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
            }
            // Getters report one result: the member value pushed inside the try block.
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_fonts(System.IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                FontGeter gen_to_be_invoked = (FontGeter)translator.FastGetCSObj(L, 1);
                translator.Push(L, gen_to_be_invoked.fonts);
            } catch(System.Exception gen_e) {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_fontTagList(System.IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                FontGeter gen_to_be_invoked = (FontGeter)translator.FastGetCSObj(L, 1);
                // The new value is taken from slot 2 and converted to string[] by the translator
                // before assignment.
                gen_to_be_invoked.fontTagList = (string[])translator.GetObject(L, 2, typeof(string[]));
            } catch(System.Exception gen_e) {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
            }
            // Setters leave nothing on the stack for Lua, so they report zero results.
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_fonts(System.IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                FontGeter gen_to_be_invoked = (FontGeter)translator.FastGetCSObj(L, 1);
                // Same pattern as the fontTagList setter, converting slot 2 to a Font array.
                gen_to_be_invoked.fonts = (UnityEngine.Font[])translator.GetObject(L, 2, typeof(UnityEngine.Font[]));
            } catch(System.Exception gen_e) {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
    }
}
