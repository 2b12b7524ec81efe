/*
 * Shows the upgrade screen. It loads the skin's upgrade bundles, places a background prefab under
 * layerpos, shows messages and the version, and animates a progress bar toward a target value.
 * Update moves fillAmount toward currentVal each frame. Once the bar is full and both
 * GatewayFinished and NoticeFinished are set, it calls LoadFinished once, after two frame ends.
 * Taps on two debug buttons build a string of 0s and 1s; when it equals password, the screen log
 * is shown.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpgradeLayer : MonoBehaviour
{
    public Text txtVersion;
    public Text txtMsg;
    public Text txtHealthAdvice;
    public Image proBar;
    private float currentVal = 0;
    private float rate = 1f;
    /// <summary>
    /// Keeps LoadFinished from starting more than once; only Start resets it.
    /// </summary>
    private bool isCallFinish = false;
    public Action LoadFinished { get; set; }
    public bool GatewayFinished { get; set; }
    public bool NoticeFinished { get; set; }
    /// <summary>
    /// updateUi sets this to false, after which Update stops stepping the bar and the bar shows
    /// download progress directly. Nothing in this class sets it back.
    /// </summary>
    private bool useUpdatePro = true;
    public string password = "";
    private string enterStr = "";
    private string lastSpeed = "";
    public Transform layerpos;
    public Button BtnDebug0;
    public Button BtnDebug1;

    void Start()
    {
        isCallFinish = false;

        GatewayFinished = false;
        NoticeFinished = false;

        TouchEventListener.AddOn(BtnDebug0.gameObject).onClick = OnBtnDebug0Click;
        TouchEventListener.AddOn(BtnDebug1.gameObject).onClick = OnBtnDebug1Click;
        StartCoroutine(CreateLayer());
    }

    private void OnBtnDebug0Click(GameObject go, string eventTag, PointerEventData eventData)
    {
        enterStr += "0";
        checkPassword();
    }

    private void OnBtnDebug1Click(GameObject go, string eventTag, PointerEventData eventData)
    {
        enterStr += "1";
        checkPassword();
    }

    void resetEnterStr()
    {
        SchedulerMgr.Instance.Stop("ReporterPassword");
        // Stopping the named scheduler first means each wrong tap restarts it, and enterStr is
        // cleared when it fires.
        SchedulerMgr.Instance.CreateScheduler("ReporterPassword", 3, 1, 1, () =>
        {
            _l.l("Rset Enter String");
            enterStr = "";
        });
    }

    private void checkPassword()
    {
        _l.l(enterStr + "  " + password);

        // Checked after every tap. A correct prefix also counts as an error and restarts the reset
        // timer, while enterStr keeps its digits until the scheduler clears it.
        if (enterStr == password)
        {
            _l.l("ShowScreenLog");

            DynamicCfgCall.ShowScreenLog();
        }
        else
        {
            _l.l("Password Error");
            resetEnterStr();
        }
    }

    public IEnumerator CreateLayer()
    {
        string gameTag = GamesCfgUtil.Instance.getGameTag();
        string skinTag = GamesCfgUtil.Instance.getSkinTag();

        string abName = "skins/" + skinTag.ToLower() + "/res/upgrade_res.ab";

        yield return ResourceMgr.Instance.LoadBundle(abName, GetRealFileName(abName));

        abName = "skins/" + skinTag.ToLower() + "/res/upgrade_pfb.ab";

        yield return ResourceMgr.Instance.LoadBundle(abName, GetRealFileName(abName));

        yield return new WaitForEndOfFrame();

        string prefabPath = "";
        // Only the game tag SkyForce uses a different background prefab.
        if (gameTag == "SkyForce")
        {
            prefabPath = "Assets/Modular/Skins/" + skinTag + "/Res/Upgrade/UpgradeBgLayerSkyForce.prefab";
        }
        else
        {
            prefabPath = "Assets/Modular/Skins/" + skinTag + "/Res/Upgrade/UpgradeBgLayer.prefab";
        }

        var go = UnityEngine.Object.Instantiate(ResourceMgr.Instance.LoadPrefab(
            prefabPath),
            layerpos);
        go.transform.localPosition = Vector3.zero;

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Builds the bundle's file name: slashes become underscores, then the MD5 of that plus ".abc",
    /// placed in a folder named by its first two characters. The copy under the writable path is
    /// used when it exists; otherwise the streaming-assets path is returned without a check.
    /// </summary>
    public string GetRealFileName(string assetBundleName)
    {
        var tmpName = assetBundleName.Replace("/", "_");
        tmpName = Md5Util.GetFromString(tmpName) + ".abc";
        tmpName = tmpName.Substring(0, 2) + "/" + tmpName;

        string filePath = FileUtils.Instance.WritablePath + "resdata/" + tmpName;

        if (FileUtils.Instance.ExistFile(filePath))
        {
            return filePath;
        }

        filePath = FileUtils.Instance.StreamingAssetsPath + "resdata/" + tmpName;

        return filePath;
    }

    void Update()
    {
        if (useUpdatePro)
        {
            if (proBar.fillAmount < currentVal)
            {
                // Steps by 0.01*rate per frame, so at rate 1 an empty bar needs 100 frames to
                // fill. The last step can go past currentVal.
                proBar.fillAmount += 0.01f * rate;
            }
        }

        // A full bar needs currentVal of at least 1, or a fill of 1 set through updateUi. So
        // progress must reach 100 before LoadFinished can run.
        if (!isCallFinish && NoticeFinished && GatewayFinished && proBar.fillAmount >= 1)
        {
            isCallFinish = true;
            proBar.fillAmount = 1;
            StartCoroutine(finishCallback());
        }
    }

    private IEnumerator finishCallback()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        LoadFinished?.Invoke();
    }

    public void ShowVersion()
    {
        if (txtVersion)
        {
            txtVersion.text = LuaCall.GetVersionStr();
        }
    }

    public void ChangeProgress(string msg, int progress)
    {
        SetMsg(msg);
        _l.l("ChangeProgress:" + msg + ", progress:" + progress);
        // The target only rises. For example, a report of 40 after 60 leaves it at 0.6.
        if (currentVal < (progress / 100f))
        {
            currentVal = progress / 100f;
        }
    }

    public void SetMsg(string msg)
    {
        if (txtMsg && _v.isNotEmpty(msg))
        {
            txtMsg.text = msg;
        }
    }

    public void ResetProgress()
    {
        rate = 1f;
        proBar.fillAmount = 0f;
        currentVal = 0f;
    }

    public void SetProgress(double progress)
    {
        // Truncates to whole percent; for example, 0.456 becomes 45 and a target of 0.45.
        int percent = (int)(progress * 100);
        if (currentVal < percent / 100f)
        {
            currentVal = percent / 100f;
        }
    }

    public void SetBarSpeed(float rate)
    {
        this.rate = rate;
    }

    public void updateUi(int index, int count, float pro, string speed)
    {
        // An empty speed reuses the last non-empty one, and a pro of zero or less leaves the bar
        // unchanged.
        if (speed != "")
        {
            speed = " - " + speed + "/S";
            lastSpeed = speed;
        }
        else
        {
            speed = lastSpeed;
        }

        txtMsg.text = string.Format("下载资源中，{0}/{1}{2}", _c.ToNetSize(index), _c.ToNetSize(count), speed);
        useUpdatePro = false;
        if (pro > 0)
        {
            proBar.fillAmount = pro;
        }
    }
}
