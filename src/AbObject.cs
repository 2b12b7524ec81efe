/*
 * Wraps one loaded AssetBundle together with bookkeeping about it: its dependency names, the names
 * of holders referencing it, a use counter and a byte length. Put(AssetBundle) stores the bundle.
 * Load and LoadAsset read assets from it and return null while no bundle is stored. Unload
 * releases the bundle but keeps assets already taken from it. Retain and Release move
 * ReferenceList and ReferenceCount together, and ToString(int) formats everything into one
 * column-aligned line.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbObject
{
    public AbObject()
    {
        // The lists stay null until the first AddDependency or Retain creates them.
        IsLoadDependency = false;
        ReferenceCount = 0;
        UsedCount = 0;
    }

    /// <summary>
    /// Null until Put(AssetBundle) is called; Load, LoadAsset and Unload all check for null first.
    /// </summary>
    private AssetBundle m_ab;
    private Dictionary<string, Object> m_objs = new Dictionary<string, Object>();

    public int UsedCount { get; set; }
    public List<string> ReferenceList { get; set; }
    public int ReferenceCount { get; set; }
    public long Length { get; set; }
    public bool IsLoadDependency { get; set; }
    public List<string> Dependencies { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// 放入AssetBundle
    /// </summary>
    /// <param name="ab"></param>
    public void Put(AssetBundle ab)
    {
        m_ab = ab;
    }

    /// <summary>
    /// 放入Object
    /// </summary>
    /// <param name="name"></param>
    /// <param name="obj"></param>
    public void Put(string name, Object obj)
    {
    }

    /// <summary>
    /// 加载资源
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Object Load(string name)
    {
        if (m_ab != null)
            return m_ab.LoadAsset(name);
        return null;
    }

    /// <summary>
    /// 卸载资源
    /// </summary>
    public void Unload()
    {
        if (m_ab != null)
        {
            try
            {
                // Passing false unloads the bundle's data but leaves assets already loaded from it
                // alive; a failure is logged with the bundle Name instead of thrown.
                m_ab.Unload(false);
            }
            catch (System.Exception ex)
            {
                _l.e("unload ab error:{0}:{1}", Name, ex.Message);
            }
        }
    }

    /// <summary>
    /// 获取文件
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public T LoadAsset<T>(string path) where T : Object
    {
        T obj;
        if (m_ab != null)
        {
            try {
                // Any exception from the typed load is logged and turned into null, so callers
                // only need a null check.
                obj = (T)m_ab.LoadAsset(path, typeof(T));
            }
            catch (System.Exception e) {
                _l.e(e.Message);
                obj = null;
            }
        }
        else
        {
            obj = null;
        }
        return obj;
    }

    /// <summary>
    /// 增加依赖项
    /// </summary>
    /// <param name="dependency"></param>
    public void AddDependency(string dependency)
    {
        // Adding even one dependency flags IsLoadDependency.
        IsLoadDependency = true;
        if (Dependencies == null)
            Dependencies = new List<string>();
        Dependencies.Add(dependency);
    }

    /// <summary>
    /// 引用
    /// </summary>
    public void Retain(string referenceName)
    {
        if (ReferenceList == null)
            ReferenceList = new List<string>();
        // Duplicates are kept: retaining "a" twice gives two entries and a count of 2, and each
        // Release("a") removes one.
        ReferenceList.Add(referenceName);
        ReferenceCount++;
    }

    /// <summary>
    /// 释放
    /// </summary>
    public void Release(string referenceName)
    {
        // Release before any Retain does nothing, and an unknown name only logs a warning, so
        // ReferenceCount stays equal to ReferenceList.Count.
        if (ReferenceList == null)
            return;

        if (ReferenceList.Contains(referenceName))
        {
            ReferenceList.Remove(referenceName);
            ReferenceCount--;
        }
        else
        {
            _l.w("AbObject", "{0} not exists referenceName[{1}]", Name, referenceName);
        }
    }

    public void Used()
    {
        UsedCount++;
    }

    /// <summary>
    /// 转换成字符串
    /// </summary>
    /// <returns></returns>
    public string ToString(int maxLength)
    {
        // With maxLength 20 and a 12-character Name, 8 + 2 = 10 spaces go before Length so the
        // columns line up.
        int padLeft = maxLength - Name.Length;
        string refList = "";
        if (ReferenceList != null && ReferenceList.Count > 0)
        {
            refList = "[";
            foreach (string refName in ReferenceList)
            {
                // Each name keeps a trailing comma, e.g. "[a,b,]".
                refList += refName + ",";
            }
            refList += "]";
        }
        // Name is argument {0} but is printed after the use and reference counts.
        return string.Format("Use:{1}, \tReference:{2}, \tName:{0}, {5}Length:{3}, \t{4} \n", 
            Name, UsedCount, ReferenceCount, FileUtils.Instance.ToNetSize(Length), refList, "".PadRight(padLeft + 2, ' '));
    }
}
