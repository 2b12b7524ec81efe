/*
 * Draws a caller-supplied triangle mesh in one flat color, rebuilding it from stored vertex and
 * index lists whenever the UI system repopulates the graphic.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPolygon : MaskableGraphic
{
    [SerializeField]
    private Color polygonColor = Color.black;
    private List<Vector3> verts;
    private List<int> triangles;
    private List<Vector2> uvs;
    /// <summary>
    /// Copies the lists, so the caller may reuse them; the lists exist only after Awake, and every
    /// vertex gets UV (1, 1).
    /// </summary>
    public void AddVertsAmdTriangles(List<Vector3> verts, List<int> triangles)
    {
        this.verts.Clear();
        this.triangles.Clear();
        this.verts.AddRange(verts);
        this.triangles.AddRange(triangles);
        uvs.Clear();
        for (int i = 0; i < verts.Count; i++)
        {
            uvs.Add(Vector2.one);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        verts = new List<Vector3>();
        triangles = new List<int>();
        uvs = new List<Vector2>();
    }
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if (verts.Count == 0)
            return;
        for (int i = 0; i < verts.Count; i++)
        {
            vh.AddVert(verts[i], polygonColor, uvs[i]);
            // One triangle is added per vertex except the last, so triangles needs 3 *
            // (verts.Count - 1) indices; 4 vertices read indices 0 to 8.
            if (i != verts.Count - 1)
                vh.AddTriangle(triangles[i * 3], triangles[i * 3 + 1], triangles[i * 3 + 2]);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        verts.Clear();
        triangles.Clear();
        uvs.Clear();
        verts = null;
        triangles = null;
        uvs = null;
    }
}
