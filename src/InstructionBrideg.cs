/*
 * A lazily created singleton that sits between the communication channel and the rest of the game.
 * Building it starts the send and receive processes and the net speed sampler. initCommunication
 * registers this object as the receptor with CommunicationFactory. Send is refused until Connect
 * has created a ConnectProcess. NotifyHandle handles system-module connection and heartbeat events
 * itself and forwards every other instruction to NotifyCenter. The heartbeat and connection
 * processes are created on demand and replaced or disposed as needed. Dispose tears everything
 * down and clears the singleton, so the next Instance read builds a fresh bridge.
 */
using System;
using System.Runtime.InteropServices;
using XLua;


[LuaCallCSharp]
public class InstructionBrideg : IDisposable, IReceptor
{
    private IReceptorHandle _receptorHandle;
    private SendProcess sendProcess;
    private ReceiveProcess receiveProcess;
    private HeartProcess heartProcess;
    private ConnectProcess connectProcess;
    /// <summary>
    /// Set when the server reports ACTION_SERVER_NET_DISCONNECT. While it is set, a following
    /// connect-fail event skips ConnectFail. Either connect-success branch clears it again.
    /// </summary>
    private bool serverDisconnect = false;

    #region InstructionBrideg单例构造

    private static InstructionBrideg s_instance;

    // 私有构造方法，防止外部构造
    private InstructionBrideg()
    {
        // Because of this call, the first read of Instance, and the first read after Dispose,
        // starts the worker processes.
        StartWorking();
    }

