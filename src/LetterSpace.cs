/*
 * Spreads the characters of a sibling UI Text apart by shifting each character's vertices sideways
 * after the text mesh is built. Setting space marks the vertices dirty so ModifyMesh runs again.
 * ModifyMesh walks the text line by line and moves each character by a step scaled to the font
 * size, pulled back by alignment so centered and right-aligned lines keep their anchor.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LetterSpace : BaseMeshEffect
{
    [SerializeField] private float m_space;

    protected LetterSpace()
    {
    }

    public float space
    {
        get { return m_space; }
        set
        {
            // An equal value returns early, so no needless mesh rebuild is requested.
            if (m_space == value) return;
            m_space = value;
            if (graphic != null) graphic.SetVerticesDirty();
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive()) return;

        var list = new List<UIVertex>();
        vh.GetUIVertexStream(list);

        var text = GetComponent<Text>();
        if (text == null)
        {
            Debug.LogWarning("LetterSpace Missing Text Componet");
            return;
        }

        var texts = text.text.Split('\n');

        Vector3 temp;
        // space is a percentage of the font size: space 10 with fontSize 20 gives 2 units per
        // character.
        var letterOffset = space * text.fontSize / 100.0f;
        var alignmentFactor = 0f;
        var count = 0;
        switch (text.alignment)
        {
            case TextAnchor.LowerLeft:
            case TextAnchor.MiddleLeft:
            case TextAnchor.UpperLeft:
                alignmentFactor = 0f;
                break;
            case TextAnchor.LowerCenter:
            case TextAnchor.MiddleCenter:
            case TextAnchor.UpperCenter:
                alignmentFactor = 0.5f;
                break;
            case TextAnchor.LowerRight:
            case TextAnchor.MiddleRight:
            case TextAnchor.UpperRight:
                alignmentFactor = 1f;
                break;
        }

        for (var i = 0; i < texts.Length; i++)
        {
            var cs = texts[i];
            // For a centered three-letter line with letterOffset 2, textOffset is (3-1)*2*0.5 = 2,
            // so the letters move by -2, 0 and +2 and the line stays centered; left alignment
            // gives 0 and only spreads rightward.
            var textOffset = (cs.Length - 1) * letterOffset * alignmentFactor;
            for (var j = 0; j < cs.Length; j++)
            {
                // Each character is taken to own six consecutive stream vertices (two triangles),
                // in character order.
                var startIndex = count * 6;
                var endIndex = count * 6 + 1;
                var vIndex = count * 6 + 2;
                var vIndex2 = count * 6 + 3;
                var bIndex = count * 6 + 4;
                var bIndex2 = count * 6 + 5;

                if (bIndex2 > list.Count - 1) return;
                var start = list[startIndex];
                var end = list[endIndex];
                var v = list[vIndex];
                var v2 = list[vIndex2];
                var b = list[bIndex];
                var b2 = list[bIndex2];
                temp = Vector3.right * (letterOffset * j - textOffset);

                start.position += temp;
                end.position += temp;
                v.position += temp;
                v2.position += temp;
                b.position += temp;
                b2.position += temp;

                list[startIndex] = start;
                list[endIndex] = end;
                list[vIndex] = v;
                list[vIndex2] = v2;
                list[bIndex] = b;
                list[bIndex2] = b2;
                count++;
            }

            // Advances past one six-vertex slot between lines, matching the newline removed by
            // Split.
            count++;
        }

        // The mesh is rebuilt from the shifted stream as a plain triangle list.
        vh.Clear();
        vh.AddUIVertexTriangleStream(list);
    }
}
