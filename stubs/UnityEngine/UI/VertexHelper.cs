// Stand-in for UnityEngine.UI's VertexHelper and UIVertex: the vertex and index lists a Graphic fills and mesh effects edit.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position, normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0, uv1;
        public static readonly UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255), uv0 = Vector2.zero, uv1 = Vector2.zero
        };
    }

    public class VertexHelper
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Verts.Count; } }
        public int currentIndexCount { get { return m_Indices.Count; } }

        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }

        public void AddVert(UIVertex v) { m_Verts.Add(v); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            m_Verts.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int i = m_Verts.Count;
            for (int k = 0; k < 4; k++) m_Verts.Add(verts[k]);
            AddTriangle(i, i + 1, i + 2);
            AddTriangle(i + 2, i + 3, i);
        }

        // Appends the vertices as a triangle list (every three make a triangle).
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int i = m_Verts.Count;
            m_Verts.AddRange(verts);
            for (int k = 0; k < verts.Count; k++) m_Indices.Add(i + k);
        }

        // One vertex per index: three per triangle, in triangle order.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in m_Indices) stream.Add(m_Verts[i]);
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            // Only positions, colours and uv0 reach the mesh here; Unity's FillMesh also copies
            // normals, tangents and the other UV channels, and throws when there are too many
            // vertices.
            var pos = new Vector3[m_Verts.Count]; var col = new Color[m_Verts.Count]; var uv = new Vector2[m_Verts.Count];
            for (int i = 0; i < m_Verts.Count; i++) { pos[i] = m_Verts[i].position; col[i] = m_Verts[i].color; uv[i] = m_Verts[i].uv0; }
            mesh.vertices = pos; mesh.colors = col; mesh.uv = uv; mesh.triangles = m_Indices.ToArray();
        }
    }
}
