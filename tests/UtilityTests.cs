/*
 * Tests the utility classes that Lua scripts call through LuaMgr's environment, and some of them
 * directly from C#. The constructor and Dispose reset the shared engine, Lua and GameMgr state
 * around each test, and stop every listener that Serve opened. Do, Exec and G run Lua chunks and
 * read back their results. Until advances paced frames while background requests finish. Tests
 * that change GameMgr search paths, run mode, screen size or config files restore them in finally
 * blocks, because later tests share those singletons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using UnityEngine;
using XLua;
using Xunit;

/// <summary>The utility classes Lua calls (files, strings, crypto, platform, web view, textures, QR codes, configs), through LuaMgr's env and from C#.</summary>
public class UtilityTests : IDisposable
{
    /// <summary>
    /// Every loopback listener Serve opens is kept here so Dispose can stop it, even when a test
    /// fails before its request arrives.
    /// </summary>
    readonly List<TcpListener> servers = new List<TcpListener>();

    public UtilityTests() { TestEnv.Fresh(); }

    public void Dispose()
    {
        foreach (var s in servers) s.Stop();
        // Disposes Lua only if a test started it, then resets the environment so the next test
        // starts from a clean state.
        if (!LuaMgr.IS_LUA_DISPOSE) LuaMgr.Instance.DisposeLua();
        TestEnv.Fresh();
    }

    static void Lua()
    {
        TestEnv.StartLua();
    }

    /// <summary>
    /// DoString returns every value the chunk returns. Lua integers come back as long and strings
    /// as string, which is why the assertions compare against 2L, 3L and similar values.
    /// </summary>
    static object[] Do(string chunk) => LuaMgr.Instance.Env.DoString(chunk);
    static void Exec(string chunk) => Do(chunk);
    /// <summary>
    /// Prefixes "return " so a bare expression such as "#prog" or "calls[1]" yields its first
    /// value.
    /// </summary>
    static object G(string expr) => Do("return " + expr)[0];

    // Waits on background work (requests, downloads) with frames at real-time pace, 10 s at most.
    static void Until(Func<bool> cond)
    {
        // Paced frames are switched off again in finally, so a timeout cannot leave later tests
        // running at real-time speed.
        EngineLoop.Paced = true;
        try { TestEnv.RunUntil(cond, 300); }
        finally { EngineLoop.Paced = false; }
    }

    // Hosts GameMgr's coroutines, as a scene's controller does.
    static void Host() => GameMgr.Instance.SceneMonoBehaviour = new GameObject("host").AddComponent<CoroutineRunner>();

    static string Dir(string name)
    {
        string d = TestEnv.Root + "/util-" + name + "/";
        // Deletes any folder left by an earlier run, so every test writes into an empty directory.
        if (Directory.Exists(d)) Directory.Delete(d, true);
        Directory.CreateDirectory(d);
        return d;
    }

    /// <summary>
    /// Lowercase hex with no dashes, in the same form as the Md5Util results the hash test compares
    /// it with.
    /// </summary>
    static string Md5(byte[] b) => BitConverter.ToString(MD5.Create().ComputeHash(b)).Replace("-", "").ToLowerInvariant();

    static Texture2D Fill(int w, int h, Color c)
    {
        var t = new Texture2D(w, h);
        t.SetPixels(Enumerable.Repeat(c, w * h).ToArray());
        return t;
    }

    static Texture2D Png(string path)
    {
        var t = new Texture2D(2, 2);
        // LoadImage replaces the 2x2 placeholder with the decoded image size, and returns false if
        // the bytes are not a valid image.
        Assert.True(t.LoadImage(File.ReadAllBytes(path)));
        return t;
    }

    // One HTTP request on a free port: the request head goes to `head`; with a gate the body's second half waits for it.
    string Serve(byte[] body, Action<string> head = null, WaitHandle gate = null)
    {
        // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint to build the
        // URL.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        servers.Add(l);
        Task.Run(() =>
        {
            using (var c = l.AcceptTcpClient())
            {
                var s = c.GetStream();
                var r = new StreamReader(s);
                var sb = new StringBuilder();
                // Reads header lines up to the blank line that ends the request head. The body is
                // never read, so this only fits requests without one.
                for (string line; !string.IsNullOrEmpty(line = r.ReadLine());) sb.Append(line).Append('\n');
                if (head != null) head(sb.ToString());
                var h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                // Without a gate, half is the whole body and the second Write sends zero bytes.
                // With a gate, a 300000-byte body sends 150000 bytes, then blocks for up to 5 s
                // before sending the rest.
                int half = gate == null ? body.Length : body.Length / 2;
                s.Write(h.Concat(body.Take(half)).ToArray(), 0, h.Length + half);
                if (gate != null) gate.WaitOne(5000);
                s.Write(body, half, body.Length - half);
            }
        });
        return "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
    }

    [Fact]
    public void FileUtilsResolvesReadsWritesCopiesAndDeletes()
    {
        Lua();
        var f = FileUtils.Instance;
        var gm = GameMgr.Instance;
        string d = Dir("files");
        // The three roots are the Unity application paths, each with a trailing slash, so callers
        // can append file names directly.
        Assert.Equal(new object[] { Application.persistentDataPath + "/", Application.dataPath + "/", Application.streamingAssetsPath + "/" },
            Do("local f = CS.FileUtils.Instance return f.WritablePath, f.DataPath, f.StreamingAssetsPath"));

        var saved = new List<string>(gm.SearchPaths);
        try
        {
            gm.InsertSearchPath(d);
            Directory.CreateDirectory(d + "StreamingAssets");
            Directory.CreateDirectory(d + "Modular");
            File.WriteAllText(d + "StreamingAssets/u1.txt", "s");
            File.WriteAllText(d + "Modular/u1.txt", "m");
            File.WriteAllText(d + "Modular/u2.txt", "m");
            var r = Do("local f = CS.FileUtils.Instance return f:GetFullPath('u1.txt'), f:GetFullPath('u2.txt'), f:GetFullPath('main.lua'), f:GetFullPath('none.txt')");
            // u1.txt exists in both folders but resolves to StreamingAssets, because that folder
            // is searched first. u2.txt exists only in Modular. main.lua resolves under DataPath's
            // Modular folder. An unknown name comes back unchanged.
            Assert.Equal(new object[] { d + "StreamingAssets/u1.txt", d + "Modular/u2.txt", f.DataPath + "Modular/main.lua", "none.txt" }, r);
        }
        finally { gm.SearchPaths = saved; }

        // CopyPath with '*.txt' copies matching files and keeps subfolders, but skips c.log and
        // the empty folder. FindAndDelPath removes c.log from anywhere inside the copy, and with
        // 'sub' it removes a whole directory. SaveTextureToFile writes a 3x2 PNG whose red pixel
        // is checked after reloading.
        Exec(@"local f, d = CS.FileUtils.Instance, [[" + d + @"]]
            f:CreateDic(d .. 'src/sub') f:CreateDic(d .. 'src/empty')
            f:WriteFile(d .. 'src/a.txt', 'A') f:WriteFile(d .. 'src/sub/b.txt', 'B') f:WriteFile(d .. 'src/sub/c.log', 'C')
            f:WriteFileEnc(d .. 'enc.dat', '{""名"":""值""}')
            copied = f:CopyPath(d .. 'src/', d .. 'txt/', '*.txt')
            f:CopyFolder(d .. 'src', d .. 'copy')
            f:FindAndDelPath(d .. 'copy', 'c.log')
            emptyDir, fullDir, missingDir = f:isEmptyDic(d .. 'copy/empty'), f:isEmptyDic(d .. 'copy'), f:isEmptyDic(d .. 'nothing')
            f:CopyFolder(d .. 'src', d .. 'gone') f:DeleteDic(d .. 'gone')
            f:FindAndDelPath(d .. 'src', 'sub')
            local t = CS.UnityEngine.Texture2D(3, 2) t:SetPixel(2, 1, CS.UnityEngine.Color.red) f:SaveTextureToFile(t, d .. 't.png')
            enc, text = f:ReadFileEnc(d .. 'enc.dat'), f:GetStringFromFile(d .. 'copy/sub/b.txt')");
        // Two files match '*.txt': a.txt and sub/b.txt.
        Assert.Equal(2L, G("copied"));
        Assert.True(File.Exists(d + "txt/sub/b.txt") && !File.Exists(d + "txt/sub/c.log") && !Directory.Exists(d + "txt/empty"));
        Assert.True(File.Exists(d + "copy/a.txt") && File.Exists(d + "copy/sub/b.txt") && !File.Exists(d + "copy/sub/c.log"));
        // A folder that does not exist counts as empty, just like a real empty folder.
        Assert.Equal(new object[] { true, false, true }, Do("return emptyDir, fullDir, missingDir"));
        // DeleteDic empties the folder but leaves the folder itself in place.
        Assert.True(Directory.Exists(d + "gone") && Directory.GetFileSystemEntries(d + "gone").Length == 0);
        Assert.False(Directory.Exists(d + "src/sub"));
        Assert.Equal(new object[] { "{\"名\":\"值\"}", "B" }, Do("return enc, text"));
        var png = Png(d + "t.png");
        Assert.Equal(3, png.width);
        Assert.Equal(Color.red, png.GetPixel(2, 1));
    }

    [Fact]
    public void VirtualSystemFindsTheHashedLuacAndCacheUnzipsIt()
    {
        var f = FileUtils.Instance;
        var gm = GameMgr.Instance;
        // The lookup key is the Lua path with its slash replaced by an underscore. The file sits
        // under script/ in a folder named by the first two hex digits of that key's MD5.
        string hash = Md5(Encoding.UTF8.GetBytes("ui_util_probe.lua"));
        string path = f.WritablePath + "script/" + hash.Substring(0, 2) + "/" + hash + ".luac";
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The .luac file is a zip whose single entry holds the script source. GetCacheLuaFile is
        // expected to unzip it.
        using (var zip = new ZipOutputStream(File.Create(path)))
        {
            zip.PutNextEntry(new ZipEntry("ui_util_probe.lua"));
            var src = Encoding.UTF8.GetBytes("return '脚本'");
            zip.Write(src, 0, src.Length);
        }
        var saved = new List<string>(gm.SearchPaths);
        try
        {
            GameMgr.RunModeData.ResourceMode = "VirtualSystem";
            gm.SearchPaths = new List<string>();
            // Rebuilds the search paths from the empty list for VirtualSystem mode, so the hashed
            // script folder is searched.
            gm.InitSearchPath();
            bool exists = false;
            Assert.Equal(path, f.GetLuaFullPath("ui/util_probe.lua", ref exists));
            Assert.True(exists);
            // A script that is not found comes back as the input path, with exists set to false.
            Assert.Equal("ui/none.lua", f.GetLuaFullPath("ui/none.lua", ref exists));
            Assert.False(exists);
            Assert.Equal("return '脚本'", Encoding.UTF8.GetString(f.GetCacheLuaFile("ui.util_probe", path)));
        }
        finally
        {
            GameMgr.RunModeData.ResourceMode = "FileSystem";
            gm.SearchPaths = saved;
            // Clears FileUtils' cached path lookups so later tests do not resolve names through
            // the VirtualSystem entries.
            f.clearFilePath();
            File.Delete(path);
        }
    }

    [Fact]
    public void FileUtilsLoadsFileAndHttpAndDownloadsWithProgress()
    {
        Lua();
        Host();
        var f = FileUtils.Instance;
        string d = Dir("load");
        File.WriteAllBytes(d + "a.bin", new byte[] { 1, 2, 3 });
        byte[] bytes = null;
        string text = null;
        GameMgr.Instance.StartCoroutine(f.onloadData(new Uri(d + "a.bin").AbsoluteUri, (p, b) => bytes = b, null));
        GameMgr.Instance.StartCoroutine(f.onloadData(Serve(Encoding.UTF8.GetBytes("公告 notice")) + "notice.txt", (string t) => text = t, null));
        Until(() => bytes != null && text != null);
        Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
        Assert.Equal("公告 notice", text);
        // The file is still open for reading here, so GetBytesFromFile must open it in a way that
        // allows shared readers.
        using (File.OpenRead(d + "a.bin")) // a file another reader has open still loads
            Assert.Equal(new byte[] { 1, 2, 3 }, f.GetBytesFromFile(d + "a.bin"));

        var body = new byte[300000];
        // A fixed seed makes the 300000 random bytes the same on every run.
        new System.Random(7).NextBytes(body);
        using (var gate = new ManualResetEvent(false))
        {
            string url = Serve(body, null, gate) + "res.zip";
            Exec("prog, done = {}, nil CS.GameMgr.Instance:StartCoroutine(CS.FileUtils.Instance:DownloadFile(10, '" + url + "', [[" + d + "res.zip]], function(p) prog[#prog + 1] = p end, function(ok) done = ok end))");
            // While the gate holds back the second half, progress has been reported but completion
            // has not.
            Until(() => (long)G("#prog") > 0);
            Assert.Null(G("done"));
            // Releases the server's second half, which lets DownloadFile finish and write the
            // file.
            gate.Set();
            Until(() => G("done") != null);
        }
        Assert.Equal(true, G("done"));
        var prog = Do("return table.unpack(prog)").Select(Convert.ToInt64).ToArray();
        // Whole percents as they change: the first while only half had come, then rising.
        Assert.True(prog[0] > 0 && prog[0] <= 50 && prog.Zip(prog.Skip(1), (a, b) => a < b && b <= 100).All(x => x), string.Join(",", prog));
        Assert.Equal(body, File.ReadAllBytes(d + "res.zip"));
    }

    [Fact]
    public void FileUtilsLoadFailuresReachTheirFailHandlers()
    {
        Lua();
        Host();
        var f = FileUtils.Instance;
        string d = Dir("fail");
        File.WriteAllBytes(d + "empty.bin", new byte[0]);
        var fails = new List<string>();
        bool handled = false;
        GameMgr.Instance.StartCoroutine(f.onloadData(new Uri(d + "missing.bin").AbsoluteUri, (p, b) => handled = true, () => fails.Add("missing")));
        GameMgr.Instance.StartCoroutine(f.onloadData(new Uri(d + "empty.bin").AbsoluteUri, (string t) => handled = true, () => fails.Add("empty")));
        // Starting and stopping a listener yields a port with nothing listening, so the download's
        // connection is refused.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        l.Stop();
        bool? ok = null;
        GameMgr.Instance.StartCoroutine(f.DownloadFile(5, "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/x.zip", d + "x.zip", p => { }, b => ok = b));
        Until(() => fails.Count == 2 && ok != null);
        Assert.False(handled);
        // Both loads fail: the missing file and the zero-byte file. The order is not fixed, so the
        // list is sorted before comparing.
        Assert.Equal(new[] { "empty", "missing" }, fails.OrderBy(s => s));
        Assert.False(ok.Value);
        // The synchronous readers report a missing file as null, "" and null respectively, rather
        // than throwing.
        Assert.Null(f.GetBytesFromFile(d + "missing.bin"));
        Assert.Equal("", f.ReadFileEnc(d + "missing.bin"));
        Assert.Null(f.GetCacheLuaFile("missing", d + "missing.lua"));
    }

    [Fact]
    public void GToolsStringsChecksColoursAnglesCryptoAndFiles()
    {
        Lua();
        string d = Dir("gtools");
        // splitString trims each part and drops empty parts. strLenChiniese counts each Chinese
        // character as 2, so '中文ab' gives 6. getAngle gives 90 straight up, 270 straight down and
        // 0 for the same point. Encrypting with the default key and with 'k2345678' gives
        // different strings, and each decrypts only with its own key. Base 36 of 123456789 is
        // 2·36^5 + 1·36^4 + 18·36^3 + 3·36^2 + 31·36 + 9, which gives '21I3V9'. ConvertTo10
        // accepts lowercase. addTextToTxt appends, so two calls give 'xy'.
        Exec(@"local G, V3, d = CS.GTools, CS.UnityEngine.Vector3, [[" + d + @"]]
            local s = G.splitString(' a, b ,,c ', ',')
            assert(s.Length == 3 and s[0] == 'a' and s[1] == 'b' and s[2] == 'c', 'splitString')
            assert(G.subBetweenString('k=[v];', '[', ']') == 'v' and G.subBetweenString('ab;c', nil, ';') == 'ab'
                and G.subBetweenString('a=b', '=', nil) == 'b' and G.subBetweenString('abc', 'x', ']') == nil, 'subBetweenString')
            assert(G.strLenChiniese('中文ab') == 6 and G.isChinese('中文') and not G.isChinese('中a'), 'chinese')
            assert(G.isHaveChinese('a中') and not G.isHaveChinese('ab') and G.isHaveSpecial('a b') and not G.isHaveSpecial('a中1'), 'have')
            assert(G.checkAllNumber('0123') and not G.checkAllNumber('null') and G.isLettersAndNumbers('a1') and not G.isLettersAndNumbers('ab'), 'numbers')
            assert(G.checkIDCard('11010519491231002X') and G.checkIDCard('11010519491231002x'), 'valid id')
            assert(not G.checkIDCard('110105194912310021') and not G.checkIDCard('110105194913310028') and not G.checkIDCard('1234'), 'invalid id')
            local c = G.getHexToRGBA('#FF000080')
            assert(c.r == 1 and c.g == 0 and math.abs(c.a - 128 / 255) < 1e-6 and G.getHexToRGBA('nope') == CS.UnityEngine.Color.white, 'colour')
            assert(G.getAngle(V3(0, 0, 0), V3(0, 2, 0)) == 90 and G.getAngle(V3(0, 0, 0), V3(0, -1, 0)) == 270 and G.getAngle(V3(1, 1, 0), V3(1, 1, 0)) == 0, 'getAngle')
            assert(G.getRotaAngle(10, 0, 5) == 5 and G.getRotaAngle(3, 0, 5) == 0 and G.getRotaAngle(-10, 0, 5) == -5, 'getRotaAngle')
            local e, k = G.Encrypt('hello 你好'), G.Encrypt('hello 你好', 'k2345678')
            assert(e ~= 'hello 你好' and e ~= k and G.Decrypt(e) == 'hello 你好' and G.Decrypt(k, 'k2345678') == 'hello 你好', 'crypto')
            assert(G.ConvertTo36('123456789') == '21I3V9' and G.ConvertTo10('21i3v9') == '123456789' and G.ConvertTo36('0') == '0', 'base 36')
            G.createFile(d .. 'new.txt')
            G.writeFileFromString('内容', d .. 'new.txt')
            G.addTextToTxt(d .. 'log', 'a.txt', 'x') G.addTextToTxt(d .. 'log', 'a.txt', 'y')
            assert(G.readTxtFile(d .. 'new.txt') == '内容' and G.readTxtFile(d .. 'log/a.txt') == 'xy' and G.readTxtFile(d .. 'none') == '', 'files')
            assert(G.isFileNotEmpty(d .. 'new.txt') and not G.isFileNotEmpty(d .. 'none'), 'isFileNotEmpty')");
    }

    [Fact]
    public void GToolsHierarchyHelpersAndMeshes()
    {
        Lua();
        // findChildGameObject searches all depths and ignores case, so 'deep' finds 'Deep'.
        // getChildrens counts only direct children. The sector mesh has 101 vertices and 100
        // triangles, and the last triangle is (100, 0, 1), which closes the fan. The 8-segment
        // ring pairs an inner vertex at radius 2 - 0.5 = 1.5 with an outer vertex at 2, giving 16
        // vertices. Its last triangle (1, 14, 0) wraps back to the start. The 4x2 rectangle's
        // corners lie at ±2 and ±1 on the XZ plane.
        Exec(@"local GO, G = CS.UnityEngine.GameObject, CS.GTools
            root = GO('root')
            local function child(name, parent) local g = GO(name) g.transform:SetParent(parent.transform) return g end
            local a = child('A', root) child('Deep', child('Mid', a)) child('item_1', root) child('item_2', root)
            assert(G.findChildGameObject(root, 'deep').name == 'Deep' and G.findChildGameObject(root, 'none') == nil, 'find')
            assert(G.getChildrens(root).Length == 3, 'children')
            G.destroyChildrens(a)
            assert(a.transform.childCount == 0, 'destroyChildrens')
            G.destroyChildByName(root, 'item')
            local rt = G.createGameobjectWithRect('R', root.transform).transform
            assert(rt.anchorMax == CS.UnityEngine.Vector2.one and rt.sizeDelta == CS.UnityEngine.Vector2.zero and rt.parent == root.transform, 'rect')
            local m = G.DrawSectorMesh(2)
            local t = m.triangles
            assert(m.vertices.Length == 101 and t.Length == 300 and m.vertices[1].x == 2 and t[297] == 100 and t[298] == 0 and t[299] == 1, 'sector')
            m = G.DrawRingMesh(2, 0.5, 8)
            t = m.triangles
            assert(m.vertices.Length == 16 and t.Length == 48 and m.vertices[0].x == 1.5 and m.vertices[1].x == 2 and t[45] == 1 and t[46] == 14 and t[47] == 0, 'ring')
            m = G.DrawRectangleMesh(4, 2)
            assert(m.vertices[0] == CS.UnityEngine.Vector3(2, 0, 1) and m.vertices[3] == CS.UnityEngine.Vector3(-2, 0, -1) and m.triangles.Length == 6, 'rectangle')");
        // Lets one frame pass so the destruction requested by destroyChildByName has taken effect
        // before the children are counted.
        EngineLoop.Step();
        // After removing the item_ children, root holds A and the new rect object R.
        Assert.Equal(new object[] { 2L, "A", "R", true }, Do("return root.transform.childCount, root.transform:GetChild(0).name, root.transform:GetChild(1).name, CS.GTools.isGameObjectValid(root)"));
        var eye = new GameObject("eye").AddComponent<Camera>();   // in front of it in view, behind it not
        // The screen centre at depth 5 is in view. At depth -5 it is behind the camera.
        Assert.Equal(new[] { true, false }, new[] { 5f, -5f }.Select(z => GTools.isInCameraView(eye, new Vector3(eye.pixelWidth / 2f, eye.pixelHeight / 2f, z))));
    }

    [Fact]
    public void GToolsTrackAndThrowReachTheirTargetsAndCallBack()
    {
        Lua();
        // mover is pulled to the target at speed 30 until it is within 0.1. gone is destroyed
        // right after its track starts, so its callback must report false. thrown starts at y = 1
        // and is sent toward (6, 8, 0).
        Exec(@"local GO, V3, G = CS.UnityEngine.GameObject, CS.UnityEngine.Vector3, CS.GTools
            local target = GO('target') target.transform.position = V3(3, 0, 0)
            mover = GO('mover')
            G.trackTarget(mover, target, {moveSpeed = 30, minDis = 0.1}, function(ok) tracked = ok end)
            local gone = GO('gone')
            G.trackTarget(gone, target, {}, function(ok) goneOk = ok end)
            GO.Destroy(gone)
            thrown = GO('thrown') thrown.transform.position = V3(0, 1, 0)
            G.throwTarget(thrown, V3(6, 8, 0), {}, function() landed = true end)");
        TestEnv.RunUntil(() => G("tracked") != null && G("goneOk") != null && G("landed") != null);
        Assert.Equal(new object[] { true, false }, Do("return tracked, goneOk"));
        Assert.True(Vector3.Distance(new Vector3(3, 0, 0), (Vector3)G("mover.transform.position")) < 0.1f);
        var p = (Vector3)G("thrown.transform.position");
        // The throw is expected to land near x = 6, at or just below ground height, not at the y =
        // 8 of the given point.
        Assert.True(Mathf.Abs(p.x - 6) < 0.5f && p.y <= 0 && p.y > -1, p.ToString());
    }

    [Fact]
    public void HashesChecksumsAndConvertersGiveKnownValues()
    {
        Lua();
        string d = Dir("hash");
        byte[] data = Encoding.UTF8.GetBytes("中文abc");
        File.WriteAllBytes(d + "f.bin", data);
        // A missing file gives an empty hash string rather than an error.
        var r = Do("local M = CS.Md5Util return M.GetFromString('中文abc'), M.GetMD5HashFromFile([[" + d + "f.bin]]), M.GetMD5HashFromFile([[" + d + "none]])");
        Assert.Equal(new object[] { Md5(data), Md5(data), "" }, r);
        // "中文abc" is 9 UTF-8 bytes, 3 per character. Offset 6 selects "abc", and offset 3 with
        // length 4 selects "文a".
        Assert.Equal(new[] { Md5(Encoding.UTF8.GetBytes("abc")), Md5(Encoding.UTF8.GetBytes("文a")) }, new[] { Md5Util.GetFromBytes(data, 6), Md5Util.GetFromBytes(data, 3, 4) });
        // 0xCBF43926 is the value the common CRC-32 gives for "123456789". The file version must
        // match it, and a missing file gives 0.
        Assert.Equal(0xCBF43926L, CrcUtil.Crc32("123456789"));
        File.WriteAllText(d + "crc.txt", "123456789");
        Assert.Equal(0xCBF43926L, CrcUtil.Crc32File(d + "crc.txt"));
        Assert.Equal(0L, CrcUtil.Crc32File(d + "none"));

        Assert.Equal(new object[] { 123L, 0L, 7, 0, 0L, 42, "中文", 0, "" },
            new object[] { _c.ToLong((object)123), _c.ToLong("12x"), _c.ToInt((object)7), _c.ToInt((object)null), _c.ToLong((object)null), _c.ToInt("42"), _c.ToStr(_c.ToByte("中文")), _c.ToByte(null).Length, _c.ToStr((object)null) });
        Assert.Equal(new[] { "512B", "1.50K", "3.00M" }, new[] { _c.ToNetSize(512), _c.ToNetSize(1536), _c.ToNetSize(3 * 1048576) });
        Assert.True(_v.isEmpty(null) && _v.isEmpty("") && _v.isEmpty(new ArrayList()));
        Assert.True(_v.isNotEmpty(" ") && _v.isNotEmpty(new ArrayList { 1 }) && _v.isNotEmpty(new int[0]));
    }

    [Fact]
    public void ScreenMgrSizesForLandscapeAndPortraitScreens()
    {
        int w = Screen.width, h = Screen.height;
        Func<int, int, Action, object[]> init = (sw, sh, run) =>
        {
            // ScreenMgr reads Screen.width and Screen.height when initialised, so each case sets
            // them and then runs the matching Init.
            Screen.width = sw; Screen.height = sh;
            run();
            return new object[] { ScreenMgr.ScreenType, (float)Math.Round(ScreenMgr.BgScaleRate, 4), ScreenMgr.GetBgSize(), ScreenMgr.IsFullScreen };
        };
        try
        {
            // A 1334x750 screen, or a 750x1334 screen in portrait, gives type 1, scale 1 and the
            // plain background size.
            Assert.Equal(new object[] { 1, 1f, new Vector2(1334, 750), false }, init(1334, 750, ScreenMgr.InitHorizontal));
            Assert.Equal(new object[] { 1, 1f, new Vector2(750, 1334), false }, init(750, 1334, ScreenMgr.InitVertical));
            // For 2436x1125 at height 750, the width becomes 750/1125·2436 = 1624, and 1624/1334 ≈
            // 1.2174 gives type 2 and full screen. For 1024x768, 1334/1024·768 = 1000.5 and
            // 1000.5/750 = 1.334 gives type 3.
            float wide = 750f / 1125 * 2436 / 1334, tall = 1334f / 1024 * 768 / 750;
            Assert.Equal(new object[] { 2, (float)Math.Round(wide, 4), new Vector2(1334 * wide, 750 * wide), true }, init(2436, 1125, ScreenMgr.InitHorizontal));
            Assert.Equal(new object[] { 3, (float)Math.Round(tall, 4), new Vector2(1334 * tall, 750 * tall), false }, init(1024, 768, ScreenMgr.InitHorizontal));
        }
        finally { Screen.width = w; Screen.height = h; }
    }

    [Fact]
    public void PlatformUtilKeepsClipboardGivesDeviceValuesAndAnswersPayUnpaidInLua()
    {
        Lua();
        // Defines the global that platform replies are delivered to, recording each one as
        // 'funName|data'.
        Exec("calls = {} function CSCallLuaFun(d) calls[#calls + 1] = d.funName .. '|' .. tostring(d.data) end");
        LuaMgr.Instance.loadMain();
        new GameObject("UtilStartScene").AddComponent<StartScene>().sceneType = SceneType.LOADING;
        EngineLoop.Step();
        var r = Do(@"local P = CS.PlatformUtil.Instance
            P:copy2Clipboard('邀请码 42')
            P:wxAppPay('{}')
            P:rewardVideoPlay('tag', 'u1')
            P:installPackage('/sdcard/game.apk')
            return P:pasteByClipboard(), P:getRatio(), P:getDeviceId(), P:getVersionCode(), P:getVersionName(), P:getGameTag(), P:getPhoneModel(), #calls");
        // Right after the calls, #calls is still 0. The pay and video replies arrive later, during
        // frames.
        Assert.Equal(new object[] { "邀请码 42", Screen.width + "*" + Screen.height, SystemInfo.deviceUniqueIdentifier, (long)AndroidPlatformUtil.VersionCode,
            AndroidPlatformUtil.VersionName, "Jump", SystemInfo.deviceModel, 0L }, r);
        Assert.Equal("/sdcard/game.apk", AndroidPlatformUtil.InstalledPackagePath);
        TestEnv.RunUntil(() => (long)G("#calls") >= 2, 10);
        // On this platform, payment and reward video calls are answered with platformErrorMsg
        // entries.
        Assert.StartsWith("platformErrorMsg|wxAppPay", (string)G("calls[1]"));
        Assert.StartsWith("platformErrorMsg|rewardVideoPlay", (string)G("calls[2]"));

        var mode = GameMgr.RunModeData;
        GameMgr.RunModeData = null;   // not read yet: the desktop falls back to the hardware id
        try { Assert.Equal(SystemInfo.deviceUniqueIdentifier, new WinPlatform().getDeviceId()); }
        finally { GameMgr.RunModeData = mode; }
    }

    [Fact]
    public void WebViewShowsThePageWithItsRefererAndPassesJsCallsToLua()
    {
        Lua();
        string head = null;
        // The head callback captures the request head, so the Referer header the web view sends
        // can be checked.
        string url = Serve(Encoding.UTF8.GetBytes("<p>活动</p>"), h => head = h) + "event?id=3";
        Exec("got = nil CS.WebViewUtil.Open('" + url + "', CS.UnityEngine.Vector4(10, 20, 0, 0), function(msg) got = msg end)");
        var view = ULiteWebView.Instance;
        // Loading completes once the local server has answered the page request.
        Until(() => view.Loading.IsCompleted);
        Assert.Equal(new[] { 10, 20, 0, 0 }, view.Margins);
        Assert.Equal(200, view.StatusCode);
        Assert.Equal("<p>活动</p>", view.Body);
        Assert.Contains("\nReferer: http://127.0.0.1", head);
        // OnJsCall returns true when a Lua callback is registered for the name, and passes the
        // message to it.
        Assert.True(view.OnJsCall("callbackapp", "close"));
        Assert.Equal("close", G("got"));
        Exec("CS.WebViewUtil.UnregJsCallback('callbackapp') CS.WebViewUtil.Close()");
        // After UnregJsCallback, the same call finds no handler and returns false.
        Assert.False(view.OnJsCall("callbackapp", "again"));
        Assert.False(view.IsShown);
    }

    static string ReadQr(Texture2D t)
    {
        var px = t.GetPixels32();
        var lum = new byte[px.Length];
        // GetPixels32 returns rows from the bottom up, so the rows are flipped for ZXing. The
        // green channel serves as the grey value.
        for (int y = 0; y < t.height; y++)
            for (int x = 0; x < t.width; x++) lum[(t.height - 1 - y) * t.width + x] = px[y * t.width + x].g;
        var bitmap = new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(new ZXing.RGBLuminanceSource(lum, t.width, t.height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8)));
        return new ZXing.QrCode.QRCodeReader().decode(bitmap).Text;
    }

    [Fact]
    public void QRCodeReadsBackAndMixedImageSavesAsPng()
    {
        Lua();
        string d = Dir("qr");
        var code = (Texture2D)G("CS.QRCodeMaker.GenerateQRImageConstantSize('https://game.example/邀请?id=42', 256, 256)");
        Assert.Equal(256, code.width);
        Assert.Equal("https://game.example/邀请?id=42", ReadQr(code));

        var small = QRCodeMaker.GenerateQRImageConstantSize("42", 100, 100);
        var bg = Fill(300, 300, Color.red);
        // The 100x100 code is placed in the centre of the 300x300 background, at offset (100,
        // 100). Every seventh pixel is sampled.
        var mixed = QRCodeMaker.MixImagAndQRCode(bg, small);
        Assert.Equal(300, mixed.height);
        for (int y = 0; y < 100; y += 7)
            for (int x = 0; x < 100; x += 7) Assert.Equal(small.GetPixel(x, y), mixed.GetPixel(100 + x, 100 + y));
        // Column 99, just left of the code, is still background red. bg itself is unchanged, so
        // the mix returns a new texture.
        Assert.Equal(Color.red, mixed.GetPixel(99, 150));
        Assert.Equal(Color.red, bg.GetPixel(150, 150));
        Assert.True(QRCodeMaker.saveMainTextureToPng(d + "share.png", mixed));
        Assert.Equal("42", ReadQr(Png(d + "share.png")));
        // A RenderTexture cannot be saved this way. The call returns false and writes no file.
        Assert.False(QRCodeMaker.saveMainTextureToPng(d + "rt.png", new RenderTexture(4, 4, 0)));
        Assert.False(File.Exists(d + "rt.png"));
    }

    [Fact]
    public void CombineAndGrabGiveTexturesOfTheExpectedSizeAndPixels()
    {
        Lua();
        string d = Dir("combine");
        var lua = LuaMgr.Instance.Env.Global;
        lua.Set("bg", Fill(8, 6, Color.red));
        lua.Set("wm", Fill(2, 2, new Color(0, 0, 1, 0.5f)));
        // The first call draws the half-transparent blue 2x2 mark at (0, 0). The second call's x
        // of 8 is past the 8-pixel width, so no file is written.
        Exec("CS.LuaCall.CombineTexture(bg, wm, 0, 0, [[" + d + "c.png]]) CS.LuaCall.CombineTexture(bg, wm, 8, 0, [[" + d + "out.png]])");
        var png = Png(d + "c.png");
        Assert.Equal(new[] { 8, 6 }, new[] { png.width, png.height });
        var px = png.GetPixels32();
        // Indices 0 and 9 are (0, 0) and (1, 1), inside the mark. Blending half blue over red
        // gives r ≈ b ≈ 128, and the alpha 0.5 + 1·0.5 = 0.75 gives ≈ 191.
        foreach (int i in new[] { 0, 9 }) Assert.True(Math.Abs(px[i].r - 128) <= 1 && px[i].g == 0 && Math.Abs(px[i].b - 128) <= 1 && Math.Abs(px[i].a - 191) <= 1, px[i].ToString());
        // Indices 2 and 16 are (2, 0) and (0, 2), outside the mark, so they stay red.
        Assert.Equal(new Color32[] { Color.red, Color.red }, new[] { px[2], px[16] });
        Assert.False(File.Exists(d + "out.png"));

        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var panel = new GameObject("Panel").AddComponent<RectTransform>();
        panel.SetParent(canvas.transform);
        panel.sizeDelta = new Vector2(200, 100);
        panel.position = new Vector3(300, 200, 0);
        // A 200x100 panel centred at (300, 200) has its lower left corner at (200, 150). Adding
        // the (5, 0) offset gives x = 205.
        Assert.Equal(new Rect(205, 150, 200, 100), LuaCall.RectTransformScreenRect(panel, new Vector2(5, 0)));
        var shot = LuaCall.GrabCameraTextureByUI(panel, new GameObject("cam").AddComponent<Camera>());
        Assert.Equal(new[] { 200, 100 }, new[] { shot.width, shot.height });
    }

    [Fact]
    public void LoadTextureFromLocalFileLoadsPngOrCallsItsFailCallback()
    {
        Lua();
        Host();
        string d = Dir("tex");
        File.WriteAllBytes(d + "pic.png", Fill(5, 4, Color.green).EncodeToPNG());
        Exec(@"local L = CS.LuaCall
            L.LoadTextureFromLocalFile([[" + d + @"pic.png]], function(p, t) size = t.width .. 'x' .. t.height end, function() failed = 'pic' end)
            L.LoadTextureFromLocalFile([[" + d + @"none.png]], function(p, t) size2 = true end, function() failed2 = true end)");
        Until(() => G("size") != null && G("failed2") != null);
        Assert.Equal(new object[] { "5x4", null, null, true }, Do("return size, failed, size2, failed2"));
    }

    [Fact]
    public void GamesCfgAndDynamicCfgReachLuaAndPersistResVer()
    {
        Lua();
        var r = Do(@"local C = CS.GamesCfgUtil.Instance
            local s = C:getDeployServerCfg()
            return C:getGameTag(), C:getSkinTag(), s.UpgradeServers.Count, s.ClientVer, C:getReleaseServerCfg().UpgradeServers[0]");
        // The deploy config lists three upgrade servers, and its client version equals the Android
        // version code.
        Assert.Equal(new object[] { "Jump", "Default", 3L, (long)AndroidPlatformUtil.VersionCode, "http://203.0.113.10:81/interface" }, r);

        // Clears the private singleton field so Instance builds a fresh UpgradeMgr that Init sets
        // up with an empty Entrance.
        typeof(UpgradeMgr).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GameMgr.RunModeData.Entrance = "";
        var up = UpgradeMgr.Instance;
        up.Init();
        string file = FileUtils.Instance.WritablePath + "dynamicCfgData.dat";
        // The file is written with WriteFileEnc, the same encoding the manager reads back.
        FileUtils.Instance.WriteFileEnc(file, "{\"ResVer\":5,\"DbVer\":2,\"CfgVer\":3,\"GatewayServer\":{\"Tag\":1,\"Ip\":\"127.0.0.1\",\"Port\":7100}}");
        // ReadDynamicCfgFile is private, so it is called through reflection. It returns whether
        // the file was read.
        Func<bool> read = () => (bool)typeof(UpgradeMgr).GetMethod("ReadDynamicCfgFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(up, null);
        try
        {
            Assert.True(read());
            r = Do(@"local g, c = CS.DynamicCfgCall.GetGateway(), CS.DynamicCfgCall.GetDynamicCfg()
                CS.DynamicCfgCall.FallbackResVer()
                return g.Tag, g.Ip, g.Port, c.ResVer, c.DbVer, c.CfgVer, c.ClientVer, c.Platform, c.DeviceId");
            // Platform and DeviceId are not in the file; they are filled in alongside ClientVer
            // from the version code.
            Assert.Equal(new object[] { 1L, "127.0.0.1", 7100L, 5L, 2L, 3L, (long)AndroidPlatformUtil.VersionCode, 2L, SystemInfo.deviceUniqueIdentifier }, r);
            // FallbackResVer lowered ResVer from 5 to 4 and saved it back to the file.
            Assert.Equal(4, (int)JsonMapper.ToObject(FileUtils.Instance.ReadFileEnc(file))["ResVer"]);
            Exec("CS.DynamicCfgCall.ResetResVer()");
            // Rereading the file shows ResetResVer saved a ResVer of 0 while keeping the gateway
            // port.
            Assert.True(read());
            Assert.Equal(0, up.DynamicCfg.ResVer);
            Assert.Equal(7100, up.DynamicCfg.GatewayServer.Port);
        }
        finally { File.Delete(file); }
    }
}
