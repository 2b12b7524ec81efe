/*
 * Desktop and editor implementation of IPlatform. The clipboard goes through Unity's
 * GUIUtility.systemCopyBuffer, and GameMgr.RunModeData can override the device id and game tag.
 * Every mobile-only feature is an empty method or returns a fixed value.
 */
using UnityEngine;

public class WinPlatform : IPlatform
{
    /** 取消震动 */
    public void cancelVibrate() { }

    public void setDefaultCallUnityObjectName(string value)
    {
    }

    public void copy2Clipboard(string value) {
        GUIUtility.systemCopyBuffer = value;
    }

    public string pasteByClipboard() {
        return GUIUtility.systemCopyBuffer;
    }

    public void vibrate(int time) { }

    public string getDeviceId()
    {
        // Uses RunModeData's DeviceId only when RunModeData exists and _v.isNotEmpty accepts the
        // value; otherwise it falls back to Unity's SystemInfo.deviceUniqueIdentifier.
        if (GameMgr.RunModeData != null && _v.isNotEmpty(GameMgr.RunModeData.DeviceId)) {
            return GameMgr.RunModeData.DeviceId;
        }

        return SystemInfo.deviceUniqueIdentifier;
    }

    public string getImei()
    {
        return "";
    }
    public string getLocalMac()
    {
        return "";
    }
    public string getAndroidId()
    {
        return "";
    }

    public string getGameTag() {
        // Same override rule as getDeviceId, falling back to a fixed tag.
        if(GameMgr.RunModeData != null && _v.isNotEmpty(GameMgr.RunModeData.GameTag)) {
            return GameMgr.RunModeData.GameTag;
        }
        return "TreasureCity";
    }
    public string getChannel()
    {
        return "guanfang";
    }

    public bool isAvilible(string packageName)
    {
        return false;
    }

    public void jumpApp(string uri)
    {
    }

    public int getVersionCode()
    {
        // int.MaxValue is greater than or equal to any other int, so any check against a minimum
        // version code passes on this platform.
        return int.MaxValue;
    }

    public string getVersionName()
    {
        return "1.0.0";
    }

    public void wechatLogin(string appid, string universalLink)
    {
    }

    public void wechatPay(string code, string payMoney)
    {
    }

    public void jumpWeChatMiniProgram(string miniAppId, string path)
    {
	}
    public void wechatShare(string picturePath, int shareType)
    {
    }

    public void wxLogin()
    {
    }

    public void toast(string msg)
    {
    }

    public string getEntrance()
    {
        return "";
    }

    public void wxAppPay(string payConfig)
    {
    }

	public void aliAppPay(string payConfig)
	{
	}

    public void rewardVideoPlay(string tag, string userId) { }
    public void rewardVideoPlayV2(string sdkName,string posId,string tag, string userId) {}
    public void installPackage(string path) {}
    public string getPackageSha1() => "";


    public int getBattery()
    {
        return 0;
    }

    public int getBatteryCharge()
    {
        return 0;
    }

    public int checkIsRunningInEmulator()
    {
        return 0;
    }


    /// <summary>
    /// The SIM, model and ratio queries all return "pc"; PlatformUtil computes its own ratio
    /// instead of calling getRatio.
    /// </summary>
    public string getSimInfo()
    {
        return "pc";
    }

    public string getPhoneModel()
    {
        return "pc";
    }
    public string getRatio()
    {
        return "pc";
    }
}
