/*
 * Runs the app end to end in VirtualSystem resource mode against an in-process upgrade server
 * serving the content folder. Each test calls Boot, which installs that content as the package,
 * optionally changes and rebuilds it so the server differs from the package, loads UpgradeScene
 * and steps paced frames until Lua's main logs LOGIN. The constructor resets the environment,
 * sends the console into a synchronized buffer and sets the run mode. Dispose tears down Lua, the
 * server and both resource managers, restores console and mode, and deletes the content, streaming
 * assets and downloaded files. Tests then check the buffer, the server's download list, writable
 * files and the active scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Device mode (VirtualSystem): the app installed from the upgrade server's content (packaged
/// bundles in StreamingAssets), started from UpgradeScene against the server in-process, loading
/// its bundles, its Lua from script packs and its next scenes. What the app logs is read from the
/// console.
/// </summary>
public class DeviceTests : IDisposable
{
    /// <summary>
    /// Holds everything written to the console from the constructor on; Logged searches it and
    /// Restart empties it.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Synchronized wrapper over log that the app's writes go through; Logged and Restart lock it
    /// while reading or clearing the buffer.
    /// </summary>
    readonly TextWriter console;
    /// <summary>
    /// Console.Out as it was before the test, restored in Dispose.
    /// </summary>
    readonly TextWriter oldOut = Console.Out;
    /// <summary>
    /// The ResourceMode before the test, or null when there is no RunModeData; Dispose writes it
    /// back.
    /// </summary>
    readonly string mode = GameMgr.RunModeData == null ? null : GameMgr.RunModeData.ResourceMode;
    /// <summary>
    /// Server content root holding lua sources and bundles; Program.Install packages it and Dispose
    /// deletes it.
    /// </summary>
    readonly string content = Path.Combine(TestEnv.Root, "content");
    readonly UpgradeServer server;

    /// <summary>
    /// Asset names are passed to the resource manager exactly as written: some have the Assets/
    /// prefix, one lacks it, and Plane is lower-case.
    /// </summary>
    const string ItemView = "Assets/Modular/Main/Res/View/Public/ItemView.prefab";
    const string Icon = "Modular/Main/Res/View/Public/icon.png";
    const string Click = "Assets/Modular/Platform/Res/Audio/click.mp3";
    const string Plane = "assets/modular/main/res/view/public/plane.fbx";

    public DeviceTests()
    {
        // The environment is reset before the console is redirected, so only this test's output
        // lands in the buffer.
        TestEnv.Fresh();
        Console.SetOut(console = TextWriter.Synchronized(log));
        // With isPrint on, _l's lines go to the console and can be matched by Logged.
        _l.isPrint = true;
        PlayerPrefs.DeleteAll();
        // Cleared so that only this run's setup decides where files are searched.
        GameMgr.Instance.SearchPaths.Clear();
        GameMgr.RunModeData.ResourceMode = ResourceRunMode.VirtualSystem.ToString();
        GameMgr.RunModeData.Entrance = "Deploy";
        Program.RegisterScenes();
        // Created here but started only in Boot; Dispose stops it.
        server = new UpgradeServer(TestEnv.UpgradePort, content) { Status = 4 };
    }

    public void Dispose()
    {
        // Lua is disposed only when an environment exists and is not already disposed; one frame
        // is stepped after that, before the server and managers go.
        if (LuaMgr.Instance.Env != null && !LuaMgr.IS_LUA_DISPOSE)
        {
            LuaMgr.Instance.DisposeLua();
            EngineLoop.Step();
        }
        server.Stop();
        ResourceMgr.Dispose();
        ResourceDownloadMgr.Dispose();
        Console.SetOut(oldOut);
        _l.isPrint = false;
        GameMgr.RunModeData.ResourceMode = mode;
        TestEnv.Fresh();
        PlayerPrefs.DeleteAll();
        // Removing the server content, the packaged streaming assets and the downloaded resdata
        // keeps one test's install and downloads out of the next; an empty streaming assets folder
        // is recreated.
        foreach (string dir in new[] { content, Application.streamingAssetsPath, Writable + "resdata" })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(Application.streamingAssetsPath);
        // Download record, crc list and config data left in the writable path; File.Delete does
        // nothing for a missing file.
        foreach (string file in new[] { "downloadRes.dat", "res_crc.txt", "res_crc.zip", "dynamicCfgData.dat", "constantCfgData.dat" })
            File.Delete(Writable + file);
    }

    /// <summary>
    /// Downloaded bundles land under its resdata folder, as the download-path assertions check.
    /// </summary>
    static string Writable { get { return Application.persistentDataPath + "/"; } }
    /// <summary>
    /// Where installed bundles sit; GetRealFilePath points here when no newer download exists.
    /// </summary>
    static string Packaged { get { return Application.streamingAssetsPath + "/resdata/"; } }
    // The app's threads write to the console too.
    bool Logged(string text) { lock (console) return log.ToString().Contains(text); }
    /// <summary>
    /// Prefixes "return" so the chunk is evaluated as an expression, then casts its first result;
    /// Lua integers are read back as long in the tests.
    /// </summary>
    static T Lua<T>(string chunk) { return (T)LuaMgr.Instance.Env.DoString("return " + chunk)[0]; }
    static void Lua(string chunk) { LuaMgr.Instance.Env.DoString(chunk); }

    void Source(string luaFile, string text)
    {
        // The folder is created first because luaFile may hold subfolders such as frame/ or
        // modules/; the server sees the file only after Content.Build.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(content, "lua", luaFile)));
        File.WriteAllText(Path.Combine(content, "lua", luaFile), text);
    }

    // A bundle that is on the server but not in the package.
    void Extra(string name)
    {
        // Only the games folder is created, so names are expected under games/.
        Directory.CreateDirectory(Path.Combine(content, "bundles/games"));
        // One one-byte prefab whose path is built from the name: "games/extra.ab" gives
        // "assets/modular/games/extra/view.prefab", the path the Lua batch test later loads.
        File.WriteAllBytes(Path.Combine(content, "bundles", name), Content.Bundle(new Dictionary<string, byte[]> { { "assets/modular/" + name.Replace(".ab", "/view.prefab"), new byte[1] } }));
    }

    /// <summary>Installs the package, changes the server's content, then starts the app until Lua's main has run.</summary>
    void Boot(Action change = null)
    {
        // The server and proxy are up before install and scene load so the app's upgrade requests
        // reach this server.
        server.Start();
        TestEnv.ProxyTo(server.Port);
        // The package is installed from the unchanged content, so anything change adds afterwards
        // exists only on the server.
        Program.Install(content);
        if (change != null)
        {
            change();
            // Rebuild so the server serves the changed sources as bundles.
            Content.Build(content);
        }
        SceneManager.LoadSceneAsync("UpgradeScene");
        // 20000 frames of 2 ms allow the whole upgrade and Lua start to finish.
        RunUntil(() => Logged("main.lua main LOGIN"), 20000);
    }

    // Frames of 2 ms, paced, so that the app's network waits (counted in frames of game time) last as long as the replies take.
    static void RunUntil(Func<bool> until, int maxFrames = 1000)
    {
        // Pacing holds only for this run and is switched off in finally, even when the timeout is
        // thrown.
        EngineLoop.Paced = true;
        // Run returns false once maxFrames pass without the condition, which becomes a
        // TimeoutException.
        try { if (!EngineLoop.Run(until, maxFrames, 0.002f)) throw new TimeoutException("condition not reached in " + maxFrames + " frames"); }
        finally { EngineLoop.Paced = false; }
    }

    void Restart()
    {
        // Cleared first so the LOGIN awaited below comes from this restart, not an earlier start.
        lock (console) log.GetStringBuilder().Clear();
        LuaCall.RestartApp();
        RunUntil(() => Logged("main.lua main LOGIN"), 20000);
    }

    /// <summary>
    /// Yielding the routine makes the coroutine wait for it to finish, so done marks its end; the
    /// batch test uses this to know the single download completed.
    /// </summary>
    static IEnumerator Then(IEnumerator routine, Action done)
    {
        yield return routine;
        done();
    }

    [Fact]
    public void DeviceStartDownloadsOnlyTheChangedBundleThenRunsMainFromTheScriptPack()
    {
        // Only frame/extra.lua is added after install, so only the frame script bundle differs
        // from the package.
        Boot(() => Source("frame/extra.lua", "return 'extra'"));

        // Non-bundle downloads are filtered out; exactly one bundle was fetched.
        Assert.Equal(new[] { "bundles/script/frame.ab" }, server.Downloads.Where(d => d.StartsWith("bundles/")).ToArray());
        Assert.Contains("\"Name\":\"script/frame.ab\"", File.ReadAllText(Writable + "downloadRes.dat"));
        // The script name "frame.extra" resolves to frame/extra.lua inside the downloaded bundle.
        Assert.Equal("return 'extra'", Encoding.UTF8.GetString(ResourceMgr.Instance.LoadScript("frame.extra")));
        Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
        Assert.True(Logged("main.lua appInit"));
    }

    [Fact]
    public void ResourceMgrLoadsEachAssetKindFromTheBundlesAndReleasesThem()
    {
        Boot();
        ResourceMgr rm = ResourceMgr.Instance;
        Assert.Equal("itemview", rm.LoadPrefab(ItemView).name);
        // The icon texture contains a red pixel; it is 2 pixels high, as the next line checks.
        Assert.Contains(new Color32(255, 0, 0, 255), rm.LoadSprite(Icon).texture.GetPixels32());
        Assert.Equal(2, rm.LoadTexture2D(Icon).height);
        Assert.Equal("click", rm.LoadAudioClip(Click).name);
        Assert.Equal("plane", rm.LoadSubAnimtionClip("main/res/view/public_res.ab", Plane, "plane").name);

        // Requests made in one frame all complete in the next one, each callback once; those without one too.
        rm.LoadPrefabAsync(ItemView); rm.LoadSpriteAsync(Icon); rm.LoadTexture2DAsync(Icon); rm.LoadAudioClipAsync(Click);
        rm.LoadSubAnimtionClipAsync("main/res/view/public_res.ab", Plane, "plane");
        List<string> got = new List<string>();
        rm.LoadPrefabAsync(ItemView, o => got.Add("prefab " + o.name));
        rm.LoadSpriteAsync(Icon, o => got.Add("sprite " + o.texture.width));
        rm.LoadTexture2DAsync(Icon, o => got.Add("texture " + o.width));
        rm.LoadAudioClipAsync(Click, o => got.Add("audio " + o.name));
        rm.LoadSubAnimtionClipAsync("main/res/view/public_res.ab", Plane, "plane", o => got.Add("clip " + o.name));
        // RunUntil stops on the frame where the first callback ran; one more step gives any
        // remaining callback its chance before the order is checked.
        RunUntil(() => got.Count > 0);
        EngineLoop.Step();
        Assert.Equal(new[] { "prefab itemview", "sprite 2", "texture 2", "audio click", "clip plane" }, got);
        Assert.False(Logged("LoadResError"));

        // Asked for again while queued: one load, both callbacks.
        List<bool> loaded = new List<bool>();
        // A bundle the server does not have: both requests end with false, and the error is
        // reported to Lua.
        rm.LoadBundleAsync("games/missing.ab", loaded.Add);
        rm.LoadBundleAsync("games/missing.ab", loaded.Add);
        RunUntil(() => loaded.Count == 2);
        Assert.Equal(new[] { false, false }, loaded);
        Assert.True(Logged("main.lua CSCallLuaFun LoadResError"));

        // After the prefab bundle is unloaded, the same prefab can no longer be loaded.
        rm.UnloadBundle("main/res/view/public_pfb.ab");
        Assert.Null(rm.LoadPrefab(ItemView));
        AssetBundle scripts = rm.GetABLoader("script/main.ab").Bundle;
        ResourceMgr.Dispose();
        // Assert.False uses Unity's object truth test, so it passes only when Dispose has unloaded
        // the script bundle.
        Assert.False(scripts);
        Assert.Null(ResourceMgr.Instance.GetABLoader("script/main.ab"));
    }

    [Fact]
    public void ADownloadedCopyWinsOverThePackagedOneUntilTheServerGoesBackToIt()
    {
        Boot(() => Source("frame/extra.lua", "return 1"));
        string downloaded = Writable + "resdata/" + UpgradeServer.ResName("script/frame.ab");
        Assert.Equal(downloaded, ResourceDownloadMgr.Instance.GetRealFilePath("script/frame.ab"));
        Assert.StartsWith(Packaged, ResourceDownloadMgr.Instance.GetRealFilePath("script/main.ab"));

        // A new resource version whose frame bundle is the packaged one again: the download is stale.
        File.Delete(Path.Combine(content, "lua/frame/extra.lua"));
        Content.Build(content);
        server.ResVer = 2;
        Restart();

        Assert.False(File.Exists(downloaded));
        Assert.DoesNotContain("script/frame.ab", File.ReadAllText(Writable + "downloadRes.dat"));
        Assert.StartsWith(Packaged, ResourceDownloadMgr.Instance.GetRealFilePath("script/frame.ab"));
        // frame.extra no longer exists, so LoadScript yields no bytes.
        Assert.Empty(ResourceMgr.Instance.LoadScript("frame.extra"));
    }

    [Fact]
    public void AChangedUpgradeSceneBundleIsDownloadedUnderItsPackagedNameAndLoadedOnTheNextStart()
    {
        Boot();
        const string bundle = "skins/default/res/upgrade_pfb.ab";
        // The packaged upgrade-scene bundle is replaced on the server with one holding a two-byte
        // prefab.
        File.WriteAllBytes(Path.Combine(content, "bundles", bundle), Content.Bundle(new Dictionary<string, byte[]> { { "assets/modular/skins/default/res/upgrade/upgradebglayer.prefab", new byte[2] } }));
        server.ResVer = 2;
        // The first restart downloads it; the second, below, shows it loaded from the download
        // path.
        Restart();
        string downloaded = Writable + "resdata/" + UpgradeServer.ResName(bundle);
        Assert.True(File.Exists(downloaded));

        Restart();
        Assert.True(Logged("assetBundleName:" + bundle + ",realFilePath:" + downloaded));
    }

    [Fact]
    public void AnUnlistedOrFailedBundleDownloadReachesLuaAndTheDownloadUi()
    {
        // Extra lists games/extra.ab in the build; deleting the file afterwards leaves it listed
        // but not servable.
        Boot(() => Extra("games/extra.ab"));
        File.Delete(Path.Combine(content, "bundles/games/extra.ab"));

        // A bundle absent from the list logs abDownloadError at once, without any frame stepping.
        Lua("done = 0 CS.LuaCall.LoadBundlesAsync({'games/unlisted.ab'}, function(i) end, function() done = done + 1 end)");
        Assert.True(Logged("main.lua CSCallLuaFun abDownloadError"));

        Lua("CS.LuaCall.LoadBundlesAsync({'games/extra.ab'}, function(i) end, function() done = done + 1 end)");
        Func<ResourceDownloadUi> ui = () => UnityEngine.Object.FindObjectOfType<ResourceDownloadUi>();
        // The listed but missing bundle is requested, the download UI shows the error naming it,
        // and the finish callback never runs, so done stays 0.
        RunUntil(() => ui() != null && ui().txtErrorMsg.text != "");
        Assert.True(ui().errorNode.activeSelf);
        Assert.Contains("games/extra.ab", ui().txtErrorMsg.text);
        Assert.Contains("bundles/" + UpgradeServer.ResName("games/extra.ab"), server.Downloads); // asked for, not found
        Assert.Equal(0L, Lua<long>("done"));

        // A caller's own callbacks: progress without an error callback, then both, kept on a retry.
        var calls = new List<string>();
        Action<string> fail = m => calls.Add("fail");
        ResourceDownloadMgr dm = ResourceDownloadMgr.Instance;
        // First call passes no error callback; it fails and ends before the second starts.
        dm.VerifyAndDownloadAssetsBundle(new[] { "games/extra.ab" }, r => calls.Add("done"), fail, () => calls.Add("start"), null, (i, n, p, s) => { });
        RunUntil(() => calls.Contains("fail"));
        dm.VerifyAndDownloadAssetsBundle(new[] { "games/extra.ab" }, r => calls.Add("done"), fail, () => calls.Add("start"), m => calls.Add("error"), (i, n, p, s) => { });
        Assert.Equal("start fail start", string.Join(" ", calls)); // the failure ended the first download
        // The second download, with an error callback, fails and calls both fail and error;
        // ReverifyAssetsBundle retries it with the same callbacks, adding start fail error again.
        RunUntil(() => calls.Count(c => c == "fail") == 2);
        dm.ReverifyAssetsBundle();
        RunUntil(() => calls.Count(c => c == "fail") == 3);
        Assert.Equal("start fail start fail error start fail error", string.Join(" ", calls));
    }

    [Fact]
    public void LuaLoadsBundlesThroughVerifyAndDownloadThenTurnsToTheNextSceneThroughLoadingScene()
    {
        Boot(() => { Extra("games/extra.ab"); Extra("games/other.ab"); });

        // The progress callback gets each bundle's index from 1; done counts finish calls.
        Lua("loaded = {} done = 0 CS.LuaCall.LoadBundlesAsync({'scene/mainscene.ab', 'games/extra.ab'}, function(i) table.insert(loaded, i) end, function() done = done + 1 end)");
        RunUntil(() => Lua<long>("done") == 1);
        Assert.Equal("1,2", Lua<string>("table.concat(loaded, ',')"));
        Assert.Contains("bundles/games/extra.ab", server.Downloads);
        Assert.NotNull(ResourceMgr.Instance.LoadPrefab("assets/modular/games/extra/view.prefab"));

        // A single bundle downloaded and loaded later does not finish the earlier batch again.
        bool single = false;
        GameMgr.Instance.StartCoroutine(Then(ResourceMgr.Instance.DownloadAndLoadBundle("games/other.ab"), () => single = true));
        RunUntil(() => single);
        Assert.NotNull(ResourceMgr.Instance.GetABLoader("games/other.ab"));
        Assert.Equal(1L, Lua<long>("done"));

        // mainscene.ab is unloaded first; Trun2NextScene then loads it back with MainScene and
        // shows the loading layer with the given tip while games/extra.ab is handled.
        Lua(@"CS.LuaCall.UnloadBundle({'scene/mainscene.ab'})
              CS.LuaCall.Trun2NextScene('MainScene', 'scene/mainscene.ab', 'Assets/Modular/Platform/Res/View/System/LoadingLayer.prefab', 'loading', {'games/extra.ab'})");
        RunUntil(() => Logged("main.lua loadingScene LOADING"));
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.Equal("loading", LoadingScene.loadingLayer.txtTip.text);
        Assert.True(LoadingScene.loadingLayer.gameObject.activeSelf); // the bar climbs from empty
        // Before Lua sets 100, the bar shows a percentage strictly between 0 and 100.
        Assert.InRange(int.Parse(LoadingScene.loadingLayer.txtPro.text.TrimEnd('%')), 1, 99);
        Lua("CS.LuaCall.SetLoadingProgress(100)");
        RunUntil(() => !LoadingScene.loadingLayer.gameObject.activeSelf);
        // After the transition the scene bundle is loaded again and games/extra.ab has no loader.
        Assert.NotNull(ResourceMgr.Instance.GetABLoader("scene/mainscene.ab"));
        Assert.Null(ResourceMgr.Instance.GetABLoader("games/extra.ab"));
    }

    [Fact]
    public void LuaBehaviourOnABundlePrefabGetsItsObjectsAndRunsStartUpdateAndOnDestroy()
    {
        // Builds the ItemView prefab with a Label child holding a Text and an Icon child, injected
        // into LuaBehaviour; the Icon injection names no component.
        EngineLoop.RegisterPrefab("ItemView", go =>
        {
            GameObject label = new GameObject("Label", typeof(RectTransform));
            label.AddComponent<Text>();
            label.transform.SetParent(go.transform, false);
            GameObject icon = new GameObject("Icon");
            icon.transform.SetParent(go.transform, false);
            go.AddComponent<LuaBehaviour>().injections = new[] { new Injection { component = "Text", value = label }, new Injection { value = icon } };
        });
        Boot(() => Source("modules/ItemView.lua", @"
            ItemView = {}
            function ItemView:start(param) self.Label.text = param.v; probe.start = self.gameObject.name .. ' ' .. self.transform.name .. ' ' .. self.Icon.name end
            function ItemView:restart(param) end
            function ItemView:update() probe.updates = (probe.updates or 0) + 1 end
            function ItemView:lateUpdate() end
            function ItemView:ondestroy() probe.destroyed = self.classname end
            function ItemView:onAnimEvent(name) end"));

        // openUpdate and v go to the module as param; start runs inside LoadPrefab, so probe.start
        // is set before any frame.
        Lua("probe = {} view = CS.LuaCall.LoadPrefab('" + ItemView + "', 'modules.ItemView', { openUpdate = true, v = 'seven' })");
        // The instance is named in lower case, as the prefab loaded from the bundle.
        GameObject item = GameObject.Find("itemview");
        Assert.Equal("seven", item.transform.Find("Label").GetComponent<Text>().text);
        Assert.Equal("itemview itemview Icon", Lua<string>("probe.start"));
        Assert.Equal("ItemView", Lua<string>("view.classname"));

        // Two steps give exactly two update calls, so LoadPrefab itself calls no update.
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.Equal(2L, Lua<long>("probe.updates"));
        // Destroy takes effect on the next step, which calls ondestroy with the module's
        // classname.
        UnityEngine.Object.Destroy(item);
        EngineLoop.Step();
        Assert.Equal("ItemView", Lua<string>("probe.destroyed"));
    }
}
