/*
 * Abstract web view contract: show within bounds, add headers, load a URL, close, and call page
 * script functions.
 */
using UnityEngine;

abstract class AULite4Platform
{
    public abstract void Show(int top, int bottom, int left, int right);

    public abstract void AddHeader(string key, string value);

    public abstract void LoadUrl(string url);

    public abstract void Close();

    public abstract void CallJS(string funName, string msg);

}