    /// <summary>
    /// Created on first access. Dispose sets s_instance back to null, so a later access constructs
    /// a new bridge.
    /// </summary>
    public static InstructionBrideg Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new InstructionBrideg();
            }

            return s_instance;
        }
    }

    #endregion


    public void initCommunication(string ip, int port, string urlInterface,CommunicationType commType)
    {
        // Hands this bridge over as the IReceptor. The address, port, interface path and channel
        // type are passed through unchanged.
        CommunicationFactory.Instance.Create(ip, port, urlInterface,commType, this);
        
    }

    public void initSessionId(string sessionId)
    {
        // SESSION_ID is a shared static. NotifyHandle also overwrites it on connect success and
        // empties it on connect failure.
        NetConstants.SESSION_ID = sessionId;
    }
    
    /**
	 * 设置接收器操作类
	 * 
	 * @param handle
	 *            回调事件类实例
	 */
    [BlackList]
    public void regReceptorHandle(IReceptorHandle handle)
    {
        _receptorHandle = handle;
    }



    /**
     * 启动为通讯做准备的所有工作包括
     * 初始化
     * 启动通讯服务
     * 发送心跳包
     */
    private void StartWorking()
    {
        sendProcess = new SendProcess();
        sendProcess.StartWorking();

        receiveProcess = new ReceiveProcess(this);
        receiveProcess.StartWorking();
        // NetSpeedCal.Stop clears its own singleton. A bridge rebuilt after Dispose therefore gets
        // a new NetSpeedCal with an unstarted thread to start here.
        NetSpeedCal.Instance.Start();
    }

    /**
     * 对外统一发送数据的结构的接口
     * @param data
     */
    [BlackList]
    public bool Send(InstructData instructData)
    {
        // The check is only that Connect has created a connection process, not that a connection
        // is up. After CancelConnect, Send returns false again and nothing is queued.
        if (_v.isNull(connectProcess))
        {
            _l.l("未初始化连接");
            return false;
        }

        sendProcess.send(instructData);
        return true;
    }


    /**
     * 接受服务器的数据
     * @param instructData
     */
    [BlackList]
    public void ReceiveData(InstructData instructData)
    {
        receiveProcess.ReceiveData(instructData);
    }


    [BlackList]
    public void NotifyHandle(InstructData instructData)
    {
        // Every special case requires MODULE_SYS; any other module goes straight to NotifyCenter.
        // ACTION_CONNECTED_IP falls into an empty branch, so it is consumed here and never
        // forwarded.
        if (instructData.model == NetConstants.MODULE_SYS && instructData.action == NetConstants.ACTION_HEART_CALLBACK)
        {
            heartProcess.HeartCallback();
        }
        else if (instructData.model == NetConstants.MODULE_SYS && instructData.action == NetConstants.ACTION_CONNECTED_IP)//通知连接地址
        {
        }
        else if (instructData.model == NetConstants.MODULE_SYS && instructData.action == NetConstants.ACTION_CONNECT_SUCCESS) //连接服务器成功
        {
            serverDisconnect = false;
            NetConstants.SESSION_ID = instructData.sessionid;
            _l.l("连接成功,id:{0}", NetConstants.SESSION_ID);
            // Read before ConnectSuccess, so it reflects whether an earlier connection had already
            // succeeded.
            bool repeat = connectProcess.isConnectedSuccess;

            connectProcess.ConnectSuccess(); 

            if (repeat)
            {
                // A second successful connect on the same connection process reaches Lua as
                // ACTION_RECONNECT_SUCCESS instead of ACTION_CONNECT_SUCCESS. The instruction
                // object is modified in place.
                instructData.action = NetConstants.ACTION_RECONNECT_SUCCESS;
            }

            NotifyCenter.Instance.Notify(instructData);
        }
        else if (instructData.model == NetConstants.MODULE_SYS && instructData.action == NetConstants.ACTION_HTTP_CONNECT_SUCCESS) // http消息的 连接服务器成功
        {   
            serverDisconnect = false;
            connectProcess.ConnectSuccess();
            NotifyCenter.Instance.Notify(instructData);
        }
        else if (instructData.model == NetConstants.MODULE_SYS && instructData.action == NetConstants.ACTION_CONNECT_FAIL)//连接服务器失败
        {
            // On failure the session id is emptied and the heartbeat is disposed before any retry
            // is considered.
            NetConstants.SESSION_ID = "";
            _l.l("心跳包停止发送,session重置为空");

            if(_v.isNotNull(heartProcess))
            {
                heartProcess.Dispose();
            }

            // After a server-initiated disconnect, ConnectFail is not called. NotifyCenter has
            // already been told about that disconnect by the ACTION_SERVER_NET_DISCONNECT branch.
            if (serverDisconnect)
            {
                _l.l("服务端主动断开连接，不再重连");
            }
            else
            {
                _l.l("网络连接断开");
                connectProcess.ConnectFail();
            }
        }
        else if (instructData.model == NetConstants.MODULE_SYS && instructData.action == NetConstants.ACTION_SERVER_NET_DISCONNECT) //远程服务器主动断开连接
        {
            serverDisconnect = true;
            NotifyCenter.Instance.Notify(instructData);
        }
        else
        {
            NotifyCenter.Instance.Notify(instructData);
        }
    }


    //心跳包触发,客户端到服务器端
    public void StartHeart(int invertTime = 5000, int timeout = 1000)
    {
        // At most one heartbeat runs: any earlier HeartProcess is disposed before its replacement
        // starts. With the defaults, 5000 is passed as invertTime and 1000 as timeout.
        if (_v.isNotNull(heartProcess))
        {
            heartProcess.Dispose();
        }

        heartProcess = new HeartProcess(this);
        heartProcess.StartHeart(invertTime, timeout);
    }

    public long GetHeartTime()
    {
        if (_v.isNull(heartProcess))
        {
            // Returns 0 when StartHeart has never been called.
            return 0;
        }

        return heartProcess.GetHeartTime();
    }

    public void SendHeart()
    {
        if (_v.isNotNull(heartProcess))
        {
            heartProcess.SetDiligentSend();
        }
    }

    public void Connect(int failRetryTime)
    {
        // The overloads fill in defaults: Connect(3) becomes Connect(3, 2000), which becomes
        // Connect(3, 0, 2000), meaning no disconnect-notify time and a 2000 connect timeout.
        this.Connect(failRetryTime, 2000);
    }
    
    public void Connect(int failRetryTime, int connectTimeout)
    {
        this.Connect(failRetryTime, 0, connectTimeout);
    }

    public void Connect(int failRetryTime, int disconnectNotifyTime, int connectTimeout)
    {
        // An existing ConnectProcess is reused. Only the first call, or the first call after
        // CancelConnect, creates a new one.
        if (_v.isNotNull(connectProcess))
        {
            connectProcess.Connect(failRetryTime, disconnectNotifyTime, connectTimeout);
            return;
        }

        connectProcess = new ConnectProcess(this);
        connectProcess.Connect(failRetryTime, disconnectNotifyTime, connectTimeout);
    }

    public void CancelConnect()
    {
        if (_v.isNull(connectProcess))
        {
            return;
        }

        connectProcess.CancelConnect();
        // Dropping the reference makes Send return false, isConnect return false, and ReConnect
        // and ChangedBackend do nothing until Connect is called again.
        connectProcess = null;
    }

    public void ReConnect()
    {
        if (_v.isNull(connectProcess))
        {
            return;
        }

        connectProcess.ReConnect();
    }

    public bool isConnect()
    {
        if (_v.isNull(connectProcess))
        {
            return false;
        }

        return connectProcess.Connected;
    }

    public void ChangedBackend(bool focus)
    {
        if (_v.isNull(connectProcess))
        {
            return;
        }
        
        // The flag is inverted: focus true means the process is not in the background.
        connectProcess.isInBackend = !focus;
    }
    

    public void Dispose()
    {
        _l.l("Dispose In InstructionBrideg.");

        sendProcess.Dispose();
        receiveProcess.Dispose();
        if(_v.isNotNull(heartProcess))
        {
            heartProcess.Dispose();
        }

        if(_v.isNotNull(connectProcess))
        {
            connectProcess.Dispose();
        }

        CommunicationFactory.Instance.Dispose();
        NetSpeedCal.Instance.Stop();

        // Cleared last, after every process and shared singleton has been disposed or stopped.
        s_instance = null;
    }
}
