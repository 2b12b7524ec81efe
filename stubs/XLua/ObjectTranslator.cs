// Stand-in for the XLua runtime's ObjectTranslator and ObjectTranslatorPool: C# values to and from Lua, type metatables (generated wrappers or reflection) and the CS table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using XLua.LuaDLL;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public class ObjectTranslatorPool
    {
        public static readonly ObjectTranslatorPool Instance = new ObjectTranslatorPool();
        readonly Dictionary<IntPtr, ObjectTranslator> translators = new Dictionary<IntPtr, ObjectTranslator>();

        internal void Add(IntPtr L, ObjectTranslator translator) { translators[L] = translator; }
        internal void Remove(IntPtr L) { translators.Remove(L); }

        public ObjectTranslator Find(IntPtr L)
        {
            ObjectTranslator translator;
            if (translators.TryGetValue(L, out translator)) return translator;
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, 1); // a coroutine: look up by its main thread
            IntPtr main = LuaAPI.lua_tothread(L, -1);
            LuaAPI.lua_settop(L, -2);
            return translators[main];
        }
    }

    public class ObjectTranslator
    {
        const BindingFlags Inst = BindingFlags.Public | BindingFlags.Instance, Stat = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        static readonly Dictionary<Type, Func<LuaFunction, Delegate>> delegateMakers = new Dictionary<Type, Func<LuaFunction, Delegate>>();

        readonly LuaEnv luaEnv;
        internal int wrapRef, indexRef, newindexRef, getRef, setRef, setPathRef, cacheRef;
        int nsMetaRef;
        readonly List<object> objects = new List<object>();
        readonly Stack<int> freeIds = new Stack<int>();
        readonly Dictionary<object, int> objectIds = new Dictionary<object, int>(new IdentityComparer());
        readonly Dictionary<Type, int> metaRefs = new Dictionary<Type, int>(), classRefs = new Dictionary<Type, int>();
        readonly Dictionary<Type, Action<IntPtr>> wrapLoaders = new Dictionary<Type, Action<IntPtr>>();
        readonly Dictionary<Type, Func<int, LuaEnv, LuaBase>> bridgeCreators = new Dictionary<Type, Func<int, LuaEnv, LuaBase>>();
        readonly Dictionary<KeyValuePair<IntPtr, Type>, WeakReference> delegates = new Dictionary<KeyValuePair<IntPtr, Type>, WeakReference>();
        readonly List<lua_CSFunction> keepAlive = new List<lua_CSFunction>();
        HashSet<string> namespaces;
        int assemblyCount;

        internal ObjectTranslator(LuaEnv env) { luaEnv = env; }

        // Objects are cached by identity (enums by value), so the same object gets the same userdata.
        class IdentityComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return a is Enum ? a.Equals(b) : ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return o is Enum ? o.GetHashCode() : RuntimeHelpers.GetHashCode(o); }
        }

        public void DelayWrapLoader(Type type, Action<IntPtr> loader) { wrapLoaders[type] = loader; }

        public void AddInterfaceBridgeCreator(Type type, Func<int, LuaEnv, LuaBase> creator) { bridgeCreators[type] = creator; }

        // Pushes a C# function wrapped in the Lua closure that raises its luaL_error results.
        internal void PushCSFunction(IntPtr L, lua_CSFunction fn)
        {
            keepAlive.Add(fn);
            LuaAPI.lua_getref(L, wrapRef);
            LuaAPI.lua_pushcclosure(L, fn, 0);
            LuaAPI.lua_pcall(L, 1, 1, 0);
        }

        static int Error(IntPtr L, Exception e)
        {
            return LuaAPI.luaL_error(L, "c# exception:" + (e is TargetInvocationException ? e.InnerException : e));
        }

        static int Ref(IntPtr L, int idx)
        {
            LuaAPI.lua_pushvalue(L, idx);
            return LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
        }

        // ---- C# to Lua ----

        public void Push(IntPtr L, object o)
        {
            if (o == null) { LuaAPI.lua_pushnil(L); return; }
            if (!(o is Enum))
                switch (Type.GetTypeCode(o.GetType()))
                {
                    case TypeCode.Boolean: LuaAPI.lua_pushboolean(L, (bool)o); return;
                    case TypeCode.String: LuaAPI.lua_pushstring(L, (string)o); return;
                    // A decimal goes to Lua as a double here, so digits beyond a double's
                    // precision are lost. xLua pushes a decimal as a userdata of its own that
                    // keeps the full value.
                    case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: LuaAPI.lua_pushnumber(L, Convert.ToDouble(o)); return;
                    case TypeCode.UInt64: LuaAPI.lua_pushint64(L, unchecked((long)(ulong)o)); return;
                    case TypeCode.Char: case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                    case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: LuaAPI.lua_pushint64(L, Convert.ToInt64(o)); return;
                }
            if (o is byte[]) { LuaAPI.lua_pushbytes(L, (byte[])o); return; }
            if (o is LuaBase) { LuaAPI.lua_getref(L, ((LuaBase)o).luaReference); return; }
            Type type = o.GetType();
            bool cached = !type.IsValueType || type.IsEnum;
            int id;
            if (cached && objectIds.TryGetValue(o, out id))
            {
                LuaAPI.lua_getref(L, cacheRef);
                if (LuaAPI.lua_rawgeti(L, -1, id) != (int)LuaTypes.LUA_TNIL) { LuaAPI.lua_remove(L, -2); return; }
                LuaAPI.lua_settop(L, -3); // collected but not finalized yet: a new userdata
            }
            int meta = GetMetaRef(L, type);
            id = freeIds.Count > 0 ? freeIds.Pop() : objects.Count;
            if (id == objects.Count) objects.Add(o); else objects[id] = o;
            if (cached) objectIds[o] = id;
            Marshal.WriteInt32(LuaAPI.lua_newuserdatauv(L, (UIntPtr)4, 0), id);
            LuaAPI.lua_getref(L, meta);
            LuaAPI.lua_setmetatable(L, -2);
            if (!cached) return;
            LuaAPI.lua_getref(L, cacheRef);
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_rawseti(L, -2, id);
            LuaAPI.lua_settop(L, -2);
        }

        // __gc of object userdata: frees the slot (the weak cache entry is already gone).
        internal int Gc(IntPtr L)
        {
            int id = Marshal.ReadInt32(LuaAPI.lua_touserdata(L, 1)), current;
            object o = objects[id];
            if (o != null && objectIds.TryGetValue(o, out current) && current == id) objectIds.Remove(o);
            objects[id] = null;
            freeIds.Push(id);
            return 0;
        }

        int GetMetaRef(IntPtr L, Type type)
        {
            if (!metaRefs.ContainsKey(type)) Register(L, type);
            return metaRefs[type];
        }

        internal void PushClass(IntPtr L, Type type)
        {
            if (!classRefs.ContainsKey(type)) Register(L, type);
            LuaAPI.lua_getref(L, classRefs[type]);
        }

        // Fills the type's object metatable and class table: by its generated wrapper if one was
        // registered, otherwise empty (every member is then found by reflection).
        void Register(IntPtr L, Type type)
        {
            Action<IntPtr> loader;
            if (wrapLoaders.TryGetValue(type, out loader)) { loader(L); return; }
            Utils.BeginObjectRegister(type, L, this, 0, 0, 0, 0);
            Utils.EndObjectRegister(type, L, this, null, null, null, null, null);
            Utils.BeginClassRegister(type, L, null, 0, 0, 0);
            Utils.EndClassRegister(type, L, this);
        }

        // ---- Lua to C# ----

        public object FastGetCSObj(IntPtr L, int idx)
        {
            return objects[Marshal.ReadInt32(LuaAPI.lua_touserdata(L, idx))];
        }

        bool IsCSObj(IntPtr L, int idx)
        {
            if (LuaAPI.lua_type(L, idx) != LuaTypes.LUA_TUSERDATA || LuaAPI.lua_getmetatable(L, idx) == 0) return false;
            LuaAPI.lua_pushstring(L, "__cs");
            LuaAPI.lua_rawget(L, -2);
            bool ours = LuaAPI.lua_toboolean(L, -1);
            LuaAPI.lua_settop(L, -3);
            return ours;
        }

        public void Get<T>(IntPtr L, int idx, out T value) { value = (T)GetObject(L, idx, typeof(T)); }

        static bool IsNumber(Type t)
        {
            var code = Type.GetTypeCode(t);
            return !t.IsEnum && code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        // Whether the Lua value at idx can become a t (overload choice); strict also asks a Lua
        // integer for an integral type and a Lua float for a floating one.
        bool Fits(IntPtr L, int idx, Type t, bool strict)
        {
            LuaTypes lt = LuaAPI.lua_type(L, idx);
            if (lt == LuaTypes.LUA_TNIL || lt == LuaTypes.LUA_TNONE) return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(object)) return true;
            switch (lt)
            {
                case LuaTypes.LUA_TNUMBER:
                    return t.IsEnum || IsNumber(t) && (!strict || (LuaAPI.lua_isinteger(L, idx) != 0) == (Type.GetTypeCode(t) < TypeCode.Single));
                case LuaTypes.LUA_TSTRING: return t == typeof(string) || t == typeof(byte[]);
                case LuaTypes.LUA_TBOOLEAN: return t == typeof(bool);
                case LuaTypes.LUA_TFUNCTION: return t == typeof(LuaFunction) || typeof(Delegate).IsAssignableFrom(t);
                case LuaTypes.LUA_TTABLE: // classes only through Get<T>, never to pick an overload
                    return t.IsAssignableFrom(typeof(LuaTable)) || t.IsInterface || t.IsArray || IsList(t) || t.IsValueType && !t.IsPrimitive && !t.IsEnum;
                case LuaTypes.LUA_TUSERDATA: return IsCSObj(L, idx) && t.IsInstanceOfType(FastGetCSObj(L, idx));
            }
            return false;
        }

        public object GetObject(IntPtr L, int idx, Type t)
        {
            LuaTypes lt = LuaAPI.lua_type(L, idx);
            if (lt == LuaTypes.LUA_TNIL || lt == LuaTypes.LUA_TNONE)
                return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
            t = Nullable.GetUnderlyingType(t) ?? t;
            switch (lt)
            {
                case LuaTypes.LUA_TNUMBER:
                    if (t == typeof(object)) return LuaAPI.lua_isinteger(L, idx) != 0 ? (object)LuaAPI.lua_toint64(L, idx) : LuaAPI.lua_tonumber(L, idx);
                    if (t.IsEnum) return Enum.ToObject(t, LuaAPI.lua_toint64(L, idx));
                    if (t == typeof(string)) return LuaAPI.lua_tostring(L, idx);
                    var code = Type.GetTypeCode(t);
                    if (code == TypeCode.Single || code == TypeCode.Double || code == TypeCode.Decimal) return Convert.ChangeType(LuaAPI.lua_tonumber(L, idx), t);
                    return Convert.ChangeType(LuaAPI.lua_toint64(L, idx), t);
                case LuaTypes.LUA_TSTRING:
                    if (t == typeof(byte[])) return LuaAPI.lua_tobytes(L, idx);
                    if (t.IsEnum) return Enum.Parse(t, LuaAPI.lua_tostring(L, idx));
                    if (IsNumber(t)) return Convert.ChangeType(LuaAPI.lua_tostring(L, idx), t);
                    return LuaAPI.lua_tostring(L, idx);
                case LuaTypes.LUA_TBOOLEAN:
                    return LuaAPI.lua_toboolean(L, idx);
                case LuaTypes.LUA_TFUNCTION:
                    if (typeof(Delegate).IsAssignableFrom(t) && t != typeof(Delegate)) return GetDelegate(L, idx, t);
                    return new LuaFunction(Ref(L, idx), luaEnv);
                case LuaTypes.LUA_TTABLE:
                    if (t.IsAssignableFrom(typeof(LuaTable))) return new LuaTable(Ref(L, idx), luaEnv);
                    if (t.IsInterface) return GetBridge(L, idx, t);
                    return TableTo(L, LuaAPI.lua_absindex(L, idx), t);
                case LuaTypes.LUA_TUSERDATA:
                    return IsCSObj(L, idx) ? FastGetCSObj(L, idx) : null;
            }
            return null;
        }

        // One delegate per Lua function and delegate type, so adding and removing a handler match.
        Delegate GetDelegate(IntPtr L, int idx, Type t)
        {
            var key = new KeyValuePair<IntPtr, Type>(LuaAPI.lua_topointer(L, idx), t);
            WeakReference weak;
            Delegate d;
            if (delegates.TryGetValue(key, out weak) && (d = weak.Target as Delegate) != null) return d;
            Func<LuaFunction, Delegate> make;
            if (!delegateMakers.TryGetValue(t, out make)) delegateMakers[t] = make = DelegateMaker(t);
            d = make(new LuaFunction(Ref(L, idx), luaEnv));
            delegates[key] = new WeakReference(d);
            return d;
        }

        // f => (a, b, ...) => (R)f.Invoke(typeof(R), new object[] { a, b, ... })
        static Func<LuaFunction, Delegate> DelegateMaker(Type t)
        {
            MethodInfo invoke = t.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var f = Expression.Parameter(typeof(LuaFunction), "f");
            Expression body = Expression.Call(f, typeof(LuaFunction).GetMethod("Invoke", BindingFlags.Instance | BindingFlags.NonPublic),
                Expression.Constant(invoke.ReturnType, typeof(Type)),
                Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void)) body = Expression.Convert(body, invoke.ReturnType);
            return Expression.Lambda<Func<LuaFunction, Delegate>>(Expression.Lambda(t, body, ps), f).Compile();
        }

        object GetBridge(IntPtr L, int idx, Type t)
        {
            Func<int, LuaEnv, LuaBase> create;
            if (!bridgeCreators.TryGetValue(t, out create)) bridgeCreators[t] = create = LuaBase.BridgeFor(t);
            return create(Ref(L, idx), luaEnv);
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // A table to an array or a List<T> (by its sequence) or to a class/struct (by its public fields and properties).
        object TableTo(IntPtr L, int idx, Type t)
        {
            if (t.IsArray || IsList(t))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var array = Array.CreateInstance(et, (int)LuaAPI.lua_rawlen(L, idx));
                for (int i = 0; i < array.Length; i++)
                {
                    LuaAPI.lua_rawgeti(L, idx, i + 1);
                    array.SetValue(GetObject(L, -1, et), i);
                    LuaAPI.lua_settop(L, -2);
                }
                return t.IsArray ? array : Activator.CreateInstance(t, new object[] { array });
            }
            object o = Activator.CreateInstance(t);
            foreach (var m in t.GetMembers(Inst))
            {
                var f = m as FieldInfo;
                var p = m as PropertyInfo;
                if (f == null && (p == null || !p.CanWrite || p.GetIndexParameters().Length > 0)) continue;
                LuaAPI.lua_pushstring(L, m.Name);
                if (LuaAPI.lua_rawget(L, idx) != (int)LuaTypes.LUA_TNIL)
                {
                    if (f != null) f.SetValue(o, GetObject(L, -1, f.FieldType));
                    else p.SetValue(o, GetObject(L, -1, p.PropertyType), null);
                }
                LuaAPI.lua_settop(L, -2);
            }
            return o;
        }

        // The enum pushers and __CastFrom of the generated wrappers.
        public void TranslateToEnumToTop(IntPtr L, Type type, int idx)
        {
            Push(L, Enum.Parse(type, LuaAPI.lua_tostring(L, idx)));
        }

        // ---- reflection: members of types without a generated wrapper ----

        object[] MatchArgs(IntPtr L, ParameterInfo[] ps, int start, int n, bool strict)
        {
            var args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (i == ps.Length - 1 && pt.IsArray && ps[i].IsDefined(typeof(ParamArrayAttribute), false))
                {
                    Type et = pt.GetElementType();
                    var rest = Array.CreateInstance(et, Math.Max(0, n - i));
                    for (int j = 0; j < rest.Length; j++)
                    {
                        if (!Fits(L, start + i + j, et, strict)) return null;
                        rest.SetValue(GetObject(L, start + i + j, et), j);
                    }
                    args[i] = rest;
                    return args;
                }
                if (i >= n)
                {
                    if (!ps[i].IsOptional) return null;
                    args[i] = Type.Missing;
                    continue;
                }
                if (!Fits(L, start + i, pt, strict)) return null;
                args[i] = GetObject(L, start + i, pt);
            }
            return n <= ps.Length ? args : null;
        }

        // Calls the first overload whose parameters fit the Lua arguments from argStart on, first
        // with numbers matched by subtype (integer or float), then with any number.
        lua_CSFunction Caller(Type type, string name, MethodBase[] overloads, int argStart)
        {
            return L =>
            {
                try
                {
                    int n = LuaAPI.lua_gettop(L) - argStart + 1;
                    for (int pass = 0; pass < 2; pass++) foreach (var m in overloads)
                    {
                        object[] args = MatchArgs(L, m.GetParameters(), argStart, n, pass == 0);
                        if (args == null) continue;
                        var ctor = m as ConstructorInfo;
                        object result = ctor != null ? ctor.Invoke(args) : m.Invoke(m.IsStatic ? null : FastGetCSObj(L, 1), args);
                        if (ctor == null && ((MethodInfo)m).ReturnType == typeof(void)) return 0;
                        Push(L, result);
                        return 1;
                    }
                    if (type.IsValueType && name == ".ctor" && n == 0)
                    {
                        Push(L, Activator.CreateInstance(type));
                        return 1;
                    }
                    return LuaAPI.luaL_error(L, "invalid arguments to " + type.FullName + "." + name);
                }
                catch (Exception e)
                {
                    return Error(L, e);
                }
            };
        }

        // g(self) pushes the member's value; s(self, value) sets it.
        lua_CSFunction Getter(MemberInfo m, bool isStatic)
        {
            var f = m as FieldInfo;
            var p = m as PropertyInfo;
            return L =>
            {
                try
                {
                    object o = isStatic ? null : FastGetCSObj(L, 1);
                    Push(L, f != null ? f.GetValue(o) : p.GetValue(o, null));
                    return 1;
                }
                catch (Exception e) { return Error(L, e); }
            };
        }

        lua_CSFunction Setter(MemberInfo m, bool isStatic)
        {
            var f = m as FieldInfo;
            var p = m as PropertyInfo;
            return L =>
            {
                try
                {
                    object o = isStatic ? null : FastGetCSObj(L, 1);
                    if (f != null) f.SetValue(o, GetObject(L, 2, f.FieldType));
                    else p.SetValue(o, GetObject(L, 2, p.PropertyType), null);
                    return 0;
                }
                catch (Exception e) { return Error(L, e); }
            };
        }

        // Stores fn under key k in the table held by tableRef; returns 1 with fn on top when
        // pushFn, else what fn returns when called now (a getter or setter).
        int Cache(IntPtr L, int tableRef, string k, lua_CSFunction fn, bool pushFn)
        {
            PushCSFunction(L, fn);
            LuaAPI.lua_getref(L, tableRef);
            LuaAPI.lua_pushstring(L, k);
            LuaAPI.lua_pushvalue(L, -3);
            LuaAPI.lua_rawset(L, -3);
            LuaAPI.lua_settop(L, pushFn ? -2 : -3);
            return pushFn ? 1 : fn(L);
        }

        static MemberInfo FieldOrProperty(MemberInfo[] members)
        {
            return members.FirstOrDefault(m => m is FieldInfo || m is PropertyInfo && ((PropertyInfo)m).GetIndexParameters().Length == 0);
        }

        // __index fallback of objects (o, k): methods go to the method table, fields and
        // properties to the getter table, so each is looked up once per type. Lists index by number.
        internal lua_CSFunction ObjectIndexer(Type type, int methodsRef, int gettersRef)
        {
            return L =>
            {
                try
                {
                    var list = FastGetCSObj(L, 1) as IList;
                    if (list != null && LuaAPI.lua_type(L, 2) == LuaTypes.LUA_TNUMBER)
                    {
                        Push(L, list[LuaAPI.xlua_tointeger(L, 2)]);
                        return 1;
                    }
                    string k = LuaAPI.lua_tostring(L, 2);
                    var members = type.GetMember(k, Inst);
                    var methods = members.OfType<MethodInfo>().Where(m => !m.IsGenericMethodDefinition).ToArray();
                    if (methods.Length > 0) return Cache(L, methodsRef, k, Caller(type, k, methods, 2), true);
                    var member = FieldOrProperty(members);
                    return member == null ? 0 : Cache(L, gettersRef, k, Getter(member, false), false);
                }
                catch (Exception e) { return Error(L, e); }
            };
        }

        internal lua_CSFunction ObjectNewIndexer(Type type, int settersRef)
        {
            return L =>
            {
                try
                {
                    var list = FastGetCSObj(L, 1) as IList;
                    if (list != null && LuaAPI.lua_type(L, 2) == LuaTypes.LUA_TNUMBER)
                    {
                        list[LuaAPI.xlua_tointeger(L, 2)] = GetObject(L, 3, type.IsArray ? type.GetElementType() : typeof(object));
                        return 0;
                    }
                    string k = LuaAPI.lua_tostring(L, 2);
                    var member = FieldOrProperty(type.GetMember(k, Inst));
                    if (member == null) return LuaAPI.luaL_error(L, "no such field " + k + " in " + type.FullName);
                    LuaAPI.lua_remove(L, 2);
                    return Cache(L, settersRef, k, Setter(member, false), false);
                }
                catch (Exception e) { return Error(L, e); }
            };
        }

        // __index fallback of class tables (cls, k): nested types and static methods are stored in
        // the class table, static fields and properties (enum values too) in its getter table.
        internal lua_CSFunction ClassIndexer(Type type, int gettersRef)
        {
            return L =>
            {
                try
                {
                    string k = LuaAPI.lua_tostring(L, 2);
                    Type nested = type.GetNestedType(k, BindingFlags.Public);
                    var members = type.GetMember(k, Stat);
                    var methods = members.OfType<MethodInfo>().Where(m => !m.IsGenericMethodDefinition).ToArray();
                    if (nested != null) PushClass(L, nested);
                    else if (methods.Length > 0) PushCSFunction(L, Caller(type, k, methods, 1));
                    else
                    {
                        var member = FieldOrProperty(members);
                        return member == null ? 0 : Cache(L, gettersRef, k, Getter(member, true), false);
                    }
                    LuaAPI.lua_pushvalue(L, 2);
                    LuaAPI.lua_pushvalue(L, -2);
                    LuaAPI.lua_rawset(L, 1);
                    return 1;
                }
                catch (Exception e) { return Error(L, e); }
            };
        }

        internal lua_CSFunction ClassNewIndexer(Type type, int settersRef)
        {
            return L =>
            {
                string k = LuaAPI.lua_tostring(L, 2);
                var member = FieldOrProperty(type.GetMember(k, Stat));
                if (member == null) return LuaAPI.luaL_error(L, "no such static field " + k + " in " + type.FullName);
                LuaAPI.lua_remove(L, 2);
                return Cache(L, settersRef, k, Setter(member, true), false);
            };
        }

        internal lua_CSFunction Constructor(Type type)
        {
            return Caller(type, ".ctor", type.GetConstructors(), 2);
        }

        internal lua_CSFunction DelegateCall(Type type)
        {
            return Caller(type, "Invoke", new MethodBase[] { type.GetMethod("Invoke") }, 2);
        }

        internal int Eq(IntPtr L)
        {
            try { LuaAPI.lua_pushboolean(L, Equals(GetObject(L, 1, typeof(object)), GetObject(L, 2, typeof(object)))); }
            catch (Exception e) { return Error(L, e); }
            return 1;
        }

        internal int ObjToString(IntPtr L)
        {
            try { LuaAPI.lua_pushstring(L, FastGetCSObj(L, 1).ToString()); }
            catch (Exception e) { return Error(L, e); }
            return 1;
        }

        // ---- the CS table: CS.Namespace.Type, resolved on first use ----

        internal void PushNamespace(IntPtr L, string path)
        {
            if (nsMetaRef == 0)
            {
                LuaAPI.lua_createtable(L, 0, 1);
                LuaAPI.lua_pushstring(L, "__index");
                PushCSFunction(L, NamespaceIndex);
                LuaAPI.lua_rawset(L, -3);
                nsMetaRef = LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
            }
            LuaAPI.lua_createtable(L, 0, 4);
            LuaAPI.lua_pushstring(L, ".");
            LuaAPI.lua_pushstring(L, path);
            LuaAPI.lua_rawset(L, -3);
            LuaAPI.lua_getref(L, nsMetaRef);
            LuaAPI.lua_setmetatable(L, -2);
        }

        int NamespaceIndex(IntPtr L)
        {
            try
            {
                LuaAPI.lua_pushstring(L, ".");
                LuaAPI.lua_rawget(L, 1);
                string path = LuaAPI.lua_tostring(L, -1), name = LuaAPI.lua_tostring(L, 2);
                string full = path == "" ? name : path + "." + name;
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full, false)).FirstOrDefault(t => t != null);
                if (type != null) PushClass(L, type);
                else if (Namespaces().Contains(full)) PushNamespace(L, full);
                else return 0;
                LuaAPI.lua_pushvalue(L, 2);
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_rawset(L, 1);
                return 1;
            }
            catch (Exception e) { return Error(L, e); }
        }

        HashSet<string> Namespaces()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (namespaces != null && assemblies.Length == assemblyCount) return namespaces;
            namespaces = new HashSet<string>();
            assemblyCount = assemblies.Length;
            foreach (var a in assemblies.Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null || t.Namespace == null || namespaces.Contains(t.Namespace)) continue;
                    for (int dot = t.Namespace.IndexOf('.'); dot >= 0; dot = t.Namespace.IndexOf('.', dot + 1))
                        namespaces.Add(t.Namespace.Substring(0, dot));
                    namespaces.Add(t.Namespace);
                }
            }
            return namespaces;
        }

        internal void SetMetaRef(Type type, int reference) { metaRefs[type] = reference; }
        internal void SetClassRef(Type type, int reference) { classRefs[type] = reference; }
    }
}
