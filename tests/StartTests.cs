/*
 * Runs the app's scenes as a device would and captures console output to check what Lua logs. The
 * constructor resets the engine, preferences, the saved dynamic config and the UpgradeMgr
 * singleton, then rebuilds the search paths in FileSystem mode and registers the scenes. Dispose
 * restores the console and closes Lua. Tests of the upgrade flow start GameServer and
 * UpgradeServer, and the upgrade server is told the game port so the gateway it returns can be
 * reached over TCP.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Servers;
using Xunit;

/// <summary>
/// The start: the example's scenes on the engine loop, from the upgrade scene to Lua's main, with
/// the stand-in servers in-process. What the app logs is read from the console.
/// </summary>
public class StartTests : IDisposable
{
    private readonly StringWriter console = new StringWriter();
    private readonly TextWriter oldOut = Console.Out;

    public StartTests()
    {
        TestEnv.Fresh();
        // Wrapped as Synchronized, so writes from any thread land whole in the buffer.
        Console.SetOut(TextWriter.Synchronized(console));
        // Makes the app print its log to Console, where Logged finds it.
        _l.isPrint = true;
        PlayerPrefs.DeleteAll();
        // The saved config is removed so the port check in the first test reads a freshly written
        // file.
        File.Delete(Application.persistentDataPath + "/dynamicCfgData.dat");
        // A fresh UpgradeMgr, as in a new process (its gateway attempts count for the process).
        typeof(UpgradeMgr).GetField("s_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        GameMgr.Instance.SearchPaths.Clear();
        GameMgr.RunModeData.ResourceMode = ResourceRunMode.FileSystem.ToString();
        GameMgr.RunModeData.Entrance = "Deploy";
        GameMgr.Instance.InitSearchPath();
        Program.RegisterScenes();
    }

    public void Dispose()
    {
        Console.SetOut(oldOut);
        _l.isPrint = false;
        LuaMgr.Instance.DisposeLua();
        TestEnv.Fresh();
    }

    private bool Logged(string text) { return console.ToString().Contains(text); }

    [Fact]
    public void UpgradeSceneRunsTheUpgradeCheckThenLoginSceneAndLuaMain()
    {
        // Port 0 takes a free port. The upgrade server listens on UpgradePort, where the proxy
        // sends the app's upgrade requests.
        GameServer game = new GameServer(0);
        UpgradeServer upgrade = new UpgradeServer(TestEnv.UpgradePort);
        game.Start();
        upgrade.GamePort = game.Port;
        upgrade.Start();
        try
        {
            // Paced frames follow real time, which the network waits depend on.
            EngineLoop.Paced = true;
            SceneManager.LoadSceneAsync("UpgradeScene");
            // Up to 900 frames cover the version check, the gateway test, the scene load and Lua's
            // main.
            TestEnv.RunUntil(() => Logged("main.lua main LOGIN"), 900);

            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            Assert.Contains(upgrade.Requests, r => (string)r["action"] == "version");
            Assert.Contains(upgrade.Requests, r => (string)r["action"] == "gateway");
            Assert.True(game.Accepted >= 1, "the gateway was not tested over TCP");
            Assert.True(Logged("main.lua appInit"));
            LuaMgr.Instance.Env.DoString("CS.DynamicCfgCall.ShowScreenLog()");
            Assert.True(Logged("Reporter: log window shown"));
            // The saved config holds the port of the gateway that was tested.
            Assert.Contains("\"Port\":" + game.Port, File.ReadAllText(Application.persistentDataPath + "/dynamicCfgData.dat"));
        }
        finally
        {
            upgrade.Stop();
            game.Stop();
        }
    }

    [Fact]
    public void WithTheUpgradeServerDownTheAppOffersARetryInsteadOfHanging()
    {
        // No server is started, so the upgrade request fails and the retry dialog must appear.
        EngineLoop.Paced = true;
        SceneManager.LoadSceneAsync("UpgradeScene");

        UpgradeDialogLayer dialog = null;
        TestEnv.RunUntil(() => (dialog = UpgradeMgr.Instance.DialogLayer) != null && dialog.gameObject.activeSelf, 900);
        Assert.Equal("网络连接失败或连接超时，请重试。", dialog.TxtPop.text);
        Assert.Equal("UpgradeScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StartSceneHandsKeysTouchesPauseAndPlatformMessagesToLua()
    {
        SceneManager.LoadSceneAsync("LoginScene");
        TestEnv.RunUntil(() => Logged("main.lua main LOGIN"));
        StartScene start = GameObject.Find("StartScene").GetComponent<StartScene>();

        Input.SimulateKeyDown(KeyCode.Escape);
        EngineLoop.Step();
        Assert.True(Logged("main.lua CSCallLuaFun backKey"));

        Input.SimulateTouch(new Vector2(10, 20));
        EngineLoop.Step();
        Assert.True(Logged("main.lua CSCallLuaFun screenTouch"));

        // With the UI scene set to Main, both the pause and the resume reach Lua, giving two
        // appFocus lines.
        GameMgr.Instance.CurrentUIScene = "Main";
        EngineLoop.SendApplicationPause(true);
        EngineLoop.SendApplicationPause(false);
        // The number of split pieces minus one is the number of appFocus lines.
        Assert.Equal(2, console.ToString().Split(new[] { "main.lua CSCallLuaFun appFocus" }, StringSplitOptions.None).Length - 1);

        start.PlatformCallback("paid?");
        start.PlatformErrorMsg("refused");
        Assert.True(Logged("main.lua CSCallLuaFun platformCallback"));
        Assert.True(Logged("main.lua CSCallLuaFun platformErrorMsg"));
    }

    [Fact]
    public void LoadSceneRunsFinishBeforeActivationAndLogoutReloadsTheNamedScene()
    {
        SceneManager.LoadSceneAsync("LoginScene");
        TestEnv.RunUntil(() => Logged("main.lua main LOGIN"));

        float last = -1;
        string activeAtFinish = null;
        bool done = false;
        // The progress callback keeps the last value, and the finish callback records which scene
        // was active when it ran.
        GameMgr.Instance.StartCoroutine(GameMgr.Instance.LoadScene("MainScene", p => last = p, () => activeAtFinish = SceneManager.GetActiveScene().name));
        TestEnv.RunUntil(() => Logged("main.lua loadingScene LOADING"));
        Assert.Equal(1f, last);
        // Finish ran while LoginScene was still active, so before MainScene was activated.
        Assert.Equal("LoginScene", activeAtFinish);

        ReloadingScene.NextScene = "LoginScene";
        GameMgr.Instance.StartCoroutine(ReloadingScene.Logout());
        // Three pieces mean two LOGIN lines: the first start and the reload after logout.
        TestEnv.RunUntil(() => SceneManager.GetActiveScene().name == "LoginScene" && console.ToString().Split(new[] { "main.lua main LOGIN" }, StringSplitOptions.None).Length == 3);

        // Restarting returns the app to the upgrade scene.
        LuaCall.RestartApp();
        TestEnv.RunUntil(() => (done = SceneManager.GetActiveScene().name == "UpgradeScene"));
        Assert.True(done);
    }
}
