/**
 * 发送方式：立即发送，或合并后发送
 */
public enum SendAdapteType
{
    /// <summary>
    /// XLua registers this enum, so Lua code can read and pass these values.
    /// </summary>
    DILIGENT,
    LAZY
}
