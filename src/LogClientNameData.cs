using System;

/// <summary>
/// 日志服务名
/// </summary>
public class LogClientNameData
{
    /// <summary>
    /// 日志服务名字
    /// </summary>
    public String name { get; set; }
}
