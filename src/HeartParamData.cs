using UnityEngine;

/// <summary>
/// Heartbeat timing and reply state.
/// </summary>
class HeartParamData
{
    /// <summary>
    /// 发送心跳的间隔
    /// </summary>
    public int HeartInvertTime { get; set; }

    /// <summary>
    /// 正在发送的心跳的时间
    /// </summary>
    public long CurrentSendInvite { get; set; }

    /// <summary>
    /// 最近一次发送心跳的时间
    /// </summary>
    public long LastHeardSendTime { get; set; }

    /// <summary>
    /// 最近一次发送心跳是否返回
    /// </summary>
    public bool HeartCallback { get; set; }

    /// <summary>
    /// 心跳超时时间
    /// </summary>
    public int HeartTimeout { get; set; }

    /// <summary>
    /// 最近一次心跳返回时间间隔
    /// </summary>
    public long HeartTime { get; set; }

    /// <summary>
    /// 勤奋发送
    /// </summary>
    public bool DiligentSend { get; set; }

    public HeartParamData()
    {
        // Defaults: heartbeat interval 5000 with timeout 1000. HeartCallback starts true, so no
        // heartbeat is waiting for a reply.
        HeartInvertTime   = 5000;
        CurrentSendInvite = 0;
        LastHeardSendTime = 0;
        HeartCallback     = true;
        HeartTimeout      = 1000;
        HeartTime         = 0;
        DiligentSend      = false;
    }
} 
