using UnityEngine;

/// <summary>
/// Connection and retry settings shared by the reconnect logic.
/// </summary>
class ConnectParamData
{
    /// <summary>
    /// 最近一次的连接时间
    /// </summary>
    public long LastConnectTime { get; set; }

    /// <summary>
    /// 连接的超时时间
    /// </summary>
    public int ConnectTimeout { get; set; }

    /// <summary>
    /// 连接失败重试间隔时间
    /// </summary>
    public long ConnectFailRetryTime { get; set; }

    /// <summary>
    /// 掉线提示时间
    /// </summary>
    public int DisconnectNotifyTime { get; set; }

    /// <summary>
    /// 连接失败重试时间上限
    /// </summary>
    public long ConnectFailRetryLimitTime { get; set; }

    /// <summary>
    /// 已成功连接服务器过
    /// </summary>
    public bool IsConnectedServer { get; set; }

    /// <summary>
    /// 是否第一次断线
    /// </summary>
    public bool IsFirstDisconnect { get; set; }

    /// <summary>
    /// 连接失败重试时已经回调，通知过重试,但是没有还成功
    /// </summary>
    public bool ConnectFialCallback { get; set; }

    public ConnectParamData()
    {
        // Defaults: retry interval 15000, connect timeout 5000 (same as the socket's send and
        // receive timeout), retry limit 2000, and no connection or disconnect seen yet.
        ConnectFailRetryTime  = 15000;
        DisconnectNotifyTime  = 0;
        ConnectTimeout        = 5000;
        LastConnectTime       = 0;
        IsConnectedServer     = false;
        IsFirstDisconnect     = true;
        ConnectFialCallback   = false;
        ConnectFailRetryLimitTime = 2000;
    }
}
