/*
 * A UI Graphic that draws nothing: its mesh is empty and dirty marks are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputRect : Graphic
{
    public override void SetMaterialDirty() { }
    public override void SetVerticesDirty() { }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
