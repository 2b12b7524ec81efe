// Stand-in for the game's servers: the small HTTP/1.1 server (127.0.0.1, any Host, origin- or absolute-form targets) and the checksums they share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Checksum;

namespace Servers
{
    public class HttpRequest
    {
        public string Method;
        public string Target;   // as written on the request line
        public string Host;     // from an absolute-form target, else the Host header
        public string Path;     // decoded, without query
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }
    }

    public class HttpResponse
    {
        public int Code = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];

        public static HttpResponse Text(string text, int code = 200)
        {
            return new HttpResponse { Code = code, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static HttpResponse Bytes(byte[] body)
        {
            return new HttpResponse { ContentType = "application/octet-stream", Body = body };
        }
    }

    /// <summary>One request per connection (answers with Connection: close); each connection on a pool thread.</summary>
    public class HttpServer
    {
        readonly Func<HttpRequest, HttpResponse> handler;
        TcpListener listener;

        public int Port { get; private set; }

        public HttpServer(int port, Func<HttpRequest, HttpResponse> handler)
        {
            Port = port;
            this.handler = handler;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "http:" + Port }.Start();
        }

        public void Stop()
        {
            if (listener != null) listener.Stop();
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream s = client.GetStream();
                    s.ReadTimeout = 15000;
                    string line = ReadLine(s);
                    if (string.IsNullOrEmpty(line)) return;
                    string[] parts = line.Split(' ');
                    HttpRequest req = new HttpRequest { Method = parts[0], Target = parts.Length > 1 ? parts[1] : "/" };
                    for (string h = ReadLine(s); !string.IsNullOrEmpty(h); h = ReadLine(s))
                    {
                        int i = h.IndexOf(':');
                        if (i > 0) req.Headers[h.Substring(0, i).Trim()] = h.Substring(i + 1).Trim();
                    }
                    string target = req.Target, v;
                    int scheme = target.IndexOf("://", StringComparison.Ordinal);
                    if (scheme > 0 && !target.StartsWith("/"))
                    {
                        int slash = target.IndexOf('/', scheme + 3);
                        req.Host = slash < 0 ? target.Substring(scheme + 3) : target.Substring(scheme + 3, slash - scheme - 3);
                        target = slash < 0 ? "/" : target.Substring(slash);
                    }
                    else
                    {
                        req.Headers.TryGetValue("Host", out req.Host);
                    }
                    int q = target.IndexOf('?');
                    req.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
                    if (req.Headers.TryGetValue("Expect", out v) && v.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        s.Write(cont, 0, cont.Length);
                    }
                    if (req.Headers.TryGetValue("Content-Length", out v)) req.Body = Util.ReadExact(s, int.Parse(v)) ?? new byte[0];

                    HttpResponse resp;
                    try { resp = handler(req); }
                    catch (Exception e)
                    {
                        Console.WriteLine("[http:{0}] {1}", Port, e);
                        resp = HttpResponse.Text(e.Message, 500);
                    }
                    string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                        resp.Code, resp.Code == 200 ? "OK" : resp.Code == 404 ? "Not Found" : resp.Code == 400 ? "Bad Request" : "Error",
                        resp.ContentType, resp.Body.Length);
                    byte[] hb = Encoding.ASCII.GetBytes(head);
                    s.Write(hb, 0, hb.Length);
                    if (req.Method != "HEAD") s.Write(resp.Body, 0, resp.Body.Length);
                    s.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (IOException) { }
                catch (SocketException) { }
            }
        }

        static string ReadLine(Stream s)
        {
            List<byte> b = new List<byte>();
            int c;
            while ((c = s.ReadByte()) >= 0 && c != '\n') b.Add((byte)c);
            if (c < 0 && b.Count == 0) return null;
            return Encoding.UTF8.GetString(b.ToArray()).TrimEnd('\r');
        }
    }

    public static class Util
    {
        public static long Crc32(byte[] data)
        {
            Crc32 crc = new Crc32();
            crc.Update(data);
            return crc.Value;
        }

        public static long Crc32(string text)
        {
            return Crc32(Encoding.UTF8.GetBytes(text));
        }

        public static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>Reads exactly n bytes, or returns null when the stream ends first.</summary>
        public static byte[] ReadExact(Stream s, int n)
        {
            byte[] buf = new byte[n];
            for (int got = 0, r; got < n; got += r)
            {
                r = s.Read(buf, got, n - got);
                if (r <= 0) return null;
            }
            return buf;
        }

        /// <summary>The body of a <c>data=&lt;json&gt;</c> POST, as the client wrote it (not URL-encoded).</summary>
        public static string FormData(string body)
        {
            return body.StartsWith("data=") ? body.Substring(5) : body;
        }
    }
}
