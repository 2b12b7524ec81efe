/*
 * Implements IPlatform on iOS by calling native functions declared with DllImport("__Internal").
 * Most methods that reach native code first check for the macOS editor and return a neutral value
 * there, such as an empty string, false or nothing, because the native symbols exist only in the
 * built player. Methods with no native counterpart are empty or return constants. Version code and
 * name are fixed in this class rather than read at runtime.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class IosPlatform : IPlatform
{
    /// <summary>
    /// "__Internal" binds each extern to a symbol statically linked into the iOS build, so each C#
    /// name must match a native function exactly.
    /// </summary>
    [DllImport("__Internal")]
    private static extern bool _setDefaultCallUnityObjectName(string defaultCallUnityObjectName);
    [DllImport("__Internal")]
    private static extern bool _copy2Clipboard(string value);
    [DllImport("__Internal")]
    private static extern string _pasteByClipboard();
    [DllImport("__Internal")]
    private static extern void _vibrate(int time);
    [DllImport("__Internal")]
    private static extern string _getDeviceId();
    [DllImport("__Internal")]
    private static extern string _getChannel();
 
    [DllImport("__Internal")]
    private static extern bool _isAppInstalled(string urlSchemes);
    [DllImport("__Internal")]
    private static extern void _jumpApp(string uri);
  
    [DllImport("__Internal")]
    private static extern int _getVersionCode();

   
    [DllImport("__Internal")]
    private static extern void _wechatShare(string picturePath, int shareType);
    [DllImport("__Internal")]
    private static extern void _wxLogin();
    [DllImport("__Internal")]
    private static extern string _getEntrance();
    [DllImport("__Internal")]
    private static extern void _wechatPay(string payConfig);
    [DllImport("__Internal")]
    private static extern void _jumpWeChatMiniProgram(string miniAppId,string path);
    [DllImport("__Internal")]
    private static extern void _aliPay(string payConfig);



    [DllImport("__Internal")]
    private static extern void _rewardVideoPlayV2(string sdkName, string posId, string tag, string userId);
    public void setDefaultCallUnityObjectName(string value) {}
    public void copy2Clipboard(string value) {
        // Only the macOS editor is excluded, and each method that calls native code repeats this
        // check.
        if(Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        _copy2Clipboard(value);
    }

    public string pasteByClipboard()
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            return "";
        }
        return _pasteByClipboard();
    }

    public void vibrate(int time)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            return;
        }
        _vibrate(time);
    }

    public string getDeviceId()
    {
        if(Application.platform == RuntimePlatform.OSXEditor) {
            return "";
        }
        return _getDeviceId();
    }
    /// <summary>
    /// These three identifiers have no iOS source here and always come back empty.
    /// </summary>
    public string getImei(){return "";}
    public string getLocalMac(){return "";}
    public string getAndroidId(){return "";}

    public string getGameTag() {
        return "PlatformCfg_GameTag";
    }
    public string getChannel()
    {
        if (Application.platform == RuntimePlatform.OSXEditor) 
        {
            return "";
        }
        return _getChannel();
    }
	

    /// <summary>
    /// Receives a URL scheme rather than a package name, passes it to _isAppInstalled, and returns
    /// false in the editor.
    /// </summary>
    public bool isAvilible(string urlSchemes)
    {
        if(Application.platform == RuntimePlatform.OSXEditor) {
            return false;
        }
        return _isAppInstalled(urlSchemes);
    }

    public void jumpApp(string uri)
    {
        if(Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        _jumpApp(uri);
    }

    /// <summary>
    /// No native call is made, so this value and the version name change only when this code is
    /// edited.
    /// </summary>
    public int getVersionCode()
    {
        return 29;
    }

    public string getVersionName()
    {
        return "1.29.31";
    }

    /// <summary>
    /// wechatLogin and wechatPay do nothing here; in this class, login and payment reach native
    /// code only through wxLogin and wxAppPay.
    /// </summary>
    public void wechatLogin(string appid, string universalLink) { }
    public void wechatPay(string userName, string path) { }

    public void wechatShare(string picturePath, int shareType)
    {
        if(Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        _wechatShare(picturePath, shareType);
    }

    public void wxLogin()
    {
        if(Application.platform == RuntimePlatform.OSXEditor){
            return ;
        }
        _wxLogin();
    }

    public void toast(string msg) {}

    public string getEntrance()
    {
        if(Application.platform == RuntimePlatform.OSXEditor){
            return "";
        }
        return _getEntrance();
    }

    /// <summary>
    /// Routed to the native _wechatPay, which takes the payment configuration string as its only
    /// argument.
    /// </summary>
    public void wxAppPay(string payConfig) {
        if(Application.platform == RuntimePlatform.OSXEditor){
            return ;
        }
        _wechatPay(payConfig);
    }

    public void jumpWeChatMiniProgram(string miniAppId, string path) {
        if(Application.platform == RuntimePlatform.OSXEditor){
            return ;
        }
        // Runs after the editor check, so nothing is passed to _l.l in the editor, whereas the
        // Android version calls it every time.
        _l.l("Ios 跳转微信小程序 jumpWeChatMiniProgram  miniAppId:"+miniAppId+"path:"+path);
		_jumpWeChatMiniProgram(miniAppId,path);
    }
    public void aliAppPay(string payConfig) {
        if(Application.platform == RuntimePlatform.OSXEditor){
            return ;
        }
        _aliPay(payConfig);
    }

    /// <summary>
    /// The reward video, package install and hash methods are empty or return an empty string on
    /// iOS.
    /// </summary>
    public void rewardVideoPlay(string tag, string userId){}
    public void rewardVideoPlayV2(string sdkName, string posId, string tag, string userId)
    {
    }
    public void installPackage(string path) { }
    public string getPackageSha1() => "";

 
    /// <summary>
    /// Battery, charge and emulator checks always return 0 here, and the SIM, model and ratio
    /// methods below return the fixed text "ios".
    /// </summary>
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

    public string getSimInfo()
    {
        return "ios";
    }

    public string getPhoneModel()
    {
        return "ios";
    }

    public string getRatio()
    {
        return "ios";
    }
}
