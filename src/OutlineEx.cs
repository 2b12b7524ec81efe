/*
 * Draws an outline around a Text by making four copies of its glyph vertices, each offset
 * diagonally by effectDistance into a different quadrant. The unshifted text is drawn above the
 * copies. With isEffectByTextColor, the outline colour is multiplied by the text's colour.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏自定义的描边效果
/// </summary>
[AddComponentMenu("UI/Effects/OutlineEx")]
[RequireComponent(typeof(Text))]
public class OutlineEx : Shadow
{
    public bool isEffectByTextColor = false;
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!this.IsActive())
            return;

        var verts = ListPool<UIVertex>.Get();
        vh.GetUIVertexStream(verts);

        // The original plus four copies needs five times the vertices; growing the list once
        // avoids repeated reallocation.
        var neededCpacity = verts.Count * 5;
        if (verts.Capacity < neededCpacity)
            verts.Capacity = neededCpacity;

        int start = 0;
        int end = verts.Count;

        var effectColor2 = effectColor;
        if (isEffectByTextColor) {
            // The multiplication is per channel: an outline alpha of 1 on text with alpha 0.5
            // becomes 0.5, so the outline fades with the text.
            effectColor2 *= this.GetComponent<Text>().color;
        }

        //Shadow
        ApplyShadowZeroAlloc(verts, effectColor2, start, verts.Count, effectDistance.x, effectDistance.y);
        start = end;
        end = verts.Count;

        //Outline
        ApplyShadowZeroAlloc(verts, effectColor2, start, verts.Count, effectDistance.x, -effectDistance.y);
        start = end;
        end = verts.Count;
        ApplyShadowZeroAlloc(verts, effectColor2, start, verts.Count, -effectDistance.x, effectDistance.y);
        start = end;
        end = verts.Count;
        ApplyShadowZeroAlloc(verts, effectColor2, start, verts.Count, -effectDistance.x, -effectDistance.y);

        // The stream from GetUIVertexStream is a triangle list, so the mesh is rebuilt from it as
        // triangles.
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
        // The list returns to the pool cleared and must not be used after this.
        ListPool<UIVertex>.Release(verts);
    }
}
