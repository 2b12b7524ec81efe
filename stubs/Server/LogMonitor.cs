// Stand-in for the game's log monitor: LogClient frames (4-byte little-endian length counting itself, then UTF-8 JSON {Action, Data}); prints Log, Flow and LogClientName, sends Filter and DebugPath.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

namespace Servers
{
    public class LogMonitor
    {
        readonly List<Socket> clients = new List<Socket>();
        TcpListener listener;

        /// <summary>Every frame received, as {Action, Data}.</summary>
        public readonly List<JsonData> Entries = new List<JsonData>();
        /// <summary>(Action, Data) of each frame received.</summary>
        public event Action<string, JsonData> Received;

        public LogMonitor(int port)
        {
            Port = port;
        }

        public int Port { get; private set; }
        public int ClientCount { get { lock (clients) return clients.Count; } }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "monitor:" + Port }.Start();
            Console.WriteLine("[monitor] listening on 127.0.0.1:{0}", Port);
        }

        public void Stop()
        {
            if (listener != null) listener.Stop();
            lock (clients) foreach (Socket s in clients) s.Close();
        }

        /// <summary>Tells the clients to drop log lines starting with any of the prefixes.</summary>
        public void SendFilter(params string[] prefixes)
        {
            JsonData d = new JsonData();
            d["keys"] = string.Join("\n", prefixes);
            SendAll("Filter", d);
        }

        /// <summary>Tells the clients to search resources in this folder (file-system mode).</summary>
        public void SendDebugPath(string folder)
        {
            JsonData d = new JsonData();
            d["debugPath"] = folder;
            SendAll("DebugPath", d);
        }

        void SendAll(string action, JsonData data)
        {
            JsonData msg = new JsonData();
            msg["Action"] = action;
            msg["Data"] = data;
            byte[] json = Encoding.UTF8.GetBytes(msg.ToJson());
            byte[] frame = BitConverter.GetBytes(json.Length + 4).Concat(json).ToArray();
            List<Socket> all;
            lock (clients) all = clients.ToList();
            Console.WriteLine("[monitor] -> {0} client(s): {1}", all.Count, msg.ToJson());
            foreach (Socket s in all)
            {
                try { lock (s) s.Send(frame); }
                catch (Exception e) { Console.WriteLine("[monitor] send failed: {0}", e.Message); }
            }
        }

        void AcceptLoop()
        {
            while (true)
            {
                Socket s;
                try { s = listener.AcceptSocket(); }
                catch (Exception) { return; }
                lock (clients) clients.Add(s);
                new Thread(() => Serve(s)) { IsBackground = true }.Start();
            }
        }

        void Serve(Socket s)
        {
            Console.WriteLine("[monitor] client connected");
            try
            {
                NetworkStream ns = new NetworkStream(s);
                while (true)
                {
                    byte[] head = Util.ReadExact(ns, 4);
                    if (head == null) break;
                    int len = BitConverter.ToInt32(head, 0) - 4;
                    byte[] body = len > 0 ? Util.ReadExact(ns, len) : null;
                    if (body == null) break;
                    Handle(JsonMapper.ToObject(Encoding.UTF8.GetString(body)));
                }
            }
            catch (Exception e)
            {
                if (!(e is System.IO.IOException || e is SocketException || e is ObjectDisposedException)) Console.WriteLine("[monitor] {0}", e);
            }
            lock (clients) clients.Remove(s);
            s.Close();
            Console.WriteLine("[monitor] client gone");
        }

        void Handle(JsonData msg)
        {
            string action = msg.ContainsKey("Action") ? msg["Action"].ToString() : "";
            JsonData data = msg.ContainsKey("Data") ? msg["Data"] : null;
            lock (Entries) Entries.Add(msg);
            if (action == "Log" && data != null && data.IsArray)
            {
                foreach (JsonData l in data)
                    Console.WriteLine("[log] #{0} {1} {2} {3}: {4}", Field(l, "id"), Field(l, "time"), Field(l, "level"), Field(l, "tag"), Field(l, "msg"));
            }
            else if (action == "Flow")
                Console.WriteLine("[monitor] flow up {0} down {1}", Field(data, "up"), Field(data, "down"));
            else if (action == "LogClientName")
                Console.WriteLine("[monitor] client name {0}", Field(data, "name"));
            else
                Console.WriteLine("[monitor] {0}", msg.ToJson());
            if (Received != null) Received(action, data);
        }

        static string Field(JsonData d, string key)
        {
            return d != null && d.IsObject && d.ContainsKey(key) && d[key] != null ? d[key].ToString() : "";
        }
    }
}
