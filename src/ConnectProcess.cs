/*
 * Manages connection attempts and a background retry loop that runs after a failure. Connect
 * creates the shared ConnectParamData once and afterwards only refreshes its timings. The
 * Connecting flag turns away overlapping calls until success, cancel or the end of the retry loop
 * clears it. ConnectFail records when the failure began, cancels the transport's attempt and,
 * outside the background state, starts a thread. That thread wakes every 400–600 ms, posts
 * disconnect notices through NotifyCenter, and issues one new connect for each failure callback
 * until the retry window runs out. Connect must run before ReConnect, ConnectSuccess or
 * ConnectFail, because those methods dereference mConnectParam.
 */
using System.Threading;
using System;

internal class ConnectProcess : IDisposable
{
    private bool mIsThreadRunning = false;
    private ConnectParamData mConnectParam;
    private Thread mConnectThread;

    public bool isConnectedSuccess { get; private set; }
    public bool Connected { get; set; }

    private bool Connecting { get; set; }

    public bool isInBackend { get; set; }

    private IReceptor receptor;

    public ConnectProcess(IReceptor receptor)
    {
        this.receptor = receptor;
        isConnectedSuccess = false;
        Connecting = false;
        isInBackend = false;
    }

    public void Connect(int failRetryTime, int disconnectNotifyTime, int connectTimeout)
    {
        // Timings are refreshed even when an attempt is in flight, so a running retry loop picks
        // up the new values on its next pass.
        if (_v.isNotNull(mConnectParam))
        {
            mConnectParam.DisconnectNotifyTime = disconnectNotifyTime;
            mConnectParam.ConnectFailRetryTime = failRetryTime;
            mConnectParam.ConnectTimeout = connectTimeout;
        }

        // A second Connect while one is pending only updates the timings and does not start
        // another attempt.
        if (Connecting)
        {
            return;
        }

        Connecting = true;
        if (_v.isNull(mConnectParam))
        {
            mConnectParam = new ConnectParamData();
            mConnectParam.IsFirstDisconnect = true;
            mConnectParam.DisconnectNotifyTime = disconnectNotifyTime;
            mConnectParam.ConnectFailRetryTime = failRetryTime;
            mConnectParam.ConnectTimeout = connectTimeout;
            // The retry window is measured from this timestamp, so the failure deadline counts
            // from the first request.
            mConnectParam.LastConnectTime = _c.GetCurrentTime();
        }

        ICommunication communication = CommunicationFactory.Instance.get();
        if (_v.isNotNull(communication))
        {
            // No result is returned here; Connecting stays true until ConnectSuccess,
            // CancelConnect, the background branch of ConnectFail or the end of the retry loop
            // clears it.
            communication.Connect(mConnectParam.ConnectTimeout);
        }
        else
        {
            // Without a transport nothing is pending, so the flag is released to let a later
            // Connect try again.
            Connecting = false;
        }
    }

    public void ReConnect()
    {
        if (Connecting)
        {
            return;
        }
        Connecting = true;
        // Resetting IsFirstDisconnect and LastConnectTime means a failure after this call starts a
        // fresh retry window from now.
        mConnectParam.IsConnectedServer = true;
        mConnectParam.IsFirstDisconnect = true;
        mConnectParam.LastConnectTime = _c.GetCurrentTime();
        // Any retry thread still running is stopped so it cannot issue its own connect alongside
        // this one. The flag is cleared first so the loop would also exit on its next check.
        if (_v.isNotNull(mConnectThread) && mConnectThread.IsAlive)
        {
            mIsThreadRunning = false;
            mConnectThread.Abort();
            mConnectThread = null;
        }
        // isConnectedSuccess is set before the outcome is known, while Connected stays false until
        // ConnectSuccess.
        isConnectedSuccess = true;
        Connected = false;
        ICommunication communication = CommunicationFactory.Instance.get();
        if (_v.isNotNull(communication))
        {
            communication.Connect(mConnectParam.ConnectTimeout);
        }
        else
        {
            _l.l("连接器未初始化");
            Connecting = false;
        }
    }

