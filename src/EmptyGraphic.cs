/*
 * Draws nothing: every mesh rebuild clears the vertex helper, leaving an empty mesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
