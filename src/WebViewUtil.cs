/*
 * A Lua-callable static wrapper drives the shared web view instance: sizing it, sending headers,
 * loading pages and routing page script calls to delegates.
 */
using System;
using UnityEngine;
using XLua;

[LuaCallCSharp]
public class WebViewUtil
{
    static string Referer = "Referer";
    public static void Open(string uri, Vector4 margin, Action<string> closeAppCallBack = null)
    {
        // Margin components x, y, z and w are passed in that order, truncated to ints.
        ULiteWebView.Instance.Show((int)margin.x, (int)margin.y, (int)margin.z, (int)margin.w);
        string domain = getUriDomain(uri);
        ULiteWebView.Instance.AddHeader(Referer, domain);
        if (closeAppCallBack != null)
        {
            // Page calls to callbackapp reach the delegate only if one was passed.
            ULiteWebView.Instance.RegistJsInterfaceAction("callbackapp", closeAppCallBack);
        }
        ULiteWebView.Instance.LoadUrl(uri);
    }
    static string getUriDomain(string uri)
    {
        // Uri throws for relative or malformed strings.
        Uri uriAddress = new Uri(uri);
        string domain = uriAddress.Scheme + "://" + uriAddress.Host;
        return domain;
    }
    public static void Close()
    {
        ULiteWebView.Instance.Close();
    }

    public static void AddHeader(string key, string val)
    {
        ULiteWebView.Instance.AddHeader(key, val);
    }

    public static void RegJsCallback(string functionName, Action<string> action)
    {
        ULiteWebView.Instance.RegistJsInterfaceAction(functionName, action);
    }

    public static void UnregJsCallback(string funName)
    {
        ULiteWebView.Instance.UnregistJsInterfaceAction(funName);
    }
}
