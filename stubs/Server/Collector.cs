// Stand-in for the game's analytics collector: CollectMgr's data=<json> POSTs ({i, s, t, a, d:{flows}}), sign checked with the app secret, flows printed.
using System;
using System.Collections.Generic;
using LitJson;

namespace Servers
{
    public class Collector
    {
        const string Blank = "000000000000000"; // CollectMgr.DEFAULT_MD5
        readonly HttpServer http;

        public Collector(int port, string appSecret)
        {
            AppSecret = appSecret ?? "";
            http = new HttpServer(port, Handle);
        }

        public string AppSecret { get; set; }
        public int Port { get { return http.Port; } }
        public string Url { get { return "http://127.0.0.1:" + Port + "/collect"; } }
        /// <summary>Posts whose sign did not match.</summary>
        public int BadSigns { get; private set; }

        /// <summary>Every well-signed post ({i, s, t, a, d:{flows}}).</summary>
        public readonly List<JsonData> Posts = new List<JsonData>();
        /// <summary>Every flow of every well-signed post ({playerId, type, tag, time, ival, sval, ...}).</summary>
        public readonly List<JsonData> Flows = new List<JsonData>();
        public event Action<JsonData> FlowReceived;

        public void Start()
        {
            http.Start();
            Console.WriteLine("[collect] listening on {0}", Url);
        }

        public void Stop()
        {
            http.Stop();
        }

        HttpResponse Handle(HttpRequest req)
        {
            string raw = Util.FormData(req.BodyText);
            JsonData post;
            try { post = JsonMapper.ToObject(raw); }
            catch (Exception) { return HttpResponse.Text("{\"ret\":0,\"msg\":\"bad request\"}", 400); }
            string sign = post.ContainsKey("s") ? post["s"].ToString() : "";
            // The client signs the JSON written with the blank sign, followed by the app secret.
            if (sign == "" || Util.Crc32(raw.Replace(sign, Blank) + AppSecret).ToString() != sign)
            {
                BadSigns++;
                Console.WriteLine("[collect] bad sign: {0}", raw);
                return HttpResponse.Text("{\"ret\":0,\"msg\":\"sign error\"}");
            }
            lock (Posts) Posts.Add(post);
            JsonData d = post.ContainsKey("d") ? post["d"] : null;
            JsonData flows = d != null && d.IsObject && d.ContainsKey("flows") ? d["flows"] : null;
            Console.WriteLine("[collect] app {0} action {1} time {2}: {3} flow(s)", post["i"], post["a"], post["t"], flows == null ? 0 : flows.Count);
            if (flows != null && flows.IsArray)
            {
                foreach (JsonData f in flows)
                {
                    List<string> fields = new List<string>();
                    foreach (string k in f.Keys) fields.Add(k + "=" + f[k]);
                    Console.WriteLine("[collect]   {0}", string.Join(" ", fields));
                    lock (Flows) Flows.Add(f);
                    if (FlowReceived != null) FlowReceived(f);
                }
            }
            return HttpResponse.Text("{\"ret\":1,\"msg\":\"ok\"}");
        }
    }
}
