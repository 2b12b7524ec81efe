/*
 * Implements IPlatform on Android by forwarding nearly every call to static methods of one Java
 * class through Unity's JNI bridge. The constructor binds that class once, and each method invokes
 * a Java static by name with its arguments. The typed CallStatic<T> calls convert the Java return
 * value to string, int or bool. getGameTag and getRatio answer with fixed strings and make no Java
 * call.
 */
using UnityEngine;


public class AndroidPlatform : IPlatform
{
    /// <summary>
    /// Every bridge call goes through this handle, and the constructor creates it before any method
    /// can run.
    /// </summary>
    private AndroidJavaClass jc;
    public AndroidPlatform()
    {
        jc = new AndroidJavaClass("com.welvizo.base.PlatformUtil");
    }

    public void setDefaultCallUnityObjectName(string value)
    {
        // Java methods are looked up by these name strings when the call is made, not at build
        // time, so each string must match the Java side exactly.
        jc.CallStatic("setDefaultCallUnityObjectName", value);
    }
    public void copy2Clipboard(string value)
    {
        jc.CallStatic("copy2Clipboard", value);
    }
    public string pasteByClipboard()
    {
        return jc.CallStatic<string>("pasteByClipboard");
    }

    public void vibrate(int time)
    {
        jc.CallStatic("vibrate", time);
    }

    public string getDeviceId()
    {
        return jc.CallStatic<string>("getDeviceId");
    }
    public string getImei()
    {
        return jc.CallStatic<string>("getImei");
    }
    public string getLocalMac()
    {
        return jc.CallStatic<string>("getLocalMac");
    }
    public string getAndroidId()
    {
        return jc.CallStatic<string>("getAndroidId");
    }
    public string getGameTag() {
        return "Jump";
    }
    public string getChannel() {
        return jc.CallStatic<string>("getChannel");
    }
    

    public bool isAvilible(string packageName) {
        // The Java method is looked up under this exact spelling, so changing the string alone
        // breaks the call.
        return jc.CallStatic<bool>("isAvilible", packageName);
    }
    public void jumpApp(string uri) {
        jc.CallStatic("jumpApp", uri);
    }
    public int getVersionCode() {
        return jc.CallStatic<int>("getVersionCode");
    }

    public string getVersionName()
    {
        return jc.CallStatic<string>("getVersionName");
    }

    public void wechatLogin(string appid, string universalLink) {
        // Uses the same Java name as wxLogin below but with two arguments, so the Java side needs
        // a static method for each argument list.
        jc.CallStatic("wxLogin", appid, universalLink);
    }
    public void wechatPay(string code, string payMoney) {
        jc.CallStatic("wechatPay", code, payMoney);
    }
    public void wechatShare(string picturePath, int shareType)
    {
        jc.CallStatic("wechatShare", picturePath, shareType);
    }
    public void wxLogin() {
        jc.CallStatic("wxLogin");
    }
    public void toast(string msg) {
        jc.CallStatic("toast", msg);
    }
    public string getEntrance() {
        return jc.CallStatic<string>("getEntrance");
    }
    public void wxAppPay(string payConfig) {
        jc.CallStatic("wxAppPay", payConfig);
    }

    public void jumpWeChatMiniProgram(string miniAppId, string path)
	{
        // Passes both arguments to _l.l before calling into Java.
        _l.l("Android 跳转微信小程序 jumpWeChatMiniProgram 参数： \n"+
        "<-> miniAppId:"+ miniAppId+"\n"+
        "<-> path:"+ path);
        jc.CallStatic("jumpWeChatMiniProgram", miniAppId,path);
    }

    public void aliAppPay(string payConfig) {
        jc.CallStatic("aliAppPay", payConfig);
    }

    public void rewardVideoPlay(string tag, string userId) {
        jc.CallStatic("rewardVideoPlay", tag, userId);
    }
    public void rewardVideoPlayV2(string sdkName, string posId, string tag, string userId)
    {
        jc.CallStatic("rewardVideoPlayV2",sdkName, posId, tag, userId);
    }
    public void installPackage(string path) {
        jc.CallStatic("installPackage", path);
    }
    public string getPackageSha1()
    {
        return jc.CallStatic<string>("getPackageSha1");
    }


    public int getBattery()
    {
        return jc.CallStatic<int>("getBattery");
    }

    public int getBatteryCharge()
    {
        return jc.CallStatic<int>("getBatteryCharge");
    }

    public int checkIsRunningInEmulator()
    {
        return jc.CallStatic<int>("checkIsRunningInEmulator");
    }

    public string getSimInfo()
    {
        return jc.CallStatic<string>("getSimInfo");
    }


    public string getPhoneModel()
    {
        return jc.CallStatic<string>("getPhoneModel");
    }
    public string getRatio()
    {
        // Returns fixed text rather than a ratio; PlatformUtil.getRatio builds the ratio from
        // Screen and never calls this.
        return "已使用Unity方法实现";
    }

}
