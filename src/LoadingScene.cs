/*
 * Runs a loading screen between scenes. Static fields are set before LoadingScene is entered; they
 * name the loading prefab, the tip text, the scene bundle, the bundles to unload and the target
 * scene. Start builds the loading layer once and keeps it across scene loads, reusing it on later
 * visits, and then runs loadScane. loadScane loads the scene bundle, unloads the listed bundles,
 * and loads NextScene with activation held until Unity reports 0.9. Loading enters LoadingScene
 * itself, and SetProgress lets outside code push progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{
    public static string NextScene = "LoginScene";
    public static string[] unbundleName = null;

    public static string LoadingLayerAbName = "";
    public static string LoadingTipMsg = "";
    public static string SceneAbName = "";
    public static LoadingLayer loadingLayer;

    /// <summary>
    /// This is static so it survives scene changes. When it is null, Start knows the layer has not
    /// been built yet.
    /// </summary>
    private static GameObject loadingLayerGo = null;

    private void Start()
    {
        if (!loadingLayerGo)
        {
            // Keeps this object, and the loading layer parented under it, alive when NextScene
            // replaces the loading scene.
            DontDestroyOnLoad(gameObject);
            loadingLayerGo = LuaCall.LoadPrefab(LoadingLayerAbName);
            loadingLayerGo.transform.SetParent(transform, false);

            loadingLayer = loadingLayerGo.GetComponent<LoadingLayer>();
        }
        else
        {
            _l.l("show loading...");
            loadingLayer.resetProgress();
            loadingLayerGo.SetActive(true);
        }

        loadingLayer.setMsg(LoadingTipMsg);
        loadingLayer.SetRate(0.5f);
        StartCoroutine(loadScane());
    }

    void Update()
    {

    }

    private void OnDestroy()
    {

    }

    public IEnumerator loadScane()
    {
        loadingLayer.progress(10);

        yield return ResourceMgr.Instance.LoadBundle(SceneAbName);

        int currentPro = 0;

        if (unbundleName != null && unbundleName.Length != 0)
        {
            for (int u = 1; u <= unbundleName.Length; u++)
            {
                var item = unbundleName[u - 1];

                ResourceMgr.Instance.UnloadBundle(item);

                // Unloading fills the 0–15 range of progress. With 4 bundles, u=2 gives
                // (int)(2/4*100*0.15) = 7.
                currentPro = (int)(u * 1f / unbundleName.Length * 100 * 0.15f);
                loadingLayer.progress(currentPro);

                yield return new WaitForEndOfFrame();
            }

            unbundleName = null;
            currentPro = 15;
        }

        

        AsyncOperation async = SceneManager.LoadSceneAsync(NextScene);
        async.allowSceneActivation = false;
        while (!async.isDone)
        {

            // Unity holds progress at 0.9 while allowSceneActivation is false, so this is the
            // point to allow activation and leave the loop.
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
                loadingLayer.progress(30);
                loadingLayer.SetRate(1.0f);

                break;
            }

            // After unloading, scene progress fills 15–30 on top of the fixed 15. Otherwise it
            // spans 0–30; for example, an async.progress of 0.5 shows 15.
            if (currentPro > 0)
            {
                loadingLayer.progress((int)(async.progress * 0.15f * 100) + currentPro);
            }
            else
            {
                loadingLayer.progress((int)(async.progress * 0.3f * 100));
            }

            yield return new WaitForEndOfFrame();
        }
    }
    public static IEnumerator Loading()
    {
        yield return new WaitForEndOfFrame();
        AsyncOperation async = SceneManager.LoadSceneAsync("LoadingScene");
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

    public static void SetProgress(int progress)
    {
        loadingLayer.progress(progress);
        if (progress >= 100)
        {
            loadingLayer.SetRate(3);
        }
    }
}
