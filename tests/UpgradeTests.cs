/*
 * Each test starts from a fresh app state: an empty writable folder, cleared preferences, a new
 * UpgradeMgr, no installed package and no downloads. GameServer runs alongside an UpgradeServer
 * that is told the game port. Begin sets the status and notice the server answers with and loads
 * UpgradeScene. Net steps real-time frames while requests travel, and Fast steps unpaced frames
 * for countdowns and scene loads. Assertions read the server's Requests and Downloads, the dialog
 * texts and the encrypted config files under the writable path; Requests is read under a lock
 * because the server adds to it while the app runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LitJson;
using Servers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The upgrade flow from the example's UpgradeScene against the upgrade server stand-in (in-process,
/// on the port the fixed upgrade addresses are proxied to, as in a run): each
/// version status, the downloads, the gateway, the failover and the package checks.
/// </summary>
public class UpgradeTests : IDisposable
{
    /// <summary>
    /// The writable folder path ends with a separator, which the concatenations below rely on.
    /// </summary>
    static string W { get { return FileUtils.Instance.WritablePath; } }
    readonly GameServer game = new GameServer(0);
    readonly UpgradeServer upgrade = new UpgradeServer(TestEnv.UpgradePort);

    public UpgradeTests()
    {
        TestEnv.Fresh();
        // Deleted and recreated so that no file from an earlier test is seen.
        if (Directory.Exists(W)) Directory.Delete(W, true);
        Directory.CreateDirectory(W);
        PlayerPrefs.DeleteAll();
        // A fresh app process: UpgradeMgr keeps its state (gateway attempts, config) for the process.
        typeof(UpgradeMgr).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Cleared so a test can wait for it to become non-null after an install.
        typeof(AndroidPlatformUtil).GetProperty("InstalledPackagePath").SetValue(null, null);
        DownloadInstallerMgr.Dispose();
        GameMgr.Instance.SearchPaths.Clear();
        GameMgr.RunModeData.ResourceMode = ResourceRunMode.FileSystem.ToString();
        GameMgr.RunModeData.Entrance = "Deploy";
        Program.RegisterScenes();
        game.Start();
        upgrade.GamePort = game.Port;
        upgrade.Start();
    }

    public void Dispose()
    {
        upgrade.Stop();
        game.Stop();
        LuaMgr.Instance.DisposeLua();
        GameMgr.Instance.Dispose();
        TestEnv.Fresh();
        Directory.CreateDirectory(W);
        GameMgr.Instance.SearchPaths.Clear();
        GameMgr.RunModeData.ResourceMode = ResourceRunMode.FileSystem.ToString();
        // Removes the package files a test wrote into StreamingAssets.
        File.Delete(Application.streamingAssetsPath + "/res.txt");
        File.Delete(Application.streamingAssetsPath + "/constRes.dat");
    }

    /// <summary>Loads the upgrade scene with the server in the given status; returns its dialog layer.</summary>
    UpgradeDialogLayer Begin(int status, string notice = "")
    {
        // Status and notice are set before the scene loads, so the first version request gets
        // them.
        upgrade.Status = status;
        upgrade.Notice = notice;
        SceneManager.LoadSceneAsync("UpgradeScene");
        UpgradeScene scene = null;
        // The scene object must exist within 10 frames.
        TestEnv.RunUntil(() => (scene = UnityEngine.Object.FindObjectOfType<UpgradeScene>()) != null, 10);
        return scene.dialogLayer;
    }

    /// <summary>Real-time frames while requests are on the way (the app's waits count frame time).</summary>
    static void Net(Func<bool> until) { EngineLoop.Paced = true; TestEnv.RunUntil(until, 300); }

    /// <summary>
    /// Unpaced frames suit countdowns and scene loads, which need no real time.
    /// </summary>
    static void Fast(Func<bool> until) { EngineLoop.Paced = false; TestEnv.RunUntil(until, 1000); }

    /// <summary>The event system's click on the button, once its listener is on it.</summary>
    static void Click(Button button)
    {
        // Waits up to 5 frames for the listener the app adds, then sends a pointer click through
        // the event system.
        TestEnv.RunUntil(() => button.GetComponent<TouchEventListener>() != null, 5);
        ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    static JsonData SavedCfg() { return JsonMapper.ToObject(FileUtils.Instance.ReadFileEnc(W + "dynamicCfgData.dat")); }

    int Versions() { lock (upgrade.Requests) return upgrade.Requests.Count(r => (string)r["action"] == "version"); }

    [Fact]
    public void Status1NoticeCountsDownThenLoginSceneLoadsWithTheNewVersionsSaved()
    {
        upgrade.ResVer = 7;
        upgrade.DbVer = 5;
        upgrade.CfgVer = 3;
        upgrade.ClientVerStr = "1.2.3";
        upgrade.CfgData = "{\"k\":1}";
        upgrade.Tester = true;
        UpgradeDialogLayer dialog = Begin(1, "Welcome back");
        List<string> shown = new List<string>();
        // Records each distinct button text and returns false, so it only watches and never ends a
        // wait by itself.
        Func<bool> see = () =>
        {
            string t = dialog ? dialog.TxtBtnNoticeSure.text : null;
            if (!string.IsNullOrEmpty(t) && !shown.Contains(t)) shown.Add(t);
            return false;
        };
        // Waits for the notice and for the finished gateway test.
        Net(() => see() || dialog.nodeNotice.activeInHierarchy && UpgradeMgr.Instance.UpgradeLayer.GatewayFinished);
        Assert.Equal("Welcome back", dialog.TxtNotice.text);
        Fast(() => see() || SceneManager.GetActiveScene().name == "LoginScene");
        // The button counts down from 3 before the login scene loads.
        Assert.Equal(new[] { "确定(3)", "确定(2)", "确定(1)" }, shown);
        JsonData cfg = SavedCfg();
        Assert.Equal(7, (int)cfg["ResVer"]);
        Assert.Equal(5, (int)cfg["DbVer"]);
        Assert.Equal(3, (int)cfg["CfgVer"]);
        Assert.Equal("1.2.3", (string)cfg["ClientVerStr"]);
        // The config text the server sent is stored encrypted as constantCfgData.dat.
        Assert.Equal("{\"k\":1}", FileUtils.Instance.ReadFileEnc(W + "constantCfgData.dat"));
        Assert.True(UpgradeMgr.Instance.IsTester);
    }

    [Fact]
    public void Status2StopNoticeButtonExitsTheApp()
    {
        UpgradeDialogLayer dialog = Begin(2, "Down for maintenance");
        Net(() => dialog.nodeNotice.activeInHierarchy);
        Assert.Equal("Down for maintenance", dialog.TxtNotice.text);
        // A button whose callback shows the next dialog leaves that dialog up, with its callback.
        Action exit = dialog.btnClickAction;
        dialog.ShowPop("Retry?", () => dialog.ShowNotice("Down for maintenance", exit));
        // The pop's button shows the notice again with the exit callback, so the notice stays up.
        Click(dialog.BtnPopSure);
        Assert.True(dialog.nodeNotice.activeInHierarchy);

        Click(dialog.BtnNoticeSure);
        // In stop status the notice button asks the engine to quit.
        Assert.True(EngineLoop.QuitRequested);
        Assert.False(EngineLoop.Run(() => false, 5));
        // A stop notice ends the check before any gateway request.
        lock (upgrade.Requests) Assert.DoesNotContain(upgrade.Requests, r => (string)r["action"] == "gateway");
    }

    [Fact]
    public void Status3DownloadsTheInstallerChecksItsCrcAndInstallsIt()
    {
        UpgradeDialogLayer dialog = Begin(3, "Version 2 is out");
        Net(() => dialog.nodeNotice.activeInHierarchy);
        Assert.Equal("Version 2 is out", dialog.TxtNotice.text);
        Assert.Equal("直接下载", dialog.TxtBtnNoticeSure.text);
        // The open button opens the installer's URL on the server.
        Click(dialog.BtnNoticeOpen);
        Assert.Equal(upgrade.Url + "game.apk", Application.LastOpenedURL);

        Click(dialog.BtnNoticeSure);
        // The installer is saved as temp.apk and handed to install once its check passes.
        Net(() => AndroidPlatformUtil.InstalledPackagePath != null);
        Assert.Equal(W + "temp.apk", AndroidPlatformUtil.InstalledPackagePath);
        Assert.Equal(File.ReadAllBytes(upgrade.ContentDir + "/game.apk"), File.ReadAllBytes(W + "temp.apk"));
        Assert.Equal("验证成功，开始安装", UpgradeMgr.Instance.UpgradeLayer.txtMsg.text);
    }

    [Fact]
    public void Status3CorruptedInstallerEndsInTheCrcErrorPopWhoseButtonDownloadsAgain()
    {
        // With the crc fault the installer fails its check: the pop appears, temp.apk is removed
        // and nothing is installed.
        upgrade.Fault = "crc";
        UpgradeDialogLayer dialog = Begin(3);
        Net(() => dialog.nodeNotice.activeInHierarchy);
        Click(dialog.BtnNoticeSure);
        Net(() => dialog.nodePop.activeInHierarchy);
        Assert.Equal("验证安装包[game.apk]异常，点击确定重试", dialog.TxtPop.text);
        Assert.False(File.Exists(W + "temp.apk"));
        Assert.Null(AndroidPlatformUtil.InstalledPackagePath);

        upgrade.Fault = "";
        // With the fault cleared, the pop's button downloads again, giving two downloads in all.
        Click(dialog.BtnPopSure);
        Net(() => AndroidPlatformUtil.InstalledPackagePath != null);
        Assert.Equal(2, upgrade.Downloads.Count(d => d == "game.apk"));
    }

    [Fact]
    public void Status4DownloadsChecksAndUnzipsTheResourcesThenRestartsTheApp()
    {
        // With ResVer 2 the app downloads res1.zip, res2.zip and res_crc.zip.
        upgrade.ResVer = 2;
        Begin(4);
        List<string> shown = new List<string>();
        Net(() =>
        {
            UpgradeLayer layer = UpgradeMgr.Instance.UpgradeLayer;
            if (layer && !shown.Contains(layer.txtMsg.text)) shown.Add(layer.txtMsg.text);
            // Steps until the version count reaches 2, collecting every distinct status text along
            // the way.
            return Versions() == 2;
        });
        Assert.Equal(new[] { "res1.zip", "res2.zip", "res_crc.zip" }, upgrade.Downloads);
        Assert.Equal("first resource\n", File.ReadAllText(W + "res1.txt"));
        Assert.Equal("second resource\n", File.ReadAllText(W + "res2.txt"));
        Assert.Equal(upgrade.ResCrcText(), File.ReadAllText(W + "res_crc.txt"));
        // Archives are deleted after unzipping.
        Assert.Empty(Directory.GetFiles(W, "*.zip"));
        // One progress message per archive, from 1/3 to 3/3.
        Assert.Equal(new[] { "资源解压中(1/3)", "资源解压中(2/3)", "资源解压中(3/3)" }, shown.Where(m => m.StartsWith("资源解压中")));
        JsonData cfg = SavedCfg();
        Assert.Equal(2, (int)cfg["ResVer"]);
        // ResCrc is the CRC32 of the unzipped res_crc.txt, saved as a string.
        Assert.Equal(CrcUtil.Crc32(File.ReadAllBytes(W + "res_crc.txt")).ToString(), (string)cfg["ResCrc"]);
        // The restarted app asks again with the new resource version.
        lock (upgrade.Requests) Assert.Equal(2, (int)upgrade.Requests.Last(r => (string)r["action"] == "version")["data"]["resVer"]);
    }

    [Fact]
    public void Status4WrongCrcAndHttpErrorReachTheErrorPopWhichAsksForTheVersionAgain()
    {
        // The first archive fails its check, so it is not unzipped.
        upgrade.Fault = "crc";
        UpgradeDialogLayer dialog = Begin(4);
        Net(() => dialog.nodePop.activeInHierarchy);
        Assert.Equal("验证资源[res1.zip]异常，点击确定重试", dialog.TxtPop.text);
        Assert.False(File.Exists(W + "res1.txt"));

        // Next the download itself fails. The pop's button first asks for the version again, so
        // there are two version requests.
        upgrade.Fault = "http";
        Click(dialog.BtnPopSure);
        Net(() => dialog.nodePop.activeInHierarchy);
        Assert.Equal("加载资源[res1.zip]异常，点击确定重试", dialog.TxtPop.text);
        Assert.Equal(2, Versions());
        Assert.False(File.Exists(W + "res1.txt"));
    }

    [Fact]
    public void FirstUpgradeServerDownFailsOverAndTheGatewayIsTestedOverTcpBeforeItIsSaved()
    {
        // Marks the first upgrade host as down, so the app must fail over to the next one.
        upgrade.DownHosts.Add("login.jumpgame.example:81");
        // A port is taken and released so nothing listens on it, and the first gateway answer
        // points to a closed port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        upgrade.GamePort = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        int gateways = 0;
        // On the second gateway request the server hands out the real game port, so the second TCP
        // test succeeds.
        upgrade.RequestReceived += r => { if ((string)r["action"] == "gateway" && ++gateways == 2) upgrade.GamePort = game.Port; };
        Begin(1);
        Net(() => UpgradeMgr.Instance.UpgradeLayer && UpgradeMgr.Instance.UpgradeLayer.GatewayFinished);

        // The interface URL now points at the failover host.
        Assert.Equal("http://203.0.113.30:81/interface", WebHttpSender.SERVER_URL);
        Assert.Equal(2, gateways);
        Net(() => game.Accepted >= 1);
        JsonData cfg = SavedCfg();
        // The saved config records tag 1 and the gateway that passed the TCP test.
        Assert.Equal(1, (int)cfg["UpgradeServerTag"]);
        Assert.Equal("127.0.0.1", (string)cfg["GatewayServer"]["Ip"]);
        Assert.Equal(game.Port, (int)cfg["GatewayServer"]["Port"]);
    }

    [Fact]
    public void EachCheckAfterTheCfgIsDroppedAsksTheGatewayAgainFromItsFirstTry()
    {
        int gateways = 0;
        upgrade.RequestReceived += r => { if ((string)r["action"] == "gateway") gateways++; };
        Begin(1);
        // Each pass after the first deletes the config and restarts, and the gateway count must
        // rise by exactly one.
        for (int check = 1; check <= 5; check++)
        {
            if (check > 1)
            {
                AppMgr.DelCfgFile();
                LuaCall.RestartApp();
            }
            Net(() => gateways == check);
            // Waits for StartScene before the next check.
            Fast(() => GameMgr.Instance.SceneMonoBehaviour is StartScene);
            Assert.Equal(game.Port, UpgradeMgr.Instance.DynamicCfg.GatewayServer.Port);
        }
    }

    [Fact]
    public void NewPackageDropsCachedCfgAndPackagedDownloadsAndADbCrcMismatchWipesTheWritableFolder()
    {
        string s = Application.streamingAssetsPath + "/";
        // In bundle mode the package checks compare StreamingAssets with the saved state.
        GameMgr.RunModeData.ResourceMode = ResourceRunMode.VirtualSystem.ToString();
        // The packaged stamp differs from the one saved in preferences, which marks a new package.
        File.WriteAllText(s + "res.txt", "20240102101059123");
        PlayerPrefs.SetString("resTicks", "20240101101059123");
        // a.ab is packaged; b.ab was only downloaded.
        File.WriteAllText(s + "constRes.dat", "[{\"Name\":\"a.ab\",\"ResName\":\"aa/a.abc\"}]");
        File.WriteAllText(W + "downloadRes.dat", "[{\"Name\":\"a.ab\",\"ResName\":\"aa/a.abc\"},{\"Name\":\"b.ab\",\"ResName\":\"bb/b.abc\"}]");
        foreach (string f in new[] { "resdata/aa/a.abc", "resdata/bb/b.abc" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(W + f));
            File.WriteAllText(W + f, f);
        }
        FileUtils.Instance.WriteFileEnc(W + "constantCfgData.dat", "{}");
        FileUtils.Instance.WriteFileEnc(W + "dynamicCfgData.dat", "{}");
        File.WriteAllText(W + "5.bytes", "db");
        // The CRC list matches 5.bytes, so the DB check passes in the first run.
        File.WriteAllText(W + "db_crc.txt", "{\"5.bytes\":" + CrcUtil.Crc32(File.ReadAllBytes(W + "5.bytes")) + "}");
        Begin(2);
        TestEnv.RunUntil(() => UpgradeMgr.Instance.EntranceConfig != null);

        // A new package drops the cached configs, the downloads it now carries (a.ab) and the CRC
        // list, while keeping b.ab and 5.bytes.
        Assert.False(File.Exists(W + "constantCfgData.dat"));
        Assert.False(File.Exists(W + "dynamicCfgData.dat"));
        Assert.False(File.Exists(W + "resdata/aa/a.abc"));
        Assert.True(File.Exists(W + "resdata/bb/b.abc"));
        Assert.Equal("b.ab", (string)JsonMapper.ToObject(File.ReadAllText(W + "downloadRes.dat"))[0]["Name"]);
        // The saved stamp becomes the package's stamp.
        Assert.Equal("20240102101059123", PlayerPrefs.GetString("resTicks"));
        Assert.False(File.Exists(W + "db_crc.txt"));
        Assert.True(File.Exists(W + "5.bytes"));

        // Same package again, but a checked file no longer matches its CRC.
        TestEnv.Fresh();
        // A new UpgradeMgr stands for a fresh process; the package stamp now matches.
        typeof(UpgradeMgr).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // A CRC that cannot match 5.bytes.
        File.WriteAllText(W + "db_crc.txt", "{\"5.bytes\":1}");
        Begin(2);
        TestEnv.RunUntil(() => UpgradeMgr.Instance.EntranceConfig != null);
        // The DB CRC mismatch wipes the writable folder and the saved stamp.
        Assert.False(File.Exists(W + "5.bytes"));
        Assert.False(File.Exists(W + "resdata/bb/b.abc"));
        Assert.Equal("none", PlayerPrefs.GetString("resTicks", "none"));
    }
}
