// Stand-in for the XLua runtime's LuaBase, LuaTable and LuaFunction: C# handles on Lua values, and interface bridges built at run time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public abstract class LuaBase : IDisposable
    {
        protected internal int luaReference;
        protected internal LuaEnv luaEnv;
        bool disposed;

        public LuaBase(int reference, LuaEnv luaenv)
        {
            luaReference = reference;
            luaEnv = luaenv;
        }

        ~LuaBase()
        {
            if (!disposed && luaEnv.L != IntPtr.Zero) luaEnv.Release(luaReference);
        }

        public virtual void Dispose()
        {
            if (!disposed && luaEnv.L != IntPtr.Zero) LuaAPI.luaL_unref(luaEnv.L, LuaAPI.LUA_REGISTRYINDEX, luaReference);
            disposed = true;
            GC.SuppressFinalize(this);
        }

        internal IntPtr State
        {
            get
            {
                if (luaEnv.L == IntPtr.Zero) throw new ObjectDisposedException("LuaEnv");
                return luaEnv.L;
            }
        }

        // Pushes the value and returns the stack top below it.
        internal int Push(IntPtr L)
        {
            int top = LuaAPI.lua_gettop(L);
            LuaAPI.lua_getref(L, luaReference);
            return top;
        }

        internal static object First(object[] results, Type type)
        {
            if (type == typeof(void)) return null;
            return results.Length > 0 ? results[0] : type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        // table:name(args...) for the interface bridges: the table is passed as self.
        protected object CallMember(string name, Type returnType, object[] args)
        {
            IntPtr L = State;
            int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            Push(L);
            LuaAPI.lua_pushstring(L, name);
            if (LuaAPI.xlua_pgettable(L, -2) != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
            if (!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.lua_pushstring(L, "no such function " + name);
                luaEnv.ThrowExceptionFromError(errFunc - 1);
            }
            LuaAPI.lua_rotate(L, -2, 1); // the function, then the table as self
            foreach (object a in args) luaEnv.translator.Push(L, a);
            return First(luaEnv.PCall(args.Length + 1, errFunc, returnType == typeof(void) ? null : returnType), returnType);
        }

        static readonly Dictionary<Type, Func<int, LuaEnv, LuaBase>> bridges = new Dictionary<Type, Func<int, LuaEnv, LuaBase>>();
        static ModuleBuilder module;

        // A class deriving LuaBase that implements the interface: each method calls CallMember.
        internal static Func<int, LuaEnv, LuaBase> BridgeFor(Type itf)
        {
            Func<int, LuaEnv, LuaBase> make;
            if (bridges.TryGetValue(itf, out make)) return make;
            if (module == null)
                module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("LuaBridges"), AssemblyBuilderAccess.Run).DefineDynamicModule("LuaBridges");
            var tb = module.DefineType("LuaBridge." + itf.FullName, TypeAttributes.Public | TypeAttributes.Sealed, typeof(LuaBase), new[] { itf });
            var ctorArgs = new[] { typeof(int), typeof(LuaEnv) };
            var il = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ctorArgs).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Call, typeof(LuaBase).GetConstructor(ctorArgs));
            il.Emit(OpCodes.Ret);
            var call = typeof(LuaBase).GetMethod("CallMember", BindingFlags.Instance | BindingFlags.NonPublic);
            // Every interface method, inherited ones included, becomes a call to the Lua function
            // of the same name, so property accessors call functions named get_X or set_X; XLua's
            // own bridges map interface properties to table fields instead.
            foreach (var m in itf.GetMethods().Concat(itf.GetInterfaces().SelectMany(i => i.GetMethods())))
            {
                var ps = m.GetParameters();
                var mb = tb.DefineMethod(m.DeclaringType.Name + "." + m.Name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.HideBySig
                    | MethodAttributes.NewSlot | MethodAttributes.Final, m.ReturnType, ps.Select(p => p.ParameterType).ToArray());
                il = mb.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, m.Name);
                il.Emit(OpCodes.Ldtoken, m.ReturnType);
                il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
                il.Emit(OpCodes.Ldc_I4, ps.Length);
                il.Emit(OpCodes.Newarr, typeof(object));
                for (int i = 0; i < ps.Length; i++)
                {
                    il.Emit(OpCodes.Dup);
                    il.Emit(OpCodes.Ldc_I4, i);
                    il.Emit(OpCodes.Ldarg, i + 1);
                    if (ps[i].ParameterType.IsValueType) il.Emit(OpCodes.Box, ps[i].ParameterType);
                    il.Emit(OpCodes.Stelem_Ref);
                }
                il.Emit(OpCodes.Call, call);
                if (m.ReturnType == typeof(void)) il.Emit(OpCodes.Pop);
                else il.Emit(OpCodes.Unbox_Any, m.ReturnType);
                il.Emit(OpCodes.Ret);
                tb.DefineMethodOverride(mb, m);
            }
            var ctor = tb.CreateType().GetConstructor(ctorArgs);
            return bridges[itf] = (r, env) => (LuaBase)ctor.Invoke(new object[] { r, env });
        }
    }

    public class LuaTable : LuaBase
    {
        public LuaTable(int reference, LuaEnv luaenv) : base(reference, luaenv) { }

        // Leaves t[key] on top of the stack; returns the top to restore.
        int GetField<TKey>(TKey key, out IntPtr L)
        {
            L = State;
            int top = Push(L);
            luaEnv.translator.Push(L, key);
            if (LuaAPI.xlua_pgettable(L, -2) != 0) luaEnv.ThrowExceptionFromError(top);
            return top;
        }

        public TValue Get<TKey, TValue>(TKey key)
        {
            IntPtr L;
            int top = GetField(key, out L);
            var value = (TValue)luaEnv.translator.GetObject(L, -1, typeof(TValue));
            LuaAPI.lua_settop(L, top);
            return value;
        }

        public void Get<TKey, TValue>(TKey key, out TValue value) { value = Get<TKey, TValue>(key); }

        public TValue Get<TValue>(string key) { return Get<string, TValue>(key); }

        public bool ContainsKey<TKey>(TKey key)
        {
            IntPtr L;
            int top = GetField(key, out L);
            bool found = LuaAPI.lua_type(L, -1) != LuaTypes.LUA_TNIL;
            LuaAPI.lua_settop(L, top);
            return found;
        }

        void CallHelper(int helperRef, object key, object value)
        {
            IntPtr L = State;
            int top = LuaAPI.lua_gettop(L);
            LuaAPI.lua_getref(L, helperRef);
            Push(L);
            luaEnv.translator.Push(L, key);
            luaEnv.translator.Push(L, value);
            if (LuaAPI.lua_pcall(L, 3, 0, 0) != 0) luaEnv.ThrowExceptionFromError(top);
        }

        public void Set<TKey, TValue>(TKey key, TValue value) { CallHelper(luaEnv.translator.setRef, key, value); }

        // Sets a dotted path ("a.b.c"); the tables on the way must exist.
        public void SetInPath<T>(string path, T value) { CallHelper(luaEnv.translator.setPathRef, path, value); }

        public int Length
        {
            get
            {
                IntPtr L = State;
                int top = Push(L);
                int n = (int)LuaAPI.lua_rawlen(L, -1);
                LuaAPI.lua_settop(L, top);
                return n;
            }
        }

        public IEnumerable<object> GetKeys()
        {
            IntPtr L = State;
            int top = Push(L);
            var keys = new List<object>();
            LuaAPI.lua_pushnil(L);
            while (LuaAPI.lua_next(L, -2) != 0)
            {
                keys.Add(luaEnv.translator.GetObject(L, -2, typeof(object)));
                LuaAPI.lua_settop(L, -2);
            }
            LuaAPI.lua_settop(L, top);
            return keys;
        }

        public void SetMetaTable(LuaTable metaTable)
        {
            IntPtr L = State;
            int top = Push(L);
            metaTable.Push(L);
            LuaAPI.lua_setmetatable(L, -2);
            LuaAPI.lua_settop(L, top);
        }
    }

    public class LuaFunction : LuaBase
    {
        public LuaFunction(int reference, LuaEnv luaenv) : base(reference, luaenv) { }

        public object[] Call(params object[] args) { return Call(args, null); }

        internal object[] Call(object[] args, Type firstType)
        {
            args = args ?? new object[0];
            IntPtr L = State;
            int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            Push(L);
            foreach (object a in args) luaEnv.translator.Push(L, a);
            return luaEnv.PCall(args.Length, errFunc, firstType);
        }

        // The body of the delegates that ObjectTranslator builds over Lua functions.
        internal object Invoke(Type returnType, object[] args)
        {
            return First(Call(args, returnType == typeof(void) ? null : returnType), returnType);
        }
    }
}
