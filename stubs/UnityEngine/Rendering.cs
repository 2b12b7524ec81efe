// Stand-in for UnityEngine's rendering types (Material, Shader, Mesh, Renderer, Font, Canvas, CanvasGroup): they hold their settings; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        // Shaders are known by name only: the same instance for the same name.
        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader in this stub; Unity returns null for a shader it does not
            // have.
            if (!s_Shaders.TryGetValue(name, out s) || !s) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; m_Colors = new Dictionary<string, Color>(source.m_Colors); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        // A colour never set reads as the usual shader default, white.
        public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : Color.white; }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// These getters return the stored arrays themselves, so editing an element changes the
        /// mesh; Unity's Mesh hands out a fresh copy on each get.
        /// </summary>
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public Mesh() { Clear(); }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] bool m_Instanced;
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Instanced = false; } }
        // The renderer's own copies of its materials, made on first use, as the engine does.
        public Material[] materials
        {
            get
            {
                // The copies keep the source's name here; Unity appends " (Instance)" to the name
                // of each instanced material.
                if (!m_Instanced) { for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]); m_Instanced = true; }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); m_Instanced = true; }
        }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas { get { var all = GetComponentsInParent<Canvas>(); return all.Length > 0 ? all[all.Length - 1] : this; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool blocksRaycasts { get; set; }
        public CanvasGroup() { blocksRaycasts = true; }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }
    }

    // Per-frame work of the stand-ins (Physics2D triggers before the Updates of later objects, UI mesh rebuilds
    // in LateUpdate), run by a hidden object kept across scenes.
    sealed class FrameRunner : MonoBehaviour
    {
        static FrameRunner s_Runner;
        internal static void Ensure()
        {
            if (s_Runner) return;
            var go = new GameObject("[FrameRunner]") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<FrameRunner>();
        }
        void Update() { Physics2D.Step(); }
        void LateUpdate() { Graphic.RebuildDirty(); }
    }
}
