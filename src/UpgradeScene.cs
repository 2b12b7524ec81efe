using System.Collections;
using UnityEngine;

/// <summary>
/// Controller of the upgrade scene, the first scene of the app: sets the key, hosts GameMgr's
/// coroutines, hands the scene's layers to UpgradeMgr, checks the package, then starts the upgrade.
/// </summary>
public class UpgradeScene : MonoBehaviour
{
    public UpgradeLayer upgradeLayer;
    public UpgradeDialogLayer dialogLayer;
    public Reporter reporter;

    void Awake()
    {
        CEnc.SetKey(API.GetKey());
        LogSender.Instance.Init();
    }

    void Start()
    {
        GameMgr.Instance.SceneMonoBehaviour = this;
        GameMgr.Instance.Reporter = reporter;
        GameMgr.Instance.InitSearchPath();
        UpgradeMgr.Instance.UpgradeLayer = upgradeLayer;
        UpgradeMgr.Instance.DialogLayer = dialogLayer;
        StartCoroutine(run());
    }

    private IEnumerator run()
    {
        PackageRelease packageRelease = new PackageRelease();
        yield return packageRelease.DelDownloadResInNewPacket();
        yield return packageRelease.ReleaseScript(upgradeLayer.SetMsg, upgradeLayer.SetProgress, (code) =>
        {
            _l.l("ReleaseScript finished:{0}", code);
        }, 0);
        UpgradeMgr.Instance.Init();
        UpgradeMgr.Instance.Start();
    }

    void Update()
    {
        ResourceMgr.Instance.Update();
    }
}
