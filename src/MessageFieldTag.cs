/**
 * Lua 定义消息时字段的类型，与 WireFormat 的值一致
 */
public enum MessageFieldTag
{
    STRING_ARRAY = 0,
    INT = 1,
    STRING = 2,
    SYNT = 3,
    OBJECT = 4,
    LIST = 5,
    LONG = 6,
    INT_ARRAY = 7
}
