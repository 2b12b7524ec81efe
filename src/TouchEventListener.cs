/*
 * Receives EventSystem pointer and drag events on its GameObject, is exposed to Lua through XLua,
 * and forwards each event to public delegates. Each handler calls onTouch with a tag naming the
 * event, then the event-specific delegate, then SwallowTouches. When swallowTouches is false,
 * SwallowTouches raycasts again and re-sends the same event to one object below this one. When it
 * is true, the event stops here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;


[LuaCallCSharp]
public class TouchEventListener : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler,
    IPointerClickHandler, IBeginDragHandler,
    IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Reuses an existing component, so repeated calls on one GameObject return the same listener
    /// with its delegates kept.
    /// </summary>
    public static TouchEventListener AddOn(GameObject go){
		TouchEventListener listener = go.GetComponent<TouchEventListener>();
		if(listener == null){
			listener = go.AddComponent<TouchEventListener>();
		}
		return listener;
    }

    /// <summary>
    /// eventTag carries the event name, such as "onClick", so a single onTouch delegate can tell
    /// events apart.
    /// </summary>
    public delegate void VoidDelegate(GameObject go, string eventTag, PointerEventData eventData); // pass in the triggering GameObject

    public VoidDelegate onTouch;
    public VoidDelegate onClick;
    public VoidDelegate onDown;
    public VoidDelegate onUp;
    public VoidDelegate onBeginDrag;
    public VoidDelegate onDrag;
    public VoidDelegate onEndDrag;
    
    /// <summary>
    /// False makes every handled event also reach one other raycast hit.
    /// </summary>
    public bool swallowTouches = true;
    
    public virtual void OnPointerClick(PointerEventData eventData){ 
        if (onTouch != null)
            onTouch(gameObject, "onClick", eventData);
        if (onClick != null)
            onClick(gameObject, "onClick", eventData);
        SwallowTouches<IPointerClickHandler>(eventData, ExecuteEvents.pointerClickHandler);
    }

    public virtual void OnPointerUp(PointerEventData eventData){ 
        if (onTouch != null)       
            onTouch(gameObject, "onUp", eventData);        
        if (onUp != null) 
            onUp(gameObject, "onUp", eventData);
        SwallowTouches<IPointerUpHandler>(eventData, ExecuteEvents.pointerUpHandler);
    }

    public virtual void OnPointerDown(PointerEventData eventData) { 
        if (onTouch != null)
            onTouch(gameObject, "onDown", eventData);
        if (onDown != null)
            onDown(gameObject, "onDown", eventData);
        SwallowTouches<IPointerDownHandler>(eventData, ExecuteEvents.pointerDownHandler);
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        if (onTouch != null)
            onTouch(gameObject, "onBeginDrag", eventData);
        if (onBeginDrag != null)
            onBeginDrag(gameObject, "onBeginDrag", eventData);
        SwallowTouches<IBeginDragHandler>(eventData, ExecuteEvents.beginDragHandler);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (onTouch != null)
            onTouch(gameObject, "onDrag", eventData);
        if (onDrag != null)
            onDrag(gameObject, "onDrag", eventData);
        SwallowTouches<IDragHandler>(eventData, ExecuteEvents.dragHandler);
  }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (onTouch != null)
            onTouch(gameObject, "onEndDrag", eventData);
        if (onEndDrag != null)
            onEndDrag(gameObject, "onEndDrag", eventData);
        SwallowTouches<IEndDragHandler>(eventData, ExecuteEvents.endDragHandler);
    }

    void SwallowTouches<T>(PointerEventData eventData, ExecuteEvents.EventFunction<T> handler)
        where T : IEventSystemHandler
    {
        if (!swallowTouches)
        { // whether is pass this listener's object to pointer event
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            // RaycastAll sorts hits front to back, so the walks below follow draw order.
            EventSystem.current.RaycastAll(eventData, raycastResults);
            bool findSelf = false;
            foreach (RaycastResult result in raycastResults)
            {
                if (result.gameObject == gameObject)
                {
                    findSelf = true;
                    break;
                }
            }
            if (findSelf)
            {
                // findNext turns true at this object's own hit, and the first different object
                // after it receives the event. Example: hits [Button, Self, Panel] send it only to
                // Panel. If this object is the last hit, nothing is forwarded.
                bool findNext = false;
                foreach (RaycastResult result in raycastResults)
                {
                    if (result.gameObject == gameObject)
                    {
                        findNext = true;
                    }
                    else if (findNext)
                    {
                        // Execute calls only components implementing T on that exact GameObject
                        // and does not bubble to parents.
                        ExecuteEvents.Execute(result.gameObject, eventData, handler);
                        return;
                    }
                }
            }
            else
            {
                // When this object is not among the hits, only the front-most hit receives the
                // event, because the loop returns after one Execute.
                foreach (RaycastResult result in raycastResults)
                {
                    ExecuteEvents.Execute(result.gameObject, eventData, handler);
                    return;
                }
            }
        }
    }
}
