/*
 * Streams log lines, traffic counters and the client name to a remote log monitor, and applies the
 * commands it sends back. Init reads the monitor's ip and port from PlayerPrefs, starts the send
 * thread and connects a LogClient. Msg only queues entries; the send thread drains the whole queue
 * every 5 ms into one "Log" packet. flow and logClientName, by contrast, send directly on the
 * caller's thread. Receive runs on the client's receive thread and updates the prefix filter that
 * Msg consults, which is why both sides lock it.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using XLua;

/// <summary>
/// Log实时监控功能
/// </summary>
public class LogSender
{
    private bool mIsThreadRunning = false;
    private Thread mSendThread = null;
    private LogClient logClient;
    /// <summary>
    /// Queue shared by callers of Msg and the send thread; every access goes through its own lock.
    /// </summary>
    private List<LogData> mSendData = new List<LogData>();
    /// <summary>
    /// Message prefixes to drop, replaced as a whole by each "Filter" command.
    /// </summary>
    private List<String> filterMsgs = new List<String>();
    static LogSender s_instance;

    /// <summary>
    /// Next id stamped on a queued entry, starting at 1.
    /// </summary>
    private int index = 1;
    LogSender()
    {

    }

    public static LogSender Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new LogSender();
            }
            return s_instance;
        }
    }

    public void Init()
    {
        if (_v.isNotEmpty(logClient))
        {
            // A live connection is kept; otherwise the old send thread and client are torn down
            // before new ones are built.
            if (logClient.Connected){
                return;
            }
            mIsThreadRunning = false;
            // Gives the send loop, which sleeps 5 ms per pass, time to see the cleared flag and
            // exit before Abort is used.
            Thread.Sleep(20);
            logClient.Dispose();
            if (mSendThread != null && mSendThread.IsAlive)
            {
                mSendThread.Abort();
            }
        }
        String monitor = PlayerPrefs.GetString("monitor");
        // Only the Windows editor gets a default local monitor, which is saved so later runs reuse
        // it; elsewhere an unset key disables monitoring.
        if (_v.isEmpty(monitor)&& Application.platform == RuntimePlatform.WindowsEditor)
        {
            monitor= "{\"ip\":\"127.0.0.1\",\"port\":7001}";
            PlayerPrefs.SetString("monitor", monitor);
        }
        if (_v.isEmpty(monitor))
        {
            return;
        }
        JsonData monitorObj = JsonMapper.ToObject(monitor);
        if (!monitorObj.ContainsKey("ip"))
        {
            return;
        }
        if (!monitorObj.ContainsKey("port"))
        {
            return;
        }
        String ip = (String)monitorObj["ip"];
        if (_v.isEmpty(ip))
        {
            return;
        }
        int port = (int)monitorObj["port"];
        if (port <= 0)
        {
            return;
        }
        // The send thread starts before the connection exists; it sends only once something is
        // queued, and Msg queues nothing until Connected is true.
        StartWorking();
        logClient = new LogClient();
        logClient.Init(ip, port);
        logClient.Connect();
    }

    public void Reconnect()
    {
        if(logClient == null)
        {
            Init();
            return;
        }
        logClient.Connect();
    }
    /// <summary>
    /// 信息发送
    /// </summary>
    /// <param name="level"></param>
    /// <param name="tag"></param>
    /// <param name="msg"></param>
    /// <returns></returns>
    public bool Msg(String level,String tag,String msg)
    {
        if (_v.isNull(logClient))
        {
            return false;
        }
        if (!logClient.Connected)
        {
            return false;
        }
        lock (filterMsgs)
        {
            foreach(String filterMsg in filterMsgs)
            {
                // A message starting with any filter prefix is dropped but still reported as
                // handled, e.g. prefix "net" drops "net timeout".
                if (msg.StartsWith(filterMsg))
                {
                    return true;
                }
            }
        }

        LogData logData = new LogData();
        logData.level = level;
        logData.tag = tag;
        logData.msg = msg;
        // Timestamp in hours, minutes, seconds and milliseconds, e.g. 14:03:07.125.
        logData.time = System.DateTime.Now.ToString("HH:mm:ss.fff");
        send(logData);
        return true;
    }

    /// <summary>
    /// 发送流量数据
    /// </summary>
    /// <param name="up"></param>
    /// <param name="down"></param>
    public void flow(int up, int down)
    {
        if (_v.isNull(logClient))
        {
            return;
        }
        if (!logClient.Connected)
        {
            return;
        }

        LogProtocalData dataObj = new LogProtocalData();
        dataObj.Action = "Flow";
        FlowData data = new FlowData();
        data.up = up;
        data.down = down;
        dataObj.Data = data;

        SendDataTransit(dataObj);
    }
    /// <summary>
    /// 设置日志服务名
    /// </summary>
    /// <param name="name"></param>
    public void logClientName(String name)
    {
        if (_v.isNull(logClient))
        {
            return;
        }
        if (!logClient.Connected)
        {
            return;
        }

        LogProtocalData dataObj = new LogProtocalData();
        dataObj.Action = "LogClientName";
        LogClientNameData data = new LogClientNameData();
        data.name = name;
        dataObj.Data = data;

        SendDataTransit(dataObj);
    }

    private void send(LogData data)
    {
        data.id = index++;
        lock (mSendData)
        {
            mSendData.Add(data);
        }
    }

    private void StartWorking()
    {
        mIsThreadRunning = true;
        mSendThread = new Thread(new ThreadStart(RunSendThread));
        mSendThread.Start();
    }

    private void RunSendThread()
    {
        while (true)
        {
            Thread.Sleep(5);
            if (!mIsThreadRunning)
            {
                _l.w("停止发送日志");
                break;
            }
            try
            {
                LogProtocalData sendData = null;
                // Copies and clears the queue under the lock, so the socket write happens outside
                // it and does not block Msg.
                lock (mSendData)
                {
                    if (mSendData.Count > 0)
                    {
                        sendData = new LogProtocalData();
                        sendData.Action = "Log";
                        List<LogData> tempData=new List<LogData>();
                        tempData.AddRange(mSendData);
                        sendData.Data = tempData;
                        mSendData.Clear();
                    }
                }
                if (_v.isNotNull(sendData))
                {
                    SendDataTransit(sendData);
                }
            }
            catch (Exception ex)
            {
                _l.e(ex);
            }
        }
    }
    /// <summary>
    /// 发送数据
    /// </summary>
    /// <param name="instructData"></param>
    private void SendDataTransit(LogProtocalData instructData)
    {
        if (_v.isNotNull(logClient))
        {
            string jsonStr = JsonMapper.ToJson(instructData);
            // "0000" reserves the four bytes that LogClient.Send overwrites with the frame length.
            byte[] datas = Encoding.UTF8.GetBytes("0000" + jsonStr);
            logClient.Send(datas);
        }
    }

    /// <summary>
    /// 接受指令并处理相应数据
    /// </summary>
    /// <param name="instructData"></param>
    public void Receive(LogProtocalData instructData)
    {
        _l.ltag("logmonitor", "Receive Action：{0}", instructData.Action);
        if ("Filter".Equals(instructData.Action))
        {
            KeyFilter keyFilter = JsonMapper.ToObject<KeyFilter>(instructData.Data.ToString());
            if (_v.isNotNull(keyFilter))
            {
                String keys = keyFilter.keys;
                // An empty or missing keys string leaves the current filter unchanged.
                if (_v.isNotEmpty(keys))
                {
                    _l.ltag("logmonitor", "Filter keys:\n{0}",keys);
                    lock (filterMsgs)
                    {
                        filterMsgs.Clear();
                        // Keys arrive one per line; each is trimmed and blank lines are skipped,
                        // e.g. "a\n b \n\n" yields a and b.
                        foreach(String key in keys.Split('\n'))
                        {
                            if (_v.isNotEmpty(key.Trim()))
                            {
                                filterMsgs.Add(key.Trim());
                            }
                        }
                    }
                }
            }
        }
        else if ("DebugPath".Equals(instructData.Action))
        {
            DebugPathData debugPathData = JsonMapper.ToObject<DebugPathData>(instructData.Data.ToString());
            if (_v.isNotNull(debugPathData))
            {
                _l.ltag("logmonitor", "DebugPath:{0}", debugPathData.debugPath);
                if (_v.isNotEmpty(debugPathData.debugPath))
                {
                    // A non-empty path is inserted into GameMgr's search paths and the resource
                    // mode is set to FileSystem; an empty path changes nothing.
                    GameMgr.Instance.InsertSearchPath(debugPathData.debugPath);
                    GameMgr.RunModeData.ResourceMode = ResourceRunMode.FileSystem.ToString();
                }
            }
        }
    }

    public void Dispose()
    {
        // Stops the send loop first and waits briefly so it can exit on its own; the singleton is
        // cleared so the next Instance builds a fresh sender.
        mIsThreadRunning = false;
        Thread.Sleep(20);
        if (_v.isNotNull(logClient))
        {
            logClient.Dispose();
        }
        if (mSendThread != null && mSendThread.IsAlive)
        {
            mSendThread.Abort();
        }
        s_instance = null;
    }
}
