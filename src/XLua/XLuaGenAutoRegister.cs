// Generated-style glue: registers the wrappers in CSObjectWrap and the interface bridge with each LuaEnv, and the enum pushers the wrappers call.
using System;
using XLua.CSObjectWrap;

namespace XLua.CSObjectWrap
{
    // LuaEnv finds this class by name and runs its static constructor once.
    public class XLua_Gen_Initer_Register__
    {
        static XLua_Gen_Initer_Register__()
        {
            // AddIniter queues Init, so each LuaEnv created afterwards runs it with that
            // environment's translator.
            LuaEnv.AddIniter(Init);
        }

        static void Init(LuaEnv luaenv, ObjectTranslator translator)
        {
            // DelayWrapLoader stores each wrapper's __Register and runs it only when Lua first
            // touches the type, not when the LuaEnv starts.
            translator.DelayWrapLoader(typeof(PlatformUtil), PlatformUtilWrap.__Register);
            translator.DelayWrapLoader(typeof(SkyForceMgr), SkyForceMgrWrap.__Register);
            translator.DelayWrapLoader(typeof(FontGeter), FontGeterWrap.__Register);
            translator.DelayWrapLoader(typeof(RockerEventListener), RockerEventListenerWrap.__Register);
            // Enums are registered like classes, so Lua reads their members as fields of the type.
            translator.DelayWrapLoader(typeof(CommunicationType), CommunicationTypeWrap.__Register);
            translator.DelayWrapLoader(typeof(SendAdapteType), SendAdapteTypeWrap.__Register);
            translator.DelayWrapLoader(typeof(UnityEngine.ParticleSystemGradientMode), UnityEngineParticleSystemGradientModeWrap.__Register);
            translator.DelayWrapLoader(typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType), EnhancedUIEnhancedScrollerEnhancedScrollerTweenTypeWrap.__Register);
            // An interface bridge, unlike a wrapper, lets a Lua table be passed where C# expects
            // IEnhancedScrollerDelegate; __Create wraps that table in an object implementing the
            // interface.
            translator.AddInterfaceBridgeCreator(typeof(EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate), EnhancedUIEnhancedScrollerIEnhancedScrollerDelegateBridge.__Create);
        }
    }
}

namespace XLua
{
    /// <summary>
    /// Each method forwards the Lua state pointer L and the value unchanged to translator.Push.
    /// </summary>
    public static class ObjectTranslatorGenExtensions
    {
        public static void PushCommunicationType(this ObjectTranslator translator, IntPtr L, CommunicationType val) { translator.Push(L, val); }
        public static void PushSendAdapteType(this ObjectTranslator translator, IntPtr L, SendAdapteType val) { translator.Push(L, val); }
        public static void PushUnityEngineParticleSystemGradientMode(this ObjectTranslator translator, IntPtr L, UnityEngine.ParticleSystemGradientMode val) { translator.Push(L, val); }
        public static void PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(this ObjectTranslator translator, IntPtr L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType val) { translator.Push(L, val); }
    }
}
