/*
 * Runs the client networking stack against a GameServer on loopback, with a new server and Lua
 * state for each test. The constructor resets the environment, disposes NotifyCenter, starts Lua
 * and the server, then defines the Lua globals: B and C for the bridge and LuaCall, seen for every
 * notification, and has to look one up. Tests send through Lua, wait with paced frames, and then
 * check two sides: what Lua saw through Has and what the server got through Got, which reads
 * server.Received under its lock. Dispose tears down in a fixed order: the bridge, the server, the
 * merge time back to 70, then Lua.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Servers;
using UnityEngine;
using XLua;
using Xunit;

/// <summary>
/// Game networking driven from Lua as the game drives it (InstructionBrideg and LuaCall through
/// the running LuaMgr environment) against the game server stand-in on free loopback ports.
/// Lua's netReceiveHandle records every table NotifyCenter.Tick hands it in `seen`.
/// </summary>
public class NetworkTests : IDisposable
{
    /// <summary>
    /// The ports it listens on are read back from Port and HttpPort.
    /// </summary>
    readonly GameServer server = new GameServer(0, 0);
    readonly LuaEnv env;

    public NetworkTests()
    {
        TestEnv.Fresh();
        NotifyCenter.Instance.Dispose();
        env = TestEnv.StartLua();
        server.Start();
        // has returns the first recorded table with the given module and action that also passes
        // the optional filter, or nil if none does. Some tests replace netReceiveHandle with a
        // wrapper that calls the original first, so seen still records everything.
        Lua(@"
            B, C = CS.InstructionBrideg.Instance, CS.LuaCall
            seen = {}
            function netReceiveHandle(d) seen[#seen + 1] = d end
            function has(m, a, f)
                for _, d in ipairs(seen) do
                    if d.moduleId == m and d.actionId == a and (f == nil or f(d)) then return d end
                end
            end");
    }

    public void Dispose()
    {
        InstructionBrideg.Instance.Dispose();
        server.Stop();
        // Job3 sets the merge time to 2000 through SetMergePackectTime, so it is put back to 70
        // here.
        NetConstants.MERGE_PACKECT_TIME = 70;
        LuaMgr.Instance.DisposeLua();
        EngineLoop.Step();
    }

    /// <summary>
    /// Chunks without a return give null or an empty array, and both map to null.
    /// </summary>
    object Lua(string chunk) { object[] r = env.DoString(chunk); return r != null && r.Length > 0 ? r[0] : null; }

    /// <summary>Runs real-time frames (so NotifyCenter.Tick runs) until the condition holds.</summary>
    static void Wait(Func<bool> until, double seconds = 5)
    {
        // Paced frames advance in real time; the limit is 30 frames a second, so the default 5
        // seconds allows 150 frames.
        EngineLoop.Paced = true;
        TestEnv.RunUntil(until, (int)(seconds * 30));
    }

    bool Has(int module, int action, string filter = "nil")
    {
        // The filter is Lua source pasted in as written; for example Has(1, 6, "function(d) return
        // d.code == 3 end") runs "return has(1, 6, function(d) return d.code == 3 end) ~= nil".
        // The default "nil" matches any table.
        return (bool)Lua(string.Format("return has({0}, {1}, {2}) ~= nil", module, action, filter));
    }

    List<GameInstruction> Got(int model, int action)
    {
        // Server threads add to Received, so it is read under its lock and copied with ToList.
        lock (server.Received) return server.Received.Where(i => i.Model == model && i.Action == action).ToList();
    }

    void Connect()
    {
        // Returns once Lua has seen module 1 action 4, the notice on which the other tests'
        // handlers start the heartbeat.
        Lua(string.Format("B:initCommunication('127.0.0.1', {0}, '', CS.CommunicationType.SOCKET) B:Connect(5000)", server.Port));
        Wait(() => Has(1, 4));
    }

    [Fact]
    public void Job1_ConnectHandshakesReachesLuaAndHeartbeatsMeasureARoundTrip()
    {
        // The wrapper starts the heartbeat when action 4 arrives and still records each table
        // through the original handler.
        Lua("local h = netReceiveHandle function netReceiveHandle(d) h(d) if d.actionId == 4 then B:StartHeart(200, 5000) end end");
        Connect();

        Assert.Single(server.Clients);
        Assert.Matches("^[0-9a-f]{32}$", Got(1, 0).Single().SessionId); // the sync answer: md5 only, no device id
        Wait(() => Got(1, 2).Count >= 2); // the second heartbeat leaves only once the first was answered
        long ping = (long)Lua("return B:GetHeartTime()");
        // The heartbeat time must fall below the 5000 passed to StartHeart.
        Assert.InRange(ping, 0, 4999);
        Assert.True((bool)Lua("return B:isConnect()"));
        Assert.Equal("session-1", Got(1, 2).Last().SessionId); // the session id that connect success brought
    }

    /// <summary>
    /// Item is 2101 and Bag is 1201, with one field of each kind. bag() builds a fresh table on
    /// each call, so the original stays unchanged for comparison; delta is the int minimum. diff
    /// skips ver and compares nested tables by length first; for example a missing count gives
    /// "echo.count=nil".
    /// </summary>
    const string DefineBag = @"
        C.AddMessage(2101, 'Item', 1)
        C.AddMessageIntField(2101, 'id', 1, 0)
        C.AddMessageStringField(2101, 'name', 2, '')
        C.AddMessage(1201, 'Bag', 1)
        C.AddMessageIntField(1201, 'count', 1, 0)
        C.AddMessageLongField(1201, 'big', 2, 0)
        C.AddMessageSyintField(1201, 'delta', 3, 0)
        C.AddMessageStringField(1201, 'title', 4, '')
        C.AddMessageObjectField(1201, 'best', 5, 2101)
        C.AddMessageListField(1201, 'items', 6, 2101)
        C.AddMessageIntArrayField(1201, 'ids', 7)
        C.AddMessageStringArrayField(1201, 'tags', 8)
        function bag() return { ver = 1, count = 7, big = 1234567890123, delta = -2147483648, title = '标题 title',
            best = { id = 1, name = 'one' }, items = { { id = 2, name = 'two' }, { id = 3, name = 'three' } },
            ids = { 5, 300, 70000 }, tags = { 'a', 'bb' } } end
        -- the first field of a that b lacks or holds otherwise, nil when every one matches
        function diff(a, b, path)
            for k, v in pairs(a) do
                local p = path .. '.' .. tostring(k)
                if type(v) == 'table' then
                    if type(b[k]) ~= 'table' or #b[k] ~= #v then return p end
                    local d = diff(v, b[k], p)
                    if d then return d end
                elseif k ~= 'ver' and b[k] ~= v then return p .. '=' .. tostring(b[k]) end
            end
        end";

    [Fact]
    public void Job2_ALuaDefinedMessageEchoesBackWithEveryFieldAndTheCallbackFormUsesHttp()
    {
        Lua(DefineBag);
        // Fields defined from Lua are expected in MessageMgr under the given id.
        Assert.Equal("Bag", MessageMgr.Instance.Get(1201).name);
        Connect();
        // The socket stays connected while the HTTP channel is set up; the callback send below is
        // expected to arrive over HTTP.
        Lua(string.Format("B:initCommunication('127.0.0.1', {0}, '/', CS.CommunicationType.HTTP)", server.HttpPort));

        Lua("C.sendMessage(5, 1201, bag())");
        Wait(() => Has(5, 1201));
        // diff returns nil only when every field of bag() came back with the same value.
        Assert.Null(Lua("return diff(bag(), has(5, 1201), 'echo')"));
        Assert.Equal(1201L, Lua("return has(5, 1201).msgId"));

        // With a callback, the reply goes to the function and not to netReceiveHandle, which is
        // why seen holds only two tables afterwards.
        Lua("C.sendMessage(5, 1201, bag(), function(r) reply = r end)");
        Wait(() => Lua("return reply") != null);
        Assert.Null(Lua("return diff(bag(), reply, 'reply')"));
        Assert.Equal(0, Got(5, 1201).Last().Client); // came in over the HTTP channel
        Assert.Equal(2L, Lua("return #seen")); // 1/4 and the echo: the reply went to the callback only
    }

    [Fact]
    public void Job3_LazySendsLeaveMergedWhileADiligentOneLeavesAtOnce()
    {
        // Raises the merge time to 2000 and registers 1202 to 1204 as messages with no fields.
        Lua("C.SetMergePackectTime(2000) for a = 1202, 1204 do C.AddMessage(a, 'M' .. a, 1) end");
        Connect();
        Lua(string.Format("B:initCommunication('127.0.0.1', {0}, '/', CS.CommunicationType.HTTP)", server.HttpPort));
        // The two sends without a callback are the lazy ones; the third send has a callback.
        Lua("C.sendMessage(5, 1202, { ver = 1 }) C.sendMessage(5, 1203, { ver = 1 }) C.sendMessage(5, 1204, { ver = 1 }, function(r) done = true end)");
        Wait(() => Got(5, 1203).Count > 0 && Lua("return done") != null);

        GameInstruction lazy1 = Got(5, 1202).Single(), lazy2 = Got(5, 1203).Single(), diligent = Got(5, 1204).Single();
        // The server stamps each instruction with a frame, so a shared frame means the two lazy
        // sends were merged into one packet.
        Assert.Equal(lazy1.Frame, lazy2.Frame);
        Assert.True(diligent.Frame < lazy1.Frame, "the diligent send waited for the merge");
        // Exactly two instructions share that frame, so the diligent send was not merged with
        // them.
        lock (server.Received) Assert.Equal(2, server.Received.Count(i => i.Frame == lazy1.Frame));
    }

    [Fact]
    public void Job4_AClosedSocketIsRetriedAndReconnectsThenAGoneServerEndsInTheFinalNotice()
    {
        Connect();
        // Close drops the current connection but keeps the server listening, as the successful
        // reconnect and the count of 2 accepted connections show.
        server.Close();
        Wait(() => Has(1, 6, "function(d) return d.code == 3 end"));
        // Takes the digits after the last bar of the retry notice's description; they must fall
        // between 2000 and 5000.
        string left = (string)Lua("return has(1, 6).description:match('|(%d+)$')");
        Assert.InRange(int.Parse(left), 2000, 5000);
        Wait(() => Has(1, NetConstants.ACTION_RECONNECT_SUCCESS));
        Assert.Equal(2, server.Accepted);

        server.Stop();
        // Clears seen so the final check cannot match notices from before the server stopped.
        Lua("seen = {}");
        Wait(() => Has(1, 6, "function(d) return d.code == 6 end"), 8);
        Assert.True((bool)Lua("return not B:isConnect()"));
    }

    [Fact]
    public void Job4_AServerDisconnectReachesLuaAndStopsTheRetries()
    {
        Lua("local h = netReceiveHandle function netReceiveHandle(d) h(d) if d.actionId == 4 then B:StartHeart(200, 1000) end end");
        Connect();
        server.Disconnect(0, "kicked");
        Wait(() => Has(1, 7, "function(d) return d.code == 3 and d.description == 'kicked' end"));
        Wait(() => NetConstants.SESSION_ID == ""); // the heartbeat timed out: a lost connection
        int frames = 0;
        // Lets 15 more frames pass, so that a retry, if one were made, would have time to show up
        // before the checks.
        Wait(() => ++frames > 15);
        Assert.False(Has(1, 6), "a retry notice came after the server disconnect");
        Assert.Equal(1, server.Accepted);
    }

    [Fact]
    public void Job4_AReconnectAfterAServerDisconnectOrAFailureInTheBackgroundIsRetriedAgain()
    {
        Connect();
        server.Disconnect(0, "kicked");
        Wait(() => Has(1, 7));
        // After a server disconnect, a reconnect asked for explicitly still succeeds.
        Lua("B:ReConnect()");
        Wait(() => Has(1, NetConstants.ACTION_RECONNECT_SUCCESS));
        Lua("seen = {}");
        server.Close(); // the network drops after the reconnect: retried
        Wait(() => Has(1, NetConstants.ACTION_RECONNECT_SUCCESS));

        // Starting and stopping a listener yields a port that nobody listens on, so a connection
        // to it is refused.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        closed.Stop();
        string init = "B:initCommunication('127.0.0.1', {0}, '', CS.CommunicationType.SOCKET) ";
        // In string.Format, {{}} becomes {}, so the chunk ends by clearing seen;
        // ChangedBackend(false) makes the reconnect fail while the app is in the background.
        Lua(string.Format(init + "B:ChangedBackend(false) B:ReConnect() seen = {{}}", ((IPEndPoint)closed.LocalEndpoint).Port));
        Wait(() => NetConstants.SESSION_ID == ""); // failed in the background: no retry until the app is back
        int frames = 0;
        Wait(() => ++frames > 5);
        // Back in the foreground and pointed at the live server, the reconnect must succeed.
        Lua(string.Format(init + "B:ChangedBackend(true) B:ReConnect()", server.Port));
        Wait(() => Has(1, NetConstants.ACTION_RECONNECT_SUCCESS));
    }

    [Fact]
    public void Job4_AHeaderInPiecesIsReadAndAPeerClosingMidFrameOrBetweenFramesIsALostConnection()
    {
        // A bare listener instead of GameServer lets the test control every byte and the moment
        // each connection closes.
        TcpListener raw = new TcpListener(IPAddress.Loopback, 0);
        raw.Start();
        Lua(string.Format("B:initCommunication('127.0.0.1', {0}, '', CS.CommunicationType.SOCKET) B:Connect(15000)", ((IPEndPoint)raw.LocalEndpoint).Port));
        // Builds a frame with one entry for module 5 action 77 and serializes it into io.
        ProtocolData frame = NetConstants.Make();
        frame.Add(NetConstants.Make(5, 77));
        IoBuffer io = frame.Gen();
        for (int conn = 1; conn <= 2; conn++)
        {
            Wait(() => raw.Pending());
            using (Socket s = raw.AcceptSocket())
            {
                if (conn == 1)
                {
                    // Sends the first two bytes, pauses 100 ms, then sends the rest, so the header
                    // arrives across two reads.
                    s.Send(io.DataBuffer, 0, 2, SocketFlags.None);
                    Thread.Sleep(100);
                    s.Send(io.DataBuffer, 2, io.Length - 2, SocketFlags.None);
                    Wait(() => Has(5, 77));
                    s.Send(io.DataBuffer, 0, 8, SocketFlags.None); // then closed mid-frame
                }
                // On the first connection this follows the partial frame; the second connection
                // closes without sending anything.
                s.Shutdown(SocketShutdown.Both); // the second one closes between frames
            }
        }
        Wait(() => raw.Pending()); // each close was reported and retried
        raw.Stop();
    }

    [Fact]
    public void Job5_SystemActionsNetTestAndTheClientErrorLog()
    {
        Connect();
        // Online, Offline and Logout each reach the server once; waiting on the last one, logout,
        // covers the other two.
        Lua("C.Online() C.Offline() C.Logout()");
        Wait(() => Got(1, NetConstants.ACTION_LOGOUT).Count > 0);
        Assert.Single(Got(1, NetConstants.ACTION_ONLINE));
        Assert.Single(Got(1, NetConstants.ACTION_OFFLINE));

        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        // Each NetTest result is stored with the thread id of its callback, so the checks below
        // require the live port to report 1, the closed port 0, and both callbacks to run on the
        // main thread.
        Lua(string.Format(@"tests = {{}}
            local function test(port) C.NetTest('127.0.0.1', port, function(r)
                tests[port] = r .. '@' .. CS.System.Threading.Thread.CurrentThread.ManagedThreadId end) end
            test({0}) test({1})", server.Port, closedPort));
        string main = "@" + Thread.CurrentThread.ManagedThreadId;
        Wait(() => Lua("return tests[" + closedPort + "]") != null && Lua("return tests[" + server.Port + "]") != null);
        Assert.Equal("1" + main, Lua("return tests[" + server.Port + "]"));
        Assert.Equal("0" + main, Lua("return tests[" + closedPort + "]"));

        string error = "lua error " + Guid.NewGuid();
        // C() makes a LuaCall instance, and the same error is sent twice, yet the server must log
        // it only once.
        Lua("local c = C() c:ClientThrowErrorLog('" + error + "') c:ClientThrowErrorLog('" + error + "')");
        Wait(() => Has(1, NetConstants.ACTION_CLIENT_THROW_LOG));
        Assert.Single(Got(1, NetConstants.ACTION_CLIENT_THROW_LOG));
        Assert.Equal(error, Lua("return has(1, " + NetConstants.ACTION_CLIENT_THROW_LOG + ").description"));
        // The error must also be written to log.txt in the writable path.
        Assert.Contains(error, File.ReadAllText(FileUtils.Instance.WritablePath + "log.txt"));
    }

    [Fact]
    public void Job6_AnUnregisteredMessageIsSkippedCleanlyAndDisposeStopsEveryThread()
    {
        Lua("local h = netReceiveHandle function netReceiveHandle(d) h(d) if d.actionId == 4 then B:StartHeart(200, 1000) C.Online() end end");
        Connect();
        // A message body under an id that no one registered, pushed together with a notice in the
        // same frame.
        byte[] unknown = { 0xE7, 0x07, 1, 3, (1 << 3) | 1, 5, (2 << 3) | 2, 2, (byte)'h', (byte)'i', (3 << 3) | 5, 0, 0, 1, 0x0B, 1, 0 };
        server.Push(0, 5, 77, unknown, GameServer.Notice(9, "after"));
        // Pushed as a separate frame; once it arrives, the earlier frame has been handled.
        server.Push(0, 5, 78, GameServer.Notice(8, "next frame"));
        Wait(() => Has(5, 78));
        // The unknown body yields a table with msgId 0, and the notice after it still arrives
        // intact.
        Assert.Equal(0L, Lua("return has(5, 77).msgId")); // the unregistered body is dropped
        Assert.Equal("after", Lua("return has(5, 77, function(d) return d.msgId == 10 end).description"));

        // Walks the three singletons by reflection to collect every Thread they hold, without any
        // access to the network classes' internals.
        List<Thread> threads = new List<Thread>();
        HashSet<object> visited = new HashSet<object>();
        foreach (object root in new object[] { InstructionBrideg.Instance, CommunicationFactory.Instance, NetSpeedCal.Instance })
            FindThreads(root, threads, visited);
        // At least six live threads are expected before Dispose.
        Assert.True(threads.Count(t => t.IsAlive) >= 6, "send, receive, socket, lazy, heart and speed threads: " + threads.Count);
        InstructionBrideg.Instance.Dispose();
        // Every thread found must end within 2000 ms of Dispose.
        Assert.True(SpinWait.SpinUntil(() => threads.All(t => !t.IsAlive), 2000), "a network thread outlived Dispose");
    }

    /// <summary>
    /// visited stops cycles and repeats. Threads are collected, and the values of dictionaries are
    /// walked. Objects from other assemblies are not entered, and value-type fields are skipped;
    /// every other instance field, public or not, is followed.
    /// </summary>
    static void FindThreads(object o, List<Thread> found, HashSet<object> visited)
    {
        if (o == null || !visited.Add(o)) return;
        if (o is Thread) { found.Add((Thread)o); return; }
        if (o is IDictionary) { foreach (object v in ((IDictionary)o).Values) FindThreads(v, found, visited); return; }
        if (o.GetType().Assembly != typeof(InstructionBrideg).Assembly) return;
        foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            if (!f.FieldType.IsValueType) FindThreads(f.GetValue(o), found, visited);
    }
}
