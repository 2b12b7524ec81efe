// Stand-in for UnityEngine.EventSystems' EventSystem (with the pointer input module's work), UIBehaviour and BaseRaycaster.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public int pixelDragThreshold = 10;
        public GameObject currentSelectedGameObject { get; private set; }
        readonly Dictionary<int, PointerEventData> pressed = new Dictionary<int, PointerEventData>();   // pointers between down and up
        GameObject lastPress;
        float lastClickTime;
        int clicks;

        protected override void OnEnable() { current = this; }
        /// <summary>
        /// Disabling the current system leaves current null here, while Unity keeps a list of
        /// enabled event systems and falls back to the next one.
        /// </summary>
        protected override void OnDisable() { if (current == this) current = null; }

        // The input module's work: this frame's touches (Input.SimulateTouch) become pointer events.
        void Update()
        {
            if (current != this) return;
            foreach (var t in Input.touches)
            {
                if (t.phase == TouchPhase.Began) PointerDown(t.position, t.fingerId);
                else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) PointerUp(t.position, t.fingerId);
                else PointerMove(t.position, t.fingerId);
            }
        }

        /// <summary>
        /// Only stores the object, whereas Unity's SetSelectedGameObject also sends deselect to the
        /// old selection and select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        // Every active raycast-target Graphic whose screen rectangle holds the position, topmost first:
        // higher canvas sorting order first, then later in hierarchy order.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<KeyValuePair<List<int>, Graphic>>();
            // Graphics are hit-tested directly instead of through each raycaster module as in
            // Unity, so a Graphic is hit even when its canvas has no raycaster, and module is then
            // null.
            foreach (var g in Graphic.active)
                if (g && g.isActiveAndEnabled && g.raycastTarget && g.Contains(eventData.position))
                    hits.Add(new KeyValuePair<List<int>, Graphic>(DrawOrder(g.transform), g));
            hits.Sort((a, b) => Compare(b.Key, a.Key));
            for (int i = 0; i < hits.Count; i++)
            {
                var g = hits[i].Value;
                var c = g.canvas;
                raycastResults.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = c ? c.GetComponent<BaseRaycaster>() : null, index = i,
                    depth = hits[i].Key.Count - 1, sortingOrder = hits[i].Key[0], screenPosition = eventData.position
                });
            }
        }

        // Sorting order of the canvas that draws t, then the sibling indices from the root down.
        static List<int> DrawOrder(Transform t)
        {
            var path = new List<int>();
            int order = 0; bool found = false;
            for (; t != null; t = t.parent)
            {
                path.Insert(0, t.GetSiblingIndex());
                var c = t.GetComponent<Canvas>();
                if (!found && c && c.enabled && (c.overrideSorting || c.isRootCanvas)) { order = c.sortingOrder; found = true; }
            }
            path.Insert(0, order);
            return path;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        RaycastResult FirstHit(PointerEventData data)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            return hits.Count > 0 ? hits[0] : new RaycastResult();
        }

        // Host-facing pointer input (what the input module does with a touch): press, move, release, per pointer id.
        public PointerEventData PointerDown(Vector2 position, int pointerId = 0)
        {
            var data = pressed[pointerId] = new PointerEventData(this) { pointerId = pointerId, position = position, pressPosition = position, eligibleForClick = true };
            data.pointerCurrentRaycast = data.pointerPressRaycast = FirstHit(data);
            var go = data.pointerCurrentRaycast.gameObject;
            data.pointerEnter = data.rawPointerPress = go;
            // Every press clears the selection here, while Unity's input module clears it only
            // when the pressed object's select handler differs from the current selection.
            SetSelectedGameObject(null);
            var press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            float now = Time.unscaledTime;
            data.clickCount = clicks = press != null && press == lastPress && now - lastClickTime < 0.3f ? clicks + 1 : 1;
            lastPress = press; lastClickTime = now;
            data.pointerPress = press; data.clickTime = now;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            return data;
        }

        public void PointerMove(Vector2 position, int pointerId = 0)
        {
            PointerEventData data;
            if (!pressed.TryGetValue(pointerId, out data)) return;
            data.delta = position - data.position;
            data.position = position;
            data.pointerCurrentRaycast = FirstHit(data);
            data.pointerEnter = data.pointerCurrentRaycast.gameObject;
            if (data.pointerDrag == null) return;
            if (!data.dragging && (!data.useDragThreshold || (position - data.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (!data.dragging) return;
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        public void PointerUp(Vector2 position, int pointerId = 0)
        {
            PointerEventData data;
            if (!pressed.TryGetValue(pointerId, out data)) return;
            if (position != data.position) PointerMove(position, pointerId);
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(data.pointerCurrentRaycast.gameObject);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            // No drop event is sent here, whereas Unity's pointer input module sends one to the
            // object under the pointer before ending a drag.
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.eligibleForClick = data.dragging = false;
            data.pointerPress = data.rawPointerPress = data.pointerDrag = null;
            pressed.Remove(pointerId);
        }

        public void Click(Vector2 position) { PointerDown(position); PointerUp(position); }
    }
}
