// Stand-in for the game's upgrade server: answers the signed data=<json> POSTs (version, gateway, any other action echoed) and serves the files it lists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;

namespace Servers
{
    /// <summary>
    /// Content folder: <c>*.zip</c> at its top are the resources of status 4, <see cref="Installer"/> the
    /// installer of status 3, files under <c>bundles/</c> are listed in the generated <c>res_crc.txt</c>
    /// (name = path below bundles/, file = the packaged MD5 name, also the path it is served at). Status 4
    /// also lists a generated <c>res_crc.zip</c> holding <c>res_crc.txt</c>, which the client unzips into
    /// its writable folder.
    /// </summary>
    public class UpgradeServer
    {
        public const string RequestSalt = "SIGN_SALT_PLACEHOLDER"; // the client's request salt (WebHttpRequestData)
        public const string ResponseKey = "SIGN_KEY_PLACEHOLDER";  // WebHttpSender.KYE
        public const string Blank = "000000000000000";             // WebHttpSender.DEFAULT_MD5

        readonly HttpServer http;
        readonly bool ownContent;

        public UpgradeServer(int port, string contentDir = null)
        {
            http = new HttpServer(port, Handle);
            ownContent = contentDir == null;
            ContentDir = Path.GetFullPath(contentDir ?? MakeContent()).TrimEnd('/', '\\');
        }

        public int Port { get { return http.Port; } }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string ContentDir { get; private set; }

        /// <summary>1 up to date, 2 stopped (notice), 3 new installer, 4 new resources (answered 1 once the client's resVer reaches ResVer).</summary>
        public int Status { get; set; } = 1;
        public string Notice { get; set; } = "";
        public int ResVer { get; set; } = 1;
        public int DbVer { get; set; } = 1;
        public int CfgVer { get; set; } = 1;
        public string ClientVerStr { get; set; } = "1.0.0";
        public bool Tester { get; set; }
        public string CfgData { get; set; } = "{}";
        public string Installer { get; set; } = "game.apk";
        public int GatewayTag { get; set; } = 1;
        /// <summary>Game server port for <c>gateway</c>; 0 answers ret 0.</summary>
        public int GamePort { get; set; }
        /// <summary>Log monitor port sent as <c>ip</c>/<c>port</c> in <c>version</c>; 0 sends none.</summary>
        public int MonitorPort { get; set; }
        /// <summary>"crc": files are served with their first byte changed (wrong CRC32); "http": file GETs answer 500; "": none.</summary>
        public string Fault { get; set; } = "";
        /// <summary>Upgrade server addresses (host:port as the client asks them) answered 502, as a proxy does for a server that is down.</summary>
        public readonly List<string> DownHosts = new List<string>();

        /// <summary>Every POSTed request as parsed ({action, data, sign}).</summary>
        public readonly List<JsonData> Requests = new List<JsonData>();
        /// <summary>Paths of the GETs served (found or not; a bundle found by its file name is recorded by its plain path).</summary>
        public readonly List<string> Downloads = new List<string>();
        public event Action<JsonData> RequestReceived;

        public void Start()
        {
            Content.Build(ContentDir);
            http.Start();
            Console.WriteLine("[upgrade] listening on {0} content {1}", Url, ContentDir);
        }

        /// <summary>Stops listening; a content folder it made itself is deleted.</summary>
        public void Stop()
        {
            http.Stop();
            if (ownContent && Directory.Exists(ContentDir)) Directory.Delete(ContentDir, true);
        }

