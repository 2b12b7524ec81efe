/// <summary>
/// Holds one private static script path string that no member reads.
/// </summary>
public class LuaFilePackageUtils
{
    private static string SCRIPT_PATH = "Assets/Modular/Script/";
}
