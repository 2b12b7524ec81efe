/**
 * 通讯方式
 */
public enum CommunicationType
{
    /// <summary>
    /// XLua registers this enum, so Lua code can read and pass these values.
    /// </summary>
    HTTP,
    HTTPS,
    SOCKET,
    GWHTTP
}
