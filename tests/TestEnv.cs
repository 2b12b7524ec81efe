using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Shared set-up for the tests: one run folder for the whole test run (FileUtils keeps the paths
/// it first sees), the built output as the data path (it holds Modular/ and Resources/), and a
/// fresh engine for each test.
/// </summary>
static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "gameclient-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

    /// <summary>The port of the upgrade stand-in: the proxy for the app's upgrade addresses.</summary>
    public static readonly int UpgradePort;

    static TestEnv()
    {
        System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        UpgradePort = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + UpgradePort);
        Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
        Directory.CreateDirectory(Root + "/persistent");
        Directory.CreateDirectory(Root + "/StreamingAssets");
        Application.persistentDataPath = Root + "/persistent";
        Application.streamingAssetsPath = Root + "/StreamingAssets";
        Application.dataPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
    }

    /// <summary>A fresh engine: every object destroyed, frames run back to back.</summary>
    public static void Fresh()
    {
        EngineLoop.Reset();
        EngineLoop.Paced = false;
    }

    /// <summary>
    /// Calling this is optional: the app's requests for the fixed upgrade addresses always go to
    /// 127.0.0.1:UpgradePort, as http_proxy sends them for a run (Mono reads http_proxy once per
    /// process, so a test starts its upgrade stand-in on UpgradePort and stops it afterwards).
    /// </summary>
    public static void ProxyTo(int port)
    {
        if (port != UpgradePort) throw new InvalidOperationException("Mono reads http_proxy once per run: start the upgrade stand-in on TestEnv.UpgradePort (" + UpgradePort + ")");
    }

    /// <summary>The Lua side as the game starts it: FileSystem mode, main.lua from the data path.</summary>
    public static XLua.LuaEnv StartLua()
    {
        GameMgr gameMgr = GameMgr.Instance;
        GameMgr.RunModeData.ResourceMode = ResourceRunMode.FileSystem.ToString();
        gameMgr.InitSearchPath();
        LuaMgr.Instance.Init();
        return LuaMgr.Instance.Env;
    }

    /// <summary>Steps frames until the condition holds; fails the test when it never does.</summary>
    public static void RunUntil(Func<bool> until, int maxFrames = 600)
    {
        if (!EngineLoop.Run(until, maxFrames)) throw new TimeoutException("condition not reached in " + maxFrames + " frames");
    }
}