        HttpResponse Handle(HttpRequest req)
        {
            if (req.Host != null && DownHosts.Contains(req.Host))
            {
                Console.WriteLine("[upgrade] {0} is down: 502", req.Host);
                return HttpResponse.Text("server down", 502);
            }
            if (req.Method == "POST")
            {
                HttpResponse r = HttpResponse.Text(Answer(req.BodyText));
                r.ContentType = "application/json; charset=utf-8";
                return r;
            }
            string path = req.Path.TrimStart('/');
            // A bundle is asked for by the name res_crc.txt gives its file, and served from its plain path.
            string bundle = Bundles().FirstOrDefault(rel => "bundles/" + ResName(rel) == path);
            if (bundle != null) path = "bundles/" + bundle;
            byte[] data = path == "res_crc.txt" ? Encoding.UTF8.GetBytes(ResCrcText())
                : path == "res_crc.zip" ? ResCrcZip() : ReadContent(path);
            lock (Downloads) Downloads.Add(path);
            if (Fault == "http" || data != null && Fault == "crc")
            {
                Console.WriteLine("[upgrade] GET /{0} -> fault {1}", path, Fault);
                if (Fault == "http") return HttpResponse.Text("fault", 500);
                data = (byte[])data.Clone();
                data[0] ^= 0xff;
            }
            Console.WriteLine("[upgrade] GET /{0} -> {1}", path, data == null ? "404" : data.Length + " bytes");
            return data == null ? HttpResponse.Text("not found", 404) : HttpResponse.Bytes(data);
        }

        string Answer(string body)
        {
            string raw = Util.FormData(body);
            JsonData req;
            try { req = JsonMapper.ToObject(raw); }
            catch (Exception) { Console.WriteLine("[upgrade] bad request: {0}", raw); return Fail("bad request"); }
            string action = req.ContainsKey("action") ? req["action"].ToString() : "";
            string sign = req.ContainsKey("sign") ? req["sign"].ToString() : "";
            JsonData data = req.ContainsKey("data") ? req["data"] : null;
            lock (Requests) Requests.Add(req);
            if (RequestReceived != null) RequestReceived(req);
            bool ok = sign != "" && Util.Crc32(raw.Replace(sign, Blank) + RequestSalt).ToString() == sign;
            Console.WriteLine("[upgrade] {0} {1}{2}", action, data == null ? "" : data.ToJson(), ok ? "" : " (bad sign)");
            if (!ok) return Fail("sign error");
            if (action == "version") return Sign(Version(data));
            if (action == "gateway")
            {
                if (GamePort == 0) return Fail("no game server");
                JsonData g = new JsonData();
                g["tag"] = GatewayTag;
                g["ip"] = "127.0.0.1";
                g["port"] = GamePort;
                return Sign(g);
            }
            return Sign(data);
        }

        JsonData Version(JsonData req)
        {
            int status = Status == 4 && Int(req, "resVer") >= ResVer ? 1 : Status;
            JsonData r = new JsonData();
            r["status"] = status;
            r["notice"] = Notice;
            if (MonitorPort > 0)
            {
                r["ip"] = "127.0.0.1";
                r["port"] = MonitorPort;
            }
            if (status == 1 || status == 4)
            {
                r["cfgData"] = CfgData;
                r["cfgVer"] = CfgVer;
                r["dbVer"] = DbVer;
                r["resVer"] = ResVer;
                r["clientVerStr"] = ClientVerStr;
                r["tester"] = Tester ? 1 : 0;
            }
            if (status == 3)
            {
                r["fileUrl"] = Url + Installer;
                r["installFile"] = Entry(Installer, ReadContent(Installer) ?? new byte[0]);
            }
            if (status == 4)
            {
                JsonData list = new JsonData();
                list.SetJsonType(JsonType.Array);
                foreach (string zip in Directory.GetFiles(ContentDir, "*.zip").Select(Path.GetFileName).Where(n => n != "res_crc.zip").OrderBy(n => n, StringComparer.Ordinal))
                    list.Add(Entry(zip, File.ReadAllBytes(Path.Combine(ContentDir, zip))));
                list.Add(Entry("res_crc.zip", ResCrcZip()));
                r["resDatas"] = list;
            }
            Console.WriteLine("[upgrade] version: status {0} (client resVer {1})", status, Int(req, "resVer"));
            return r;
        }

