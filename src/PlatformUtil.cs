/*
 * Single access point for platform services, exposed to Lua through XLua's LuaCallCSharp
 * attribute. A lazily created singleton wraps an IPlatform and forwards each call to it unchanged.
 * getRatio is the exception: it is computed here. The wrapped implementation is chosen once, in
 * the private constructor, and this code always picks AndroidPlatform.
 */
using UnityEngine;
using XLua;

[LuaCallCSharp(GenFlag.No)]
public class PlatformUtil : IPlatform
{
    /// <summary>
    /// Target of every forwarding method; it is set only in the constructor and never replaced.
    /// </summary>
    private IPlatform platform;
    /// <summary>
    /// Created on the first read of Instance; later reads return the same object, so the Java class
    /// is bound only once.
    /// </summary>
    private static PlatformUtil s_instance;
    /// <summary>
    /// Private, so Instance is the only way to obtain the object.
    /// </summary>
    private PlatformUtil()
    {
        _l.l("Platform:Android");
        platform = new AndroidPlatform();
    }
    public static PlatformUtil Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new PlatformUtil();
            }

            return s_instance;
        }
    }

    public void setDefaultCallUnityObjectName(string value) {
        platform.setDefaultCallUnityObjectName(value);
    }
    public void copy2Clipboard(string value) {
        platform.copy2Clipboard(value);
    }
    public string pasteByClipboard() {
        return platform.pasteByClipboard();
    }

    public void vibrate(int time) {
        platform.vibrate(time);
    }

    public string getDeviceId() {
        return platform.getDeviceId();
    }
    public string getImei() {
        return platform.getImei();
    }
    public string getLocalMac() {
        return platform.getLocalMac();
    }
    public string getAndroidId() {
        return platform.getAndroidId();
    }
    public string getGameTag() {
        return platform.getGameTag();
    }
    public string getChannel() {
        return platform.getChannel();
    }
    




    /// <summary>
    /// The argument passes straight through; AndroidPlatform treats it as a package name, while
    /// IosPlatform treats the same argument as a URL scheme.
    /// </summary>
    public bool isAvilible(string packageName) {
        return platform.isAvilible(packageName);
    }
    public void jumpApp(string uri) {
        platform.jumpApp(uri);
    }

    public int getVersionCode() {
        return platform.getVersionCode();
    }

    public string getVersionName() {
        return platform.getVersionName();
    }

    public void wechatLogin(string appid, string universalLink) {
        platform.wechatLogin(appid, universalLink);
    }
    public void wechatPay(string code, string payMoney) {
        platform.wechatPay(code, payMoney);
    }
    public void wechatShare(string picturePath, int shareType) {
        platform.wechatShare(picturePath, shareType);
    }

    public void wxLogin() {
        platform.wxLogin();
    }
    public void toast(string msg) {
        platform.toast(msg);
    }


    public string getEntrance() {
        return platform.getEntrance();
    }

    public void wxAppPay(string payConfig) {
        platform.wxAppPay(payConfig);
    }

    public void jumpWeChatMiniProgram(string miniAppId, string path) {
        platform.jumpWeChatMiniProgram( miniAppId,  path);
    }

	public void aliAppPay(string payConfig) {
        platform.aliAppPay(payConfig);
    }

    public void rewardVideoPlay(string tag, string userId) {
        platform.rewardVideoPlay(tag, userId);
    }
    public void installPackage(string path) {
        platform.installPackage(path);
    }
    public string getPackageSha1()
    {
        return platform.getPackageSha1();
    }


    public void rewardVideoPlayV2(string sdkName,string posId,string tag, string userId) {
        platform.rewardVideoPlayV2(sdkName, posId, tag, userId);
    }



    public int getBattery()
    {
        return platform.getBattery();
    }

    public int getBatteryCharge()
    {
        return platform.getBatteryCharge();
    }

    public int checkIsRunningInEmulator()
    {
        return platform.checkIsRunningInEmulator();
    }

    public string getSimInfo()
    {
        return platform.getSimInfo();
    }

    public string getPhoneModel()
    {
        return platform.getPhoneModel();
    }
    /// <summary>
    /// Does not delegate: joins the current Screen width and height in pixels, so 1080 and 1920
    /// give "1080*1920" at the moment of the call.
    /// </summary>
    public string getRatio()
    {
        return Screen.width+"*"+ Screen.height;
    }
}
