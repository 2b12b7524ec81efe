/*
 * Tests the app's outward channels against in-process servers: the log monitor LogSender connects
 * to through the "monitor" PlayerPrefs entry, the collector receiving CollectMgr's signed batches,
 * HTTP servers answering LuaCall.SendHttpNet, and the log.txt written by SingleLogMgr. Each server
 * a test starts registers its Stop in cleanup, which Dispose runs after disposing LogSender and
 * CollectMgr and resetting logging. Most checks poll with SpinWait because sending happens on
 * other threads; SendHttpNet instead steps engine frames until its callback runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;
using Servers;
using UnityEngine;
using Xunit;

/// <summary>The outward channels: _l to the log monitor, CollectMgr to the collector, Lua's HTTP calls, log.txt.</summary>
public class LogTests : IDisposable
{
    /// <summary>
    /// Run in order by Dispose; an entry can be inserted at the front to run before later-added
    /// stops.
    /// </summary>
    readonly List<Action> cleanup = new List<Action>();

    public LogTests()
    {
        TestEnv.Fresh();
    }

    public void Dispose()
    {
        LogSender.Instance.Dispose();
        CollectMgr.Instance.Dispose();
        _l.isPrint = false;
        PlayerPrefs.DeleteKey("monitor");
        foreach (Action a in cleanup) a();
    }

    static void Wait(Func<bool> until, int ms = 5000)
    {
        // SpinUntil polls the condition until it is true or ms elapse; false fails the test with
        // the message.
        Assert.True(SpinWait.SpinUntil(until, ms), "condition not reached in " + ms + " ms");
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once, so the port is
        // free but not held.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    LogMonitor StartMonitor(int port = 0)
    {
        LogMonitor m = new LogMonitor(port);
        m.Start();
        cleanup.Add(m.Stop);
        return m;
    }

    /// <summary>Points PlayerPrefs "monitor" at the monitor, as the version reply does, and waits until LogSender is connected.</summary>
    LogMonitor Connected(LogMonitor m)
    {
        // isPrint is cleared so the wait below sees it become true only once the sender is
        // connected.
        PlayerPrefs.SetString("monitor", "{\"ip\":\"127.0.0.1\",\"port\":" + m.Port + "}");
        _l.isPrint = false;
        LogSender.Instance.Init();
        Wait(() => _l.isPrint && m.ClientCount > 0); // the monitor has taken the client too
        return m;
    }

    static List<JsonData> Entries(LogMonitor m, string action)
    {
        // Locked because the monitor appends entries from its own thread; returns the Data of each
        // entry with the given Action.
        lock (m.Entries) return m.Entries.Where(e => e["Action"].ToString() == action).Select(e => e["Data"]).ToList();
    }

    static List<JsonData> Logs(LogMonitor m)
    {
        // Each Log entry's Data is an array of lines, flattened here into one list.
        return Entries(m, "Log").SelectMany(d => d.Cast<JsonData>()).ToList();
    }

    static List<string> Msgs(LogMonitor m)
    {
        return Logs(m).Select(l => l["msg"].ToString()).ToList();
    }

    [Fact]
    public void LogLinesAndTheClientNameReachTheMonitor()
    {
        LogMonitor m = Connected(StartMonitor());
        _l.l("info {0}", 1);
        _l.w("warn");
        _l.e("error");
        _l.ltag("net", "tagged");
        LuaCall.SetLogMonitorName("phone-1");
        Wait(() => Msgs(m).Contains("tagged") && Entries(m, "LogClientName").Count == 1);

        string[] sent = { "info 1", "warn", "error", "tagged" };
        List<JsonData> logs = Logs(m).Where(l => sent.Contains(l["msg"].ToString())).ToList();
        // The four lines arrive in the order sent; ltag's tag replaces the default "system" and
        // its level is Info.
        Assert.Equal(sent, logs.Select(l => l["msg"].ToString()));
        Assert.Equal(new[] { "Info", "Warning", "Error", "Info" }, logs.Select(l => l["level"].ToString()));
        Assert.Equal(new[] { "system", "system", "system", "net" }, logs.Select(l => l["tag"].ToString()));
        // Ids strictly increase across lines; the time is hours, minutes, seconds and
        // milliseconds.
        for (int i = 1; i < 4; i++) Assert.True((int)logs[i]["id"] > (int)logs[i - 1]["id"]);
        Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3}$", logs[0]["time"].ToString());
        Assert.Equal("phone-1", Entries(m, "LogClientName")[0]["name"].ToString());
    }

    [Fact]
    public void GameTrafficReachesTheMonitorAsFlowEachSecond()
    {
        LogMonitor m = Connected(StartMonitor());
        GameServer game = new GameServer(0);
        game.Start();
        cleanup.Add(game.Stop);
        // Inserted at the front so the bridge is cancelled and disposed before the game server
        // stops.
        cleanup.Insert(0, () => { InstructionBrideg.Instance.CancelConnect(); InstructionBrideg.Instance.Dispose(); NotifyCenter.Instance.Dispose(); });
        InstructionBrideg.Instance.initCommunication("127.0.0.1", game.Port, "", CommunicationType.SOCKET);
        InstructionBrideg.Instance.Connect(3000);

        // A flow entry with traffic both up and down shows the connection ran; a further flow
        // within 2 s shows they keep coming.
        Wait(() => Entries(m, "Flow").Any(f => (int)f["up"] > 0 && (int)f["down"] > 0), 4000);
        int flows = Entries(m, "Flow").Count;
        Wait(() => Entries(m, "Flow").Count > flows, 2000);
    }

    [Fact]
    public void FilterFromTheMonitorDropsLinesByPrefixUntilReplaced()
    {
        LogMonitor m = Connected(StartMonitor());
        // Filtering is by prefix: "kept, noise later" contains noise but does not start with it
        // and is kept.
        m.SendFilter("noise", " ");
        Wait(() => Msgs(m).Any(s => s.StartsWith("Filter keys")));
        _l.l("noise dropped");
        _l.l("kept, noise later");
        m.SendFilter("");      // empty keys keep the current filter
        m.SendFilter("other"); // a new list replaces the old one
        // Two confirmations show both filter updates took effect before the following lines are
        // sent.
        Wait(() => Msgs(m).Count(s => s.StartsWith("Filter keys")) == 2);
        _l.l("noise again");
        _l.l("other dropped");
        _l.l("end");
        // Waiting for the last line sent; the two dropped lines are then checked as absent.
        Wait(() => Msgs(m).Contains("end"));

        List<string> msgs = Msgs(m);
        Assert.DoesNotContain("noise dropped", msgs);
        Assert.DoesNotContain("other dropped", msgs);
        Assert.Contains("kept, noise later", msgs);
        Assert.Contains("noise again", msgs);
    }

    [Fact]
    public void DebugPathFromTheMonitorMakesTheNextRequireLoadFromThatFolder()
    {
        // A unique folder per run; cleanup deletes it and restores the mode, search paths and Lua
        // state.
        string dir = Path.Combine(TestEnv.Root, "debug-" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(dir + "Modular");
        File.WriteAllText(dir + "Modular/logdebug.lua", "return 'from the debug folder'");
        string mode = GameMgr.RunModeData.ResourceMode;
        List<string> paths = GameMgr.Instance.SearchPaths.ToList();
        cleanup.Add(() =>
        {
            LuaMgr.Instance.DisposeLua();
            TestEnv.Fresh();
            GameMgr.RunModeData.ResourceMode = mode;
            GameMgr.Instance.SearchPaths = paths;
            FileUtils.Instance.clearFilePath();
            Directory.Delete(dir, true);
        });

        LogMonitor m = Connected(StartMonitor());
        m.SendDebugPath(dir);
        Wait(() => GameMgr.RunModeData.ResourceMode == "FileSystem" && GameMgr.Instance.SearchPaths.Contains(dir + "Modular/"));
        // The debug path puts StreamingAssets/ and Modular/ under it first in the search order.
        Assert.Equal(new[] { dir + "StreamingAssets/", dir + "Modular/" }, GameMgr.Instance.SearchPaths.Take(2));

        GameMgr.Instance.InitSearchPath(); // main.lua from the data path
        LuaMgr.Instance.Init();
        // require finds logdebug.lua in the Modular folder of the debug path.
        Assert.Equal("from the debug folder", LuaMgr.Instance.Env.DoString("return require 'logdebug'")[0]);
    }

    [Fact]
    public void WithoutAMonitorLinesGoToTheConsoleAndReconnectJoinsItLater()
    {
        // Nothing listens on this port, so the first connect is refused.
        int port = FreePort();
        PlayerPrefs.SetString("monitor", "{\"ip\":\"127.0.0.1\",\"port\":" + port + "}");
        _l.isPrint = true;
        Stopwatch clock = Stopwatch.StartNew();
        LogSender.Instance.Init();
        // Init returns quickly even though the connect fails.
        Assert.True(clock.ElapsedMilliseconds < 1000);

        TextWriter console = Console.Out;
        StringWriter captured = new StringWriter();
        Console.SetOut(captured);
        try { _l.l("to the console"); }
        finally { Console.SetOut(console); }
        // Without a connection, _l writes to the console.
        Assert.Contains("to the console", captured.ToString());

        Thread.Sleep(300); // the refused attempt runs on its own thread; let it end first
        LogMonitor m = StartMonitor(port);
        _l.isPrint = false;
        LogSender.Instance.Reconnect();
        Wait(() => _l.isPrint && m.ClientCount >= 1);
        LogSender.Instance.Init(); // a live connection is kept
        _l.l("to the monitor");
        Wait(() => Msgs(m).Contains("to the monitor"));
        // Still one client, so the later Init did not open a second connection.
        Assert.Equal(1, m.ClientCount);
    }

    [Fact]
    public void AMonitorThatClosesTheConnectionLeavesTheClientDisconnected()
    {
        LogMonitor m = Connected(StartMonitor());
        // Reads the private logClient field to watch its Connected flag.
        LogClient client = (LogClient)typeof(LogSender).GetField("logClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LogSender.Instance);
        m.Stop();
        Wait(() => !client.Connected);
    }

    [Fact]
    public void CollectedEventsArePostedSignedInBatchesOfFiftyEveryFiveSeconds()
    {
        Collector collector = new Collector(0, "app-secret");
        collector.Start();
        cleanup.Add(collector.Stop);
        // 5 events plus 115 kills, queued before CollectInit, make 120 flows.
        LuaCall.Collect("login", "open", 7);
        LuaCall.Collect("shop", "buy", 7, 30);
        LuaCall.Collect("shop", "gold", 7, 5000000000L);
        LuaCall.Collect("chat", "say", 7, "你好 & =");
        LuaCall.Collect("battle", "end", 7, 3, "win", 4, "boss", 9L, "{\"wave\":2}");
        for (int i = 0; i < 115; i++) LuaCall.Collect("battle", "kill", 7, i + 1);
        LuaCall.CollectInit("app-1", "app-secret", collector.Url);

        Wait(() => collector.Flows.Count == 120);
        Stopwatch clock = Stopwatch.StartNew();
        Assert.Equal(0, collector.BadSigns);
        // Posted in batches of at most 50, as 50, 50 and 20.
        Assert.Equal(new[] { 50, 50, 20 }, collector.Posts.Select(p => p["d"]["flows"].Count));
        Assert.All(collector.Posts, p => Assert.Equal("app-1", p["i"].ToString()));
        Func<int, string> fields = i => string.Join(",", collector.Flows[i].Keys.OrderBy(k => k));
        // Fields follow the arguments: none gives only playerId, tag, time, type; an int gives
        // ival; 5000000000, beyond int, gives lval; a string gives sval.
        Assert.Equal("playerId,tag,time,type", fields(0));
        Assert.Equal("ival,playerId,tag,time,type", fields(1));
        Assert.Equal(5000000000L, (long)collector.Flows[2]["lval"]);
        Assert.Equal("你好 & =", collector.Flows[3]["sval"].ToString());
        // Mixed arguments fill ival, ival1, lval, sval, sval1 and ext in turn.
        Assert.Equal("ext,ival,ival1,lval,playerId,sval,sval1,tag,time,type", fields(4));
        Assert.Matches(@"^\d{17}$", collector.Flows[0]["time"].ToString());

        LuaCall.Collect("login", "close", 7);
        Wait(() => collector.Flows.Count == 121, 8000);
        // The next event arrives with the following batch, 4 to 7 s after the first ones were
        // received.
        Assert.InRange(clock.ElapsedMilliseconds, 4000, 7000);
    }

    /// <summary>Calls LuaCall.SendHttpNet as Lua does and steps frames until its callback ran.</summary>
    static KeyValuePair<int, string> SendHttpNet(string url, string json)
    {
        LuaCall.SetHttpServerUrl(url);
        KeyValuePair<int, string>? result = null;
        LuaCall.SendHttpNet(json, (code, data) => result = new KeyValuePair<int, string>(code, data));
        // Each poll steps one frame, since the callback runs only as frames pass.
        Wait(() => { EngineLoop.Step(); return result != null; });
        return result.Value;
    }

    UpgradeServer StartUpgradeServer()
    {
        GameMgr.Instance.SceneMonoBehaviour = new GameObject("scene").AddComponent<LuaSvrGameObject>();
        UpgradeServer server = new UpgradeServer(0);
        server.Start();
        cleanup.Add(server.Stop);
        return server;
    }

    [Fact]
    public void SendHttpNetGivesTheReplyDataToTheCallback()
    {
        UpgradeServer server = StartUpgradeServer();
        KeyValuePair<int, string> r = SendHttpNet(server.Url + "interface", "{\"action\":\"rank\",\"page\":2}");
        // Code 1 and only the reply's data are passed on; the server recorded the request's
        // action.
        Assert.Equal(1, r.Key);
        Assert.Equal("{\"page\":2}", r.Value);
        Assert.Equal("rank", server.Requests.Last()["action"].ToString());
    }

    [Fact]
    public void SendHttpNetReportsRetZeroBadSignNonJsonAndNoServerAsZero()
    {
        UpgradeServer server = StartUpgradeServer();
        // The gateway action with no game server gives 0 and the server's message.
        Assert.Equal(new KeyValuePair<int, string>(0, "no game server"), SendHttpNet(server.Url, "{\"action\":\"gateway\"}"));

        HttpServer forged = new HttpServer(0, req => HttpResponse.Text("{\"ret\":1,\"msg\":\"\",\"sign\":\"12345\",\"data\":{}}"));
        forged.Start();
        cleanup.Add(forged.Stop);
        // A reply whose sign does not check gives 0 with "crc error.".
        Assert.Equal(new KeyValuePair<int, string>(0, "crc error."), SendHttpNet("http://127.0.0.1:" + forged.Port + "/", "{\"action\":\"rank\"}"));

        HttpServer html = new HttpServer(0, req => HttpResponse.Text("<html>busy</html>"));
        html.Start();
        cleanup.Add(html.Stop);
        // A non-JSON reply gives 0 and null data; a closed port gives code 0.
        Assert.Equal(new KeyValuePair<int, string>(0, null), SendHttpNet("http://127.0.0.1:" + html.Port + "/", "{\"action\":\"rank\"}"));

        Assert.Equal(0, SendHttpNet("http://127.0.0.1:" + FreePort() + "/", "{\"action\":\"rank\"}").Key);
    }

    [Fact]
    public void SingleLogRecreatesLogTxtOnTheFirstWriteThenAppendsWithSeparators()
    {
        // Clears the singleton so this test's first write is the instance's first write.
        typeof(SingleLogMgr).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        string path = FileUtils.Instance.WritablePath + "log.txt";
        // Left from a previous run; the first write replaces it.
        File.WriteAllText(path, "previous run");
        Exception thrown;
        try { throw new InvalidOperationException("boom"); }
        catch (Exception e) { thrown = e; }

        SingleLogMgr.Instance.WriteLog(thrown);
        SingleLogMgr.Instance.WriteLog("second entry");

        string text = File.ReadAllText(path);
        Assert.DoesNotContain("previous run", text);
        Assert.StartsWith("boom\r\n" + thrown.StackTrace + "\r\n=", text);
        // Each entry ends with CRLF, 22 '=' signs, a timestamp, 22 more, CRLF and a newline; two
        // entries give three parts, the last empty.
        string[] parts = Regex.Split(text, @"\r\n={22}\d{4}-\d\d-\d\d \d\d:\d\d:\d\d={22}\r\n" + Environment.NewLine);
        Assert.Equal(3, parts.Length);
        Assert.Equal("second entry", parts[1]);
        Assert.Equal("", parts[2]);
    }
}
