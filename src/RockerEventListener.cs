/*
 * Passes a click on this object on to every object under the pointer whose name differs from this
 * object's name, so it does not swallow clicks meant for what lies beneath. Objects sharing its
 * name, including itself, are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

[LuaCallCSharp(GenFlag.No)]
public class RockerEventListener : TouchEventListener
{
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (EventSystem.current == null) return;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        foreach (RaycastResult item in results)
        {
            if (!item.gameObject.name.Equals(gameObject.name))
            {
                ExecuteEvents.Execute(item.gameObject, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
    }
}
