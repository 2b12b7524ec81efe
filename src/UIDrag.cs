/*
 * Exposes drag movement to Lua: handlers added through AddDelegate receive the pointer's delta for
 * each drag event on this graphic, and destroying the component drops every handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

[RequireComponent(typeof(Graphic))]
public class UIDrag : MonoBehaviour, IDragHandler
{
    [CSharpCallLua]
    public delegate void OnDragHandler(Vector2 vector);

    public event OnDragHandler OnDragEvent;

    public void AddDelegate(OnDragHandler handler)
    {
        this.OnDragEvent += handler;
    }

    public void RemoveDelegate(OnDragHandler handler)
    {
        this.OnDragEvent -= handler;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (this.OnDragEvent != null)
        {
            // delta is the pointer movement since the previous drag event, in screen pixels.
            this.OnDragEvent(eventData.delta);
        }
    }

    private void OnDestroy()
    {
        this.OnDragEvent = null;
    }
}
