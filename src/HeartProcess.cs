/*
 * Keeps a heartbeat with the server. StartHeart sets the interval and timeout, replaces any
 * running heartbeat thread and sends the first heartbeat immediately. The thread polls every 100
 * ms. While the last heartbeat is unanswered it only watches the timeout; on expiry it stops and
 * hands an ACTION_CONNECT_FAIL instruction to the receptor. After HeartCallback marks an answer,
 * the thread sends the next heartbeat once the interval passes, or at once after SetDiligentSend.
 * GetHeartTime reports the measured round trip.
 */
using System.Threading;
using System;

internal class HeartProcess : IDisposable
{
    private bool mIsThreadRunning = false;
    private HeartParamData mHeartParam;
    private Thread mHeartThread;

    private ISendWrapper sendWrapper;

    private IReceptor receptor;

    public HeartProcess(IReceptor receptor)
    {
        this.receptor = receptor;
    }

    public void StartHeart(int invertTime = 5 * 1000, int timeout = 1000)
    {
        sendWrapper = new DiligentSendWrapper();
        // A fresh parameter object per start discards flags and times from any previous run.
        mHeartParam = new HeartParamData();
        mHeartParam.HeartInvertTime = invertTime;
        mHeartParam.HeartTimeout = timeout;
        if (mHeartThread != null && mHeartThread.IsAlive)
        {
            _l.l("停止当前心跳包！");
            mHeartThread.Abort();
        }
        mIsThreadRunning = true;
        mHeartThread = new Thread(runSendHeartThread);
        mHeartThread.Start();

        SendHeart();
    }

    public void HeartCallback()
    {
        if (_v.isNotNull(mHeartParam))
        {
            mHeartParam.HeartCallback = true;
            // The round trip is measured from the last recorded send time; for example, sent at
            // 1000 and answered at 1080 gives 80.
            mHeartParam.HeartTime = _c.GetCurrentTime() - mHeartParam.LastHeardSendTime;
        }
    }

    public void SetDiligentSend()
    {
        // Requires StartHeart to have run. The flag skips the interval wait once, and the thread
        // clears it after sending.
        mHeartParam.DiligentSend = true;
    }

    private void SendHeart()
    {
        InstructData message = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_HEART);
        message.sessionid = NetConstants.SESSION_ID;
        HeartRequest heart = new HeartRequest();
        heart.uiTag = NetConstants.CURRENT_UI_TAG;
        message.message = heart;

        // The send time moves only if the previous heartbeat was answered, so an unanswered one
        // keeps its timeout counting from the earlier send. Both are set before sending, so a
        // quick reply is not overwritten.
        if (mHeartParam.HeartCallback)
        {
            mHeartParam.LastHeardSendTime = _c.GetCurrentTime();
        }
        mHeartParam.HeartCallback = false;
        sendWrapper.Send(message);
    }

    private void runSendHeartThread()
    {
        _l.l("HeartProcess线程启动");
        // The interval is counted from the first thread start and is moved on each send.
        if (mHeartParam.CurrentSendInvite == 0)
        {
            mHeartParam.CurrentSendInvite = _c.GetCurrentTime();
        }
        while (true)
        {
            Thread.Sleep(100);
            if (!mIsThreadRunning)
            {
                break;
            }
            long currentTime = _c.GetCurrentTime();

            // While unanswered, the thread only checks the timeout. For example, with timeout 1000
            // and a send at t, the thread stops at t+1000 and reports once, because it clears the
            // running flag before reporting.
            if (!mHeartParam.HeartCallback)
            {
                if (currentTime - mHeartParam.LastHeardSendTime >= mHeartParam.HeartTimeout)
                {
                    mIsThreadRunning = false;
                    HeartTimeout(currentTime - mHeartParam.LastHeardSendTime);
                }
                continue;
            }
            if (!mHeartParam.DiligentSend)
            {
                // Without a diligent request, sends are spaced by HeartInvertTime, 5000 by
                // default, measured from the previous send.
                if (currentTime - mHeartParam.CurrentSendInvite < mHeartParam.HeartInvertTime)
                {
                    continue;
                }
            }
            if (mHeartParam.DiligentSend)
            {
                mHeartParam.DiligentSend = false;
            }
            mHeartParam.CurrentSendInvite = currentTime;
            SendHeart();
        }
    }

    private void HeartTimeout(long time)
    {
        InstructData message = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
        receptor.ReceiveData(message);
    }

    /// <summary>
    /// When a reply is pending, the value is the time waited so far, but never less than the last
    /// measured round trip. For example, if the last round trip was 80 and the wait so far is 30,
    /// it returns 80; a wait of 200 returns 200. Before StartHeart it returns 0.
    /// </summary>
    public long GetHeartTime()
    {
        if (_v.isNull(mHeartParam))
        {
            return 0;
        }
        if (mHeartParam.HeartCallback)
        {
            return mHeartParam.HeartTime;
        }
        long ret = _c.GetCurrentTime() - mHeartParam.LastHeardSendTime;
        if (ret < mHeartParam.HeartTime)
        {
            return mHeartParam.HeartTime;
        }
        return ret;
    }

    public void Dispose()
    {
        _l.l("HeartProcess线程关闭");
        mIsThreadRunning = false;
        if (mHeartThread != null && mHeartThread.IsAlive)
        {
            mHeartThread.Abort();

        }
    }
}
