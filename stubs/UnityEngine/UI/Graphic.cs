// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic and GraphicRaycaster: colour, material, raycast target, and the mesh built for the rect (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        internal static readonly List<Graphic> active = new List<Graphic>();   // enabled graphics, for raycasts
        static readonly List<Graphic> dirty = new List<Graphic>();
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default"))); } }

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] bool m_VerticesDirty;

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        /// <summary>The vertices and triangles of the last rebuild (host/test-facing; Unity keeps them in the CanvasRenderer).</summary>
        [field: NonSerialized] public VertexHelper mesh { get; private set; }

        protected override void OnEnable() { active.Add(this); SetAllDirty(); }
        protected override void OnDisable() { active.Remove(this); m_VerticesDirty = false; }

        public virtual void SetAllDirty() { SetVerticesDirty(); }

        // Marks the mesh for rebuilding at the end of the frame (LateUpdate), as the canvas does before it renders.
        public virtual void SetVerticesDirty()
        {
            if (!IsActive() || m_VerticesDirty) return;
            m_VerticesDirty = true;
            dirty.Add(this);
            FrameRunner.Ensure();
        }

        internal static void RebuildDirty()
        {
            var list = dirty.ToArray();
            dirty.Clear();
            foreach (var g in list) if (g && g.m_VerticesDirty && g.IsActive()) g.Rebuild();
        }

        /// <summary>Builds the mesh now: OnPopulateMesh, then ModifyMesh of every mesh effect on the GameObject. Returns it (also kept in <see cref="mesh"/>).</summary>
        public VertexHelper Rebuild()
        {
            m_VerticesDirty = false;
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var effect in GetComponents<BaseMeshEffect>()) effect.ModifyMesh(vh);
            return mesh = vh;
        }

        // A quad over the RectTransform's rect, in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            AddQuad(vh, rectTransform.rect, color, new Rect(0, 0, 1, 1));
        }

        internal static void AddQuad(VertexHelper vh, Rect r, Color32 c, Rect uv)
        {
            int i = vh.currentVertCount;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uv.xMin, uv.yMin));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uv.xMin, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uv.xMax, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uv.xMax, uv.yMin));
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i + 2, i + 3, i);
        }

        // Raycast test: the screen rectangle of the RectTransform holds the point, and no CanvasGroup above blocks raycasts.
        internal bool Contains(Vector2 screenPoint)
        {
            var rt = rectTransform;
            if (rt == null) return false;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var p in corners) { x0 = Mathf.Min(x0, p.x); y0 = Mathf.Min(y0, p.y); x1 = Mathf.Max(x1, p.x); y1 = Mathf.Max(y1, p.y); }
            if (screenPoint.x < x0 || screenPoint.x > x1 || screenPoint.y < y0 || screenPoint.y > y1) return false;
            foreach (var g in GetComponentsInParent<CanvasGroup>()) if (g.enabled && !g.blocksRaycasts) return false;
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class GraphicRaycaster : BaseRaycaster { }
}
