/*
 * Holds inspector settings for a DebugBase component: a target renderer, a bounds size shown
 * read-only, a draw colour, and a flag choosing between local and axis-aligned render bounds.
 */
using UnityEngine;

public class DG_Bounds : DebugBase
{
    public Renderer renderer;
    [ReadonlyInspector] [SerializeField] private Vector3 boundsSize;
    public Color color = Color.white;
    [Tooltip("Отрисовка локального баундинг бокса. Фактически показывает изначальный баундинг бокс меша с учётом масштаба и вращения. При выключенной опции показывает тот баундинг бокс, который в рендере на данный момент (строится он путём нахождения такого баундинг бокса, который включает в себя локальный и при этом не имеет вращения)")]
    public bool local = true;
}
