using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: does Unity's part for the game client. It sets the engine's paths, builds each scene
/// the app loads (scenes are not shipped, so each builder creates the GameObjects the scene holds),
/// loads UpgradeScene and steps the player loop until the app quits or the frame limit is reached.
/// Usage: Example.exe [runFolder] [maxFrames]; run it from a folder holding Library/runMode.dat for
/// the editor-style FileSystem mode (example/ has one), from elsewhere for the device mode.
/// Example.exe --install &lt;server content folder&gt; [runFolder] [maxFrames] first installs the app's
/// packaged StreamingAssets from the upgrade server's content, as a fresh install of the app.
/// Names after [maxFrames] are buttons a player taps, in order, each once it shows.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string content = args.Length > 1 && args[0] == "--install" ? args[1] : null;
        if (content != null) args = args.Skip(2).ToArray();
        string run = Path.GetFullPath(args.Length > 0 ? args[0] : "run");
        int maxFrames = args.Length > 1 ? int.Parse(args[1]) : 3000;
        Directory.CreateDirectory(run + "/persistent");
        Directory.CreateDirectory(run + "/StreamingAssets");
        Application.persistentDataPath = run + "/persistent";
        Application.streamingAssetsPath = run + "/StreamingAssets";
        Application.dataPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        _l.isPrint = true;
        if (content != null) Install(content);
        RegisterScenes();

        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("UpgradeScene");
        // The arguments after the frame count name buttons a player taps, in order, each once it shows.
        Queue<string> taps = new Queue<string>(args.Skip(2));
        EngineLoop.Run(() => { Tap(taps); return false; }, maxFrames);
        EngineLoop.SendApplicationQuit();
        Console.WriteLine(EngineLoop.QuitRequested ? "app quit" : "stopped after " + maxFrames + " frames");
        // As when a player process ends, the app's network threads end with it.
        Environment.Exit(0);
        return 0;
    }

    static void Tap(Queue<string> taps)
    {
        GameObject button = taps.Count > 0 ? GameObject.Find(taps.Peek()) : null;
        if (button == null || !button.activeInHierarchy || button.GetComponent<TouchEventListener>() == null) return;
        Console.WriteLine("tap " + taps.Dequeue());
        ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    /// <summary>The builders of the scenes the app loads, by scene name.</summary>
    public static void RegisterScenes()
    {
        EngineLoop.RegisterScene("UpgradeScene", BuildUpgradeScene);
        EngineLoop.RegisterScene("LoginScene", () => BuildStartScene(SceneType.LOGIN));
        EngineLoop.RegisterScene("MainScene", () => BuildStartScene(SceneType.LOADING));
        EngineLoop.RegisterScene("LoadingScene", () => { Ui("Canvas", null).AddComponent<Canvas>(); new GameObject("LoadingScene").AddComponent<LoadingScene>(); });
        EngineLoop.RegisterScene("ReloadingScene", () => { var canvas = Canvas(); new GameObject("ReloadingScene").AddComponent<ReloadingScene>().imgAppbgObj = Ui("ImgAppbg", canvas.transform); });
        // The prefabs from bundles that the C# side gives components (the rest load as plain objects).
        EngineLoop.RegisterPrefab("LoadingLayer", go =>
        {
            LoadingLayer l = go.AddComponent<LoadingLayer>();
            l.proBar = Ui<Image>("ProBar", go.transform);
            l.proBar.type = Image.Type.Filled; // a filled bar that starts empty
            l.proBar.fillAmount = 0;
            l.txtPro = Ui<Text>("TxtPro", go.transform);
            l.txtTip = Ui<Text>("TxtTip", go.transform);
            l.node = Ui("Node", go.transform);
        });
        EngineLoop.RegisterPrefab("DownloadLayer", go =>
        {
            ResourceDownloadUi d = go.AddComponent<ResourceDownloadUi>();
            d.Bg = Ui<Image>("Bg", go.transform);
            d.proBar = Ui<Image>("ProBar", go.transform);
            d.txtMsg = Ui<Text>("TxtMsg", go.transform);
            d.errorNode = Ui("ErrorNode", go.transform);
            d.txtErrorMsg = Ui<Text>("TxtErrorMsg", d.errorNode.transform);
            d.btnTry = Btn("BtnTry", d.errorNode.transform);
        });
    }

    /// <summary>
    /// Lays out the packaged StreamingAssets as the app's build ships them, from the bundles of the
    /// upgrade server's content folder: resdata/ (each bundle under the MD5 name that UpgradeLayer
    /// also computes), constRes.dat (the list of packaged bundles with their CRC32s, through CEnc)
    /// and res.txt (the build time, which marks a new package).
    /// </summary>
    public static void Install(string contentDir)
    {
        string bundles = Path.GetFullPath(Path.Combine(contentDir, "bundles")) + "/", target = Application.streamingAssetsPath + "/";
        List<DynamicResData> list = new List<DynamicResData>();
        foreach (string file in Directory.GetFiles(bundles, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            string name = file.Substring(bundles.Length).Replace('\\', '/');
            string md5 = Md5Util.GetFromString(name.Replace("/", "_")) + ".abc";
            byte[] bytes = File.ReadAllBytes(file);
            DynamicResData data = new DynamicResData { Name = name, ResName = md5.Substring(0, 2) + "/" + md5, Size = bytes.Length, Crc = CrcUtil.Crc32(bytes).ToString() };
            Directory.CreateDirectory(target + "resdata/" + md5.Substring(0, 2));
            File.WriteAllBytes(target + "resdata/" + data.ResName, bytes);
            list.Add(data);
        }
        byte[] constRes = System.Text.Encoding.UTF8.GetBytes(JsonMapper.ToJson(list));
        CEnc.Enc(ref constRes);
        File.WriteAllBytes(target + "constRes.dat", constRes);
        File.WriteAllText(target + "res.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        Console.WriteLine("installed {0} bundles from {1} into {2}", list.Count, bundles, target);
    }

    static GameObject Canvas()
    {
        GameObject canvas = Ui("Canvas", null);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        return canvas;
    }

    static GameObject Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        return Ui(name, parent).AddComponent<T>();
    }

    static Button Btn(string name, Transform parent)
    {
        Button button = Ui<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        Ui<Text>("Text", button.transform);
        return button;
    }

    static void BuildUpgradeScene()
    {
        // The controller comes first so that its Start (GameMgr, run mode) runs before the layers'.
        UpgradeScene scene = new GameObject("UpgradeScene").AddComponent<UpgradeScene>();
        Transform canvas = Canvas().transform;
        UpgradeLayer layer = Ui<UpgradeLayer>("UpgradeLayer", canvas);
        layer.txtVersion = Ui<Text>("TxtVersion", layer.transform);
        layer.txtMsg = Ui<Text>("TxtMsg", layer.transform);
        layer.txtHealthAdvice = Ui<Text>("TxtHealthAdvice", layer.transform);
        layer.proBar = Ui<Image>("ProBar", layer.transform);
        layer.layerpos = Ui("LayerPos", layer.transform).transform;
        layer.BtnDebug0 = Btn("BtnDebug0", layer.transform);
        layer.BtnDebug1 = Btn("BtnDebug1", layer.transform);
        layer.password = "0110";

        UpgradeDialogLayer dialog = Ui<UpgradeDialogLayer>("UpgradeDialogLayer", canvas);
        dialog.nodeNotice = Ui("NodeNotice", dialog.transform);
        dialog.TxtNotice = Ui<Text>("TxtNotice", dialog.nodeNotice.transform);
        dialog.BtnNoticeSure = Btn("BtnNoticeSure", dialog.nodeNotice.transform);
        dialog.TxtBtnNoticeSure = dialog.BtnNoticeSure.GetComponentInChildren<Text>();
        dialog.BtnNoticeOpen = Btn("BtnNoticeOpen", dialog.nodeNotice.transform);
        dialog.nodePop = Ui("NodePop", dialog.transform);
        dialog.TxtPop = Ui<Text>("TxtPop", dialog.nodePop.transform);
        dialog.BtnPopSure = Btn("BtnPopSure", dialog.nodePop.transform);
        dialog.BtnPopCancel = Btn("BtnPopCancel", dialog.nodePop.transform);
        dialog.gameObject.SetActive(false);

        scene.upgradeLayer = layer;
        scene.dialogLayer = dialog;
        scene.reporter = new GameObject("Reporter").AddComponent<Reporter>();
    }

    static void BuildStartScene(SceneType type)
    {
        Canvas();
        new GameObject("StartScene").AddComponent<StartScene>().sceneType = type;
    }
}
