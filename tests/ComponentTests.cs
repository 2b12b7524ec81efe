/*
 * Drives the project's MonoBehaviours through whole frames of the engine loop: each test builds
 * the GameObject tree a component looks up, steps EngineLoop, and asserts on positions, colours,
 * vertex streams, raycast hits or strings that Lua callbacks append to a global log. Canvas resets
 * the engine with TestEnv.Fresh and lays down a root canvas and event system. Ui hangs square
 * RectTransform children on it, so click points in canvas units land on known objects. Tests that
 * need Lua start it through TestEnv.StartLua, and Dispose shuts Lua down after any test that left
 * it running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;
using Xunit;

/// <summary>
/// The project's MonoBehaviours on the engine loop: the GameObjects each one expects are built, frames
/// are stepped, and positions, colours, meshes and calls into Lua are read back.
/// </summary>
public class ComponentTests : IDisposable
{
    // A fresh engine with a root canvas (720x1280 around the origin, so screen points are canvas
    // points) and an event system.
    static Transform Canvas(string name = "Canvas")
    {
        // Fresh comes first, so the canvas and event system are made in the reset engine; tests
        // that need no canvas call Fresh themselves.
        TestEnv.Fresh();
        var rt = new GameObject(name).AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(720, 1280);
        rt.gameObject.AddComponent<Canvas>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        return rt;
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the child's local values, so x and y are
    /// offsets from the parent's centre. With the default size of 100, a child at (0, 0) answers
    /// clicks from -50 to 50 on both axes. The click tests below rely on children made later lying
    /// over earlier siblings.
    /// </summary>
    static T Ui<T>(string name, Transform parent, float x, float y, float size = 100) where T : Component
    {
        var rt = new GameObject(name).AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(size, size);
        return rt.gameObject.AddComponent<T>();
    }

    static LuaEnv StartLua() { return TestEnv.StartLua(); }

    public void Dispose()
    {
        // The flag check leaves alone a test that has already disposed Lua itself, so the shutdown
        // is not run a second time.
        if (!LuaMgr.IS_LUA_DISPOSE) { LuaMgr.Instance.DisposeLua(); EngineLoop.Step(); }
    }

    static List<UIVertex> Stream(Graphic g)
    {
        var list = new List<UIVertex>();
        // The stream lists triangle corners, six for each quad, which is why the mesh tests divide
        // a vertex index by 6 to find its letter.
        g.mesh.GetUIVertexStream(list);
        return list;
    }

    static void Steps(int n) { for (int i = 0; i < n; i++) EngineLoop.Step(); }

    [Fact]
    public void TouchListenersPassEventsToWhatLiesUnderAndDragDeltasReachLua()
    {
        var canvas = Canvas();
        var env = StartLua();
        var under = new List<string>();
        // Under is 200 wide and lies beneath Top's 100-wide square, so a click at the origin
        // reaches Top first; Under's tags are gathered in C# to see whether Top passes the touch
        // on.
        TouchEventListener.AddOn(Ui<Image>("Under", canvas, 0, 0, 200).gameObject).onTouch = (go, tag, data) => under.Add(tag);
        env.Global.Set("top", Ui<Image>("Top", canvas, 0, 0).gameObject);
        env.Global.Set("drag", Ui<Image>("Pad", canvas, -300, 0).gameObject.AddComponent<UIDrag>());
        env.DoString(@"log = ''
            listener = CS.TouchEventListener.AddOn(top)
            listener.swallowTouches = false
            listener.onTouch = function(go, tag, data) log = log .. go.name .. ':' .. tag .. ' ' end
            drag:AddDelegate(function(v) log = log .. string.format('%g,%g ', v.x, v.y) end)");
        var es = EventSystem.current;
        es.Click(Vector2.zero);
        // With swallowTouches false, both listeners get down, up and click in that order from one
        // click.
        Assert.Equal("Top:onDown Top:onUp Top:onClick ", env.Global.Get<string>("log"));
        Assert.Equal(new[] { "onDown", "onUp", "onClick" }, under);
        env.DoString("listener.swallowTouches = true; log = ''");
        es.Click(Vector2.zero);
        // Swallowing leaves Top's log the same, but Under's list stays at the three tags from the
        // first click.
        Assert.Equal("Top:onDown Top:onUp Top:onClick ", env.Global.Get<string>("log"));
        Assert.Equal(3, under.Count);

        env.DoString("log = ''");
        // The pad sits at -300, so the press lands on it. Each move reports its delta from the
        // previous point: -300 to -280 gives 20,0, then (-280, 0) to (-275, 5) gives 5,5, and %g
        // prints them without decimals.
        es.PointerDown(new Vector2(-300, 0));
        es.PointerMove(new Vector2(-280, 0));
        es.PointerMove(new Vector2(-275, 5));
        es.PointerUp(new Vector2(-275, 5));
        Assert.Equal("20,0 5,5 ", env.Global.Get<string>("log"));

        // A joystick over a button hands its click to the button.
        int fired = 0;
        Ui<Image>("Fire", canvas, 300, 0).gameObject.AddComponent<Button>().onClick.AddListener(() => fired++);
        // The 150-wide rocker is made after the button and covers it, so the click at (300, 0)
        // hits the rocker first; fired reaching 1 shows the rocker passes the click on instead of
        // keeping it.
        Ui<Image>("Rocker", canvas, 300, 0, 150).gameObject.AddComponent<RockerEventListener>();
        es.Click(new Vector2(300, 0));
        Assert.Equal(1, fired);
    }

    [Fact]
    public void DropDownReportsShowAndHideAndABlockerClickReachesWhatLiesBeneath()
    {
        var canvas = Canvas();
        int clicks = 0;
        // Bottom, Below and Label share the point (0, -300); Label, made last, lies on top.
        Ui<Image>("Bottom", canvas, 0, -300).gameObject.AddComponent<Button>().onClick.AddListener(() => clicks++);   // under Below: no click
        Ui<Image>("Below", canvas, 0, -300).gameObject.AddComponent<Button>().onClick.AddListener(() => clicks++);
        Ui<Image>("Label", canvas, 0, -300);   // not clickable: the click goes on past it
        var dd = Ui<Image>("Drop", canvas, 0, 300).gameObject.AddComponent<UIDropDown>();
        dd.options.Add(new Dropdown.OptionData("a"));
        dd.options.Add(new Dropdown.OptionData("b"));
        var shown = new List<bool>();
        dd.DropDownShow = shown.Add;
        EngineLoop.Step();

        EventSystem.current.Click(new Vector2(0, 300));
        Assert.Equal(new[] { true }, shown);
        Assert.NotNull(dd.transform.Find("Dropdown List"));
        // This click lands outside the open list, on the blocker the dropdown placed under Canvas.
        // It closes the list and reports false, then goes on past the unclickable Label to Below
        // and stops there, so Bottom is not clicked and clicks is 1.
        EventSystem.current.Click(new Vector2(0, -300));
        Assert.Equal(new[] { true, false }, shown);
        Assert.Equal(1, clicks);
        // The list and the blocker are checked only after one more frame, once the hide has
        // finished.
        EngineLoop.Step();
        Assert.Null(dd.transform.Find("Dropdown List"));
        Assert.Null(GameObject.Find("Canvas/Blocker"));
    }

    [Fact]
    public void GroupGreyAndDarkChangeEveryColourAndRestoreIt()
    {
        var canvas = Canvas();
        var img = Ui<Image>("Img", canvas, 0, 0);
        img.color = new Color(1f, 0.5f, 0f);
        var txt = Ui<Text>("Txt", img.transform, 0, 0);
        var red = new Color(1f, 0f, 0f, 0.5f);   // semi-transparent: the alpha stays
        txt.color = red;
        var outline = txt.gameObject.AddComponent<Outline>();
        outline.effectColor = Color.green;
        var shadow = txt.gameObject.AddComponent<Shadow>();
        shadow.effectColor = Color.blue;
        var ps = new GameObject("Fx").AddComponent<ParticleSystem>();
        ps.transform.SetParent(img.transform);
        var main = ps.main;
        main.startColor = Color.blue;
        var spine = Ui<Spine.Unity.SkeletonGraphic>("Spine", img.transform, 0, 0);
        spine.color = Color.white;

        // Dark halves the red, green and blue of each colour and keeps alpha: (1, 0.5, 0) becomes
        // (0.5, 0.25, 0), and the text's (1, 0, 0, 0.5) becomes (0.5, 0, 0, 0.5). It reaches
        // outlines, shadows, particle start colours and the spine graphic alike.
        var dark = img.gameObject.AddComponent<UIGroupDark>();
        dark.SetGroupDark();
        Assert.Equal(new Color(0.5f, 0.25f, 0f), img.color);
        Assert.Equal(new Color(0.5f, 0f, 0f, 0.5f), txt.color);
        Assert.Equal(new Color(0f, 0.5f, 0f), outline.effectColor);
        Assert.Equal(new Color(0f, 0f, 0.5f), shadow.effectColor);
        Assert.Equal(new Color(0f, 0f, 0.5f), ps.main.startColor.color);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), spine.color);
        // Normal puts back the exact colours read before darkening.
        dark.SetGroupNormal();
        Assert.Equal(new Color(1f, 0.5f, 0f), img.color);
        Assert.Equal(red, txt.color);
        Assert.Equal(Color.green, outline.effectColor);
        Assert.Equal(Color.blue, shadow.effectColor);
        Assert.Equal(Color.blue, ps.main.startColor.color);
        Assert.Equal(Color.white, spine.color);

        var grey = img.gameObject.AddComponent<UIGroupGrey>();
        Ui<Text>("Late", img.transform, 0, 0);   // added after the group took its colours
        // Grey swaps the image's material for one with the grey shader instead of changing its
        // colour, and a second call reuses that material rather than making another.
        grey.SetGroupGrey();
        var material = img.material;
        grey.SetGroupGrey();
        Assert.Same(material, img.material);
        Assert.Equal("Frame/UI/Grey", img.material.shader.name);
        // Other colours turn into their luminance with weights 0.299, 0.587 and 0.114, keeping
        // alpha: pure red gives 0.299 with the text's 0.5 alpha, green gives 0.587 and blue gives
        // 0.114.
        Assert.Equal(new Color(0.299f, 0.299f, 0.299f, 0.5f), txt.color);
        Assert.Equal(new Color(0.587f, 0.587f, 0.587f), outline.effectColor);
        Assert.Equal(new Color(0.114f, 0.114f, 0.114f), shadow.effectColor);
        grey.SetGroupNormal();
        // Normal hands the image back the default graphic material.
        Assert.Same(Graphic.defaultGraphicMaterial, img.material);
        Assert.Equal(red, txt.color);
        Assert.Equal(Color.green, outline.effectColor);
        Assert.Equal(Color.blue, shadow.effectColor);
    }

    [Fact]
    public void MeshEffectsMoveOrAddVerticesAndPolygonsDrawThemselves()
    {
        var canvas = Canvas();
        Func<string, string, Text> label = (name, s) =>
        {
            var t = Ui<Text>(name, canvas, 0, 0, 400);
            t.text = s;
            t.fontSize = 20;
            t.alignment = TextAnchor.MiddleCenter;
            return t;
        };
        var plain = label("Plain", "ab\ncd");
        var spaced = label("Spaced", "ab\ncd");
        spaced.gameObject.AddComponent<LetterSpace>().space = 10;
        var plain2 = label("Plain2", "abc");
        var spacing = label("Spacing", "abc");
        spacing.gameObject.AddComponent<TextSpacing>().textSpacing = 5;
        var outlined = label("Outlined", "a");
        outlined.color = new Color(1, 1, 0);
        var ex = outlined.gameObject.AddComponent<OutlineEx>();
        ex.effectColor = new Color(0, 1, 1);
        ex.isEffectByTextColor = true;
        var poly = Ui<UIPolygon>("Poly", canvas, 0, 0);
        poly.AddVertsAmdTriangles(new List<Vector3> { Vector3.zero, new Vector3(0, 10), new Vector3(10, 0), new Vector3(0, -10), new Vector3(-10, 0) },
            new List<int> { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 1 });
        var empty = Ui<EmptyGraphic>("Empty", canvas, 300, 300);
        EngineLoop.Step();

        // Space 10 at size 20 is 2 units a letter, centred per line; the newline's quad keeps its place.
        var a = Stream(plain);
        var b = Stream(spaced);
        // The quads are a, b, newline, c and d. On each line the two letters part by 2, so
        // centring moves the first left by 1 and the second right by 1, while the newline stays at
        // 0.
        float[] letterShift = { -1, 1, 0, -1, 1 };
        for (int i = 0; i < b.Count; i++) Assert.Equal(letterShift[i / 6], b[i].position.x - a[i].position.x, 3);
        a = Stream(plain2);
        b = Stream(spacing);
        // TextSpacing moves each letter 5 further than the one before (0, 5 and 10 for a, b and
        // c), with no recentring despite MiddleCenter.
        for (int i = 0; i < b.Count; i++) Assert.Equal(5 * (i / 6), b[i].position.x - a[i].position.x, 3);

        // Four offset copies in the text's colour under the original.
        var o = Stream(outlined);
        // The 30 vertices are five quads: four outline copies at indices 0, 6, 12 and 18, then the
        // letter itself at 24.
        Assert.Equal(30, o.Count);
        var text = o[24].position;
        Assert.Equal(new Color32(255, 255, 0, 255), o[24].color);
        Vector2[] offsets = { new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, -1), new Vector2(-1, 1) };
        for (int k = 0; k < 4; k++)
        {
            Assert.Equal(text + (Vector3)offsets[k], o[k * 6].position);
            // The copies' colour is the effect colour times the text colour per channel: (0, 1, 1)
            // × (1, 1, 0) = (0, 1, 0).
            Assert.Equal(new Color32(0, 255, 0, 255), o[k * 6].color);
        }

        // The polygon keeps its five vertices in the mesh, while the stream expands the 12 indices
        // to 12 corners. Corner 8 is index 4 of the third triangle (0, 3, 4), which is the point
        // (-10, 0), and the fill is opaque black.
        Assert.Equal(5, poly.mesh.currentVertCount);
        var p = Stream(poly);
        Assert.Equal(12, p.Count);
        Assert.Equal(new Vector3(-10, 0), p[8].position);
        Assert.Equal(new Color32(0, 0, 0, 255), p[0].color);

        // EmptyGraphic draws no vertices, yet it is still the first raycast hit at its position,
        // so it can catch clicks while invisible.
        Assert.Equal(0, empty.mesh.currentVertCount);
        var hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = new Vector2(300, 300) }, hits);
        Assert.Equal(empty.gameObject, hits[0].gameObject);
    }

    [Fact]
    public void PlanesAndWingmenFollowTheirTargetsAndTheOwnPlaneMovesBackgroundAndCamera()
    {
        var layer = Ui<RectTransform>("AircraftGameLayer", Canvas("GameCanvas"), 0, 0);
        var bg = Ui<RectTransform>("bgContainer", layer, 0, 0);
        var camera = new GameObject("GameCamera");
        // The containers, the camera and Player7 carry the names these components look for;
        // otherWing's memberId 7 picks Player7 as its target.
        var own = Ui<AircraftControl>("Player", Ui<RectTransform>("playerContainer", layer, 0, 0), 0, 0);
        var other = Ui<AircraftControl>("Player7", Ui<RectTransform>("otherPlayerContainer", layer, 0, 0), 0, 0);
        var wing = Ui<WingmanControl>("Wing", layer, 0, 0);
        wing.isSelf = wing.isActive = true;
        wing.offset = new Vector2(50, 30);
        wing.azimuth = new Vector2(-1, 1);
        var otherWing = Ui<WingmanControl>("OtherWing", layer, 0, 0);
        otherWing.memberId = "7";
        EngineLoop.Step();
        // The wingman sits at offset times azimuth, per axis: (50 × -1, 30 × 1) = (-50, 30).
        Assert.Equal(new Vector2(-50, 30), ((RectTransform)wing.transform).anchoredPosition);
        Assert.Same(other.gameObject, otherWing.target);

        own.isSelf = own.isActive = other.isActive = true;
        own.targetPosition = other.targetPosition = new Vector2(100, 0);
        // After 30 frames the own plane is within 0.1 of its target of 100, while the other plane,
        // given the same target, is still between 50 and 99, so the two approach at different
        // rates.
        Steps(30);
        float x = ((RectTransform)own.transform).anchoredPosition.x, otherX = ((RectTransform)other.transform).anchoredPosition.x;
        Assert.InRange(x, 99.9f, 100f);
        Assert.InRange(otherX, 50f, 99f);
        // The background moves opposite the plane at 5% of its x, and the camera follows at 10% of
        // it, fixed at z -1500.
        Assert.Equal(-x * 0.05f, bg.position.x, 3);
        Assert.Equal(new Vector3(x * 0.1f, 0, -1500), camera.transform.position);
        var w = ((RectTransform)wing.transform).anchoredPosition;
        // The wingman follows the own plane: 100 + (-50) = 50 on x, and 0 + 30 on y.
        Assert.InRange(w.x, 49f, 50.01f);
        Assert.Equal(30f, w.y, 2);
    }

    [Fact]
    public void BulletsHomeAndHitThroughTheirLuaCallbackAndEnemiesAreFoundUnderAPoint()
    {
        var canvas = Canvas();
        var env = StartLua();
        Func<string, float, float, int, EnemyControl> enemy = (name, x, y, id) =>
        {
            var e = Ui<EnemyControl>(name, canvas, x, y);
            e.isActive = true;
            e.indexId = id;
            Ui<RectTransform>("model", e.transform, 0, 0);
            // body/EnemyCollision/hit carries an 80x80 box, so an enemy at (0, 300) answers points
            // from -40 to 40 in x and from 260 to 340 in y.
            Ui<RectTransform>("hit", Ui<RectTransform>("EnemyCollision", Ui<RectTransform>("body", e.transform, 0, 0), 0, 0), 0, 0)
                .gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80, 80);
            return e;
        };
        var struck = enemy("Struck", 0, 300, 7);
        var chased = enemy("Chased", 200, -200, 9);
        // Chased's box is off, so bullet 2 can hit it only through homing.
        chased.GetComponentInChildren<BoxCollider2D>().enabled = false;
        Func<string, float, float, int, BulletControl> bullet = (name, x, y, type) =>
        {
            var b = Ui<BulletControl>(name, canvas, x, y, 10);
            // The straight bullet starts at (0, -300), is turned 90 degrees about z, and meets
            // Struck at (0, 300), so it travels up.
            b.transform.rotation = Quaternion.Euler(0, 0, 90);
            b.isActive = true;
            b.bulletType = type;
            b.bulletSpeed = 600;
            b.blastPfbName = "boom" + type;
            env.Global.Set("b", b);
            // The callback closes over the local me because the global b is replaced by the next
            // bullet. On an id of -1 it switches the bullet off, which is what ends the RunUntil
            // below.
            env.DoString("local me = b; me.collisionLuaBack = function(t, id, blast) if id == -1 then me.isActive = false end hits = hits .. string.format('%d,%d,%s ', t, id, blast) end", "bullet", null);
            return b;
        };
        env.DoString("hits = ''");
        var straight = bullet("Straight", 0, -300, 1);
        straight.gameObject.AddComponent<CollideControl>().bulletControl = straight;
        var box = straight.gameObject.AddComponent<BoxCollider2D>();
        box.size = new Vector2(10, 10);
        box.isTrigger = true;
        var homing = bullet("Homing", -200, -200, 2);
        homing.bulletSpeed = 120;
        homing.targetEnemy = chased.gameObject;
        EngineLoop.Step();
        Assert.True(struck.isInScreen());
        // (30, 320) is inside Struck's box and returns its indexId 7; (100, 320) lies outside the
        // 40 half-width and gives 0.
        Assert.Equal(7, SkyForceMgr.Instance.checkClickEnemy(new Vector2(30, 320)));
        Assert.Equal(0, SkyForceMgr.Instance.checkClickEnemy(new Vector2(100, 320)));

        TestEnv.RunUntil(() => !straight.isActive && !homing.isActive);
        // Each bullet reports the enemy it hit along with its blast name, then makes a call with
        // id -1 and an empty blast that ends it. Bullet 2 hits Chased with id 9 even though
        // Chased's box is off.
        Assert.Equal("1,7,boom1 1,-1, ", Hits(env, "1,"));
        Assert.Equal("2,9,boom2 2,-1, ", Hits(env, "2,"));

        struck.isActive = false;
        // An inactive enemy is no longer found under the point.
        Assert.Equal(0, SkyForceMgr.Instance.checkClickEnemy(new Vector2(30, 320)));
        chased.isActive = true;
        ((RectTransform)chased.transform).anchoredPosition = new Vector2(0, 700);
        // At y 700 the enemy lies past the canvas's top edge at 640.
        Assert.False(chased.isInScreen());
    }

    // The callbacks of one bullet type, in order.
    static string Hits(LuaEnv env, string type)
    {
        // Split drops the empty entry left by the trailing space; the prefix with its comma keeps
        // type 1 apart from type 2.
        var all = env.Global.Get<string>("hits").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        return string.Concat(Array.FindAll(all, h => h.StartsWith(type)).Select(h => h + " "));
    }

    [Fact]
    public void SmallBehavioursRollFollowFaceRotateAndDestroy()
    {
        TestEnv.Fresh();
        var terrain = new GameObject("Terrain").AddComponent<TerrainRolling>();
        var tiles = new List<GameObject> { new GameObject("T0"), new GameObject("T1") };
        foreach (var t in tiles) t.transform.SetParent(terrain.transform);
        terrain.terrainList = tiles;
        terrain.switchDistance = 100;
        terrain.speed = 1500;
        var player = new GameObject("Player").transform;
        var follow = new GameObject("Cam").AddComponent<CameraFollow>();
        follow.transform.position = new Vector3(0, 0, -10);
        follow.Init(player);
        player.position = new Vector3(100, 50, 0);
        var cam = new GameObject("LookCam").AddComponent<Camera>();
        cam.transform.position = new Vector3(50, 100, -100);
        var look = new GameObject("Look").AddComponent<UiLookAt>();
        look.lookCamera = cam;
        var blood = new GameObject("Blood").AddComponent<BloodLookAt>();
        blood.lookCamera = cam;
        var spin = new GameObject("Spin").AddComponent<UISimpleRotate>();
        spin.RotateSpeed = 90;
        var doomed = new GameObject("Doomed");
        doomed.AddComponent<AutoDestroy>().lifeTime = 0.5f;

        // Tiles keep 100 apart; once the falling one passes -100 the other leads.
        Steps(4);
        Assert.Equal(0, tiles[0].transform.localPosition.y, 2);
        Assert.Equal(-100, tiles[1].transform.localPosition.y, 2);
        // Spinning at 90 degrees a second, four frames turned it 12 degrees the negative way,
        // which reads back as 348.
        Assert.Equal(348, spin.transform.localEulerAngles.z, 2);
        var toCamera = new Vector3(0, 1, -1).normalized;
        // Both billboards face along (0, 1, -1): UiLookAt through its forward vector, BloodLookAt
        // through its back vector.
        Assert.True(Vector3.Distance(toCamera, look.transform.forward) < 1e-4f);
        Assert.True(Vector3.Distance(toCamera, blood.transform.rotation * Vector3.back) < 1e-4f);
        // After four frames the 0.5 s lifetime has not run out; after 64 it has, and the destroyed
        // object compares as false.
        Assert.True(doomed);
        Steps(60);
        // The camera keeps the z offset of -10 it had from the player at Init, and after 64 frames
        // it has followed the player's move to (100, 50) to within 0.01.
        Assert.True(Vector3.Distance(new Vector3(100, 50, -10), follow.transform.position) < 0.01f);
        Assert.False(doomed);
        spin.enabled = false;
        // Disabling the spinner puts its rotation back to identity.
        Assert.Equal(Quaternion.identity, spin.transform.localRotation);
    }

    [Fact]
    public void LuaCallbacksFromTracksUpdatesAndAnimationEvents()
    {
        TestEnv.Fresh();
        var env = StartLua();
        var track = new GameObject("Missile").AddComponent<TrackControl>();
        var target = new GameObject("Target");
        target.transform.position = new Vector3(300, 400, 0);
        track.target = target;
        track.maxSpeed = 3000;
        track.lookAtDirection = track.isActive = true;
        var listener = new GameObject("Listener").AddComponent<UpdateListener>();
        var actor = new GameObject("Actor");
        var anim = actor.AddComponent<AnimEventListener>();
        var behaviour = actor.AddComponent<LuaBehaviour>();
        env.Global.Set("track", track);
        env.Global.Set("listener", listener);
        env.Global.Set("anim", anim);
        env.DoString(@"log = ''
            local function add(s) return function(a) log = log .. s .. (a or '') .. ' ' end end
            track.collisionLuaBack = add('arrived')
            listener.luaUpdate = add('u'); listener.luaFixedUpdate = add('f'); listener.luaLateUpdate = add('l')
            anim.animEventFun = add('anim:')");

        string dir = TestEnv.Root + "/lua/";
        Directory.CreateDirectory(dir + "comptest");
        // A throwaway Lua module is written under the lua folder of the test root; BindScript
        // loads it by the dotted name comptest.AnimProbe through the search path added next.
        File.WriteAllText(dir + "comptest/AnimProbe.lua", @"AnimProbe = {}
            function AnimProbe:start(param) _G.log = _G.log .. 'start ' .. param.name .. ' ' end
            function AnimProbe:onAnimEvent(p) _G.log = _G.log .. 'probe:' .. p .. ' ' end
            function AnimProbe:ondestroy() end");
        GameMgr.Instance.SearchPaths.Add(dir);
        try
        {
            var param = env.NewTable();
            param.Set("name", "hero");
            behaviour.BindScript("comptest.AnimProbe", param);
        }
        finally { GameMgr.Instance.SearchPaths.Remove(dir); }
        actor.SendMessage("onAnimEvent", "fire");
        // start gets the param table. Then one SendMessage reaches both components on Actor:
        // AnimEventListener's Lua function first, then the bound script's onAnimEvent.
        Assert.Equal("start hero anim:fire probe:fire ", env.Global.Get<string>("log"));

        env.DoString("log = ''");
        Steps(2);
        // Each step calls fixed update, update and late update once each, in that order.
        Assert.Equal("f u l f u l ", env.Global.Get<string>("log"));
        // Clearing the three callbacks keeps them out of the log while the missile flies.
        env.DoString("log = ''; listener.luaUpdate = nil; listener.luaFixedUpdate = nil; listener.luaLateUpdate = nil");
        TestEnv.RunUntil(() => !track.isActive, 30);
        Steps(2);
        Assert.Equal("arrived ", env.Global.Get<string>("log"));
        Assert.True((track.transform.position - target.transform.position).magnitude < 100);
        // From the origin to (300, 400) the heading is atan2(400, 300) = 53.13 degrees, and the
        // missile stays turned that way. On arrival its maxSpeed reads 100 instead of the 3000 it
        // was given.
        Assert.Equal(53.13f, track.transform.eulerAngles.z, 2);
        Assert.Equal(100, track.maxSpeed);
    }

    [Fact]
    public void LoadingAndDownloadLayersShowProgressErrorsAndRetry()
    {
        var canvas = Canvas();
        var loading = Ui<RectTransform>("Loading", canvas, 0, 0).gameObject.AddComponent<LoadingLayer>();
        loading.txtPro = Ui<Text>("Pro", loading.transform, 0, 0);
        loading.txtTip = Ui<Text>("Tip", loading.transform, 0, 0);
        loading.proBar = Ui<Image>("Bar", loading.transform, 0, 0);
        loading.proBar.fillAmount = 0;
        loading.node = new GameObject("Node");
        loading.node.transform.localPosition = new Vector3(-300, 0, 0);
        EngineLoop.Step();
        // With rate 5 and target 40, 20 frames bring the text to 40%, and the layer stays up until
        // progress reaches 100.
        loading.SetRate(5);
        loading.progress(40);
        Steps(20);
        Assert.Equal("40%", loading.txtPro.text);
        Assert.True(loading.gameObject.activeSelf);
        loading.progress(100);
        TestEnv.RunUntil(() => !loading.gameObject.activeSelf, 30);
        // The node's x moves with progress, from -300 to 413 by the time the layer hides.
        Assert.Equal(413, loading.node.transform.localPosition.x, 3);

        // An error reported before the download layer exists waits for it.
        ResourceDownloadUi.Hide();
        ResourceDownloadUi.DownloadError("net down");
        var ui = Ui<RectTransform>("DownloadLayer", canvas, 0, 0).gameObject.AddComponent<ResourceDownloadUi>();
        ui.proBar = Ui<Image>("Bar", ui.transform, 0, 0);
        ui.txtMsg = Ui<Text>("Msg", ui.transform, 0, 0);
        ui.errorNode = Ui<RectTransform>("Error", ui.transform, 0, 0).gameObject;
        ui.txtErrorMsg = Ui<Text>("ErrMsg", ui.errorNode.transform, 0, 0);
        ui.btnTry = Ui<Image>("Try", ui.errorNode.transform, 0, 0).gameObject.AddComponent<Button>();
        EngineLoop.Step();
        // The layer starts hidden, and only Show makes it visible.
        Assert.False(ui.gameObject.activeSelf);
        ResourceDownloadUi.Show();
        ResourceDownloadUi.Update(2, 5, 0.4f, "12KB");
        Assert.True(ui.gameObject.activeSelf);
        // Update(2, 5, 0.4, "12KB") writes count over total, a line break and the speed followed
        // by /S, and sets the bar to 0.4.
        Assert.Equal("2/5\r\n12KB/S", ui.txtMsg.text);
        Assert.Equal(0.4f, ui.proBar.fillAmount);
        TestEnv.RunUntil(() => ui.errorNode.activeSelf, 60);
        // The error reported before the layer existed shows up within 60 frames, with its message.
        Assert.Equal("net down", ui.txtErrorMsg.text);

        // Retry restarts the app through the reloading scene.
        bool reloading = false;
        EngineLoop.RegisterScene("ReloadingScene", () => reloading = true);
        GameMgr.Instance.SceneMonoBehaviour = ui;
        // The retry button sits under the error node at the canvas centre, so a click at (0, 0)
        // presses it. Reaching the registered ReloadingScene flips reloading.
        EventSystem.current.Click(Vector2.zero);
        TestEnv.RunUntil(() => reloading, 30);
        // The reloading scene is told to go on to UpgradeScene.
        Assert.Equal("UpgradeScene", ReloadingScene.NextScene);
        ResourceDownloadUi.Hide();
    }

    [Fact]
    public void UpgradeLayerDebugButtonsShowTheLogViewerOnlyForThePasswordEnteredInTime()
    {
        var canvas = Canvas();
        var gm = GameMgr.Instance;
        GameMgr.RunModeData.ResourceMode = "FileSystem";
        var layer = Ui<RectTransform>("UpgradeLayer", canvas, 0, 0).gameObject.AddComponent<UpgradeLayer>();
        layer.proBar = Ui<Image>("Bar", layer.transform, 0, 0);
        layer.layerpos = layer.transform;
        layer.password = "0110";
        // A '0' is the left button at (-300, 600) and a '1' the right one at (300, 600), both
        // inside the canvas's 640 half-height.
        layer.BtnDebug0 = Ui<Image>("Debug0", canvas, -300, 600).gameObject.AddComponent<Button>();
        layer.BtnDebug1 = Ui<Image>("Debug1", canvas, 300, 600).gameObject.AddComponent<Button>();
        var reporter = new GameObject("Reporter").AddComponent<Reporter>();
        gm.Reporter = reporter;   // what UpgradeScene.Start hands on
        EngineLoop.Step();
        Action<string> enter = keys => { foreach (var k in keys) EventSystem.current.Click(new Vector2(k == '0' ? -300 : 300, 600)); };

        enter("01");
        Steps(150);   // a pause of over 3 s starts the entry again
        // Without the pause, 01 followed by 10 would spell 0110; the pause drops the 01, so 10
        // alone does not show the viewer.
        enter("10");
        Assert.False(reporter.show);
        Steps(150);
        enter("0110");
        Assert.True(reporter.show);

        layer.ResetProgress();
        layer.SetProgress(0.5);   // a fraction: the bar stops at half
        Steps(80);
        // After 80 frames the bar has settled at about 0.5.
        Assert.InRange(layer.proBar.fillAmount, 0.49f, 0.52f);
    }

    [Fact]
    public void DisposeLuaTearsTheManagersDownAndLuaStartsAgain()
    {
        TestEnv.Fresh();
        var env = StartLua();
        var center = NotifyCenter.Instance;
        int ticks = 0;
        // The scheduler's callback counts the frames it ran in.
        SchedulerMgr.Instance.CreateScheduler("comp", 0, 0, 0, () => ticks++);
        EngineLoop.Step();
        Assert.True(ticks > 0);
        LuaMgr.Instance.DisposeLua();
        Steps(2);
        int after = ticks;
        // Two frames let the disposal finish; the three after it must add no ticks, so the
        // scheduler stopped with Lua.
        Steps(3);
        Assert.Equal(after, ticks);
        Assert.True(LuaMgr.IS_LUA_DISPOSE);
        // Disposal clears the old environment's state pointer, removes the LuaSvrProxy object and
        // drops the NotifyCenter singleton, so Instance then makes a new one.
        Assert.Equal(IntPtr.Zero, env.L);
        Assert.Null(GameObject.Find("LuaSvrProxy"));
        Assert.NotSame(center, NotifyCenter.Instance);

        var again = StartLua();
        Assert.False(LuaMgr.IS_LUA_DISPOSE);
        // Lua integers come back to C# as long, hence 2L.
        Assert.Equal(2L, again.DoString("return 1 + 1")[0]);
        Assert.NotNull(GameObject.Find("LuaSvrProxy"));
    }

    [Fact]
    public void DelAllFileClearsPrefsAndTheWritableFolder()
    {
        TestEnv.Fresh();
        string dir = FileUtils.Instance.WritablePath;
        PlayerPrefs.SetString("comp", "x");
        Directory.CreateDirectory(dir + "resdata/ab");
        File.WriteAllText(dir + "resdata/ab/f.abc", "x");
        File.WriteAllText(dir + "dynamicCfgData.dat", "{}");
        // DelAllFile returns true and empties WritablePath, nested resdata folders included, while
        // the folder itself remains to be listed.
        Assert.True(AppMgr.DelAllFile());
        // A deleted pref reads back as the empty default.
        Assert.Equal("", PlayerPrefs.GetString("comp"));
        Assert.Empty(Directory.GetFileSystemEntries(dir));
    }
}
