/*
 * A process-wide singleton holding game settings and plumbing: run mode, platform code, search
 * paths, and a MonoBehaviour that runs coroutines for callers without one. The constructor loads
 * the run mode through setRunMode and sets Platform from the runtime platform. InitSearchPath
 * appends one base path chosen by RunModeData.ResourceMode, while InsertSearchPath moves two
 * derived paths to the front of the list. Dispose tears down the other managers in a fixed order.
 * LoadScene is a coroutine that holds scene activation until loading reaches 0.9.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using XLua;
using LitJson;

public class GameMgr : IDisposable
{
    public const bool NOT_NEED_UPGRADE_SYSTEM = false;

    public static RunModeData RunModeData { get; set; }
	private GameMgr()
    {
        isReleaseScript = false;
        BuildTicks = "20190812101059123";
        SearchPaths = new List<string>();

        // Runs before Platform is set, so RunModeData is ready when the constructor returns.
        setRunMode();

        // Android and the Windows editor both map to 2, iPhone maps to 1, and any other platform
        // maps to 3.
        if (Application.platform == RuntimePlatform.Android)
        {
            Platform = 2;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Platform = 1;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            Platform = 2;
        }
        else
        {
            Platform = 3;
        }
    }
    public static GameMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameMgr();
            }
            return s_instance; 
        }
    }
    private static GameMgr s_instance = null;

    public MonoBehaviour SceneMonoBehaviour { get; set; }
    public List<string> SearchPaths { get; set; }
    public string BuildTicks { get; set; }
    public Reporter Reporter { get; set; }
    public int Platform { get; set; }
    public string Channel { get; set; }
    /// <summary> 本机设备ID </summary>
    public string DeviceId { get; set; }
    /// <summary> 当前UI场景的场景名 </summary>
    public string CurrentUIScene { get; set; }

    public bool isReleaseScript { get; set; }

    public void InitSearchPath()
    {
        // The mode is stored as a string and compared with the enum member's name. Either branch
        // adds its path only once, however often this is called.
        if (RunModeData.ResourceMode == ResourceRunMode.VirtualSystem.ToString())
        {
            string writePath = FileUtils.Instance.WritablePath;
            if (!SearchPaths.Contains(writePath))
            {
                SearchPaths.Add(writePath);
            }
        }
        else
        {                        
            string path = FileUtils.Instance.DataPath + CommonData.AB_MODULAR;
            if (!SearchPaths.Contains(path))
            {
                SearchPaths.Add(path);
            }
        }
        foreach (var item in SearchPaths)
        {
            _l.l("search path:" + item);
        }
    }

    public void StartCoroutine(IEnumerator handle)
    {
        // Unity's bool conversion of an Object is false when it is null or destroyed, so a missing
        // scene behaviour logs an error instead of throwing.
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StartCoroutine(handle);
        }
        else
        {
            _l.e("StartCoroutine SceneMonoBehaviour is destroy.");
        }
    }

    public void StopCoroutine(IEnumerator handle)
    {
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StopCoroutine(handle);
        }
        else
        {
            _l.e("StopCoroutine SceneMonoBehaviour is destroy.");
        }
    }

    public void StopCoroutine(string handle)
    {
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StopCoroutine(handle);
        }
        else
        {
            _l.e("StopCoroutine SceneMonoBehaviour is destroy.");
        }
    }

    public void StopAllCoroutines()
    {
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StopAllCoroutines();
        }
        else
        {
            _l.e("StopAllCoroutines SceneMonoBehaviour is destroy.");
        }
    }

    public void InsertSearchPath(string path)
    {
        // Backslashes are normalised before the suffixes are added, and existing copies are
        // removed so that each path appears once. For example, "a\b/" ends with
        // "a/b/StreamingAssets/" at index 0 and "a/b/" + CommonData.AB_MODULAR at index 1.
        path = path.Replace("\\", "/");
        string searchPath = path + CommonData.AB_MODULAR;
        if (SearchPaths.Contains(searchPath))
        {
            SearchPaths.Remove(searchPath);
        }
        SearchPaths.Insert(0, searchPath);

        searchPath = path + "StreamingAssets/";
        if (SearchPaths.Contains(searchPath))
        {
            SearchPaths.Remove(searchPath);
        }
        SearchPaths.Insert(0, searchPath);
    }

    public void Dispose()
    {
        _l.l("Dispose in GameMgr");

        // Set before any teardown so that code checking this flag sees the release state while the
        // managers are disposed.
        isReleaseScript = true;

        ObjectPool.Instance.ReleaseAll();
        DownloadMgr.Dispose();
        SchedulerMgr.Dispose();
        MessageMgr.Instance.Dispose();
        FileUtils.Instance.clearFilePath();
        ResourceDownloadMgr.Dispose();
        ResourceMgr.Dispose();
        NotifyCenter.Instance.Dispose();
        InstructionBrideg.Instance.Dispose();
        LogSender.Instance.Dispose();
        CollectMgr.Instance.Dispose();
    }

    public IEnumerator LoadScene(string sceneName, Action<float> progress, Action finish = null)
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
        // With activation off, Unity's progress stops at 0.9 and isDone stays false. The 0.9 check
        // is therefore how the loop detects that loading has finished.
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            progress(async.progress);

            if (async.progress >= 0.9f)
            {
                // Reports completion and runs finish before the scene activates; the coroutine
                // then ends without waiting for isDone.
                progress(1.0f);
                finish?.Invoke();
                async.allowSceneActivation = true;
                _l.time("scene", "finished load");
                yield break;
            }

            yield return null;
		}
    }

    public static void setRunMode()
    {
        GameMgr.RunModeData = new RunModeData();

        // A non-empty entrance keeps the default RunModeData and skips the file, logging the value
        // as an error.
        string lastGameEntrance = PlatformUtil.Instance.getEntrance();
        if (_v.isNotEmpty(lastGameEntrance))
        {
            Debug.LogError("PlatformUtil.Instance.getEntrance():" + lastGameEntrance);
            return;
        }
        else
        {
            
            // runMode.dat is read from the Library folder under the current working directory; if
            // the file is missing or empty, the default RunModeData stays.
            string path = System.IO.Path.GetFullPath(".");
            path = path.Replace("\\", "/");
            path += "/Library/runMode.dat";
            if (System.IO.File.Exists(path))
            {
                string txt = System.IO.File.ReadAllText(path);
                Debug.Log("read setRunMode:" + txt);
                if (!string.IsNullOrEmpty(txt))
                {
                    try
                    {
                        GameMgr.RunModeData = JsonMapper.ToObject<RunModeData>(txt);
                    }
                    catch (Exception e)
                    {
                        // Unparseable JSON falls back to a fresh default RunModeData.
                        GameMgr.RunModeData = new RunModeData();
                    }
                }
            }
        }
    }
}
