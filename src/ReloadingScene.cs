/*
 * Disposes the scheduler, the object pool and the Lua state, then loads the scene named by the
 * static NextScene. That is LoginScene, MainScene, or UpgradeScene for any other value. Logout
 * loads ReloadingScene itself, so this teardown runs before the next scene. Each load holds
 * activation until progress reaches 0.9, then allows it and stops polling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReloadingScene : MonoBehaviour
{
    public static string NextScene = "LoginScene";
    public GameObject imgAppbgObj;
    private void Start()
    {
        // Teardown runs in Start before any load begins, so it is finished before the next scene
        // is requested.
        SchedulerMgr.Dispose();
        ObjectPool.Instance.ReleaseAll();
        LuaMgr.Instance.DisposeLua();
        // NextScene is matched by exact string, so any other value, including a misspelled scene
        // name, takes the upgrade branch.
        if (NextScene == "LoginScene")
        {
            StartCoroutine(loadLogin());
        }
        else if (NextScene == "MainScene")
        {
            StartCoroutine(loadHall());
        }
        else
        {
            StartCoroutine(loadUpgrade());
        }
    }

    void Update()
    {

    }
    public IEnumerator loadUpgrade()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("UpgradeScene");
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
                break;
            }

            yield return null;
        }
    }
    public IEnumerator loadLogin()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("LoginScene");

        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
                break;
            }

            yield return null;
        }
    }
    public IEnumerator loadHall()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("MainScene");
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
                break;
            }

            yield return null;
        }
    }
    private void OnDestroy()
    {

    }
    public static IEnumerator Logout()
    {
        // Yields to the end of the current frame before the load is requested.
        yield return new WaitForEndOfFrame();
        AsyncOperation async = SceneManager.LoadSceneAsync("ReloadingScene");
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
                break;
            }

            yield return null;
        }
    }
}
