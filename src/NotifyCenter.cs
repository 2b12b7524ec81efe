/*
 * A singleton that forms the Lua-facing side of networking. Outgoing Send calls resolve a module
 * id to a server tag and type, registered through PutModuleServer and SyncModuleServerTag, then
 * pass an InstructData to InstructionBrideg. Incoming instructions reach Notify from any thread
 * and wait in a locked list. Tick drains that list together with callbacks posted through
 * runUiThread, turning each message into a Lua table for the global Lua function netReceiveHandle.
 * The class also keeps the registries Lua queries: which module-action pairs it handles, which
 * actions ignore network errors, and a de-duplication set for error reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using UnityEngine.Networking;
using Timer = System.Timers.Timer;
using XLua;
using Debug = UnityEngine.Debug;

/// <summary>
/// Maps a business module to a server. ServerTag starts at 0 until SyncModuleServerTag sets it for
/// the matching ServerType.
/// </summary>
public class ModuleServer
{
    /*服务器对应的模块Id*/
    public string ServerType { get; set; }
    
    /*连接服务器packageId*/
    public int ServerTag { get; set; }

    public ModuleServer(string serverType)
    {
        ServerType = serverType;
        ServerTag = 0;
    }
}

public class NotifyCenter : IDisposable
{
    #region 单例构造

    private static NotifyCenter s_instance;

    // 私有构造方法，防止外部构造
    private NotifyCenter()
    {
    }

