/*
 * Passes Unity's gizmo-drawing callback on to listeners of GizmosDraw as one scene singleton;
 * Create returns the existing instance or adds one to a new GameObject.
 */
using System;
using UnityEngine;

public class GridPointDistributorHelper : Singleton<GridPointDistributorHelper>
{
    public event System.EventHandler GizmosDraw;

    protected override void OnSingletonInitialize() { }
    protected override void OnSingletonDestroy() { }

    private void OnDrawGizmos()
    {
        GizmosDraw?.Invoke(this, EventArgs.Empty);
    }
    public static GridPointDistributorHelper Create()
    {
        if (GridPointDistributorHelper.Exists)
            return GridPointDistributorHelper.Instance;
        // Reached only when Exists finds no object of this type.
        return new GameObject(nameof(GridPointDistributorHelper)).AddComponent<GridPointDistributorHelper>();
    }
}
