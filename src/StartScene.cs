/*
 * Bridges Unity events for each scene into Lua. Awake keeps the screen awake, sets the CEnc key
 * and starts the log sender. Start registers this object with GameMgr and PlatformUtil. LOGIN
 * scenes then initialize Lua and run its main function, while other scene types call the Lua entry
 * directly. Every frame the class ticks ResourceMgr, sends back-key and first-touch events to Lua,
 * and recomputes an FPS and ping readout that OnGUI draws when printing is on. App pause and
 * resume, and native platform messages, are also passed to Lua as tables through Call2Lua.
 */
using System;
using System.Collections;
using UnityEngine;

using XLua;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class StartScene : MonoBehaviour
{
    private string showFps = "";
    public SceneType sceneType;

    private float fps = 0;
    private long last = 0;
    private int frames = 0;
    private bool firstTime = true;
    /// <summary>
    /// Ticks at the last move to the background. It starts at object creation, so a resume with no
    /// earlier pause measures from then.
    /// </summary>
    private long backendTime = System.DateTime.Now.Ticks;
    private float lastUpdate;
    /// <summary>
    /// FPS is recomputed only once both more than 10 frames and more than 0.25 seconds have passed.
    /// </summary>
    private const int requiredFrames = 10;
    private const float updateInterval = 0.25f;

    void Awake()
    {
        _l.time("appstart", "awake begin");
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        CEnc.SetKey(API.GetKey());
        string wdPath = FileUtils.Instance.WritablePath;

        LogSender.Instance.Init();
        _l.time("appstart", "awake end");
    }
    void Start()
    {
        GameMgr.Instance.SceneMonoBehaviour = this;
        string sceneName = SceneManager.GetActiveScene().name;

        // Only LOGIN scenes call LuaMgr.Init here; other scene types go straight to loadLua.
        if (sceneType == SceneType.LOGIN)
        {
            StartCoroutine(runapp());
        }
        else
        {
            loadLua();
        }

        last = System.DateTime.Now.TimeOfDay.Ticks / TimeSpan.TicksPerMillisecond;

        _l.l("=======setDefaultCallUnityObjectName:{0}========", gameObject.name);
        // Registers this GameObject's name with PlatformUtil as the default object for platform
        // calls into Unity.
        PlatformUtil.Instance.setDefaultCallUnityObjectName(gameObject.name);
    }

    void Update()
    {
        ResourceMgr.Instance.Update();
        if (Application.platform == RuntimePlatform.WindowsPlayer
            || Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                LuaTable backKeyTable = LuaMgr.Instance.Env.NewTable();
                LuaMgr.Instance.Call2Lua("backKey", backKeyTable);
            }
        }

        // The first frame only sets the baseline time, so it is left out of the first FPS figure.
        if (firstTime)
        {
            firstTime = false;
            lastUpdate = Time.realtimeSinceStartup;
            frames = 0;
            return;
        }
        else
        {
            ++frames;
            float delta = Time.realtimeSinceStartup - lastUpdate;
            if (delta > updateInterval && frames > requiredFrames)
            {
                // Example: 15 frames over 0.3 seconds gives 50.0 FPS.
                fps = (frames / delta);
                lastUpdate = Time.realtimeSinceStartup;
                frames = 0;
                // Lua memory is read only while the Lua environment has not been disposed;
                // otherwise the readout leaves it out.
                if (!LuaMgr.IS_LUA_DISPOSE)
                {
                    showFps = string.Format("{0}FPS:{1}, PING:{2},Lua Memory:{3}KB", "\r\n", fps.ToString("0.0"), InstructionBrideg.Instance.GetHeartTime(),LuaMgr.Instance.Env.Memroy);
                }
                else
                {
                    showFps = string.Format("{0}FPS:{1}, PING:{2}", "\r\n", fps.ToString("0.0"), InstructionBrideg.Instance.GetHeartTime());
                }
            }
        }

        // Only the first touch, and only in its Began phase, is sent to Lua, as an "[x,y]" string
        // of screen pixel coordinates.
        if (Input.touches.Length > 0)
        {
            Touch t = Input.touches[0];
            if (t.phase == TouchPhase.Began)
            {
                Vector2 pos = t.position;
                LuaTable table = LuaMgr.Instance.Env.NewTable();
                table.Set("data", "[" + pos.x + "," + pos.y + "]");
                LuaMgr.Instance.Call2Lua("screenTouch", table);
            }
        }
    }

    private void OnGUI()
    {
        if (_l.isPrint)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(70);

            GUILayout.Box(showFps);
            GUILayout.EndHorizontal();
        }
    }

    private IEnumerator runapp()
    {
        LuaMgr.Instance.Init();
        loadLua();
        yield return new WaitForEndOfFrame();
    }

    private void loadLua()
    {
        if (sceneType == SceneType.LOADING)
        {
            LuaMgr.Instance.getGlobalFun("loadingScene").Invoke(sceneType.ToString());
        }
        else
        {
            LuaMgr.Instance.getGlobalFun("main").Invoke(sceneType.ToString());
        }
    }

    private bool IsFocusOnInputText()
    {
        if (EventSystem.current == null)
        {
            return false;
        }

        if (EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }

        if (EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
        {
            return true;
        }

        return false;
    }

    void OnApplicationPause(bool focus)
    {
        // Unity passes true when pausing. After this flip, focus is true on resume and false on
        // going to the background.
        focus = !focus;
        _l.l("OnApplicationPause:{0}", focus);

        // Nothing is forwarded while no UI scene is set or while the Login scene is current.
        if (_v.isEmpty(GameMgr.Instance.CurrentUIScene))
        {
            return;
        }
        if ("Login" == GameMgr.Instance.CurrentUIScene)
        {
            return;
        }
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.Android)
        {
            InstructionBrideg.Instance.ChangedBackend(focus);
            LuaTable luaTable = LuaMgr.Instance.Env.NewTable();
            if (focus)
            {
                LogSender.Instance.Reconnect();

                NotifyCenter.Instance.Online();
                // Milliseconds spent in the background, measured from the backendTime recorded at
                // the last pause.
                long hideTime = (System.DateTime.Now.Ticks - backendTime) / TimeSpan.TicksPerMillisecond;
                luaTable.Set<string, System.Int64>("hideTime", hideTime);
            }
            else
            {
                NotifyCenter.Instance.Offline();
                backendTime = System.DateTime.Now.Ticks;
            }
            luaTable.Set<string, bool>("focus", focus);
            LuaMgr.Instance.Call2Lua("appFocus", luaTable);
        }

    }

    void OnApplicationFocus(bool focus)
    {
        if (_v.isEmpty(GameMgr.Instance.CurrentUIScene))
        {
            return;
        }
        if ("Login" == GameMgr.Instance.CurrentUIScene)
        {
            return;
        }
        if (IsFocusOnInputText() == true)
        {
            _l.l("输入框获取焦点中");
            return;
        }
    }

    /// <summary>
    /// Sends a platform message to the Lua function platformCallback as the table field data;
    /// PlatformErrorMsg does the same through platformErrorMsg.
    /// </summary>
    public void PlatformCallback(string msg)
    {
        _l.l("==============PlatformCallback param:" + msg);
        LuaTable table = LuaMgr.Instance.Env.NewTable();
        table.Set<string, string>("data", msg);
        LuaMgr.Instance.Call2Lua("platformCallback", table);
    }

    public void PlatformErrorMsg(string msg)
    {
        _l.l("==============PlatformErrorMsg param:" + msg);
        LuaTable table = LuaMgr.Instance.Env.NewTable();
        table.Set<string, string>("data", msg);
        LuaMgr.Instance.Call2Lua("platformErrorMsg", table);
    }
}