    public static NotifyCenter Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new NotifyCenter();
            }

            return s_instance;
        }
    }

    #endregion
    
    /// <summary>
    /// The Lua callback, looked up lazily in Tick and cached. Dispose clears it.
    /// </summary>
    private Action<LuaTable> netReceiveHandle;

    /// <summary>
    /// Used as a set of "module-action" keys, for example "1-4" for module 1 action 4; each value
    /// equals its key.
    /// </summary>
    private Dictionary<string, string> handleActionTags = new Dictionary<string, string>();

    private Dictionary<int, string> ignoreNetErrorAction = new Dictionary<int, string>();

    /*业务服务器管理*/
    private Dictionary<int, ModuleServer> moduleServers = new Dictionary<int, ModuleServer>();

    private List<int> sendLazyActionIds = new List<int>();
    
    public void AddActionTag(int module, int action)
    {
        // Repeated registrations of the same pair are ignored instead of throwing from
        // Dictionary.Add.
        var tag = module + "-" + action;
        if (this.handleActionTags.ContainsKey(tag))
        {
            return;
        }

        this.handleActionTags.Add(tag, tag);
    }

    public void AddActionTags(int module, params int[] actions)
    {
        foreach (var action in actions)
        {
            this.AddActionTag(module, action);
        }
    }

    public void AddSendLazyActionId(int action)
    {
        sendLazyActionIds.Add(action);
    }
    
    public void PutModuleServer(int modelId, string servreType)
    {
        // The first registration for a module id wins; later calls with other server types are
        // ignored.
        if (this.moduleServers.ContainsKey(modelId))
        {
            return;
        }
        
        this.moduleServers.Add(modelId, new ModuleServer(servreType));
    }
    
    public void SyncModuleServerTag(string serverType, int serverTag)
    {
        // Every module registered with this server type receives the same tag.
        foreach (var item in moduleServers)
        {
            ModuleServer moduleServer = item.Value;
            if (moduleServer.ServerType == serverType)
            {
                moduleServer.ServerTag = serverTag;
            }
        }
    }
    
    /*是否由lua接受*/
    public bool NeedHandle(int module, int action)
    {
        var tag = module + "-" + action;
        return this.handleActionTags.ContainsKey(tag);
    }

    /* 指令忽略网络异常http连接，lua脚本处理，如充值验证*/
    public void AddIgnoreAction(int action)
    {
        // Indexer assignment, so adding the same action twice is harmless.
        this.ignoreNetErrorAction[action] = "";
    }

    /* 指令忽略网络异常http连接，lua脚本处理，如充值验证*/
    public bool IsIgnoreAction(int action)
    {
        return this.ignoreNetErrorAction.ContainsKey(action);
    }

    public void ClientThrowErrorLog(Exception e)
    {
        try
        {
            var msg = string.Format("{0}\r\n{1}", e.Message, e.StackTrace);
            ClientThrowErrorLog(msg);
        }
        catch (Exception e1)
        {
        }
    }

    private Dictionary<string, string> errorLogs = new Dictionary<string, string>();

    public void ClientThrowErrorLog(string msg)
    {
        // While connected, each distinct message, keyed by its MD5, is written to the local log
        // and sent to the server once for the life of this instance. While disconnected, the
        // message is only logged locally and not recorded, so it can still be reported after
        // reconnecting.
        if (InstructionBrideg.Instance.isConnect())
        {
            var md5 = Md5Util.GetFromString(msg);
            if (errorLogs.ContainsKey(md5))
            {
                return;
            }

            SingleLogMgr.Instance.WriteLog(msg);
            
            errorLogs.Add(md5, "");
            NoticeMssage noticeMssage = new NoticeMssage();
            noticeMssage.description = msg;
            InstructData instructData = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_CLIENT_THROW_LOG);
            instructData.message = noticeMssage;
            InstructionBrideg.Instance.Send(instructData);
        }
        else
        {
            SingleLogMgr.Instance.WriteLog(msg);
        }

    }
    
    public void Send(int module, int action, Message msg)
    {
        // An unregistered module logs a warning and sends with tag 0.
        int serverTag = 0;
        if (this.moduleServers.ContainsKey(module))
        {
            serverTag = this.moduleServers[module].ServerTag;
        }
        else
        {
            _l.w("[{0}({1})-{2}({3})]未设置业务服",module,MessageMgr.Instance.GetModAlias(module), action, MessageMgr.Instance.GetAlias(action));
        }
        Send(module, action, serverTag, msg);
    }

    public void Send(int module, int action, int serverTag, Message msg)
    {
        // Used only in the printed log: the server type when the module is registered, otherwise
        // the numeric tag as text.
        string moduleServerTag = ""+serverTag;
        if (this.moduleServers.ContainsKey(module))
        {
            moduleServerTag = this.moduleServers[module].ServerType;
        }
        
        var instructData = NetConstants.Make((byte) module, (short)action);
        // A message that carries a ResponseCallback is marked DILIGENT.
        if (_v.isNotNull(msg.ResponseCallback))
        {
            instructData.SendAdapte = SendAdapteType.DILIGENT;
        }

        if (_l.isPrint)
        {
            var actionAlias = MessageMgr.Instance.GetAlias(action);
            _l.putAction(actionAlias + "_back");
            _l.ltag("network", "send[{5}] data [{0}({1})-{2}({3})]:\n{{\n\t{4}\n}}", module,MessageMgr.Instance.GetModAlias(module), action, actionAlias,msg, moduleServerTag);
        }
        instructData.message = msg;
        // The tag is narrowed to a byte, which keeps only the low 8 bits. For example, 300 is sent
        // as 44, so tags are expected to stay within 0–255.
        instructData.serverName = (byte)serverTag;
        InstructionBrideg.Instance.Send(instructData);
    }

    #region 处理线程消息派发给游戏线(main)线程

    /// <summary>
    /// Lets any thread queue work for Tick. Tick runs at most one queued callback per loop pass.
    /// </summary>
    public void runUiThread(Runable runable)
    {
        lock (RunableFuns)
        {
            RunableFuns.Add(runable);
        }
    }

    private List<Runable> RunableFuns = new List<Runable>();

    #endregion

    /// <summary>
    /// Each pass runs at most one queued callback and dispatches at most one message. The loop
    /// repeats while more messages were waiting and total handler time stays at or below 100 ms.
    /// For example, with five queued messages taking 40 ms each, the totals are 40 and 80, then 120
    /// stops the loop, leaving two messages for the next Tick.
    /// </summary>
    public void Tick()
    {
        bool again = false;
        long addTotalTime = 0;
        do 
        {
            lock (this.RunableFuns)
            {
                if (this.RunableFuns.Count > 0)
                {
                    Runable runable = this.RunableFuns[0];
                    this.RunableFuns.RemoveAt(0);
                    if (runable != null)
                    {
                        runable();
                    }
                }
            }

            int size = 0;
            InstructData receiveData = null;
            lock (this.mReceiveData)
            {
                size = this.mReceiveData.Count;
                if (size == 0)
                {
                    // With no messages queued, Tick ends after running at most one callback, so
                    // callbacks are consumed one per Tick.
                    break;
                }

                receiveData = this.mReceiveData[0];
                this.mReceiveData.RemoveAt(0);
            }

            // Once Lua is disposed, the loop stops. The message already removed from the list is
            // not put back.
            if (_v.isNull(receiveData) || LuaMgr.IS_LUA_DISPOSE)
            {
                break;
            }
            
            if (_v.isNull(this.netReceiveHandle))
            {
                // Resolved on the first message that needs it. If the Lua global does not exist
                // yet, the loop stops and the lookup is tried again on a later Tick.
                this.netReceiveHandle = LuaMgr.Instance.getGlobalTableFun("netReceiveHandle");
            }

            if (_v.isNull(this.netReceiveHandle))
            {
                break;
            }

            try
            {
                long startTime = DateTime.Now.TimeOfDay.Ticks;
                // A message with no body becomes a table with only the ids and msgId 0. A
                // DefMessage is converted by ConvLua. A NoticeMssage passes msgId, code and
                // description. A body of any other type is not dispatched. Each table is disposed
                // right after the call.
                if (_v.isNull(receiveData.message))
                {
                    var data = LuaMgr.Instance.Env.NewTable();
                    data.Set("moduleId", receiveData.model);
                    data.Set("actionId", receiveData.action);
                    data.Set("msgId", 0);
                    this.netReceiveHandle(data);
                    data.Dispose();
                }
                else
                {
                    var msg = receiveData.message as DefMessage;
                    if (_v.isNotNull(msg))
                    {
                        var data = msg.ConvLua(true);
                        data.Set("moduleId", receiveData.model);
                        data.Set("actionId", receiveData.action);
                        this.netReceiveHandle(data);
                        data.Dispose();
                    }
                    else if (receiveData.message.GetType() == typeof(NoticeMssage))
                    {
                        var noticeMssage = receiveData.message as NoticeMssage;
                        var data = LuaMgr.Instance.Env.NewTable();
                        data.Set("moduleId", receiveData.model);
                        data.Set("actionId", receiveData.action);
                        data.Set("msgId", noticeMssage.MsgId);
                        data.Set("code", noticeMssage.code);
                        data.Set("description", noticeMssage.description);
                        this.netReceiveHandle(data);
                        data.Dispose();
                    }
                }

               // Converts the tick difference to milliseconds; for example, 1,500,000 ticks is 150
               // ms. Because TimeOfDay is used, the difference is measured within the current day.
               long elapsedTime = (DateTime.Now.TimeOfDay.Ticks - startTime) / TimeSpan.TicksPerMillisecond;
               addTotalTime += elapsedTime;
            }
            catch (Exception e)
            {
                // A failing handler is logged and the loop continues, but its time is not added to
                // addTotalTime.
                _l.e(e);
            }

            // size is the count before this message was removed, so again means at least one more
            // message is waiting.
            again = size > 1;
            // 超过100ms刷新
            if (again && addTotalTime > 100)
            {
                again = false;
            }
        } while (again);
    }

    #region 接收消息体

    private List<InstructData> mReceiveData = new List<InstructData>();
    /// <summary>
    /// Can be called from any thread. The lock pairs with the one in Tick.
    /// </summary>
    public void Notify(InstructData instructData)
    {
        if (_l.isPrint)
        {
            var actionAlias = MessageMgr.Instance.GetAlias(instructData.action);
            _l.ltag("network", "receive data [{0}({1})-{2}({3})]:\n{{\n\t{4}\n}} use:{5}ms", instructData.model,MessageMgr.Instance.GetModAlias(instructData.model),instructData.action, actionAlias, instructData.getMessage(), _l.getAction(actionAlias));
        }

        lock (this.mReceiveData)
        {
            this.mReceiveData.Add(instructData);
        }
    }

    #endregion

    public void Dispose()
    {
        // Messages still queued stay with the discarded instance; the next Instance starts with
        // empty queues and registries.
        this.netReceiveHandle = null;
        s_instance = null;
    }

    public void Close()
    {
        // Cancelling first releases the connection process through the bridge before Dispose tears
        // the bridge down. The next InstructionBrideg.Instance builds a new one.
        InstructionBrideg.Instance.CancelConnect();
        InstructionBrideg.Instance.Dispose();
    }

    public void Online()
    {
        // When not connected, this falls back to ReConnect, which does nothing if Connect was
        // never called.
        if (InstructionBrideg.Instance.isConnect())
        {
            InstructData instructData = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_ONLINE);
            InstructionBrideg.Instance.Send(instructData);
        }
        else
        {
            InstructionBrideg.Instance.ReConnect();
        }
    }

    public void Offline()
    {
        // Sent without a connection check; InstructionBrideg.Send returns false if no connection
        // process exists.
        InstructData instructData = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_OFFLINE);
        InstructionBrideg.Instance.Send(instructData);
    }

    public void Logout()
    {
        InstructData instructData = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_LOGOUT);
        InstructionBrideg.Instance.Send(instructData);
        Thread.Sleep(25);
    }

    public void NetTest(String ip, int port, Action<int> callback)
    {
        // Runs on its own thread and reports 1 or 0 through runUiThread, so the callback fires
        // inside a later Tick. IPAddress.Parse accepts only literal addresses; a host name throws
        // and is reported as 0 by the catch block.
        new Thread(() =>
        {
            Socket client = null;
            try
            {
                _l.l("开始网络连接测试:{0}:{1}=========", ip, port);
                IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(ip), port);
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                client.SendTimeout = 2000;
                client.ReceiveTimeout = 2000;
                IAsyncResult connResult = client.BeginConnect(ipep, null, null);
                // Waits up to 1000 ms. An attempt still pending after that reports 0. A completed
                // attempt reports 1 only if the socket actually connected.
                connResult.AsyncWaitHandle.WaitOne(1000, true);
                if (!connResult.IsCompleted)
                {
                    runUiThread(() =>
                    {
                        callback(0);
                    });
                    client.Close();
                    _l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
                }
                else
                {
                    if (client.Connected)
                    {
                        runUiThread(() =>
                        {
                            callback(1);
                        });
                        _l.l("网络连接测试:{0}:{1},{2}==============成功", ip, port, client.Connected);
                        client.Close();
                    }
                    else
                    {
                        runUiThread(() =>
                        {
                            callback(0);
                        });
                        client.Close();
                        _l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
                    }
                }

            }
            catch (Exception e) 
            {
                if (client != null)
                {
                    client.Close();
                }
                _l.e(e);
                _l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
                runUiThread(() =>
                {
                    callback(0);
                });
            }
        }).Start();
        
    }
    
}
