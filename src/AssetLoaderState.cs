/**
 * 资源加载器的状态
 */
public enum AssetLoaderState
{
    /// <summary>
    /// Ready is 0, so an unset field of this type reads as Ready.
    /// </summary>
    Ready,
    Loading,
    Complete,
    Fail
}
