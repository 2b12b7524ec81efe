// Stand-in for the XLua runtime's LuaEnv and LuaException: one Lua 5.4 state with the CS table, custom loaders for require and protected calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using XLua.LuaDLL;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);

        // The project's generated glue registers its wrappers through this class's static constructor.
        const string IniterTypeName = "XLua.CSObjectWrap.XLua_Gen_Initer_Register__";
        static readonly List<Action<LuaEnv, ObjectTranslator>> initers = new List<Action<LuaEnv, ObjectTranslator>>();
        static bool initerFound;

        // Results: the wrapper that turns a C# function's (ErrorMark, message) into error(), the
        // __index/__newindex makers, protected get/set/set-in-path, the error handler, the searcher
        // installer and the weak cache of object userdata.
        const string Helpers = @"
local E = ...
function typeof(cls) return cls.UnderlyingSystemType end -- the global: a class table's System.Type
local function chk(...) if ... == E then error((select(2, ...)), 2) end return ... end
return function(f) return function(...) return chk(f(...)) end end,
  function(m, g, fb) return function(o, k) local v = m[k] if v ~= nil then return v end v = g[k] if v then return v(o) end return fb(o, k) end end,
  function(s, fb) return function(o, k, v) local f = s[k] if f then f(o, v) else fb(o, k, v) end end end,
  function(t, k) return t[k] end,
  function(t, k, v) t[k] = v end,
  function(t, path, v) local p, k = path:match('^(.*)%.([^.]*)$') if p then for s in p:gmatch('[^.]+') do t = t[s] end end t[k or path] = v end,
  function(e) return debug.traceback(tostring(e), 2) end,
  function(f) table.insert(package.searchers, 2, f) end,
  setmetatable({}, {__mode = 'v'})";

        public IntPtr L;
        public ObjectTranslator translator;
        public int errorFuncRef;
        readonly LuaTable global;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        readonly Queue<int> released = new Queue<int>();

        public static void AddIniter(Action<LuaEnv, ObjectTranslator> initer) { initers.Add(initer); }

        public LuaEnv()
        {
            L = LuaAPI.luaL_newstate();
            LuaAPI.luaL_openlibs(L);
            translator = new ObjectTranslator(this);
            ObjectTranslatorPool.Instance.Add(L, translator);
            byte[] helpers = Encoding.UTF8.GetBytes(Helpers);
            LuaAPI.luaL_loadbufferx(L, helpers, (UIntPtr)helpers.Length, "=helpers", null);
            LuaAPI.lua_pushlightuserdata(L, LuaAPI.ErrorMark);
            LuaAPI.lua_pcall(L, 1, 9, 0);
            var t = translator;
            t.cacheRef = Ref();
            int addSearcher = Ref();
            errorFuncRef = Ref();
            t.setPathRef = Ref(); t.setRef = Ref(); t.getRef = Ref();
            t.newindexRef = Ref(); t.indexRef = Ref(); t.wrapRef = Ref();

            // Only the custom-loader searcher is installed here. xLua's LuaEnv also adds searchers
            // for its built-in libraries and, under Unity, for Resources and StreamingAssets.
            LuaAPI.lua_getref(L, addSearcher);
            t.PushCSFunction(L, Search);
            LuaAPI.lua_pcall(L, 1, 0, 0);
            t.PushNamespace(L, "");
            LuaAPI.lua_setglobal(L, "CS");
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, 2);
            global = new LuaTable(Ref(), this);

            if (!initerFound)
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type initer = asm.GetType(IniterTypeName, false);
                    if (initer == null) continue;
                    RuntimeHelpers.RunClassConstructor(initer.TypeHandle);
                    initerFound = true;
                }
            foreach (var initer in initers) initer(this, translator);
        }

        int Ref() { return LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX); }

        public LuaTable Global { get { return global; } }

        // Lua memory in use, in KB.
        public int Memroy { get { return LuaAPI.lua_gc(L, 3, 0); } }

        public void AddLoader(CustomLoader loader) { loaders.Add(loader); }

        // The package.searchers entry that asks the custom loaders, in the order they were added.
        int Search(IntPtr L)
        {
            string name = LuaAPI.lua_tostring(L, 1);
            try
            {
                foreach (var loader in loaders)
                {
                    string path = name;
                    byte[] code = loader(ref path);
                    if (code == null) continue;
                    if (LuaAPI.luaL_loadbufferx(L, code, (UIntPtr)code.Length, "@" + path, null) != 0)
                        return LuaAPI.luaL_error(L, "error loading module " + name + " from CustomLoader, " + LuaAPI.lua_tostring(L, -1));
                    LuaAPI.lua_pushstring(L, path);
                    return 2;
                }
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception in CustomLoader: " + e);
            }
            LuaAPI.lua_pushstring(L, "\n\tno such file '" + name + "' in CustomLoaders!");
            return 1;
        }

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            return DoString(Encoding.UTF8.GetBytes(chunk), chunkName, env);
        }

        public object[] DoString(byte[] chunk, string chunkName = "chunk", LuaTable env = null)
        {
            int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
            if (LuaAPI.luaL_loadbufferx(L, chunk, (UIntPtr)chunk.Length, chunkName, null) != 0)
                ThrowExceptionFromError(errFunc - 1);
            if (env != null)
            {
                LuaAPI.lua_getref(L, env.luaReference);
                LuaAPI.lua_setupvalue(L, -2, 1); // the chunk's _ENV
            }
            return PCall(0, errFunc, null);
        }

        // Calls the function and nArgs arguments above errFunc; the first result is converted to
        // firstType, the others to their natural C# type.
        internal object[] PCall(int nArgs, int errFunc, Type firstType)
        {
            if (LuaAPI.lua_pcall(L, nArgs, LuaAPI.LUA_MULTRET, errFunc) != 0) ThrowExceptionFromError(errFunc - 1);
            var results = new object[LuaAPI.lua_gettop(L) - errFunc];
            for (int i = 0; i < results.Length; i++)
                results[i] = translator.GetObject(L, errFunc + 1 + i, i == 0 && firstType != null ? firstType : typeof(object));
            LuaAPI.lua_settop(L, errFunc - 1);
            return results;
        }

        public void ThrowExceptionFromError(int oldTop)
        {
            object err = translator.GetObject(L, -1, typeof(object));
            LuaAPI.lua_settop(L, oldTop);
            throw new LuaException(err == null ? "unknown lua error" : err.ToString());
        }

        public LuaTable NewTable()
        {
            LuaAPI.lua_createtable(L, 0, 0);
            return new LuaTable(Ref(), this);
        }

        // References dropped by finalizers (another thread) are freed here.
        internal void Release(int reference) { lock (released) released.Enqueue(reference); }

        public void Tick()
        {
            if (L == IntPtr.Zero) return;
            lock (released)
                while (released.Count > 0) LuaAPI.luaL_unref(L, LuaAPI.LUA_REGISTRYINDEX, released.Dequeue());
        }

        public void Dispose()
        {
            // This stub closes the state even while delegates made from Lua functions are still
            // alive. xLua's Dispose throws an InvalidOperationException in that case instead of
            // closing.
            if (L == IntPtr.Zero) return;
            LuaAPI.lua_close(L);
            ObjectTranslatorPool.Instance.Remove(L);
            L = IntPtr.Zero;
        }
    }
}
