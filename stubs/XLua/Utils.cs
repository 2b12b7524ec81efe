// Stand-in for the XLua runtime's Utils registration calls that the generated wrappers make to fill a type's metatables.
using System;
using XLua.LuaDLL;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    // Between Begin/EndObjectRegister the stack holds the object metatable and its method, getter
    // and setter tables; between Begin/EndClassRegister the class table, its metatable and its
    // static getter and setter tables.
    public static class Utils
    {
        public const int OBJ_META_IDX = -4, METHOD_IDX = -3, GETTER_IDX = -2, SETTER_IDX = -1;
        public const int CLS_IDX = -4, CLS_META_IDX = -3, CLS_GETTER_IDX = -2, CLS_SETTER_IDX = -1;

        static int Ref(IntPtr L, int idx)
        {
            LuaAPI.lua_pushvalue(L, idx);
            return LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
        }

        static void SetFunc(IntPtr L, ObjectTranslator translator, int table, string name, lua_CSFunction fn)
        {
            LuaAPI.lua_pushstring(L, name);
            translator.PushCSFunction(L, fn);
            LuaAPI.lua_rawset(L, table);
        }

        // table.name = maker(tables..., fallback)
        static void SetMade(IntPtr L, ObjectTranslator translator, int table, string name, int makerRef, int[] tables, lua_CSFunction fallback)
        {
            LuaAPI.lua_pushstring(L, name);
            LuaAPI.lua_getref(L, makerRef);
            foreach (int t in tables) if (t == 0) LuaAPI.lua_createtable(L, 0, 0); else LuaAPI.lua_pushvalue(L, t);
            translator.PushCSFunction(L, fallback);
            LuaAPI.lua_pcall(L, tables.Length + 1, 1, 0);
            LuaAPI.lua_rawset(L, table);
        }

        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count, int method_count,
            int getter_count, int setter_count, int type_id = -1)
        {
            LuaAPI.lua_checkstack(L, 20);
            LuaAPI.lua_createtable(L, 0, meta_count + 8);
            translator.SetMetaRef(type, Ref(L, -1));
            LuaAPI.lua_createtable(L, 0, method_count);
            LuaAPI.lua_createtable(L, 0, getter_count);
            LuaAPI.lua_createtable(L, 0, setter_count);
        }

        /// <summary>
        /// In this stub csIndexer, csNewIndexer, base_type, arrayIndexer and arrayNewIndexer are
        /// never read, and __index and __newindex come only from the method, getter and setter
        /// tables. The XLua runtime passes these arguments into the indexers it builds, so C#
        /// indexers, base-class members and array access behave otherwise there.
        /// </summary>
        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer,
            lua_CSFunction csNewIndexer, Type base_type, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
        {
            int meta = LuaAPI.lua_gettop(L) - 3, methods = meta + 1, getters = meta + 2, setters = meta + 3;
            SetMade(L, translator, meta, "__index", translator.indexRef, new[] { methods, getters },
                translator.ObjectIndexer(type, Ref(L, methods), Ref(L, getters)));
            SetMade(L, translator, meta, "__newindex", translator.newindexRef, new[] { setters }, translator.ObjectNewIndexer(type, Ref(L, setters)));
            SetFunc(L, translator, meta, "__gc", translator.Gc);
            SetFunc(L, translator, meta, "__eq", translator.Eq);
            SetFunc(L, translator, meta, "__tostring", translator.ObjToString);
            if (typeof(Delegate).IsAssignableFrom(type)) SetFunc(L, translator, meta, "__call", translator.DelegateCall(type));
            LuaAPI.lua_pushstring(L, "__cs");
            LuaAPI.lua_pushboolean(L, true);
            LuaAPI.lua_rawset(L, meta);
            LuaAPI.lua_settop(L, meta - 1);
        }

        public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int class_field_count,
            int static_getter_count, int static_setter_count)
        {
            var translator = ObjectTranslatorPool.Instance.Find(L);
            LuaAPI.lua_checkstack(L, 20);
            LuaAPI.lua_createtable(L, 0, class_field_count);
            LuaAPI.lua_createtable(L, 0, 3);
            SetFunc(L, translator, -3, "__call", creator ?? translator.Constructor(type));
            LuaAPI.lua_createtable(L, 0, static_getter_count);
            LuaAPI.lua_createtable(L, 0, static_setter_count);
        }

        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
            int cls = LuaAPI.lua_gettop(L) - 3, meta = cls + 1, getters = cls + 2, setters = cls + 3;
            SetMade(L, translator, meta, "__index", translator.indexRef, new[] { 0, getters }, translator.ClassIndexer(type, Ref(L, getters)));
            SetMade(L, translator, meta, "__newindex", translator.newindexRef, new[] { setters }, translator.ClassNewIndexer(type, Ref(L, setters)));
            LuaAPI.lua_pushvalue(L, meta);
            LuaAPI.lua_setmetatable(L, cls);
            LuaAPI.lua_pushstring(L, "UnderlyingSystemType"); // what typeof(cls) gives
            translator.Push(L, type);
            LuaAPI.lua_rawset(L, cls);
            translator.SetClassRef(type, Ref(L, cls));
            LuaAPI.lua_settop(L, cls - 1);
        }

        public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction func)
        {
            LuaAPI.lua_pushstring(L, name);
            ObjectTranslatorPool.Instance.Find(L).PushCSFunction(L, func);
            LuaAPI.lua_rawset(L, idx - 2);
        }

        public static void RegisterObject(IntPtr L, ObjectTranslator translator, int idx, string name, object obj)
        {
            LuaAPI.lua_pushstring(L, name);
            translator.Push(L, obj);
            LuaAPI.lua_rawset(L, idx - 2);
        }

        public static void RegisterEnumType(IntPtr L, Type type)
        {
            var translator = ObjectTranslatorPool.Instance.Find(L);
            foreach (string name in Enum.GetNames(type)) RegisterObject(L, translator, CLS_IDX, name, Enum.Parse(type, name));
        }
    }
}
