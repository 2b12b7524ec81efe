/*
 * Runs a dialog with two panels. The notice panel has a sure button and an open button; the popup
 * panel has a sure button and a cancel button. Each Show method activates one panel, sets its text
 * and stores a one-shot callback. The sure buttons and the end of a countdown go through
 * OnBtnClick, which takes the callback, hides or keeps the dialog according to isClose, and then
 * calls it. Cancel exits the app, and the open button opens openUrl in the browser.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpgradeDialogLayer : MonoBehaviour
{
    /// <summary>
    /// Decides whether OnBtnClick hides the dialog. ShowNotice, ShowConfirm and ShowPop set it to
    /// true; both ShowDownload variants set it to false.
    /// </summary>
    private bool isClose = true;
    /// <summary>
    /// When false, OnBtnClick disables the notice sure button before calling the callback. Only the
    /// URL variant of ShowDownload sets it to false.
    /// </summary>
    private bool isEnable = true;
    private string openUrl = "";
    public GameObject nodeNotice;
    public Text TxtNotice;
    public Button BtnNoticeSure;
    public Button BtnNoticeOpen;
    public Text TxtBtnNoticeSure;

    public GameObject nodePop;
    public Text TxtPop;
    public Button BtnPopSure;
    public Button BtnPopCancel;

    public Action btnClickAction;

    void Start()
    {
        TouchEventListener.AddOn(BtnNoticeOpen.gameObject).onClick = OnBtnOpenClick;
        TouchEventListener.AddOn(BtnNoticeSure.gameObject).onClick = OnBtnClick;
        TouchEventListener.AddOn(BtnPopSure.gameObject).onClick = OnBtnClick;
        TouchEventListener.AddOn(BtnPopCancel.gameObject).onClick = OnBtnCancelClick;
    }

    void Update()
    {

    }

    private void OnBtnOpenClick(GameObject go, string eventTag, PointerEventData eventData)
    {
        WebUtil.OpenBrowserUrl(openUrl);
    }
    private void OnBtnCancelClick(GameObject go, string eventTag, PointerEventData eventData)
    {
        LuaCall.ExitApp();
    }

    private void OnBtnClick(GameObject go, string eventTag, PointerEventData eventData)
    {
        // Stops any running countdown, so it cannot call OnBtnClick again after a manual click.
        StopAllCoroutines();

        // With no stored callback the click does nothing, so repeated clicks run a stored callback
        // at most once per Show call.
        if (btnClickAction != null)
        {
            // The dialog closes before the callback runs, so a dialog that the callback shows stays.
            Action action = btnClickAction;
            btnClickAction = null;

            if (isClose)
            {
                gameObject.SetActive(false);
                nodePop.SetActive(false);
                nodeNotice.SetActive(false);
            }

            if (!isEnable)
            {
                BtnNoticeSure.enabled = false;
                BtnNoticeSure.interactable = false;
            }

            action();
            _l.l("on btn click.");
        }
    }

    public void ShowNotice(string msg, Action btnClick)
    {
        isClose = true;
        isEnable = true;
        BtnNoticeSure.enabled = BtnNoticeSure.interactable = true;

        gameObject.SetActive(true);
        nodeNotice.SetActive(true);
        nodePop.SetActive(false);

        TxtNotice.text = msg;

        btnClickAction = btnClick;
    }

    /// <summary>
    /// The dialog stays visible after the sure button is pressed, because isClose is false.
    /// </summary>
    public void ShowDownload(string msg, Action btnClick)
    {
        isClose = false;
        isEnable = true;
        BtnNoticeSure.enabled = BtnNoticeSure.interactable = true;

        gameObject.SetActive(true);
        nodeNotice.SetActive(true);
        nodePop.SetActive(false);

        TxtNotice.text = msg;
        TxtBtnNoticeSure.text = "下 载";
        BtnNoticeSure.gameObject.SetActive(true);

        btnClickAction = btnClick;
    }
    public void ShowDownload(string msg,string openUrl, Action btnClick)
    {
        isClose = false;
        isEnable = false;
        this.openUrl = openUrl;
        gameObject.SetActive(true);
        nodeNotice.SetActive(true);
        nodePop.SetActive(false);
        TxtNotice.text = msg;
        TxtBtnNoticeSure.text = "下 载";
        BtnNoticeSure.gameObject.SetActive(true);
        btnClickAction = btnClick;

        // With a URL set, iPhone shows only the open button, at (0,-250). Other platforms relabel
        // the sure button, move it to (-140,-250) and show the open button next to it.
        if (_v.isNotEmpty(this.openUrl))
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BtnNoticeSure.gameObject.SetActive(false);
                BtnNoticeOpen.gameObject.SetActive(true);
                BtnNoticeOpen.transform.localPosition = new Vector3(0,-250,0);
            }
            else
            {
                TxtBtnNoticeSure.text = "直接下载";
                BtnNoticeSure.transform.localPosition = new Vector3(-140, -250, 0);
                BtnNoticeOpen.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Unlike ShowNotice, ShowConfirm and ShowPop leave isEnable, and the sure button's enabled
    /// state, as the last call left them.
    /// </summary>
    public void ShowConfirm(string msg, Action btnClick)
    {
        isClose = true;

        gameObject.SetActive(true);
        nodePop.SetActive(true);
        nodeNotice.SetActive(false);

        TxtPop.text = msg;

        btnClickAction = btnClick;
    }

    public void ShowPop(string msg, Action btnClick)
    {
        isClose = true;
        _l.l("ShowPop:" + msg);

        gameObject.SetActive(true);
        nodePop.SetActive(true);
        nodeNotice.SetActive(false);

        TxtPop.text = msg;

        btnClickAction = btnClick;
    }

    public void BtnCountdown(int time = 3)
    {
        StartCoroutine(CountDown(TxtBtnNoticeSure, time));
    }

    public void BtnPopCountdown(int time = 3)
    {
        Text tmpText = BtnPopSure.GetComponentInChildren<Text>();
        StartCoroutine(CountDown(tmpText, time));
    }

    /// <summary>
    /// Writes the count on the given label once per second, from time down to 1, then clicks as if
    /// the sure button were pressed. A time of 0 or less clicks after one frame end.
    /// </summary>
    private IEnumerator CountDown(Text text, int time)
    {
        for (int i = time; i > 0; i--)
        {
            text.text = "确定(" + i + ")";
            yield return new WaitForSeconds(1);
        }

        yield return new WaitForEndOfFrame();
        OnBtnClick(null, null, null);
    }
}
