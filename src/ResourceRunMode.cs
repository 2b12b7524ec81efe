/**
 * 资源运行模式，顺序与 RunModeConst.ResourceRunModeStr 一致
 */
public enum ResourceRunMode
{
    None,
    // 打包模式-AssetsBundle
    VirtualSystem,
    // 调试模式-StreamingAssets
    StreamingAssetsSystem,
    // 开发模式-AssetDatabase
    FileSystem
}
