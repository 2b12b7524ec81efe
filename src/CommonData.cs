/**
 * 公共常量
 */
public class CommonData
{
    // Lua 脚本所在的目录
    public const string AB_MODULAR = "Modular/";
}
