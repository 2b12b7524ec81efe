// Stand-in for the game's game server: ProtocolData frames over TCP (sync challenge, connect success, heartbeat callbacks, server disconnect, every other instruction sent back) and the same answers over its HTTP channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    /// <summary>One instruction as the client sent it.</summary>
    public class GameInstruction
    {
        public int Client;        // connection id; 0 for the HTTP channel
        public int Frame;         // which frame it came in, counted over all frames received (TCP and HTTP)
        public byte Model;
        public short Action;
        public byte ServerName;
        public string SessionId;
        public int MsgId;         // 0 = no message body
        public byte[] Raw;        // the instruction's bytes, its 16-bit length included

        public override string ToString()
        {
            return string.Format("{0}-{1} session '{2}' msg {3} ({4} bytes)", Model, Action, SessionId, MsgId, Raw.Length);
        }
    }

    /// <summary>
    /// Frame: 32-bit big-endian length counting itself, tag 2, 32-bit index, varints seq, act, time, a count
    /// byte, then instructions: 16-bit length counting itself, model, 16-bit action, server name,
    /// version, sessionid (varint length + UTF-8), 16-bit 0, varint message id (0 = none), message.
    /// </summary>
    public class GameServer
    {
        public const string SignKey = "SIGN_KEY_PLACEHOLDER"; // NetConstants.SIGN_KEY
        public const byte ModuleSys = 1;
        public const short Sync = 0, Heart = 2, HeartCallback = 3, ConnectSuccess = 4, ServerDisconnect = 7;

        class Conn
        {
            public int Id;
            public Socket Socket;
            public string Challenge;
            public string Session = "";
            public bool Verified;
        }

        readonly HttpServer http;
        readonly Dictionary<int, Conn> conns = new Dictionary<int, Conn>();
        TcpListener listener;
        int nextId, seq, frames;

        public readonly List<GameInstruction> Received = new List<GameInstruction>();
        public event Action<GameInstruction> InstructionReceived;

        /// <summary>port 0 = a free port; httpPort -1 = no HTTP channel, 0 = a free port.</summary>
        public GameServer(int port, int httpPort = -1)
        {
            Port = port;
            if (httpPort >= 0) http = new HttpServer(httpPort, HandleHttp);
        }

        public int Port { get; private set; }
        public int HttpPort { get { return http == null ? 0 : http.Port; } }
        /// <summary>TCP connections accepted so far (the client's gateway test connect included).</summary>
        public int Accepted { get; private set; }

        /// <summary>Ids of the open connections that passed the sync check.</summary>
        public List<int> Clients
        {
            get { lock (conns) return conns.Values.Where(c => c.Verified).Select(c => c.Id).ToList(); }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "game:" + Port }.Start();
            Console.WriteLine("[game] listening on 127.0.0.1:{0}", Port);
            if (http != null)
            {
                http.Start();
                Console.WriteLine("[game] HTTP channel on http://127.0.0.1:{0}/", http.Port);
            }
        }

        public void Stop()
        {
            if (listener != null) listener.Stop();
            if (http != null) http.Stop();
            Close();
        }

        /// <summary>Sends 1/7 (server disconnect, with a notice) and closes; client 0 = every connection.</summary>
        public void Disconnect(int client = 0, string msg = "disconnected by the server")
        {
            foreach (Conn c in Pick(client))
            {
                Console.WriteLine("[game] #{0} server disconnect", c.Id);
                Send(c, Frame(Instr(ModuleSys, ServerDisconnect, c.Session, Notice(3, msg))));
                try { c.Socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                c.Socket.Close();
            }
        }

        /// <summary>Sends one frame holding an instruction per message (varint message id + body, null = none); client 0 = every connection.</summary>
        public void Push(int client, byte model, short action, params byte[][] messages)
        {
            foreach (Conn c in Pick(client))
                Send(c, Frame(messages.Select(m => Instr(model, action, c.Session, m)).ToArray()));
        }

        /// <summary>Drops the connection with a reset, as a lost network would; client 0 = every connection.</summary>
        public void Close(int client = 0)
        {
            foreach (Conn c in Pick(client))
            {
                Console.WriteLine("[game] #{0} closed", c.Id);
                try { c.Socket.LingerState = new LingerOption(true, 0); } catch (Exception) { }
                c.Socket.Close();
            }
        }

        List<Conn> Pick(int client)
        {
            lock (conns) return conns.Values.Where(c => client == 0 || c.Id == client).ToList();
        }

        void AcceptLoop()
        {
            while (true)
            {
                Socket s;
                try { s = listener.AcceptSocket(); }
                catch (Exception) { return; }
                Conn c = new Conn { Id = Interlocked.Increment(ref nextId), Socket = s };
                lock (conns) conns[c.Id] = c;
                Accepted++;
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        void Serve(Conn c)
        {
            Console.WriteLine("[game] #{0} connected", c.Id);
            try
            {
                NetworkStream s = new NetworkStream(c.Socket);
                c.Challenge = Guid.NewGuid().ToString("N");
                Send(c, Frame(Instr(ModuleSys, Sync, c.Challenge, null)));
                while (true)
                {
                    byte[] head = Util.ReadExact(s, 4);
                    if (head == null) break;
                    int len = BE32(head, 0) - 4;
                    byte[] body = len > 0 ? Util.ReadExact(s, len) : null;
                    if (body == null) break;
                    List<byte[]> replies = new List<byte[]>();
                    bool bad = false;
                    foreach (GameInstruction ins in Parse(body, c.Id))
                    {
                        if (ins.Model == ModuleSys && ins.Action == Sync)
                        {
                            // The client answers md5(challenge + key), followed by "," and its device id.
                            if (ins.SessionId.Split(',')[0] == Util.Md5(c.Challenge + SignKey))
                            {
                                c.Verified = true;
                                c.Session = "session-" + c.Id;
                                Console.WriteLine("[game] #{0} sync ok, session {1}", c.Id, c.Session);
                                replies.Add(Instr(ModuleSys, ConnectSuccess, c.Session, null));
                            }
                            else
                            {
                                Console.WriteLine("[game] #{0} sync sign wrong, closing", c.Id);
                                bad = true;
                            }
                        }
                        else if (!c.Verified)
                            Console.WriteLine("[game] #{0} not synced, dropped {1}", c.Id, ins);
                        else
                            replies.Add(Answer(ins));
                    }
                    if (replies.Count > 0) Send(c, Frame(replies.ToArray()));
                    if (bad) break;
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is SocketException || e is ObjectDisposedException)) Console.WriteLine("[game] #{0} {1}", c.Id, e);
            }
            lock (conns) conns.Remove(c.Id);
            c.Socket.Close();
            Console.WriteLine("[game] #{0} gone", c.Id);
        }

        HttpResponse HandleHttp(HttpRequest req)
        {
            byte[] b = req.Body;
            int len = b.Length >= 4 ? Math.Min(BE32(b, 0), b.Length) : 0;
            if (len <= 4) return HttpResponse.Text("no frame", 400);
            byte[] body = new byte[len - 4];
            Array.Copy(b, 4, body, 0, body.Length);
            return HttpResponse.Bytes(Frame(Parse(body, 0).Select(Answer).ToArray()));
        }

        /// <summary>Heartbeat 1/2 gets 1/3; anything else goes back unchanged, so it reaches the client's handlers.</summary>
        byte[] Answer(GameInstruction ins)
        {
            return ins.Model == ModuleSys && ins.Action == Heart ? Instr(ModuleSys, HeartCallback, ins.SessionId, null) : ins.Raw;
        }

        List<GameInstruction> Parse(byte[] body, int client)
        {
            List<GameInstruction> list = new List<GameInstruction>();
            int frame = Interlocked.Increment(ref frames);
            if (body[0] != 2)
            {
                Console.WriteLine("[game] #{0} bad frame tag {1}", client, body[0]);
                return list;
            }
            int p = 5;
            Varint(body, ref p); // seq
            Varint(body, ref p); // act
            Varint(body, ref p); // client time
            int count = body[p++];
            for (int i = 0; i < count && p + 2 <= body.Length; i++)
            {
                int len = (body[p] << 8) | body[p + 1];
                if (len < 9 || p + len > body.Length) break;
                byte[] raw = new byte[len];
                Array.Copy(body, p, raw, 0, len);
                p += len;
                int q = 7;
                int sl = Varint(raw, ref q);
                GameInstruction ins = new GameInstruction
                {
                    Client = client, Frame = frame, Model = raw[2], Action = (short)((raw[3] << 8) | raw[4]), ServerName = raw[5],
                    SessionId = Encoding.UTF8.GetString(raw, q, sl), Raw = raw
                };
                q += sl + 2;
                ins.MsgId = q < raw.Length ? Varint(raw, ref q) : 0;
                list.Add(ins);
                Console.WriteLine("[game] #{0} <- {1}", client, ins);
                lock (Received) Received.Add(ins);
                if (InstructionReceived != null) InstructionReceived(ins);
            }
            return list;
        }

        void Send(Conn c, byte[] frame)
        {
            try
            {
                lock (c) c.Socket.Send(frame);
            }
            catch (Exception e)
            {
                Console.WriteLine("[game] #{0} send failed: {1}", c.Id, e.Message);
            }
        }

        byte[] Frame(params byte[][] instructions)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[4], 0, 4);
            ms.WriteByte(2);
            ms.Write(new byte[] { 0, 0, 0, 12 }, 0, 4);
            PutVarint(ms, Interlocked.Increment(ref seq));
            PutVarint(ms, 0);
            PutVarint(ms, (int)((DateTime.Now - DateTime.Today).Ticks / 1000));
            ms.WriteByte((byte)instructions.Length);
            foreach (byte[] i in instructions) ms.Write(i, 0, i.Length);
            byte[] f = ms.ToArray();
            f[0] = (byte)(f.Length >> 24); f[1] = (byte)(f.Length >> 16); f[2] = (byte)(f.Length >> 8); f[3] = (byte)f.Length;
            return f;
        }

        /// <summary>An instruction; message = varint message id followed by the body, or null for none.</summary>
        static byte[] Instr(byte model, short action, string session, byte[] message)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[] { 0, 0, model, (byte)(action >> 8), (byte)action, 0, 0 }, 0, 7);
            PutString(ms, session);
            ms.Write(new byte[] { 0, 0 }, 0, 2);
            if (message == null) ms.WriteByte(0);
            else ms.Write(message, 0, message.Length);
            byte[] r = ms.ToArray();
            r[0] = (byte)(r.Length >> 8);
            r[1] = (byte)r.Length;
            return r;
        }

        /// <summary>NoticeMssage (id 10, version 1): field 1 varint code, field 2 string description.</summary>
        public static byte[] Notice(int code, string text)
        {
            MemoryStream ms = new MemoryStream();
            PutVarint(ms, 10);
            ms.Write(new byte[] { 1, 2, (1 << 3) | 1 }, 0, 3);
            PutVarint(ms, code);
            ms.WriteByte((2 << 3) | 2);
            PutString(ms, text);
            return ms.ToArray();
        }

        static int BE32(byte[] b, int o)
        {
            return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
        }

        static int Varint(byte[] b, ref int p)
        {
            int r = 0, shift = 0;
            byte v;
            do
            {
                v = b[p++];
                if (shift < 35) r |= (v & 0x7f) << shift;
                shift += 7;
            } while ((v & 0x80) != 0);
            return r;
        }

        static void PutVarint(Stream s, int value)
        {
            uint v = (uint)value;
            for (; v >= 0x80; v >>= 7) s.WriteByte((byte)(v | 0x80));
            s.WriteByte((byte)v);
        }

        static void PutString(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text ?? "");
            PutVarint(s, b.Length);
            s.Write(b, 0, b.Length);
        }
    }
}
