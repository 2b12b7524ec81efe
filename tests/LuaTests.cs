/*
 * Drives the Lua bridge end to end, and each xUnit test gets a fresh Lua state from the
 * constructor and loses it in Dispose. The constructor resets the test environment and touches
 * GameMgr so that RunModeData exists. It records the resource mode and the print flag, then sends
 * Console output into a StringWriter before starting Lua, so that anything main.lua prints while
 * loading lands in log. Tests run chunks through DoString or the Lua helper, then check globals,
 * GameObjects and the captured log, stepping EngineLoop wherever a frame must pass. Dispose
 * restores the console, the print flag and the resource mode, and closes Lua only if the state is
 * still open.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;
using Xunit;

/// <summary>
/// The Lua bridge through the project's own classes: LuaMgr loading main.lua from the FileSystem
/// search path, C# calling Lua (globals, Call2Lua, DefMessage, LuaBehaviour) and Lua calling C#
/// (generated wrappers, reflection, delegates). Each test starts Lua as the app does and tears it
/// down through DisposeLua.
/// </summary>
public class LuaTests : IDisposable
{
    /// <summary>
    /// Collects everything written to Console during the test; the first two tests search it for
    /// lines printed from main.lua.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the print flag before
    /// the constructor switches it on.
    /// </summary>
    readonly bool wasPrinting = _l.isPrint;
    readonly string mode;
    readonly LuaEnv env;

    public LuaTests()
    {
        TestEnv.Fresh();
        GameMgr gameMgr = GameMgr.Instance; // sets RunModeData
        // Saved so that Dispose can put ResourceMode back after a test or the startup changes it.
        mode = GameMgr.RunModeData.ResourceMode;
        _l.isPrint = true;
        // The redirect must come before StartLua, or the appInit line printed while main.lua loads
        // would go to the real console and the first test would fail.
        Console.SetOut(log);
        env = TestEnv.StartLua();
    }

    public void Dispose()
    {
        // L is zero once the state has been closed, as the memory test asserts after its own
        // DisposeLua, so this branch keeps teardown from disposing the state a second time.
        if (env.L != IntPtr.Zero)
        {
            LuaMgr.Instance.DisposeLua();
            // The memory test also steps a frame after DisposeLua before checking that the state
            // is closed, so teardown finishes on the engine loop.
            EngineLoop.Step();
        }
        Console.SetOut(console);
        _l.isPrint = wasPrinting;
        GameMgr.RunModeData.ResourceMode = mode;
    }

    /// <summary>
    /// Prefixes "return " so that an expression chunk yields its value, then casts the first
    /// result; for example Lua&lt;string&gt;("1 .. 2") gives "12". A result of another type throws
    /// InvalidCastException.
    /// </summary>
    T Lua<T>(string chunk) { return (T)env.DoString("return " + chunk)[0]; }

    [Fact]
    public void InitLoadsMainThroughTheLoaderAndCallsAppInitThenMainReachesLua()
    {
        // No Lua code has run in the test body yet, so this line comes from the constructor's
        // startup.
        Assert.Contains("main.lua appInit", log.ToString());
        // The chunk name "@main" shows that appInit was compiled by the loader under the module
        // name, not from a DoString string.
        Assert.Equal("@main", Lua<string>("debug.getinfo(appInit, 'S').source"));

        LuaMgr.Instance.getGlobalFun("main").Invoke("LOGIN");
        Assert.Contains("main.lua main LOGIN", log.ToString());
    }

    [Fact]
    public void Call2LuaHandsTheTableWithItsFunNameToCSCallLuaFun()
    {
        // The table is made on this env, so the Lua side sees it directly; the check at the end
        // shows that Call2Lua writes funName into the caller's own table.
        LuaTable data = env.NewTable();
        data.Set("focus", true);
        LuaMgr.Instance.Call2Lua("appFocus", data);

        Assert.Contains("main.lua CSCallLuaFun appFocus", log.ToString());
        Assert.Equal("appFocus", data.Get<string>("funName"));
    }

    [Fact]
    public void DefMessageRoundTripsNestedTablesAndListsBetweenLuaAndCSharp()
    {
        // Registers Item as 9101, then Bag as 9100 with one field of each kind; the object and
        // list fields name 9101 as their element message. In the field calls the arguments are
        // message id, field name, field number and default.
        env.DoString(@"
            local C = CS.LuaCall
            C.AddMessage(9101, 'Item', 1)
            C.AddMessageIntField(9101, 'k', 1, 0)
            C.AddMessageStringField(9101, 'label', 2, '')
            C.AddMessage(9100, 'Bag', 1)
            C.AddMessageIntField(9100, 'n', 1, 0)
            C.AddMessageLongField(9100, 'big', 2, 0)
            C.AddMessageStringField(9100, 's', 3, 'none')
            C.AddMessageObjectField(9100, 'inner', 4, 9101)
            C.AddMessageListField(9100, 'items', 5, 9101)
            C.AddMessageIntArrayField(9100, 'ints', 6)
            C.AddMessageStringArrayField(9100, 'strs', 7)
            C.AddMessageSyintField(9100, 'neg', 8, 0)");
        // 1 << 40 is 1099511627776, past the int range, so big checks the long path; s is left out
        // so that its 'none' default has to come back, and label is non-ASCII.
        LuaTable sent = Lua<LuaTable>("{ n = 5, big = 1 << 40, inner = { k = 7, label = '内' }, items = { { k = 1 }, { k = 2, label = 'b' } }, ints = { 3, 4 }, strs = { 'x', 'y' }, neg = -9 }");
        DefMessage message = new DefMessage();
        message.init(9100, 1);
        message.ConvCsharp(sent);
        // Get returns the long unchanged, so the value is compared against 1L << 40 and not an
        // int.
        Assert.Equal(1L << 40, message.Get("big"));

        env.Global.Set("back", message.ConvLua(true));
        // Traced expectation: msgId 9100, n 5, big 1099511627776, s falls back to none, inner.k 7,
        // label 内, two items, items[2].k 2 and label b, two ints with ints[2] 4, strs[2] y, neg
        // -9. The assertion expects ConvLua(true) to add msgId.
        Assert.Equal("9100 5 1099511627776 none 7 内 2 2 b 2 4 y -9", Lua<string>(
            "table.concat({ back.msgId, back.n, back.big, back.s, back.inner.k, back.inner.label, #back.items, back.items[2].k, back.items[2].label, #back.ints, back.ints[2], back.strs[2], back.neg }, ' ')"));
    }

    [Fact]
    public void LuaCallsCSharpThroughWrappersReflectionAndDelegates()
    {
        // Each probe stores its result in r, so one chunk covers many calls. pcall with select(2)
        // keeps only the error text when PlatformUtil is called as a constructor. The scheduler
        // callback counts into the global fired.
        env.DoString(@"
            r = {}
            r.ratio = CS.PlatformUtil.Instance:getRatio()
            r.noCtor = select(2, pcall(CS.PlatformUtil))
            r.click = CS.SkyForceMgr.Instance:checkClickEnemy(CS.UnityEngine.Vector2(3, 4))
            local fg = CS.FontGeter()
            local font = CS.UnityEngine.Font('bold')
            fg.fontTagList = { 'thin', 'bold' }
            fg.fonts = { CS.UnityEngine.Font('thin'), font }
            r.font = fg:getFont('bold') == font and fg:getFont('none') == nil
            local T = CS.CommunicationType
            r.enum = T.SOCKET == T.__CastFrom('SOCKET') and T.__CastFrom(0) == T.HTTP and T.SOCKET ~= T.HTTP
            r.proxy = CS.LuaCall.GetLuaSvrProxyObj().name
            local parts = CS.GTools.splitString(' a, b,,c ', ',')
            r.split = parts.Length .. parts[0] .. parts[2]
            r.abs = CS.System.Math.Abs(-2.5) .. ' ' .. CS.System.Math.Abs(-2)
            fired = 0
            CS.LuaCall.SchedulerCreate('luaTest', 0, 2, 0, function() fired = fired + 1 end)");
        LuaTable r = env.Global.Get<LuaTable>("r");
        // getRatio is expected to return the screen size as width*height.
        Assert.Equal(Screen.width + "*" + Screen.height, r.Get<string>("ratio"));
        Assert.Contains("PlatformUtil does not have a constructor", r.Get<string>("noCtor"));
        Assert.Equal(0, r.Get<int>("click"));
        Assert.True(r.Get<bool>("font"));
        Assert.True(r.Get<bool>("enum"));
        Assert.Equal("LuaSvrProxy", r.Get<string>("proxy"));
        // The expected "3ac" means three parts, a, b and c: the spaces are trimmed and the empty
        // piece between the commas is dropped.
        Assert.Equal("3ac", r.Get<string>("split"));
        // -2.5 and -2 choose different Abs overloads, so the integer result comes back as "2" and
        // not "2.0".
        Assert.Equal("2.5 2", r.Get<string>("abs"));

        // Keeps stepping frames, with a limit of 10, until the scheduler callback has run twice.
        TestEnv.RunUntil(() => env.Global.Get<int>("fired") == 2, 10);
    }

    [Fact]
    public void TypeofAddsTheProjectsComponentsAndLuaTablesBecomeLists()
    {
        // Adds components three ways: AddComponent with typeof, LuaCall.AddComponent, and a
        // chained property set. A Lua table is assigned to the List field terrainList, and a pcall
        // passes strings where vertices are expected.
        env.DoString(@"
            local go = CS.UnityEngine.GameObject('typed')
            go:AddComponent(typeof(CS.UnityEngine.UI.Image))
            CS.LuaCall.AddComponent(go, typeof(CS.UIDrag))
            go:AddComponent(typeof(CS.UISimpleRotate)).RotateSpeed = 90
            local terrain = go:AddComponent(typeof(CS.TerrainRolling))
            terrain.terrainList = { CS.UnityEngine.GameObject('T0'), CS.UnityEngine.GameObject('T1') }
            poly = CS.UnityEngine.GameObject('poly'):AddComponent(typeof(CS.UIPolygon))
            local V = CS.UnityEngine.Vector3
            poly:AddVertsAmdTriangles({ V.zero, V(0, 10, 0), V(10, 0, 0) }, { 0, 1, 2, 0, 2, 1 })
            wrong = select(2, pcall(poly.AddVertsAmdTriangles, poly, { 'up' }, { 0 }))");
        GameObject go = GameObject.Find("typed");
        Assert.NotNull(go.GetComponent<UIDrag>());
        // ConvertAll works only on a List, so this shows the Lua table became a List<GameObject>
        // with its order kept.
        Assert.Equal(new[] { "T0", "T1" }, go.GetComponent<TerrainRolling>().terrainList.ConvertAll(t => t.name));
        // The wrong element type is caught by the pcall, and the error text is expected to contain
        // "c# exception".
        Assert.Contains("c# exception", env.Global.Get<string>("wrong"));

        // The mesh build, rotation and terrain movement happen only on a frame, so none of the
        // checks below pass before this step.
        EngineLoop.Step();
        // Three vertices come from the three Vector3s; the six indices make two triangles over
        // them.
        Assert.Equal(3, env.Global.Get<UIPolygon>("poly").mesh.currentVertCount);
        // RotateSpeed was 90; a z angle above 300 means the angle went below zero and wrapped
        // around.
        Assert.True(go.transform.localEulerAngles.z > 300); // rotated clockwise on the player loop
        Assert.True(GameObject.Find("T0").transform.localPosition.y < 0);
    }

    [Fact]
    public void LuaBehaviourDrivesTheScriptTableThroughLuaScriptItf()
    {
        // The dotted name 'luatest.Probe' is expected to resolve to luatest/Probe.lua under this
        // directory once the directory is on SearchPaths.
        string dir = Path.Combine(TestEnv.Root, "lua") + "/";
        Directory.CreateDirectory(dir + "luatest");
        File.WriteAllText(dir + "luatest/Probe.lua", @"
            Probe = {}
            function Probe:start(param) probe.start = param.v .. ' ' .. self.gameObject.name end
            function Probe:restart(param) end
            function Probe:update() probe.updates = (probe.updates or 0) + 1 end
            function Probe:lateUpdate() end
            function Probe:ondestroy() probe.destroyed = self.classname end
            function Probe:onAnimEvent(name) end");
        // Aimer reads self.Aim, so the injected GameObject named Aim must appear on the script
        // table under that name.
        File.WriteAllText(dir + "luatest/Aimer.lua", "Aimer = {} function Aimer:start() probe.aim = self.Aim.name end function Aimer:ondestroy() end");
        // The finally block removes the directory again so that later tests do not search it.
        GameMgr.Instance.SearchPaths.Add(dir);
        try
        {
            // start runs inside BindLua, because its result is read right after this call;
            // openUpdate = true is what lets the two steps below produce two updates.
            env.DoString("probe = {} CS.LuaCall.BindLua(CS.UnityEngine.GameObject('holder'), 'luatest.Probe', { openUpdate = true, v = 'seven' })");
            LuaTable probe = env.Global.Get<LuaTable>("probe");
            Assert.Equal("seven holder", probe.Get<string>("start"));

            EngineLoop.Step();
            EngineLoop.Step();
            Assert.Equal(2, probe.Get<int>("updates"));

            // Destroy takes effect at the end of a frame, so ondestroy is seen only after the
            // step.
            UnityEngine.Object.Destroy(GameObject.Find("holder"));
            EngineLoop.Step();
            Assert.Equal("Probe", probe.Get<string>("destroyed"));

            // Binding another class to the same behaviour hands it the inspector injections too.
            var other = new GameObject("other").AddComponent<LuaBehaviour>();
            other.injections = new[] { new Injection { value = new GameObject("Aim") } };
            // Probe is bound first and Aimer second on the same object; the injections set above
            // must still reach Aimer.
            env.DoString("local go = CS.UnityEngine.GameObject.Find('other') CS.LuaCall.BindLua(go, 'luatest.Probe', { v = '' }) CS.LuaCall.BindLua(go, 'luatest.Aimer', {})");
            Assert.Equal("Aim", probe.Get<string>("aim"));
            UnityEngine.Object.Destroy(other.gameObject);
            EngineLoop.Step();
        }
        finally { GameMgr.Instance.SearchPaths.Remove(dir); }
    }

    /// <summary>
    /// The tables each DoString returns are dropped at once, and keeping this loop in its own
    /// non-inlined method leaves no reference to them in the test method when GC.Collect runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void DropTables(int count)
    {
        for (int i = 0; i < count; i++) env.DoString("local t = {} for i = 1, 2000 do t[i] = i end return t");
    }

    [Fact]
    public void MemroyFollowsLuaAllocationsTickFreesDroppedTablesAndDisposeClosesTheState()
    {
        // Memroy is compared before and after, so only growth caused by this test counts.
        int before = env.Memroy;
        env.DoString("big = {} for i = 1, 100000 do big[i] = i end");
        // 100000 integers must raise Memroy by more than 1000; the message shows both readings.
        Assert.True(env.Memroy > before + 1000, before + " -> " + env.Memroy);

        DropTables(50);
        // Collects and finalizes the C# wrappers of the dropped tables so that their Lua
        // references can be released.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        env.DoString("big = nil collectgarbage()");
        int held = env.Memroy;
        // Waits until game time passes LuaMgr.GCInterval, which the test name ties to the tick
        // that frees dropped tables.
        TestEnv.RunUntil(() => Time.time > LuaMgr.GCInterval, 100);
        env.DoString("collectgarbage()");
        // After the tick and a full collection, Memroy must fall more than 500 below the reading
        // taken after big was released.
        Assert.True(env.Memroy < held - 500, held + " -> " + env.Memroy);

        LuaMgr.Instance.DisposeLua();
        EngineLoop.Step();
        Assert.Equal(IntPtr.Zero, env.L);
        Assert.Null(LuaMgr.Instance.Env);
        // Global still refers to the closed state, so reading it throws ObjectDisposedException.
        Assert.Throws<ObjectDisposedException>(() => env.Global.Get<object>("main"));
    }

    [Fact]
    public void ErrorsCrossTheBridgeWithTheirMessages()
    {
        // Replaces main with a function that raises an error, so Invoke has to surface the Lua
        // message.
        env.DoString("function main(scene) error('no scene ' .. scene) end");
        LuaException e = Assert.Throws<LuaException>(() => LuaMgr.Instance.getGlobalFun("main").Invoke("LOGIN"));
        Assert.Contains("no scene LOGIN", e.Message);

        // A nil string makes splitString throw NullReferenceException in C#, and it reaches the
        // DoString caller as a LuaException that names it.
        e = Assert.Throws<LuaException>(() => env.DoString("CS.GTools.splitString(nil, ',')"));
        Assert.Contains("NullReferenceException", e.Message);

        // onDown is a Lua function that raises an error, so the error has to travel back through
        // the C# event call.
        env.DoString("CS.TouchEventListener.AddOn(CS.UnityEngine.GameObject('pad')).onDown = function(go, tag) error(tag .. ' failed on ' .. go.name) end");
        TouchEventListener listener = GameObject.Find("pad").GetComponent<TouchEventListener>();
        // OnPointerDown is called directly with a PointerEventData built without an event system.
        e = Assert.Throws<LuaException>(() => listener.OnPointerDown(new PointerEventData(null)));
        Assert.Contains("onDown failed on pad", e.Message);
    }
}
