/**
 * 各平台（Android、iOS、Windows）的原生接口
 */
public interface IPlatform
{
    void setDefaultCallUnityObjectName(string value);
    void copy2Clipboard(string value);
    string pasteByClipboard();
    void vibrate(int time);
    string getDeviceId();
    string getImei();
    string getLocalMac();
    string getAndroidId();
    string getGameTag();
    string getChannel();
    bool isAvilible(string packageName);
    void jumpApp(string uri);
    int getVersionCode();
    string getVersionName();
    /// <summary>
    /// wechatLogin takes an app id and a universal link, while wxLogin takes no arguments.
    /// </summary>
    void wechatLogin(string appid, string universalLink);
    /// <summary>
    /// wechatPay takes a code and an amount as text, while wxAppPay and aliAppPay each take a
    /// single payConfig string.
    /// </summary>
    void wechatPay(string code, string payMoney);
    void wechatShare(string picturePath, int shareType);
    void wxLogin();
    void toast(string msg);
    string getEntrance();
    void wxAppPay(string payConfig);
    void jumpWeChatMiniProgram(string miniAppId, string path);
    void aliAppPay(string payConfig);
    void rewardVideoPlay(string tag, string userId);
    void installPackage(string path);
    string getPackageSha1();
    /// <summary>
    /// rewardVideoPlayV2 adds an SDK name and a position id to the tag and userId arguments of
    /// rewardVideoPlay.
    /// </summary>
    void rewardVideoPlayV2(string sdkName,string posId,string tag, string userId);
    int getBattery();
    int getBatteryCharge();
    /// <summary>
    /// Returns an int rather than a bool, so callers compare it with a number.
    /// </summary>
    int checkIsRunningInEmulator();
    string getSimInfo();
    string getPhoneModel();
    string getRatio();
}
