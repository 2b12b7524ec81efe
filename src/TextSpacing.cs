/*
 * Widens character spacing by moving glyph n to the right by textSpacing times n, so the first
 * glyph stays in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/TextSpacing")]
public class TextSpacing : BaseMeshEffect
{
    public float textSpacing = 1;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh.currentVertCount == 0)
        {
            return;
        }

        List<UIVertex> vertexList = new List<UIVertex>();
        vh.GetUIVertexStream(vertexList);

        int count = vh.currentIndexCount;
        for (int i = 6; i < count; i++)
        {
            UIVertex v = vertexList[i];
            v.position = v.position + new Vector3(textSpacing * (i / 6), 0, 0);
            vertexList[i] = v;

            // Stream vertices 0 to 2 of a glyph are its quad's corners 0 to 2, and stream vertex 4
            // is corner 3; e.g. i = 10 is glyph 1, slot 4, written to vertex 1*4+3 = 7.
            if (i % 6 <= 2)
            {
                vh.SetUIVertex(v, (i / 6) * 4 + i % 6);
            }

            if (i % 6 == 4)
            {
                vh.SetUIVertex(v, (i / 6) * 4 + i % 6 - 1);
            }
        }
    }
}
