/*
 * Loads key bytes from Resources text asset "k" and adds a GameObject extension that returns a
 * component, adding it if missing.
 */
using UnityEngine;

public static class API
{
 



    //读取加密脚本的key
    public static byte[] GetKey()
    {
        return Resources.Load<TextAsset>("k").bytes;
    }

    public static T AddOrGetComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
            comp = go.AddComponent<T>();
        return comp;
    }
}
