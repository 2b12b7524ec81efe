/*
 * Runs named callbacks as coroutines on one persistent MonoBehaviour, created on the first
 * Instance access. Each name maps to one SchedulerData whose RunFunction enumerator is the running
 * coroutine, so creating a scheduler under an existing name stops and replaces the old one.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;

public class SchedulerMgr : MonoBehaviour
{

    private static SchedulerMgr s_instance;

    private SchedulerMgr() { }
    public static SchedulerMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject obj = new GameObject("SchedulerMgr");
                DontDestroyOnLoad(obj);
                s_instance = obj.AddComponent<SchedulerMgr>();
            }
            return s_instance;
        }
    }

    Dictionary<string, SchedulerData> schedulers = new Dictionary<string, SchedulerData>();

    public void Stop(string name)
    {
        SchedulerData schedulerData;
        if (this.schedulers.TryGetValue(name, out schedulerData))
        {
            if (schedulerData.handle != null)
            {
                StopCoroutine(schedulerData.handle);
            }
            schedulers.Remove(name);
        }
    }

    public void StopAll()
    {
        _l.l($"SchedulerMgr StopAll");
        StopAllCoroutines();
        schedulers.Clear();
    }


    /// <summary>
    /// Clears the reference so the next Instance access builds a new host with no schedulers.
    /// </summary>
    public static void Dispose()
    {
        if (s_instance != null)
        {
            // Destroying its host object ends all coroutines it started.
            GameObject.Destroy(s_instance.gameObject);
        }
        s_instance = null;
    }


    /// <summary>
    /// Returns null without starting anything for an empty name or a null callback. The enumerator
    /// is stored in handle before it starts, so Stop can later end exactly this coroutine.
    /// </summary>
    public SchedulerData CreateScheduler(string name, float _startInterval= 0, int _runCount =0, float _timeInterval=1.0f, SchedulerCallback _callback=null)
    {
        if (string.IsNullOrEmpty(name))
        {
            _l.e("The name is illegal");
            return null;
        }
        if (_callback==null)
        {
            _l.e("The name[{0}] SchedulerCallback is null", name);
            return null;
        }
        if (schedulers.ContainsKey(name))
        {
            this.Stop(name);
        }
        var data = new SchedulerData(_startInterval, _runCount, _timeInterval, _callback);
        data.handle = data.RunFunction();

        StartCoroutine(data.handle);

        this.schedulers.Add(name, data);
        return data;
    }


}
