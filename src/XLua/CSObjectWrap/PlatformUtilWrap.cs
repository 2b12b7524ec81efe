/*
 * Exposes a PlatformUtil singleton to Lua through xLua. __Register builds an instance metatable
 * holding 33 methods and a class table whose only static member is the Instance getter;
 * constructing from Lua is refused. Each wrapper is a lua_CSFunction. It reads self from stack
 * slot 1 and any arguments from slot 2 onward, forwards the call to the C# object, pushes at most
 * one result and returns how many values it pushed. A C# exception becomes a Lua error carrying
 * the exception text, so Lua callers can catch failures with pcall. Lua code therefore reaches
 * every method as a colon call on the object returned by Instance.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;
    /// <summary>
    /// Holds only static callbacks and the registration entry point and keeps no state of its own.
    /// Every wrapper looks up the ObjectTranslator for the calling Lua state again on each call, so
    /// the same callbacks work for any state this type is registered in.
    /// </summary>
    public class PlatformUtilWrap 
    {
        /// <summary>
        /// The instance side is registered between BeginObjectRegister and EndObjectRegister, and
        /// the static side between BeginClassRegister and EndClassRegister. The code closes each
        /// Begin with its matching End before the next pair starts.
        /// </summary>
        public static void __Register(IntPtr L)
        {
			// The translator belongs to this Lua state L and is handed to both registration pairs
			// below.
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			System.Type type = typeof(PlatformUtil);
			// After the translator come the metamethod, method, getter and setter counts. The
			// method count, 33, matches the number of METHOD_IDX registrations that follow. The
			// getter and setter counts are zero because no instance properties are registered
			// here.
			Utils.BeginObjectRegister(type, L, translator, 0, 33, 0, 0, -1);
			
			
			// Each string is the name Lua code uses after a colon, so renaming one changes the
			// Lua-facing API without touching the C# method. METHOD_IDX places the callbacks where
			// lookups on instances find them, not on the class table.
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "setDefaultCallUnityObjectName", _m_setDefaultCallUnityObjectName);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "copy2Clipboard", _m_copy2Clipboard);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "pasteByClipboard", _m_pasteByClipboard);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "vibrate", _m_vibrate);
			// This and the three registrations after it each bind a no-argument getter whose
			// string result is pushed back to Lua.
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getDeviceId", _m_getDeviceId);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getImei", _m_getImei);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getLocalMac", _m_getLocalMac);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getAndroidId", _m_getAndroidId);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getGameTag", _m_getGameTag);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getChannel", _m_getChannel);
			// The Lua name is the same string as the C# method name, so Lua scripts must use this
			// exact spelling.
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "isAvilible", _m_isAvilible);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "jumpApp", _m_jumpApp);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getVersionCode", _m_getVersionCode);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getVersionName", _m_getVersionName);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "wechatLogin", _m_wechatLogin);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "wechatPay", _m_wechatPay);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "wechatShare", _m_wechatShare);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "wxLogin", _m_wxLogin);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "toast", _m_toast);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getEntrance", _m_getEntrance);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "wxAppPay", _m_wxAppPay);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "jumpWeChatMiniProgram", _m_jumpWeChatMiniProgram);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "aliAppPay", _m_aliAppPay);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "rewardVideoPlay", _m_rewardVideoPlay);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "installPackage", _m_installPackage);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getPackageSha1", _m_getPackageSha1);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "rewardVideoPlayV2", _m_rewardVideoPlayV2);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getBattery", _m_getBattery);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getBatteryCharge", _m_getBatteryCharge);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "checkIsRunningInEmulator", _m_checkIsRunningInEmulator);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getSimInfo", _m_getSimInfo);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getPhoneModel", _m_getPhoneModel);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "getRatio", _m_getRatio);
			
			// Finishes the instance metatable. No extra indexing hooks are supplied, so lookups on
			// a PlatformUtil value find the methods registered above.
			Utils.EndObjectRegister(type, L, translator, null, null,
			    null, null, null);

		    // Sets up the static side, with __CreateInstance as the constructor callback. The
		    // counts 1, 1, 0 give one class field, one static getter and no static setters.
		    Utils.BeginClassRegister(type, L, __CreateInstance, 1, 1, 0);
			// CLS_GETTER_IDX makes Instance read like a static property. Lua reads it without
			// parentheses and gets the shared object that all the methods above operate on.
			Utils.RegisterFunc(L, Utils.CLS_GETTER_IDX, "Instance", _g_get_Instance);
			
            // Completes the class table. From here on, Lua can read Instance.
            Utils.EndClassRegister(type, L, translator);
        }
		
		
		/// <summary>
		/// Runs when Lua calls the class as a constructor and refuses in every case, so Lua can
		/// only reach the object through Instance. The MonoPInvokeCallback attribute lets native
		/// Lua code call this static method back under AOT compilation.
		/// </summary>
		[MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int __CreateInstance(IntPtr L)
        {
            // luaL_error raises the Lua error and does not return normally. The int return only
            // satisfies the lua_CSFunction signature.
            return LuaAPI.luaL_error(L, "PlatformUtil does not have a constructor!");
        }
		
		
		
		/// <summary>
		/// Stack layout for a colon call: slot 1 holds the PlatformUtil userdata and slot 2 holds
		/// the string. For example, obj:setDefaultCallUnityObjectName('Main') arrives with two
		/// values on the stack. Nothing is pushed back.
		/// </summary>
		[MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_setDefaultCallUnityObjectName(IntPtr L)
        {
            // Everything that can throw sits inside the try, so a C# exception does not unwind
            // through the native Lua frames. The catch turns it into a Lua error instead.
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                // FastGetCSObj fetches the object behind slot 1. If a different type is there, the
                // cast throws InvalidCastException, which the catch reports as a Lua error. A dot
                // call instead of a colon call shifts every argument down one slot.
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                // Arguments are read without checking arity, so any values beyond slot 2 are
                // ignored.
                string _message = LuaAPI.lua_tostring(L, 2);
                
                __cs_obj.setDefaultCallUnityObjectName( _message );
                
                
                
                // Returning zero tells Lua the call produced no results.
                return 0;
            } catch(System.Exception __gen_e) {
                // Concatenating the exception calls its ToString, so the Lua error message carries
                // the exception type, its message and the stack trace.
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same shape as setDefaultCallUnityObjectName: the string in slot 2 goes to copy2Clipboard
        /// and nothing comes back to Lua.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_copy2Clipboard(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _message = LuaAPI.lua_tostring(L, 2);
                
                __cs_obj.copy2Clipboard( _message );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Reads only self. The C# string result is pushed as one Lua value, which Lua receives as
        /// the call's result.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_pasteByClipboard(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.pasteByClipboard(  );
                    // lua_pushstring copies the C# string onto the Lua stack. The stack then holds
                    // exactly one new value above the arguments.
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                // The returned count must equal the number of pushes. Here that is one, so Lua
                // sees one result.
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// The duration in slot 2 is read as a Lua integer and passed on as an int. Nothing is
        /// returned.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_vibrate(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                // A Lua value such as 300 arrives here as the int 300.
                int _duration = LuaAPI.xlua_tointeger(L, 2);
                
                __cs_obj.vibrate( _duration );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// getDeviceId, getImei, getLocalMac, getAndroidId, getGameTag and getChannel all take only
        /// self and push one string result.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getDeviceId(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    // The C# call runs before anything is pushed, so if it throws, no partial
                    // result is left on the stack.
                    var gen_ret = __cs_obj.getDeviceId(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same shape as getDeviceId, forwarding to getImei.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getImei(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getImei(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same shape as getDeviceId, forwarding to getLocalMac.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getLocalMac(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getLocalMac(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same shape as getDeviceId, forwarding to getAndroidId.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getAndroidId(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getAndroidId(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same shape as getDeviceId, forwarding to getGameTag.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getGameTag(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getGameTag(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same shape as getDeviceId, forwarding to getChannel.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getChannel(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getChannel(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// The package name comes from slot 2. The bool result is pushed with lua_pushboolean, so
        /// Lua gets true or false rather than a number.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_isAvilible(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _pkgName = LuaAPI.lua_tostring(L, 2);
                    
                    var gen_ret = __cs_obj.isAvilible( _pkgName );
                    LuaAPI.lua_pushboolean(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes the same slot 2 package name as isAvilible but returns nothing, so Lua cannot tell
        /// from the return value whether the jump took place.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_jumpApp(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _pkgName = LuaAPI.lua_tostring(L, 2);
                
                __cs_obj.jumpApp( _pkgName );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// getVersionCode returns an integer, so xlua_pushinteger is used and Lua receives a
        /// number. getVersionName below pushes a string.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getVersionCode(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getVersionCode(  );
                    LuaAPI.xlua_pushinteger(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes only self and pushes the version name as a string.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getVersionName(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getVersionName(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Reads two strings in parameter order: slot 2 is gameObjName and slot 3 is methodName.
        /// Nothing checks them, so swapping them in the Lua call swaps them here too.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_wechatLogin(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _gameObjName = LuaAPI.lua_tostring(L, 2);
                string _methodName = LuaAPI.lua_tostring(L, 3);
                
                __cs_obj.wechatLogin( _gameObjName, _methodName );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same two-slot shape as wechatLogin, except that slot 3 carries msg instead of a method
        /// name.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_wechatPay(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _gameObjName = LuaAPI.lua_tostring(L, 2);
                string _msg = LuaAPI.lua_tostring(L, 3);
                
                __cs_obj.wechatPay( _gameObjName, _msg );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes mixed arguments: slot 2 is read as a string and slot 3 as an integer. For example,
        /// obj:wechatShare('text', 1) passes 1 as shareType.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_wechatShare(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _message = LuaAPI.lua_tostring(L, 2);
                int _shareType = LuaAPI.xlua_tointeger(L, 3);
                
                __cs_obj.wechatShare( _message, _shareType );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes no arguments beyond self. Any extra Lua values are left unread.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_wxLogin(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                
                __cs_obj.wxLogin(  );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Passes the string in slot 2 to toast and returns nothing.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_toast(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _str = LuaAPI.lua_tostring(L, 2);
                
                __cs_obj.toast( _str );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes only self and pushes the string returned by getEntrance.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getEntrance(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getEntrance(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// The JSON text in slot 2 is passed through as a plain string. This wrapper does not parse
        /// or validate it.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_wxAppPay(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _jsonStr = LuaAPI.lua_tostring(L, 2);
                
                __cs_obj.wxAppPay( _jsonStr );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Order matters: slot 2 is data and slot 3 is wxid, matching the C# parameter order.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_jumpWeChatMiniProgram(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _data = LuaAPI.lua_tostring(L, 2);
                string _wxid = LuaAPI.lua_tostring(L, 3);
                
                __cs_obj.jumpWeChatMiniProgram( _data, _wxid );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Passes the single string in slot 2 to aliAppPay and returns nothing.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_aliAppPay(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _message = LuaAPI.lua_tostring(L, 2);
                
                __cs_obj.aliAppPay( _message );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Reads two strings from slots 2 and 3 and binds them by position to gameObjName and
        /// mothodName.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_rewardVideoPlay(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _gameObjName = LuaAPI.lua_tostring(L, 2);
                string _mothodName = LuaAPI.lua_tostring(L, 3);
                
                __cs_obj.rewardVideoPlay( _gameObjName, _mothodName );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// The path string in slot 2 goes to installPackage. No result is returned.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_installPackage(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _apkPath = LuaAPI.lua_tostring(L, 2);
                
                __cs_obj.installPackage( _apkPath );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes only self and pushes getPackageSha1's string result.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getPackageSha1(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getPackageSha1(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes the most arguments of any method here: four strings in slots 2 to 5. For example,
        /// obj:rewardVideoPlayV2(a, b, c, d) maps a to gameObjName, b to methodName, c to sid and d
        /// to userID.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_rewardVideoPlayV2(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                string _gameObjName = LuaAPI.lua_tostring(L, 2);
                string _methodName = LuaAPI.lua_tostring(L, 3);
                string _sid = LuaAPI.lua_tostring(L, 4);
                string _userID = LuaAPI.lua_tostring(L, 5);
                
                __cs_obj.rewardVideoPlayV2( _gameObjName, _methodName, _sid, _userID );
                
                
                
                return 0;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// The int from getBattery is pushed with xlua_pushinteger, so Lua receives a number.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getBattery(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getBattery(  );
                    LuaAPI.xlua_pushinteger(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Same integer path as getBattery, for getBatteryCharge.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getBatteryCharge(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getBatteryCharge(  );
                    LuaAPI.xlua_pushinteger(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// The result is pushed as an integer, not a boolean. In Lua, 0 is truthy, so a caller
        /// writing `if result then` always takes the branch and must compare the number instead.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_checkIsRunningInEmulator(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.checkIsRunningInEmulator(  );
                    LuaAPI.xlua_pushinteger(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes only self and pushes getSimInfo's string.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getSimInfo(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getSimInfo(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// Takes only self and pushes getPhoneModel's string.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getPhoneModel(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getPhoneModel(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        /// <summary>
        /// getRatio's result is pushed as a string, so Lua code needing a number has to convert it.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _m_getRatio(IntPtr L)
        {
            try {
            		ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
                PlatformUtil __cs_obj = (PlatformUtil)translator.FastGetCSObj(L, 1);
                    
                    var gen_ret = __cs_obj.getRatio(  );
                    LuaAPI.lua_pushstring(L, gen_ret);
                
                
                
                return 1;
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
        }
        
        
        
        
        /// <summary>
        /// Static getter bound to Instance. It reads no arguments and pushes the current
        /// PlatformUtil.Instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
        static int _g_get_Instance(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    // Push wraps the C# object for Lua, so later colon calls on it resolve to the
			    // methods registered above.
			    translator.Push(L, PlatformUtil.Instance);
                
            } catch(System.Exception __gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + __gen_e);
            }
            // The return sits after the try because the catch already returns. Reaching this line
            // means one value was pushed.
            return 1;
        }
    }
}