        JsonData Entry(string name, byte[] bytes)
        {
            JsonData e = new JsonData();
            e["urlPath"] = Url;
            e["path"] = "";
            e["name"] = name;
            e["size"] = bytes.Length;
            e["crc"] = Util.Crc32(bytes);
            e["isCfg"] = 0;
            return e;
        }

        static int Int(JsonData d, string key)
        {
            int v;
            return d != null && d.IsObject && d.ContainsKey(key) && d[key] != null && int.TryParse(d[key].ToString(), out v) ? v : 0;
        }

        /// <summary>WebHttpResponseData's form: ret 1, sign = CRC32 of the reply written with the blank sign plus the key.</summary>
        static string Sign(JsonData data)
        {
            JsonData r = new JsonData();
            r["ret"] = 1;
            r["msg"] = "";
            r["sign"] = Blank;
            r["data"] = data;
            string text = r.ToJson();
            return text.Replace(Blank, Util.Crc32(text + ResponseKey).ToString());
        }

        static string Fail(string msg)
        {
            JsonData r = new JsonData();
            r["ret"] = 0;
            r["msg"] = msg;
            r["code"] = "";
            return r.ToJson();
        }

        /// <summary>The bundles' paths below bundles/, in order.</summary>
        IEnumerable<string> Bundles()
        {
            string dir = Path.Combine(ContentDir, "bundles");
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => f.Substring(dir.Length + 1).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
        }

        /// <summary>A bundle's file name as the package names it (UpgradeLayer.GetRealFileName): xx/&lt;md5 of the name with _ for /&gt;.abc.</summary>
        public static string ResName(string rel)
        {
            string md5 = Util.Md5(rel.Replace("/", "_")) + ".abc";
            return md5.Substring(0, 2) + "/" + md5;
        }

        /// <summary>The resource list ResourceDownloadMgr.LoadCfg parses: domain + one entry per file under bundles/.</summary>
        public string ResCrcText()
        {
            JsonData list = new JsonData();
            list.SetJsonType(JsonType.Array);
            foreach (string rel in Bundles())
            {
                byte[] b = ReadContent("bundles/" + rel);
                JsonData e = new JsonData();
                e["Name"] = rel;
                e["FileName"] = ResName(rel);
                e["FileSize"] = b.Length;
                e["FilePath"] = "bundles/";
                e["FileCrc"] = Util.Crc32(b).ToString();
                e["IssueVer"] = ResVer;
                list.Add(e);
            }
            JsonData root = new JsonData();
            root["domain"] = Url;
            root["data"] = list;
            return root.ToJson();
        }

        byte[] ResCrcZip()
        {
            return Zip("res_crc.txt", Encoding.UTF8.GetBytes(ResCrcText()));
        }

        byte[] ReadContent(string rel)
        {
            string full = Path.GetFullPath(Path.Combine(ContentDir, rel));
            return full.StartsWith(ContentDir + Path.DirectorySeparatorChar) && File.Exists(full) ? File.ReadAllBytes(full) : null;
        }

        /// <summary>A zip of one entry; the fixed entry time makes the same content give the same bytes (and CRC).</summary>
        public static byte[] Zip(string entryName, byte[] content)
        {
            MemoryStream ms = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(ms))
            {
                zip.PutNextEntry(new ZipEntry(entryName) { DateTime = new DateTime(2020, 1, 1), Size = content.Length });
                zip.Write(content, 0, content.Length);
                zip.CloseEntry();
            }
            return ms.ToArray();
        }

        static string MakeContent()
        {
            string dir = Path.Combine(Path.GetTempPath(), "server-content-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "res1.zip"), Zip("res1.txt", Encoding.UTF8.GetBytes("first resource\n")));
            File.WriteAllBytes(Path.Combine(dir, "res2.zip"), Zip("res2.txt", Encoding.UTF8.GetBytes("second resource\n")));
            byte[] apk = new byte[4096];
            for (int i = 0; i < apk.Length; i++) apk[i] = (byte)(i * 7 + 3);
            File.WriteAllBytes(Path.Combine(dir, "game.apk"), apk);
            return dir;
        }
    }
}
