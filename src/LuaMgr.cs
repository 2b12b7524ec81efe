/*
 * Owns the single xLua environment. Init creates it, installs luaLoader for require, loads main
 * and calls the Lua appInit, and a LuaSvrProxy GameObject drives tick every frame. Teardown runs
 * through that proxy: DisposeLua marks the environment and destroys the proxy, whose destroy hook
 * calls Dispose. Dispose shuts down GameMgr, disposes the environment only if it was marked, and
 * drops the singleton so the next Instance starts fresh.
 */
using System;
using UnityEngine;
using XLua;

public class LuaMgr
{
    /// <summary>
    /// Static, so it outlives the singleton reset. tick does nothing while it is true, and it stays
    /// true until Init runs.
    /// </summary>
    internal static bool IS_LUA_DISPOSE = true;
   
    internal float lastGCTime = 0;
    internal const float GCInterval = 2;

    private LuaEnv luaenv = null;
    private GameObject go = null;
    private LuaSvrGameObject lgo = null;
    private bool needDisposeEnv = false;
    private static LuaMgr s_instance = null;
    private Action<LuaTable> csharpCallLuaHandle;


    private LuaMgr() { }

    public static LuaMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new LuaMgr();
            }
            return s_instance;
        }
    }

    public void DisposeLua()
    {
        needDisposeEnv = true;
        // The Lua-backed delegate is released before the environment is disposed, because xLua
        // refuses to dispose a LuaEnv while C# still holds delegates into it.
        csharpCallLuaHandle = null;
        GameObject.Destroy(go);
    }

    public void Dispose()
    {
        _l.l($"destroy in luaMgr");
        IS_LUA_DISPOSE = true;
        GameMgr.Instance.Dispose();
        // If the proxy was destroyed without DisposeLua, needDisposeEnv is false and the
        // environment is left undisposed.
        luaenv.Tick();

        try
        {
            if (needDisposeEnv)
            {
                luaenv.Dispose();
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        if (s_instance != null)
        {
            s_instance = null;
        }
    }

    public LuaEnv Env
    {
        get
        {
            return luaenv;
        }
    }

    //初始化
    public void Init()
    {
        try
        {
            IS_LUA_DISPOSE = false;
            needDisposeEnv = false;
            luaenv = new LuaEnv();
            luaenv.AddLoader(luaLoader);


            go = GameObject.Find("LuaSvrProxy");
            // Hooks are attached only when the proxy is created here. An existing object with that
            // name is reused without onUpdate or onDestroy being set.
            if (!go)
            {
                go = new GameObject("LuaSvrProxy");
                GameObject.DontDestroyOnLoad(go);
                lgo = go.AddComponent<LuaSvrGameObject>();
                lgo.onUpdate = tick;
                lgo.onDestroy = onLuaDestory;
            }
            loadMain();
            _l.w("\n===================================== app init begin ======================================");
            getGlobalFun("appInit").Invoke("");
            _l.w("====================================== app init end ======================================\n");
        }
        catch (Exception e)
        {
            SingleLogMgr.Instance.WriteLog(e);
        }
    }

    public void loadMain()
    {
        luaenv.DoString(@"require ""main""", "chunk", null);
        csharpCallLuaHandle = getGlobalTableFun("CSCallLuaFun");
    }

    /// <summary>
    /// Excluded from xLua's generated bindings. In FileSystem mode, ui.login becomes ui/login.lua.
    /// A missing file wipes PlayerPrefs and the writable directory, quits the app except on tester
    /// devices, and returns an empty chunk. Other modes load through ResourceMgr.
    /// </summary>
    [BlackList]
    public byte[] luaLoader(ref string filepath)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            string lua_path = filepath.Replace(".", "/") + ".lua";
            bool exists = false;
            string luaFullPath = FileUtils.Instance.GetLuaFullPath(lua_path,ref exists);
            if (!exists)
            {
                _l.e("加载lua文件错误1，正在修复游戏:" + filepath);
                UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("检测到游戏文件错误，正在修复游戏，稍候请重新打开游戏", 100);
                PlayerPrefs.DeleteAll(); //清除游戏中玩家设置数据，重新下载服务器上的最新游戏资源文件
                FileUtils.Instance.DeleteDic(FileUtils.Instance.WritablePath);
                
                if (UpgradeMgr.Instance.IsTester)
                {
                    _l.e("测试设备，跳过退出APP");
                }
                else
                {
                    LuaCall.ExitApp();
                }
                return new byte[0];
            }
            var data = FileUtils.Instance.GetCacheLuaFile(filepath, luaFullPath);
            if (data == null)
            {
                _l.e("加载lua文件错误2，正在修复游戏:" + filepath);
            }
            return data;
        }
        return ResourceMgr.Instance.LoadScript(filepath);
    }


    private void onLuaDestory()
    {
        Dispose();
    }

    private void tick()
    {
        if (IS_LUA_DISPOSE)
        {
            return;
        }

        // Runs luaenv.Tick at most once per GCInterval of game time: last tick at 3.0 and now 5.1
        // gives 2.1 > 2, so it ticks. NotifyCenter still ticks every frame.
        if (UnityEngine.Time.time - lastGCTime > GCInterval)
        {
            luaenv.Tick();
            lastGCTime = UnityEngine.Time.time;
        }
         NotifyCenter.Instance.Tick();
    }

    public Action<string> getGlobalFun(string funName)
    {
        if (luaenv == null)
        {
            return null;
        }
       return luaenv.Global.Get<Action<string>>(funName);
    }

    public Action<LuaTable> getGlobalTableFun(string funName)
    {
        if (luaenv == null)
        {
            return null;
        }
        return luaenv.Global.Get<Action<LuaTable>>(funName);
    }

    public GameObject getObj()
    {
        return go;
    }

    /// <summary>
    /// All C#-to-Lua calls go through the one CSCallLuaFun dispatcher, with the target name written
    /// into the table's funName field. If no dispatcher was found, the table is still modified but
    /// nothing is called.
    /// </summary>
    public void Call2Lua(string funName, LuaTable data)
    {
        data.Set<string, string>("funName",funName);
        if (_v.isNotNull(csharpCallLuaHandle))
        {
            csharpCallLuaHandle.Invoke(data);
        }
    }
}
