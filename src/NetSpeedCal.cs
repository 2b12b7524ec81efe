/*
 * A singleton whose background thread, once a second, reads and zeroes the upstream and downstream
 * byte counters and reports the pair to LogSender.flow. Other code adds to these public counter
 * properties. Start launches the thread, and Stop aborts it and clears the singleton so the next
 * Instance owns a fresh thread.
 */
using System;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

public class NetSpeedCal
{
    /**
     * 总的发送的字节长度
     */
    public int UpstreamFlow { get; set; }

    /**
     * 接受的总字节长度
     */
    public int DownstreamFlow { get; set; }
    
    /**
     * 发送的协议数量
     */
    public int SendProtocolCount { get; set; }

    /**
     * 发送执行协议数量
     */
    public int SendInstructCount { get; set; }

    private Thread clientThread;
    
    #region NetSpeedCal单例构造

    private static NetSpeedCal s_instance;

    // 私有构造方法，防止外部构造
    private NetSpeedCal()
    {
        // The thread is created once per instance, and a Thread can only be started once, so Start
        // is meant to be called once per instance.
        clientThread = new Thread(syncStart);
    }

    public static NetSpeedCal Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new NetSpeedCal();
            }

            return s_instance;
        }
    }
    
    #endregion

    public void Start()
    {
        this.clientThread.Start();
    }

    public void Stop()
    {
        try
        {
            if (this.clientThread.IsAlive)
            {
                this.clientThread.Abort();
            }

            // Clearing the singleton means the next Instance read builds a new object with a new,
            // unstarted thread.
            s_instance = null;
        }
        catch (Exception e)
        {
            
        }
    }

    private void syncStart()
    {
        try
        {
            while (true)
            {
                Thread.Sleep(1000);
                // Each counter is read and then reset, so each report covers roughly one second.
                // For example, 3000 bytes added during a window produce flow(3000, …) and the next
                // window starts from 0.
                var upFlow = UpstreamFlow;
                UpstreamFlow = 0;
                var downFlow = DownstreamFlow;
                DownstreamFlow = 0;
                
                LogSender.Instance.flow(upFlow, downFlow);
                // The protocol and instruct counters are reset together, and only when at least
                // one protocol was counted.
                if (SendProtocolCount > 0)
                {
                    SendProtocolCount = 0;
                    SendInstructCount = 0;
                }
            }
        }
        catch (Exception e)
        {
        }
    }
}
