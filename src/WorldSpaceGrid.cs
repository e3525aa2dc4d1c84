// Модель сетки, где "грид" представляет собой матрицу некоторых объектов. 
// Есть свойства размера грида в клетках на XZ, также есть массив этих объектов с индексацией,
// границы грида и есть методы октрузнуть или не октрузнуть позицию локального индека 
// есть метод перевести позицию в мировом пространстве в индекс объекта матрицы сетки

using UnityEngine;

public class WorldSpaceGrid<TCell>
{
    public TCell[,] Grid { get; private set; }
    public int Rows { get; private set; } // X
    public int Columns  { get; private set; } // Z
    private Bounds gridBounds;

    public TCell this [int i, int j]
    {
        get => Grid[i, j];
        set => Grid[i, j] = value;
    }

    public WorldSpaceGrid(int rows, int columns, Bounds gridWorldSpaceBounds)
    {
        gridBounds = gridWorldSpaceBounds;
        Rows = rows;
        Columns = columns;
        Grid = new TCell[rows, columns];
    }

    /// <summary>
    /// Relative to Grid position
    /// </summary>
    public Vector2Int WorldToLocal(Vector3 worldPosition)
    {
        // Only the low side clamps: with 4 rows, a position at bounds max gives x = 4, one past
        // the last row, so pass results through ClampLocalPosition before indexing.
        int x = Mathf.FloorToInt(Mathf.InverseLerp(gridBounds.min.x, gridBounds.max.x, worldPosition.x) * Rows);
        int z = Mathf.FloorToInt(Mathf.InverseLerp(gridBounds.min.z, gridBounds.max.z, worldPosition.z) * Columns);
        return new Vector2Int(x, z);
    }
    public Vector2Int ClampLocalPosition(Vector2Int localPosition)
    {
        return new Vector2Int(Mathf.Clamp(localPosition.x, 0, Rows - 1), Mathf.Clamp(localPosition.y, 0, Columns - 1));
    }
}
