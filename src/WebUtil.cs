using UnityEngine;

/// <summary>
/// Opens a page in the device's browser.
/// </summary>
public static class WebUtil
{
    public static void OpenBrowserUrl(string url)
    {
        _l.l("open url:" + url);
        Application.OpenURL(url);
    }
}
