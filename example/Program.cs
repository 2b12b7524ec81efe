using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: does Unity's part for the game client. It sets the engine's paths, builds each scene
/// the app loads (scenes are not shipped, so each builder creates the GameObjects the scene holds),
/// loads UpgradeScene and steps the player loop until the app quits or the frame limit is reached.
/// Usage: Example.exe [runFolder] [maxFrames]; run it from a folder holding Library/runMode.dat for
/// the editor-style FileSystem mode (example/ has one), from elsewhere for the device mode.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string run = Path.GetFullPath(args.Length > 0 ? args[0] : "run");
        int maxFrames = args.Length > 1 ? int.Parse(args[1]) : 3000;
        Directory.CreateDirectory(run + "/persistent");
        Directory.CreateDirectory(run + "/StreamingAssets");
        Application.persistentDataPath = run + "/persistent";
        Application.streamingAssetsPath = run + "/StreamingAssets";
        Application.dataPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        _l.isPrint = true;

        EngineLoop.RegisterScene("UpgradeScene", BuildUpgradeScene);
        EngineLoop.RegisterScene("LoginScene", () => BuildStartScene(SceneType.LOGIN));
        EngineLoop.RegisterScene("MainScene", () => BuildStartScene(SceneType.LOADING));
        EngineLoop.RegisterScene("LoadingScene", () => { Ui("Canvas", null).AddComponent<Canvas>(); new GameObject("LoadingScene").AddComponent<LoadingScene>(); });
        EngineLoop.RegisterScene("ReloadingScene", () => { var canvas = Canvas(); new GameObject("ReloadingScene").AddComponent<ReloadingScene>().imgAppbgObj = Ui("ImgAppbg", canvas.transform); });

        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("UpgradeScene");
        EngineLoop.Run(() => false, maxFrames);
        EngineLoop.SendApplicationQuit();
        Console.WriteLine(EngineLoop.QuitRequested ? "app quit" : "stopped after " + maxFrames + " frames");
        // As when a player process ends, the app's network threads end with it.
        Environment.Exit(0);
        return 0;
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
