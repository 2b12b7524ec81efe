/*
 * xUnit builds a new RuntimeTests for each test. The constructor therefore gives every test a
 * fresh engine, its own LuaEnv and an empty events table, and Dispose tears them down. Tests drive
 * the game with Lua chunks through Do and Get, advance time with Frames and read Lua sequences
 * back with List. Unpaced frames are a thirtieth of a second, so frame counts stand for times: 8
 * frames are about 0.27 s. Tests that need assets call LoadBundle first, and it switches the run
 * to VirtualSystem mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using XLua;
using Xunit;

/// <summary>
/// Lua's runtime helpers on the engine loop: SchedulerMgr timers, the prefab ObjectPool, the tween
/// helpers and AudioMgr, each driven from Lua in the running LuaMgr environment. Prefabs, clips and
/// the scripts that pooled objects bind come, as on the device, from a bundle that ResourceMgr loads.
/// </summary>
public class RuntimeTests : IDisposable
{
    /// <summary>
    /// This is the env that LuaMgr started for this test; every chunk runs in it, and Dispose
    /// closes it.
    /// </summary>
    readonly LuaEnv lua;

    public RuntimeTests()
    {
        TestEnv.Fresh();
        lua = TestEnv.StartLua();
        // The generated Lua classes and the tween handlers append to this global; tests compare
        // its contents and order.
        Do("events = {}");
    }

    // Objects bound to Lua are destroyed while the env is still open; then the env is closed.
    public void Dispose()
    {
        // LoadBundle's switch to VirtualSystem is undone here, so that mode does not outlive the
        // test.
        GameMgr.RunModeData.ResourceMode = "FileSystem";
        TestEnv.Fresh();
        lua.Dispose();
    }

    /// <summary>
    /// Runs a chunk named "test" in the global environment and returns whatever the chunk returns.
    /// </summary>
    object[] Do(string chunk) { return lua.DoString(chunk, "test", null); }
    /// <summary>
    /// Evaluates a Lua expression by prefixing it with return and casts the first value. Lua
    /// integers arrive as long, which is why counters are read with Get&lt;long&gt;.
    /// </summary>
    T Get<T>(string expr) { return (T)Do("return " + expr)[0]; }
    /// <summary>
    /// Each step is one engine frame; with pacing off, the frames run back to back, each a
    /// thirtieth of a second of game time.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Step(); }

    object[] List(string global)
    {
        var t = lua.Global.Get<LuaTable>(global);
        // Lua sequences are 1-based, so indices 1 through Length are read. Values keep their
        // Lua-side types: long, string, LuaTable or an engine object.
        return Enumerable.Range(1, t.Length).Select(i => t.Get<int, object>(i)).ToArray();
    }

    static void Near(Vector3 expected, Vector3 actual, float eps = 1e-3f)
    {
        // Compares by distance, so the three axes together must lie within eps, which is 0.001 by
        // default.
        Assert.True(Vector3.Distance(expected, actual) < eps, "expected " + expected + " got " + actual);
    }

    // Device mode: a bundle (32 header bytes, then a zip) with two prefabs, two clips and a script
    // pack holding the Lua classes the pooled objects bind; loaded as UpgradeLayer loads bundles.
    void LoadBundle()
    {
        // Prefabs and clips are empty entries keyed by lower-case paths, while the Lua calls ask
        // for mixed-case paths. The script pack maps test.Enemy and test.Panel to the classes that
        // LuaClass generates.
        var assets = new Dictionary<string, byte[]>
        {
            { "assets/prefabs/enemy.prefab", new byte[0] },
            { "assets/prefabs/ui/panel.prefab", new byte[0] },
            { "assets/audio/bgm.mp3", new byte[0] },
            { "assets/audio/boss.mp3", new byte[0] },
            { "assets/audio/hit.wav", new byte[0] },
            { "assets/scripts.bytes", Servers.Content.ScriptPack(new Dictionary<string, byte[]> { { "test.Enemy", Encoding.UTF8.GetBytes(LuaClass("Enemy")) }, { "test.Panel", Encoding.UTF8.GetBytes(LuaClass("Panel")) } }) },
        };
        string path = Path.Combine(TestEnv.Root, "runtime.ab");
        File.WriteAllBytes(path, Servers.Content.Bundle(assets));
        // ResourceMgr loads from bundles for the rest of the test.
        GameMgr.RunModeData.ResourceMode = "VirtualSystem";
        // LoadBundle is a coroutine, so it is started on the LuaSvrGameObject of LuaMgr's object
        // and finishes over the frames that RunUntil steps.
        LuaMgr.Instance.getObj().GetComponent<LuaSvrGameObject>().StartCoroutine(ResourceMgr.Instance.LoadBundle("runtime", path));
        TestEnv.RunUntil(() => ResourceMgr.Instance.GetABLoader("runtime") != null);
    }

    static string LuaClass(string name)
    {
        // Each generated class logs its lifecycle calls into events. start and restart also keep
        // their parameter in self.param, which the pool test reads back as param.hp.
        return name + " = {}\n" +
            "function " + name + ":start(p) self.param = p; _G.events[#_G.events + 1] = 'start " + name + "' end\n" +
            "function " + name + ":restart(p) self.param = p; _G.events[#_G.events + 1] = 'restart " + name + "' end\n" +
            "function " + name + ":ondestroy() _G.events[#_G.events + 1] = 'destroy " + name + "' end\n";
    }

    // ---- 1. timers -------------------------------------------------------------------------

    [Fact]
    public void SchedulerCreate_CallsLuaCallbackAfterDelayEveryIntervalCountTimes()
    {
        // The arguments are the name, a 0.5 s delay, a count of 3 and a 0.2 s interval; the
        // callback records the game time of each call.
        Do(@"ticks = {}
             CS.LuaCall.SchedulerCreate('t', 0.5, 3, 0.2, function() ticks[#ticks + 1] = CS.UnityEngine.Time.time end)");
        // 60 frames are 2 s, well past the last expected call at 0.5 + 0.2 + 0.2 = 0.9 s.
        Frames(60);
        var t = List("ticks").Select(Convert.ToDouble).ToArray();
        // The tolerance is one and a half frames (0.05 s), since a call can only land on a frame.
        const double frame = 1.5 / 30;
        Assert.Equal(3, t.Length);
        Assert.InRange(t[0], 0.5, 0.5 + frame);
        Assert.InRange(t[1] - t[0], 0.2 - frame, 0.2 + frame);
        Assert.InRange(t[2] - t[1], 0.2 - frame, 0.2 + frame);
    }

    [Fact]
    public void Scheduler_ZeroCountRunsEachFrameUntilStopped_SameNameReplaces_StopAllEndsEvery()
    {
        // Delay and count 0 make a callback run once at creation and then every frame. Creating
        // 'r' twice replaces the first callback, and 's' stops itself on its second call.
        Do(@"n = {a = 0, b = 0, old = 0, new = 0, self = 0}
             local S = CS.LuaCall
             S.SchedulerCreate('a', 0, 0, 0, function() n.a = n.a + 1 end)
             S.SchedulerCreate('b', 0, 0, 0, function() n.b = n.b + 1 end)
             S.SchedulerCreate('r', 0, 0, 0, function() n.old = n.old + 1 end)
             S.SchedulerCreate('r', 0, 0, 0, function() n.new = n.new + 1 end)
             S.SchedulerCreate('s', 0, 0, 0, function() n.self = n.self + 1; if n.self == 2 then S.SchedulerStop('s') end end)");
        Frames(5);
        Assert.Equal(6L, Get<long>("n.a")); // once on creation, then once a frame
        // The replaced callback ran only its creation call.
        Assert.Equal(1L, Get<long>("n.old"));
        Assert.Equal(6L, Get<long>("n.new"));
        // Stopping from inside its own callback takes effect at once, so there is no third call.
        Assert.Equal(2L, Get<long>("n.self"));
        Do("CS.LuaCall.SchedulerStop('a')");
        Frames(3);
        Assert.Equal(6L, Get<long>("n.a"));
        // b kept running: 6 after five frames, plus one for each of three more frames, gives 9.
        Assert.Equal(9L, Get<long>("n.b"));
        Do("CS.LuaCall.SchedulerStopAll()");
        Frames(3);
        Assert.Equal(9L, Get<long>("n.b"));
        // new reached 9 before StopAll; neither it nor b moved afterwards.
        Assert.Equal(9L, Get<long>("n.new"));
    }

    // ---- 2. object pool --------------------------------------------------------------------

    [Fact]
    public void ObjectPool_OutEnterPreCreateViewAndRelease_FromLua()
    {
        LoadBundle();
        // OutPool with only a path returns a bare GameObject. EnterPool puts it back, deactivated,
        // under a group named after the prefab inside PrefabPool.
        Do(@"P, V = 'Assets/Prefabs/Enemy.prefab', 'Assets/Prefabs/UI/Panel.prefab'
             CS.LuaCall.InitObjectPool()
             first = CS.LuaCall.OutPool(P)
             CS.LuaCall.EnterPool(P, first, false)");
        var first = Get<GameObject>("first");
        var pool = first.transform.parent.parent;
        Assert.Equal("Enemy", first.transform.parent.name);
        Assert.Equal("PrefabPool", pool.name);
        Assert.False(first.activeInHierarchy);

        // An object that was entered is handed out again rather than instantiated.
        Assert.Same(first, Get<GameObject>("CS.LuaCall.OutPool(P)"));
        // Given a module name and a parameter, OutPool returns the Lua instance table. The pool is
        // empty again, so this is a new object, and start receives {hp = 5}.
        var enemy = Get<LuaTable>("CS.LuaCall.OutPool(P, 'test.Enemy', {hp = 5})");
        Assert.NotSame(first, enemy.Get<GameObject>("gameObject"));
        Assert.Equal(5L, enemy.Get<LuaTable>("param").Get<long>("hp"));

        // The handed-out view stays a child of its group under UiPrefabPool, so PreCreate up to 3
        // adds two more. The second PreCreatView returns a pooled child without starting it again.
        Do(@"view = CS.LuaCall.PreCreatView(V, 'test.Panel', {})
             CS.LuaCall.PreCreate(V, 'test.Panel', {}, 3, true)
             again = CS.LuaCall.PreCreatView(V, 'test.Panel', {})");
        var group = Get<LuaTable>("view").Get<GameObject>("gameObject").transform.parent;
        Assert.Equal("UiPrefabPool", group.parent.name);
        Assert.Equal(3, group.childCount);
        // There is one start for the enemy and three for panels: the view plus the two pre-created
        // ones. again adds none.
        Assert.Equal(new object[] { "start Enemy", "start Panel", "start Panel", "start Panel" }, List("events"));
        Assert.Same(group.GetChild(2).gameObject, Get<LuaTable>("again").Get<GameObject>("gameObject"));

        Do("CS.LuaCall.ReleaseObjectPool()");
        // One step lets the destroys take effect; destroyed objects then test false.
        EngineLoop.Step();
        Assert.False(group.parent);
        Assert.False(pool);
        // All three panels, the view included, got ondestroy through their Lua binding.
        Assert.Equal(3, List("events").Count(e => (string)e == "destroy Panel"));
        Assert.True(enemy.Get<GameObject>("gameObject")); // taken out, so not the pool's to destroy
    }

    [Fact]
    public void ObjectPool_PreCreateBelowThePooledCountAddsNone_MissingPrefabStopsQuietlyOrGivesNil_EmptyPoolInstantiates()
    {
        LoadBundle();
        // PreCreate to 2 makes two panels, and asking for 1 adds none because two are already
        // pooled. The missing prefab neither throws nor pools, and OutPool for it returns nil. The
        // three OutPool calls then take both pooled panels and one more.
        Do(@"local V = 'Assets/Prefabs/UI/Panel.prefab'
             CS.LuaCall.PreCreate(V, '', nil, 2, false)
             CS.LuaCall.PreCreate(V, '', nil, 1, false)
             CS.LuaCall.PreCreate('Assets/Prefabs/Missing.prefab', '', nil, 2, false)
             assert(CS.LuaCall.OutPool('Assets/Prefabs/Missing.prefab', 'test.Enemy', nil) == nil, 'missing prefab')
             out = {CS.LuaCall.OutPool(V), CS.LuaCall.OutPool(V), CS.LuaCall.OutPool(V)}");
        var o = List("out").Cast<GameObject>().ToArray();
        Assert.Equal("Panel", o[0].transform.parent.name);
        Assert.Same(o[0].transform.parent, o[1].transform.parent);
        // Taken-out objects stay under their group, so it still counts two children.
        Assert.Equal(2, o[0].transform.parent.childCount);
        Assert.NotSame(o[0], o[1]);
        Assert.Null(o[2].transform.parent); // the pool ran dry: a fresh instance
    }

    // ---- 3. DoTweenTools -------------------------------------------------------------------

    [Fact]
    public void DoTweenTools_MovesScaleRotationEndAtTargetAndCallLuaWithObjectAndParam()
    {
        // The handler gets the tweened object and the parameter. a and b sit under a parent at
        // (5,0,0), so the local move and the world move end at different world positions.
        Do(@"local V3, G, T = CS.UnityEngine.Vector3, CS.UnityEngine.GameObject, CS.DoTweenTools
             local function h(go, p) events[#events + 1] = p .. ' ' .. go.name end
             local parent = G('parent'); parent.transform.position = V3(5, 0, 0)
             a, b, c, d = G('a'), G('b'), G('c'), G('d')
             a.transform:SetParent(parent.transform, false); b.transform:SetParent(parent.transform, false)
             T.DOLocalMove(a, V3(1, 2, 0), 0.3, h, 'localMove', CS.DG.Tweening.Ease.OutQuad)
             T.DOMove(b, V3(-1, 0, 3), 0.3, h, 'move', CS.DG.Tweening.Ease.Linear)
             T.DOScale(c, V3(2, 2, 2), 0.3, h, 'scale')
             T.DORotation(d, V3(0, 0, 90), 0.3, h, 'rotate')");
        // 12 frames are 0.4 s, past every 0.3 s tween.
        Frames(12);
        Near(new Vector3(1, 2, 0), Get<GameObject>("a").transform.localPosition);
        Near(new Vector3(-1, 0, 3), Get<GameObject>("b").transform.position);
        Near(new Vector3(2, 2, 2), Get<GameObject>("c").transform.localScale);
        Near(new Vector3(0, 0, 90), Get<GameObject>("d").transform.localEulerAngles);
        // All four tweens end on the same frame, and each calls its handler once with its
        // parameter.
        Assert.Equal(new object[] { "localMove a", "move b", "scale c", "rotate d" }, List("events"));
    }

    [Fact]
    public void DoTweenTools_DelayAndYoyoLoops_InfiniteLoopsNeverComplete_KillStops()
    {
        // After the ease, y gets 2 yoyo loops and a 0.3 s delay. The -1 loops make f repeat
        // forever, and kill keeps the tween that DOMove returns.
        Do(@"local V3, G, T = CS.UnityEngine.Vector3, CS.UnityEngine.GameObject, CS.DoTweenTools
             local Ease = CS.DG.Tweening.Ease
             local function h(go, p) events[#events + 1] = p end
             y, f, k = G('y'), G('f'), G('k')
             T.DOScale(y, V3(3, 3, 3), 0.3, h, 'yoyo', Ease.Linear, 2, 1, false, 0.3)
             T.DORotation(f, V3(0, 0, 90), 0.1, h, 'forever', Ease.Linear, -1)
             kill = T.DOMove(k, V3(10, 0, 0), 0.6, h, 'killed', Ease.Linear)");
        Frames(8); // 0.27 s: still in the delay
        Near(Vector3.one, Get<GameObject>("y").transform.localScale);
        Frames(9); // 0.57 s: 0.27 s into the first (outward) loop
        // 0.267 s into a 0.3 s linear loop, the scale is near 1 + 2 × 0.89 ≈ 2.78.
        Assert.InRange(Get<GameObject>("y").transform.localScale.x, 2.5f, 3f);
        Do("CS.DoTweenTools.KillTweener(kill)");
        float killedAt = Get<GameObject>("k").transform.position.x;
        // Killed at 0.567 s of 0.6 s, the move has x near 9.4.
        Assert.InRange(killedAt, 8f, 10f);
        Frames(10); // 0.9 s: the yoyo has come back
        // The 0.3 s delay plus two 0.3 s loops, out and back, bring the scale to 1 again.
        Near(Vector3.one, Get<GameObject>("y").transform.localScale);
        Assert.Equal(killedAt, Get<GameObject>("k").transform.position.x);
        // Only the yoyo completes: the endless rotation never does, and the killed move does not
        // call its handler.
        Assert.Equal(new object[] { "yoyo" }, List("events"));
    }

    [Fact]
    public void DoTweenTools_TofToiReportValuesThenTheEndOnce()
    {
        // The callback gets the current value and a done flag, which arrives as 0 or 1.
        Do(@"fv, iv = {}, {}
             CS.DoTweenTools.Tof(1, 2, 0.2, function(v, done) fv[#fv + 1] = {v, done} end)
             CS.DoTweenTools.Toi(0, 10, 0.2, function(v, done) iv[#iv + 1] = {v, done} end)");
        // 10 frames are 0.33 s, past the 0.2 s tweens.
        Frames(10);
        foreach (var name in new[] { "fv", "iv" })
        {
            var calls = List(name).Cast<LuaTable>().Select(t => new { v = Convert.ToDouble(t.Get<int, object>(1)), done = t.Get<int, long>(2) }).ToList();
            Assert.True(calls.Count > 3);
            Assert.Equal(1, calls.Count(c => c.done == 1));
            Assert.Equal(1, calls.Last().done);
            Assert.Equal(name == "fv" ? 2.0 : 10.0, calls.Last().v);
            for (int i = 1; i < calls.Count; i++) Assert.True(calls[i].v >= calls[i - 1].v);
        }
        // Toi reports whole numbers, which reach Lua as integers and come back as long.
        Assert.True(List("iv").Cast<LuaTable>().All(t => t.Get<int, object>(1) is long));
    }

    [Fact]
    public void DoTweenTools_SequenceRunsTweensAndCallbacksInOrderThenItsHandler()
    {
        // The sequence runs the move, then the callback, then the scale, then its own handler. The
        // trailing true on the scale tween keeps that tween's own handler silent, as the expected
        // events show.
        Do(@"local V3, G, T = CS.UnityEngine.Vector3, CS.UnityEngine.GameObject, CS.DoTweenTools
             local function h(go, p) events[#events + 1] = p .. ' ' .. go.name end
             s = G('s')
             local se = T.CreateSequence(h, 'sequence', s)
             T.SeAppendTw(se, T.DOMove(s, V3(1, 0, 0), 0.2, h, 'move', CS.DG.Tweening.Ease.Linear))
             T.CallFunC(se, function(p) events[#events + 1] = p end, 'between')
             T.SeAppendTw(se, T.DOScale(s, V3(2, 2, 2), 0.2, h, 'unreported', CS.DG.Tweening.Ease.Linear, 0, 0, true))");
        Frames(4);
        // 4 frames are 0.133 s into the 0.2 s move, so the linear x is about 0.67 and no handler
        // has fired yet.
        Assert.InRange(Get<GameObject>("s").transform.position.x, 0.4f, 0.8f);
        Assert.Empty(List("events"));
        // 16 frames in all, 0.53 s, pass the 0.4 s the sequence takes.
        Frames(12);
        Near(new Vector3(1, 0, 0), Get<GameObject>("s").transform.position);
        Near(new Vector3(2, 2, 2), Get<GameObject>("s").transform.localScale);
        Assert.Equal(new object[] { "move s", "between", "sequence s" }, List("events"));
    }

    [Fact]
    public void DoTweenTools_CurvesEndAtTheEnd_AlphaFades_CurveCountMismatchGivesNil()
    {
        // cg is made in C# and set as a Lua global for DOAlpha to fade.
        lua.Global.Set("cg", new GameObject("cg").AddComponent<CanvasGroup>());
        // Both curves run from (0,0,0) through (1,1,0) to (2,0,0); l's points are local under a
        // parent at (0,10,0). bad's count of 3 does not match its two-entry first list.
        Do(@"local V3, G, T = CS.UnityEngine.Vector3, CS.UnityEngine.GameObject, CS.DoTweenTools
             local function h(go, p) events[#events + 1] = p end
             local parent = G('parent'); parent.transform.position = V3(0, 10, 0)
             w, l = G('w'), G('l'); l.transform:SetParent(parent.transform, false)
             T.DOCurve(w, V3(0, 0, 0), V3(1, 1, 0), V3(2, 0, 0), 0.3, h, 'curve')
             T.DOLocalCurve(l, V3(0, 0, 0), V3(1, 1, 0), V3(2, 0, 0), 0.3, h, 'localCurve')
             T.DOAlpha(cg, 0, 0.3)
             bad = T.CreateAnimationCurve(3, {0, 1}, {0, 1, 2})
             good = T.CreateAnimationCurve(2, {0, 1}, {0, 4})");
        float top = 0, ltop = 0;
        // Steps one frame at a time to record the highest y each object reaches, which the end
        // positions alone would not show.
        for (int i = 0; i < 12; i++)
        {
            EngineLoop.Step();
            top = Math.Max(top, Get<GameObject>("w").transform.position.y);
            ltop = Math.Max(ltop, Get<GameObject>("l").transform.localPosition.y);
        }
        Near(new Vector3(2, 0, 0), Get<GameObject>("w").transform.position);
        Near(new Vector3(2, 10, 0), Get<GameObject>("l").transform.position);
        Assert.InRange(top, 0.9f, 1.2f);  // through the control point
        Assert.InRange(ltop, 0.9f, 1.2f);
        Assert.Equal(new object[] { "curve", "localCurve" }, List("events"));
        Assert.Equal(0f, Get<CanvasGroup>("cg").alpha);
        Assert.True(Get<bool>("bad == nil"));
        // Keys (0,0) and (1,4) give 2 at the midpoint, to three decimals.
        Assert.Equal(2f, Get<AnimationCurve>("good").Evaluate(0.5f), 3);
    }

    // ---- 4. DoTweenExtend ------------------------------------------------------------------

    [Fact]
    public void DoTweenExtend_BeziersFollowTheirCurves_CatmullRomPassesPoints_SpiralEndsAtCentre_StepPathCallsEachWaypoint()
    {
        // Each path takes 0.4 s. l3, l4 and st are local under a parent at (10,10,0), and ar
        // starts at (2,0,0) and spirals to the origin.
        Do(@"local V3, G, E = CS.UnityEngine.Vector3, CS.UnityEngine.GameObject, CS.DoTweenExtend
             local function h(go, p) events[#events + 1] = p .. ' ' .. go.name end
             local parent = G('parent'); parent.transform.position = V3(10, 10, 0)
             b3, b4, l3, l4, cr, ar, st = G('b3'), G('b4'), G('l3'), G('l4'), G('cr'), G('ar'), G('st')
             l3.transform:SetParent(parent.transform, false); l4.transform:SetParent(parent.transform, false)
             st.transform:SetParent(parent.transform, false)
             E.DOBezier3(b3.transform, {V3(0, 0, 5), V3(1, 2, 5), V3(2, 0, 5)}, 0.4)
             E.DOLocalBezier3(l3.transform, {V3(0, 0, 0), V3(1, 2, 0), V3(2, 0, 0)}, 0.4)
             E.DOBezier4(b4.transform, {V3(0, 0, 0), V3(1, 3, 0), V3(2, 3, 0), V3(3, 0, 0)}, 0.4)
             E.DOLocalBezier4(l4.transform, {V3(0, 0, 0), V3(1, 3, 0), V3(2, 3, 0), V3(3, 0, 0)}, 0.4)
             E.DOCatmullRom(cr.transform, {V3(0, 0, 0), V3(1, 1, 0), V3(2, 0, 0)}, 0, 0.4)
             ar.transform.position = V3(2, 0, 0)
             E.DOArchimedes(ar.transform, V3(0, 0, 0), 90, 0.4)
             E.DOStepPath(st.transform, {V3(1, 0, 0), V3(1, 1, 0), V3(0, 1, 0)}, 0.4, h, 'step')");
        Func<string, Transform> T = n => Get<GameObject>(n).transform;
        float crTop = 0, arTop = 0, arDist = 2;
        // 15 frames are 0.5 s, past the 0.4 s paths. Each frame checks that the Beziers lie on
        // their curves and that the spiral never moves away from the centre.
        for (int i = 0; i < 15; i++)
        {
            EngineLoop.Step();
            Vector3 p3 = T("b3").position, q3 = T("l3").localPosition, p4 = T("b4").position, q4 = T("l4").localPosition;
            // With x = 2t, y = 4t(1−t); at t = 0.5, x = 1 and y = 1 = 2·1 − 1².
            Assert.Equal(2 * p3.x - p3.x * p3.x, p3.y, 3);   // (0,0),(1,2),(2,0): y = 2x - x², z dropped
            Assert.Equal(0f, p3.z);
            Assert.Equal(2 * q3.x - q3.x * q3.x, q3.y, 3);
            // With x = 3t, y = 9t(1−t); at t = 0.5, x = 1.5 and y = 2.25 = 4.5 − 2.25.
            Assert.Equal(3 * p4.x - p4.x * p4.x, p4.y, 3);   // (0,0),(1,3),(2,3),(3,0): y = 3x - x²
            Assert.Equal(3 * q4.x - q4.x * q4.x, q4.y, 3);
            crTop = Math.Max(crTop, T("cr").position.y);
            float d = T("ar").position.magnitude;
            Assert.True(d <= arDist + 1e-4f, "the spiral moved outwards");
            arDist = d;
            arTop = Math.Max(arTop, T("ar").position.y);
        }
        Near(new Vector3(2, 0, 0), T("b3").position);
        // The local end (2,0,0) plus the parent at (10,10,0).
        Near(new Vector3(12, 10, 0), T("l3").position);
        Near(new Vector3(3, 0, 0), T("b4").position);
        Near(new Vector3(13, 10, 0), T("l4").position);
        Near(new Vector3(2, 0, 0), T("cr").position);
        // The Catmull-Rom path passes through (1,1,0), so its top is 1 within tolerance and never
        // above it.
        Assert.InRange(crTop, 0.95f, 1.001f);
        Near(Vector3.zero, T("ar").position);
        Assert.True(arTop > 1f, "the spiral turned");
        // The last waypoint (0,1,0) is local, so the world end is the parent plus (0,1,0).
        Near(new Vector3(10, 11, 0), T("st").position);
        Assert.Equal(Enumerable.Repeat((object)"step st", 4), List("events")); // the start, then each of the 3 waypoints
    }

    // ---- 5. AudioMgr -----------------------------------------------------------------------

    [Fact]
    public void AudioMgr_MusicEffectsVolumesPauseStopAndRelease_FromLua()
    {
        LoadBundle();
        // Volumes are set before playing. The second PlayMusic replaces the first, and each of the
        // two hit effects takes its own node.
        Do(@"A = CS.AudioMgr.Instance
             A:SetMusciVolume(0.8); A:SetAcousticsVolume(0.5)
             A:PlayMusic('Assets/Audio/bgm.mp3')
             A:PlayMusic('Assets/Audio/boss.mp3')
             A:PlayAcoustics('Assets/Audio/hit.wav'); A:PlayAcoustics('Assets/Audio/hit.wav')");
        var player = GameObject.Find("AudioPlayer").transform;
        Func<string, AudioSource[]> nodes = n => Enumerable.Range(0, player.childCount).Select(i => player.GetChild(i))
            .Where(c => c.name == n).Select(c => c.GetComponent<AudioSource>()).ToArray();
        // Three nodes: the boss music and two hit effects; no bgm node remains.
        Assert.Equal(3, player.childCount);
        Assert.Single(nodes("Assets/Audio/boss.mp3"));
        Assert.Equal(0.8f, nodes("Assets/Audio/boss.mp3")[0].volume);
        Assert.Equal("Assets/Audio/boss.mp3", Get<string>("A:GetPlayingMusicPath()"));
        Assert.All(nodes("Assets/Audio/hit.wav"), s => Assert.True(s.isPlaying && s.volume == 0.5f));

        Frames(35); // the one-second clips are over; the effect nodes go back to the pool
        Assert.True(Get<bool>("A:IsMusicPlaying()"));
        Do("A:PlayAcoustics('Assets/Audio/hit.wav', true)");
        // Still three nodes, because the new effect reuses a node that came back to the pool.
        Assert.Equal(3, player.childCount);
        // Setting the effect volume to 0 stops the effects that are playing.
        Do("A:SetAcousticsVolume(0)");
        Assert.All(nodes("Assets/Audio/hit.wav"), s => Assert.False(s.isPlaying));

        Do("A:PauseMusic()");
        Frames(5);
        Assert.False(Get<bool>("A:IsMusicPlaying()"));
        // Paused music reports no playing path.
        Assert.Equal("", Get<string>("A:GetPlayingMusicPath()"));
        Do("A:ResumeMusic()");
        Assert.True(Get<bool>("A:IsMusicPlaying()"));
        Do("A:PlayAcoustics('Assets/Audio/hit.wav', true); A:StopAcoustics('Assets/Audio/hit.wav'); A:StopMusic()");
        Assert.All(nodes("Assets/Audio/hit.wav"), s => Assert.False(s.isPlaying));
        Assert.False(Get<bool>("A:IsMusicPlaying()"));

        Do("A:Release()");
        // Release destroys the AudioPlayer node once a frame passes.
        EngineLoop.Step();
        Assert.Null(GameObject.Find("AudioPlayer"));
        // Playing still works after Release and reports its path; the second Release then leaves
        // nothing for later tests.
        Do("CS.AudioMgr.Instance:PlayMusic('Assets/Audio/bgm.mp3')");
        Assert.Equal("Assets/Audio/bgm.mp3", Get<string>("CS.AudioMgr.Instance:GetPlayingMusicPath()"));
        Do("CS.AudioMgr.Instance:Release()");
    }
}
