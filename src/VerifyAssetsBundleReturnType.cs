/**
 * 校验资源包的结果
 */
public enum VerifyAssetsBundleReturnType
{
    /// <summary>
    /// NONE is 0, the value a fresh field of this type holds.
    /// </summary>
    NONE,
    FINISH,
    DOWNLOAD
}
