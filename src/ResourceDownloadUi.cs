/*
 * A download progress window driven through static methods, so the manager can call it whether or
 * not the prefab instance exists yet. The static isShow flag remembers the last Show or Hide
 * request; an instance that starts later hides itself in Start if Hide came last. s_instance is
 * set only in Start, so calls made just after Show may find no instance.
 */
using DG.Tweening;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class ResourceDownloadUi : MonoBehaviour
{
    public Image Bg;
    public Image proBar;
    public Text txtMsg;
    public GameObject errorNode;
    public Text txtErrorMsg;
    public Button btnTry;

    bool isTry = false;
    static bool isShow = false;
    static ResourceDownloadUi s_instance;
    public static ResourceDownloadUi Instance
    {
        get
        {
            return s_instance;
        }
    }
    void Start()
    {
        _l.l("ResourceDownloadUi Start.");
        s_instance = this;
        errorNode.SetActive(false);
        btnTry.onClick.AddListener(click);
        isTry = false;
        if(!isShow)
        {
            _l.l("ResourceDownloadUi Start ==> Hide");
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
    }


    /// <summary>
    /// An empty speed string gets no "/S" suffix, and the bar is left unchanged when pro is 0 or
    /// less.
    /// </summary>
    void updateUi(int index, int count, float pro, string speed)
    {
        if (speed != "")
        {
            speed += "/S";
        }
        txtMsg.text = string.Format("{0}/{1}\r\n{2}", index, count, speed);
        if (pro > 0)
        {
            proBar.fillAmount = pro;
        }
    }

    void error(string msg)
    {
        errorNode.SetActive(true);
        txtErrorMsg.text = msg;
    }

    /// <summary>
    /// Retrying restarts the whole app instead of resuming the download.
    /// </summary>
    void click()
    {
        LuaCall.RestartApp();
    }

    public static void Show()
    {
        isShow = true;
        _l.l("ResourceDownloadUi Show:" + isShow.ToString());
        if (s_instance != null)
        {
            if(s_instance.gameObject.activeSelf)
            {
                _l.l("Download Ui 已显示");
                return;
            }
            s_instance.gameObject.SetActive(true);
            return;
        }
            
        _l.l("ResourceDownloadUi create prefab");
        // The new object is placed under the scene object named "Canvas", keeping its local
        // layout.
        GameObject obj = GameObject.Instantiate(ResourceMgr.Instance.LoadPrefab("Assets/Modular/Upgrade/DownloadLayer/DownloadLayer.prefab"));
        obj.name = "ResourceDownloadUi";
        GameObject canvasObj = GameObject.Find("Canvas");
        obj.transform.SetParent(canvasObj.transform, false);
    }

    public static void Update(int index, int count, float pro, string speed)
    {
        if (s_instance != null)
        {
            s_instance.updateUi(index, count, pro, speed);
            return;
        }
        _l.w("ResourceDownloadUi DownloadError Wait");
    }

    public static void DownloadError( string msg)
    {
        _l.w("ResourceDownloadUi DownloadError msg:" + msg);
        if (s_instance != null)
        {
            s_instance.error(msg);
            return;
        }
        _l.w("ResourceDownloadUi DownloadError Wait");
        SchedulerMgr.Instance.StartCoroutine(errorUi(msg));
    }

    /// <summary>
    /// Polls every 0.05 s, up to 100 times (about five seconds), for an instance to show the error
    /// on; after that the message is dropped.
    /// </summary>
    static IEnumerator errorUi(string msg)
    {
        yield return new WaitForEndOfFrame();
        int count = 0;
        while (count < 100)
        {
            count++;
            yield return new WaitForSeconds(0.05f);
            if (s_instance != null)
            {
                s_instance.error(msg);
                break;
            }
        }
    }

    public static void Hide()
    {
        isShow = false;
        _l.l("ResourceDownloadUi Hide:" + isShow.ToString());
        if (s_instance != null)
        {
            s_instance.gameObject.SetActive(false);
            return;
        }
        _l.w("ResourceDownloadUi Hide Wait");
    }
}