    public void ConnectSuccess()
    {
        mConnectParam.IsConnectedServer = true;
        mConnectParam.IsFirstDisconnect = true;
        // Clearing the flag first lets the retry loop leave on its own at its next check.
        mIsThreadRunning = false;

        try
        {
            // 650 ms is longer than the loop's longest sleep of 599 ms (400 + up to 199), so the
            // thread usually exits by itself before the Abort below is needed.
            Thread.Sleep(650);
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        if (_v.isNotNull(mConnectThread) && mConnectThread.IsAlive)
        {
            mConnectThread.Abort();
            mConnectThread = null;
        }
        isConnectedSuccess = true;
        Connected = true;
        Connecting = false;
    }

    public void ConnectFail()
    {
        // Only the first failure since a success or ReConnect stamps the time. Later failures
        // during retries keep it, so the window is not extended; with a 30000 window, each new
        // failure still counts from the first.
        if (mConnectParam.IsFirstDisconnect)
        {
            mConnectParam.LastConnectTime = _c.GetCurrentTime();
        }
        mConnectParam.IsFirstDisconnect = false;
        mConnectParam.IsConnectedServer = false;
        // This flag is what permits the retry loop to issue its next connect: one new attempt per
        // reported failure.
        mConnectParam.ConnectFialCallback = true;
        CommunicationFactory.Instance.CannelConnect();
        // When a retry thread is already running, a new failure only raises the flag above; the
        // running loop does the reconnecting.
        if (!mIsThreadRunning)
        {
            // In the background a failure starts no retry thread, so no reconnect happens until
            // something calls Connect or ReConnect; Connecting is cleared so those calls go ahead.
            if (isInBackend)
            {
                _l.e("游戏处理后台进程中，不再重新连接");
                Connecting = false;
            }
            else
            {
                StartConnectThread();
            }
        }
        Connected = false;
    }

    public void CancelConnect()
    {
        try
        {
            Connecting = false;
            if (_v.isNotNull(mConnectParam))
            {
                mConnectParam.IsConnectedServer = false;
                mIsThreadRunning = false;
                // Zeroing the retry time makes any later loop pass hit the give-up branch at once,
                // unless Connect sets the time again.
                mConnectParam.ConnectFailRetryTime = 0;
            }
            if(_v.isNotNull(CommunicationFactory.Instance))
            {
                CommunicationFactory.Instance.CannelConnect();
            }
            _l.l("取消网络重试连接");
        }
        catch (Exception e)
        {
            _l.e(e);
        }

    }

    private void StartConnectThread()
    {
        _l.w("启动连接网络线程");
        mIsThreadRunning = true;

        mConnectThread = new Thread(runConnectThread);
        mConnectThread.Start();
    }

    private void runConnectThread()
    {

        _l.l("ConnectProcess 线程启动");
        try
        {
            InstructData disconnect = null;
            // With a notify delay of 0 the notice goes out at once, showing the remaining time;
            // for example, retry time 30000 and 200 elapsed shows 29800.
            if (mConnectParam.DisconnectNotifyTime == 0)
            {
                disconnect = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_NET_DISCONNECT);
                disconnect.message = NoticeMssage.Make(3, string.Format("网络连接断开，重试连接中。|{0}", mConnectParam.ConnectFailRetryTime - (_c.GetCurrentTime() - mConnectParam.LastConnectTime)));
                Notify(disconnect);
            }

            System.Random ran = new System.Random();

            // The random first delay and the jitter on each pass spread the checks over time
            // instead of running them at a fixed rate.
            Thread.Sleep(ran.Next(500));
            while (mIsThreadRunning)
            {
                Thread.Sleep(400 + ran.Next(200));
                if (!mIsThreadRunning)
                {
                    break;
                }
                long diff = _c.GetCurrentTime() - mConnectParam.LastConnectTime;
                // When the window is used up, the loop cancels, posts the final failure notice,
                // releases Connecting and exits; the zeroed retry time keeps later passes failing
                // too.
                if (diff >= mConnectParam.ConnectFailRetryTime)
                {
                    mConnectParam.ConnectFailRetryTime = 0;
                    CommunicationFactory.Instance.CannelConnect();
                    string msg = string.Format("重新连接网络失败，请检测网络环境");
                    disconnect = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_NET_DISCONNECT);
                    disconnect.message = NoticeMssage.Make(6, msg);
                    Notify(disconnect);
                    Connecting = false;
                    _l.w("网络连接断开，重试连接失败");
                    break;
                }
                // Past the notify delay, every pass posts the remaining time; for example, notify
                // 5000, retry 30000 and diff 6000 shows 24000.
                if (diff > mConnectParam.DisconnectNotifyTime)
                {
                    string msg = string.Format("网络连接断开，重试连接中。|{0}", mConnectParam.ConnectFailRetryTime - diff);
                    disconnect = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_NET_DISCONNECT);
                    disconnect.message = NoticeMssage.Make(3, msg);
                    Notify(disconnect);
                    _l.w(msg);
                }
                // Near the end of the window no new attempts are made, but the loop keeps running
                // until the deadline above; with a limit of 3000 and a window of 30000, attempts
                // stop once diff reaches 27000.
                if (mConnectParam.ConnectFailRetryTime - diff <= mConnectParam.ConnectFailRetryLimitTime)
                {
                    _l.l("到达重试阀值，不再重试");
                    continue;
                }
                if (mConnectParam.ConnectFialCallback)
                {
                    // The flag is cleared before connecting, so a failure reported during this
                    // attempt raises it again for the next pass.
                    mConnectParam.ConnectFialCallback = false;
					ICommunication communication = CommunicationFactory.Instance.get();
					if(_v.isNotNull(communication))
					{
						communication.Connect(mConnectParam.ConnectTimeout);
					}
                }
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }

        // The flags are cleared however the loop ends, even by an exception, so Connect, ReConnect
        // and ConnectFail can start over.
        Connecting = false;
        mIsThreadRunning = false;
    }

    public void Notify(InstructData instructData)
    {
        NotifyCenter.Instance.Notify(instructData);
    }

    public void Dispose()
    {
        _l.l("ConnectProcess线程关闭");
        mIsThreadRunning = false;
        if (_v.isNotNull(mConnectThread) && mConnectThread.IsAlive)
        {
            mConnectThread.Abort();

        }
    }
}
