/*
 * Extends the standard dropdown so its full-screen blocker sits just under the open list, reports
 * open and close through DropDownShow, and passes a click on the blocker on to what lies beneath.
 * CreateBlocker builds the blocker and invokes DropDownShow(true), DestroyBlocker invokes
 * DropDownShow(false), and a click on the blocker hides the list, raycasts again and hands the
 * click to the topmost hit that has a click handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDropDown : Dropdown
{
    #region 下拉框显示状态

    public Action<bool> DropDownShow;

    #endregion

    protected override void Start()
    {
        base.Start();
    }

    protected override GameObject CreateBlocker(Canvas rootCanvas)
    {
        GameObject blocker = new GameObject("Blocker");

        RectTransform blockerRect = blocker.AddComponent<RectTransform>();
        blockerRect.SetParent(rootCanvas.transform, false);
        blockerRect.anchorMin = UnityEngine.Vector3.zero;
        blockerRect.anchorMax = UnityEngine.Vector3.one;
        blockerRect.sizeDelta = UnityEngine.Vector2.zero;

        Canvas blockerCanvas = blocker.AddComponent<Canvas>();
        blockerCanvas.overrideSorting = true;
        // Needs a child named "Dropdown List" that has a Canvas; otherwise Find returns null and
        // this line throws. Sorting one order below that canvas keeps the list clickable while the
        // blocker covers lower-sorted UI.
        Canvas dropdownCanvas = base.transform.Find("Dropdown List").GetComponent<Canvas>();
        blockerCanvas.sortingLayerID = dropdownCanvas.sortingLayerID;
        blockerCanvas.sortingOrder = dropdownCanvas.sortingOrder - 1;

        blocker.AddComponent<GraphicRaycaster>();
        // A clear image gives the raycaster something to hit without drawing anything.
        blocker.AddComponent<Image>().color = UnityEngine.Color.clear;
        blocker.AddComponent<TouchEventListener>().onClick += OnBlockerClick;

        if (DropDownShow != null)
        {
            DropDownShow(true);
        }

        return blocker;
    }

    protected override void DestroyBlocker(GameObject blocker)
    {
        base.DestroyBlocker(blocker);
        if (DropDownShow != null)
        {
            DropDownShow(false);
        }
    }

    private void OnBlockerClick(UnityEngine.GameObject go, string eventTag, PointerEventData eventData)
    {
        this.Hide();

        if (EventSystem.current == null) return;
        var results = ListPool<RaycastResult>.Get();
        EventSystem.current.RaycastAll(eventData, results);
        foreach (var item in results)
        {
            //排除最外层会引发崩溃的节点
            if (eventData.pointerCurrentRaycast.gameObject != item.gameObject)
            {
                var handlers = ListPool<UnityEngine.Component>.Get();
                // Passing the interface type collects only the components implementing
                // IPointerClickHandler, into a pooled list that is released on both branches.
                item.gameObject.transform.GetComponents(typeof(IPointerClickHandler), handlers);
                if (handlers.Count > 0)
                {
                    // Only the topmost clickable object beneath takes the click.
                    ExecuteEvents.Execute(item.gameObject, eventData, ExecuteEvents.pointerClickHandler);
                    ListPool<UnityEngine.Component>.Release(handlers);
                    break;
                }

                ListPool<UnityEngine.Component>.Release(handlers);
            }
        }

        ListPool<RaycastResult>.Release(results);
    }
}
