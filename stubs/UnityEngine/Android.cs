// Stand-in for UnityEngine's AndroidJavaClass/AndroidJavaObject and, behind them, the device's Java class com.welvizo.base.PlatformUtil.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // Java class name -> the C# class standing in for it on this machine (static methods).
        static readonly Dictionary<string, Type> javaClasses = new Dictionary<string, Type> { { "com.welvizo.base.PlatformUtil", typeof(AndroidPlatformUtil) } };
        protected readonly Type javaClass;
        protected AndroidJavaObject(string className, bool isClass)
        {
            // An unknown class name throws a plain Exception here, whereas Unity throws
            // AndroidJavaException when the device cannot find the Java class.
            if (!javaClasses.TryGetValue(className, out javaClass)) throw new Exception("java.lang.ClassNotFoundException: " + className);
        }

        object Dispatch(string methodName, object[] args)
        {
            // A method is chosen among public static methods by name and argument count alone,
            // whereas Unity resolves the call through a JNI signature built from the argument
            // types and the return type.
            var m = javaClass.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: no static method \"" + methodName + "\" with " + args.Length + " arguments");
            var p = m.GetParameters();
            return m.Invoke(null, args.Select((a, i) => Convert.ChangeType(a, p[i].ParameterType)).ToArray());
        }
        public void CallStatic(string methodName, params object[] args) { Dispatch(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Convert.ChangeType(Dispatch(methodName, args), typeof(T)); }
        /// <summary>
        /// Dispose releases nothing here, whereas in Unity it frees the Java reference that the
        /// object holds.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }

    /// <summary>The device side of com.welvizo.base.PlatformUtil: this machine's strings, an in-memory clipboard,
    /// and pay/share/login/ad calls that answer "not done" to the Unity callback object; nothing is granted.</summary>
    public static class AndroidPlatformUtil
    {
        public static string CallbackObjectName { get; private set; }
        public static string Clipboard { get; set; }
        /// <summary>The installer path passed to installPackage (the device would open the installer).</summary>
        public static string InstalledPackagePath { get; private set; }
        /// <summary>The last URI passed to jumpApp.</summary>
        public static string JumpedUri { get; private set; }
        public static int VersionCode { get; set; }
        public static string VersionName { get; set; }
        static AndroidPlatformUtil() { Clipboard = ""; VersionCode = 1; VersionName = "1.0.0"; }

        public static void setDefaultCallUnityObjectName(string name) { CallbackObjectName = name; }
        public static void copy2Clipboard(string value) { Clipboard = value; }
        public static string pasteByClipboard() { return Clipboard; }
        public static void vibrate(int time) { Debug.Log("vibrate " + time + " ms"); }
        public static void toast(string msg) { Debug.Log("toast: " + msg); }
        public static string getDeviceId() { return SystemInfo.deviceUniqueIdentifier; }
        public static string getImei() { return SystemInfo.deviceUniqueIdentifier.Substring(0, 15); }
        public static string getAndroidId() { return SystemInfo.deviceUniqueIdentifier.Substring(0, 16); }
        public static string getLocalMac()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
            return nic == null ? "" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
        }
        public static string getChannel() { return ""; }
        public static string getEntrance() { return ""; }
        public static bool isAvilible(string packageName) { return false; }
        public static void jumpApp(string uri) { JumpedUri = uri; Debug.Log("jumpApp: " + uri); }
        public static int getVersionCode() { return VersionCode; }
        public static string getVersionName() { return VersionName; }
        public static void installPackage(string path) { InstalledPackagePath = path; Debug.Log("installPackage: " + path); }
        public static string getPackageSha1() { return ""; }
        public static int getBattery() { return 100; }
        public static int getBatteryCharge() { return 0; }
        public static int checkIsRunningInEmulator() { return 0; }
        public static string getSimInfo() { return ""; }
        public static string getPhoneModel() { return SystemInfo.deviceModel; }

        public static void wxLogin() { Fail("wxLogin"); }
        public static void wxLogin(string appid, string universalLink) { Fail("wxLogin"); }
        public static void wechatPay(string code, string payMoney) { Fail("wechatPay"); }
        public static void wechatShare(string picturePath, int shareType) { Fail("wechatShare"); }
        public static void wxAppPay(string payConfig) { Fail("wxAppPay"); }
        public static void aliAppPay(string payConfig) { Fail("aliAppPay"); }
        public static void jumpWeChatMiniProgram(string miniAppId, string path) { Fail("jumpWeChatMiniProgram"); }
        public static void rewardVideoPlay(string tag, string userId) { Fail("rewardVideoPlay"); }
        public static void rewardVideoPlayV2(string sdkName, string posId, string tag, string userId) { Fail("rewardVideoPlayV2"); }

        // The answer reaches the callback object on the next frame, as a message from the Java side would.
        static void Fail(string method)
        {
            var target = CallbackObjectName;
            EngineLoop.NextFrame(() =>
            {
                var go = target == null ? null : GameObject.Find(target);
                if (go != null) go.SendMessage("PlatformErrorMsg", method + ": not available on this device", SendMessageOptions.DontRequireReceiver);
            });
        }
    }
}
