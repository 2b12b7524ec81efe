/**
 * 下载过程中的事件
 */
public enum DownloadEventType
{
    /// <summary>
    /// These values are passed as the type argument of both DelegateDownload and
    /// DelegateInstallerDownload, each time alongside a float progress.
    /// </summary>
    DOWNLOAD,
    DOWNLOAD_FINISHED,
    DOWNLOAD_ERROR,
    VERIFY_CRC,
    CRC_ERROR,
    UNZIP,
    UNZIP_ERROR,
    SINGLE_HANDLED,
    FINISHED
}

/// <summary>资源下载进度回调</summary>
public delegate void DelegateDownload(ResCfgData cfgData, int index, DownloadEventType type, float progress);

/// <summary>安装包下载进度回调</summary>
public delegate void DelegateInstallerDownload(ResCfgData cfgData, DownloadEventType type, float progress, long downloadBytes);
