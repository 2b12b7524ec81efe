/*
 * Binds a Lua script to a Unity object and forwards lifecycle calls to it. BindScript loads the
 * script into a private environment table and exposes the object's transform, game object and
 * inspector injections under the script's class table. It then calls start; binding the same class
 * name again calls restart instead. Update and LateUpdate reach the script only when the bind
 * parameters enabled openUpdate, and nothing reaches it once the Lua machine is disposed.
 */
using System;
using UnityEngine;
using XLua;

/// <summary>
/// Inspector entry naming an object and, optionally, a component type to expose to the script.
/// </summary>
[System.Serializable]
public class Injection
{
    public string component;
    public GameObject value;
}

[LuaCallCSharp()]
public class LuaBehaviour : MonoBehaviour
{
    public Injection[] injections;
    private string classname = "";
    /// <summary>
    /// Full script namespace of the last bind, used to warn when a rebind names a different file.
    /// </summary>
    private string bindedLuaFile = "";

    private LuaEnv luaEnv;
    private LuaScriptItf luaScriptItf = null;

    /// <summary>
    /// 当前lua脚本Evn
    /// </summary>
    private LuaTable scriptEnv;
    private Boolean isOpenUpdate = false;

    void Awake()
    {

    }

    public LuaTable Evn
    {
        get
        {
            // The script's class table, which BindScript fills with transform, gameObject and the
            // injections.
            return scriptEnv.Get<LuaTable>(classname);
        }
    }

    [BlackList]
    public void BindScript(String luaFileNamespace, LuaTable initParam)
    {
        try
        {
            if (LuaMgr.IS_LUA_DISPOSE)
            {
                _l.l("lua 虚拟机已关闭");
                return;
            }
            if (bindedLuaFile != "" && bindedLuaFile != luaFileNamespace)
            {
                _l.w("重新绑定脚本时，脚本发生变更：{0} ==> {1}",bindedLuaFile, luaFileNamespace);
            }

            // Reset on every bind, so updates stay off unless this call's parameters set
            // openUpdate.
            isOpenUpdate = false;
            if (initParam.ContainsKey("openUpdate"))
            {
                initParam.Get("openUpdate", out isOpenUpdate);
            }

            // The class name is the last dot segment, e.g. "ui.login.LoginView" gives LoginView; a
            // name without dots is used whole.
            String _classname = luaFileNamespace.Substring(luaFileNamespace.LastIndexOf('.') + 1);

            Boolean _isClassChange = false;
            // An empty derived class name always counts as a change, which forces a fresh load.
            if (_v.isNotEmpty(_classname) && classname == _classname)
            {
                _isClassChange = false;
            }
            else
            {
                _isClassChange = true;
                if (_v.isNotNull(luaEnv))
                {
                    // OnDestroy drops the injections; the new class still needs them.
                    Injection[] _injections = injections;
                    OnDestroy();
                    injections = _injections;
                }
            }

            classname = _classname;
            bindedLuaFile = luaFileNamespace;

            if (_isClassChange)
            {
                luaEnv = LuaMgr.Instance.Env;
                scriptEnv = luaEnv.NewTable();

                // 为每个脚本设置一个独立的环境，可一定程度上防止脚本间全局变量、函数冲突
                LuaTable meta = luaEnv.NewTable();
                // Reads of missing names fall through to the globals, while assignments stay in
                // this table.
                meta.Set("__index", luaEnv.Global);
                scriptEnv.SetMetaTable(meta);
                meta.Dispose();

                // The loader gets the name by reference, and DoString uses the possibly altered
                // name as the chunk name.
                byte[] scriptData = LuaMgr.Instance.luaLoader(ref luaFileNamespace);
                luaEnv.DoString(scriptData, luaFileNamespace, scriptEnv);
                scriptEnv.SetInPath<Transform>(classname + ".transform", transform);
                scriptEnv.SetInPath<String>(classname + ".classname", classname);
                scriptEnv.SetInPath<GameObject>(classname + ".gameObject", gameObject);
                if (_v.isNotNull(this.injections))
                {
                    int index = 0;
                    foreach (Injection injection in this.injections)
                    {
                        index++;
                        // The string test also catches destroyed Unity objects, whose string form
                        // is "null"; such entries are logged by their 1-based position and
                        // skipped.
                        if (_v.isNull(injection.value) || "null".Equals(injection.value + ""))
                        {
                            _l.e("classname[{0}] injection[{1}] null value exists,need remove this item.", classname, index);
                            continue;
                        }
                        if (_v.isNotEmpty(injection.component) && injection.component != "GameObject")
                        {
                            // When the named component is missing, the object itself is exposed,
                            // so the script sees either the component or the GameObject under the
                            // object's name.
                            var component = injection.value.GetComponent(injection.component);
                            if (component)
                            {
                                scriptEnv.SetInPath<Component>(classname + "." + injection.value.name, component);
                            }
                            else
                            {
                                scriptEnv.SetInPath<GameObject>(classname + "." + injection.value.name, injection.value);
                            }
                        }
                        else
                        {
                            scriptEnv.SetInPath<GameObject>(classname + "." + injection.value.name, injection.value);
                        }
                    }
                }

                luaScriptItf = scriptEnv.Get<LuaScriptItf>(classname);
                if (luaScriptItf != null)
                {
                    luaScriptItf.start(initParam);
                }
            }
            else
            {
                // Same class: the existing script receives the new parameters without being
                // reloaded.
                if (luaScriptItf != null)
                {
                    luaScriptItf.restart(initParam);
                }
            }

        }
        catch (System.Exception ex)
        {
            // Any failure is logged with the file name and the stack trace.
            _l.e("====================== BindScript ERROR ====================== \n\n luaFileName:        {0} \n\n{1}", luaFileNamespace, ex.StackTrace);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (isOpenUpdate && !LuaMgr.IS_LUA_DISPOSE)
        {
            if (luaScriptItf != null)
            {
                luaScriptItf.update();
            }
        }
    }

    void LateUpdate()
    {
        if (isOpenUpdate && !LuaMgr.IS_LUA_DISPOSE)
        {
            if (luaScriptItf != null)
            {
                luaScriptItf.lateUpdate();
            }
        }
    }

    void OnDestroy()
    {
        Boolean isDestroy = false;
        if (luaScriptItf != null)
        {
            isDestroy = true;
            luaScriptItf.ondestroy();
        }

        if (scriptEnv != null)
        {
            isDestroy = true;
            scriptEnv.Dispose();
        }

        if (isDestroy)
        {
            _l.l("destroy in " + classname);
        }
        luaScriptItf = null;
        scriptEnv = null;
        // Injections are cleared here too, which is why BindScript saves and restores them around
        // its call.
        injections = null;
    }

    void onAnimEvent(String param)
    {
        if (!LuaMgr.IS_LUA_DISPOSE)
        {
            if (luaScriptItf != null)
            {
                luaScriptItf.onAnimEvent(param);
            }
        }
    }

}
