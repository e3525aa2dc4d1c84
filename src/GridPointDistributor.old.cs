using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GridPointDistributor_Old
{
    [SerializeField]
    [HideInInspector]
    public bool drawGridGizmo;
    [Tooltip("Размер сетки вычисляется автоматически исходя из максимального количества элементов")]
    [SerializeField, ReadonlyInspector]
    private int gridSize;
    private Cell[,] map;
    private Bounds mapBounds;
    private List<IDistributablePoint> suitablePoints;
    private Dictionary<Cell, List<IDistributablePoint>> cellToSuitablePoints;
    private List<IDistributablePoint> points;
    private List<Cell> tempCells = new();
    private GridPointDistributorHelper _helper;
    private static GridPointDistributor_Old distributorWithGizmo;

    private GridPointDistributorHelper Helper
    {
        get
        {
            if (_helper == null)
            {
                if (GridPointDistributorHelper.Instance != null)
                {
                    _helper = GridPointDistributorHelper.Instance;
                }
                else
                {
                    GameObject helperObject = new("GridPointDistributorHelper");
                    _helper = helperObject.AddComponent<GridPointDistributorHelper>();
                }
            }
            return _helper;
        }
    }

    private Vector3 TerrainCenter => Terrain.activeTerrain.transform.position + Terrain.activeTerrain.terrainData.size / 2;
    private Vector3 TerrainSize => Terrain.activeTerrain.terrainData.size;

    public void Initialize(List<IDistributablePoint> points, int maxBusyPointsCount, Bounds mapBounds)
    {
        this.mapBounds = mapBounds;

        // Вычисляем размер сетки. Это корень из максимально возможного колличества объектов
        // Вычисляем его, чтобы хорошо распределить точки при случайном распределении.
        gridSize = Mathf.FloorToInt(Mathf.Sqrt(maxBusyPointsCount));
        if (gridSize < 1)
            gridSize = 1;
        this.points = points;
        suitablePoints = new List<IDistributablePoint>(points.Count);
        cellToSuitablePoints = new Dictionary<Cell, List<IDistributablePoint>>(gridSize * gridSize);
        map = new Cell[gridSize, gridSize];
        for (int i = 0; i < gridSize; i++)
        {
            for (int j = 0; j < gridSize; j++)
            {
                Cell cell = new Cell(gridSize, points.Count);
                map[i, j] = cell;
                // Integer division can make this capacity 0 when there are fewer points than
                // cells.
                cellToSuitablePoints[cell] = new List<IDistributablePoint>(points.Count / (gridSize * gridSize) * 2);
            }
        }

        foreach (IDistributablePoint point in points)
        {
            (int cellIndexX, int cellIndexZ) = GetCellIndices(point.Position.x, point.Position.z);
            map[cellIndexX, cellIndexZ].FreePoints.Add(point);
        }
    }

    public void Initialize(List<IDistributablePoint> points, int maxBusyPointsCount)
    {
        Initialize(points, maxBusyPointsCount, new Bounds(TerrainCenter, TerrainSize));
    }

    private void OnDestroy()
    {
    }

    // Эта функция вычисляет индекс ячейки на которую указывает точка x, z. Эти координаты идут в общей системе координат
    private (int, int) GetCellIndices(float x, float z)
    {
        // A point on the max edge belongs to the last cell.
        int cellIndexX = Mathf.Min(Mathf.FloorToInt(Mathf.InverseLerp(mapBounds.min.x, mapBounds.max.x, x) * gridSize), gridSize - 1);
        int cellIndexZ = Mathf.Min(Mathf.FloorToInt(Mathf.InverseLerp(mapBounds.min.z, mapBounds.max.z, z) * gridSize), gridSize - 1);
        return (cellIndexX, cellIndexZ);
    }

    // По данной точке вычисляем ячейку, в которой она находится
    private Cell PointToCell(IDistributablePoint point)
    {
        (int cellIndexX, int cellIndexZ) = GetCellIndices(point.Position.x, point.Position.z);
        return map[cellIndexX, cellIndexZ];
    }

    // Функция выдачи точек с учетом randomPointChance - шанса появления точки, выданной совершенно рандомно.
    // Для нее используем функцию GetRandomPoint.
    // Для обычной же выдачи точек с распределением по карте используем функцию FindMostFreeCell,
    // непосредственно выбирающую ячейку с наименьшим шансом занятости
    public IEnumerable<IDistributablePoint> GetPoints(int pointsCount, float randomPointChance, Predicate<IDistributablePoint> predicate)
    {
        try
        {
            for (int i = 0; i < pointsCount; i++)
            {
                if (UnityEngine.Random.value < randomPointChance)
                {
                    var randomPoint = GetRandomPoint(predicate);
                    // Taken from its cell's list too, so the list keeps only free points.
                    if (randomPoint != null)
                        cellToSuitablePoints[PointToCell(randomPoint)].Remove(randomPoint);
                    yield return randomPoint;
                    continue;
                }
                Cell cell = FindMostFreeCell(predicate);
                if (cell == null)
                    break;
                var suitablePoints = cellToSuitablePoints[cell];
                // The per-cell list is computed only the first time the cell is picked in this
                // enumeration and reused after that, less the points handed out; it is cleared
                // when the enumeration ends or is stopped.
                if (cellToSuitablePoints[cell].Count == 0)
                {
                    CalculateSuitablePoints(ref suitablePoints, cell, predicate);
                }
                int randomSuitablePointIndex = UnityEngine.Random.Range(0, suitablePoints.Count);
                var point = suitablePoints[randomSuitablePointIndex];
                suitablePoints.RemoveAt(randomSuitablePointIndex);

                if (cell.FreePoints.Remove(point))
                {
                    cell.busyPointsCount++;
                }
                yield return point;
            }
        }
        finally
        {
            // Сбрасываем ячейки для следующего использования
            for (int i = 0; i < gridSize; i++)
                for (int j = 0; j < gridSize; j++)
                    cellToSuitablePoints[map[i, j]].Clear();
        }
    }

    // Выдаёт одну точку в зависимости от нескольких факторов. Также учитывает шанс получения случайной точки из карты.
    // Если используем обычный распределитель, то ищем точку в самой свободной от занятых объектов ячейке.
    // А если есть определённое условие (например больше 30м по дистанции), то оно так же учитывается
    public IDistributablePoint GetPoint(float randomPointChance, Predicate<IDistributablePoint> predicate)
    {
        IDistributablePoint point = null;
        // Рандомно вычисляем рандомная ли ячейка
        if (UnityEngine.Random.value < randomPointChance)
        {
            return GetRandomPoint(predicate);
        }
        Cell cell = FindMostFreeCell(predicate);
        if (cell == null)
            return null;
        CalculateSuitablePoints(ref suitablePoints, cell, predicate);
        int randomSuitablePointIndex = UnityEngine.Random.Range(0, suitablePoints.Count);
        point = suitablePoints[randomSuitablePointIndex];
        suitablePoints.Clear();
        if (cell.FreePoints.Remove(point))
        {
            cell.busyPointsCount++;
        }
        return point;
    }

    // Выдаёт случайную точку из всех точек, подходящую под условие
    // Only a free point is taken, and it is occupied like any other handed-out point.
    private IDistributablePoint GetRandomPoint(Predicate<IDistributablePoint> predicate)
    {
        IDistributablePoint point = null;
        // Мы попробуем найти подходящую точку лишь определённое колличество раз, но это необходимо, если условия для случайной точки слишком жесткие
        // Иначе будет последствием зависания Unity
        int pointsCount = Mathf.Min(20, points.Count);
        for (int i = 0; i < pointsCount; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, points.Count);
            var randomPoint = points[randomIndex];
            if ((predicate is null || predicate(randomPoint)) && OccupyPoint(randomPoint))
            {
                point = randomPoint;
                break;
            }
        }
        return point;
    }

    // Эта функция вычисляет подходящие точки для условия, которое нам передали
    private void CalculateSuitablePoints(ref List<IDistributablePoint> suitablePoints, Cell cell, Predicate<IDistributablePoint> predicate)
    {
        suitablePoints.Clear();
        foreach (IDistributablePoint freePoint in cell.FreePoints)
        {
            if (predicate is null || predicate(freePoint))
                suitablePoints.Add(freePoint);
        }
    }

    // FindMostFreeCell
    private Cell FindMostFreeCell(Predicate<IDistributablePoint> predicate)
    {
        // В это списке мы будем хранить ячейки с одинаковым уровнем занятости, чтобы из них выбирать наиболее рандомную
        Cell cell;
        for (int i = 0; i < gridSize; i++)
        {
            for (int j = 0; j < gridSize; j++)
            {
                cell = map[i, j];
                // Если есть вхождение в регион (ячейка не может быть пустой)
                if (cell.FreePoints.Count > 0)
                {
                    // Если условие какое-то есть
                    if (predicate is not null)
                    {
                        // Если в ячейке нет подходящих под это условие точек, то мы пропускаем эту проверку
                        bool cellHasPredicatePoints = false;
                        foreach (IDistributablePoint point in cell.FreePoints)
                        {
                            if (predicate(point))
                            {
                                cellHasPredicatePoints = true;
                                break;
                            }
                        }
                        // Если не нашли среди свободных точек точки, пригодные для условия, то пропускаем.
                        if (!cellHasPredicatePoints)
                            continue;
                    }
                    // Мы пришли к этой стадии если условия выполнены и можно выводить ячейку как кандидата на лучшую ячейку
                    if (tempCells.Count == 0 || cell.Occupancy < tempCells[0].Occupancy)
                    {
                        tempCells.Clear();
                        tempCells.Add(cell);
                    }
                    else if (Mathf.Approximately(cell.Occupancy, tempCells[0].Occupancy))
                    {
                        tempCells.Add(cell);
                    }
                }
            }
        }
        if (tempCells.Count == 0)
            return null;
        var c = tempCells[UnityEngine.Random.Range(0, tempCells.Count)];
        tempCells.Clear();
        return c;
    }

    public bool FreePoint(IDistributablePoint point)
    {
        (int cellIndexX, int cellIndexZ) = GetCellIndices(point.Position.x, point.Position.z);
        Cell cell = map[cellIndexX, cellIndexZ];
        if (cell.FreePoints.Add(point))
        {
            cell.busyPointsCount--;
            return true;
        }
        return false;
    }

    public bool OccupyPoint(IDistributablePoint point)
    {
        Cell cell = PointToCell(point);
        if (cell.FreePoints.Remove(point))
        {
            cell.busyPointsCount++;
            return true;
        }
        return false;
    }

    public class Cell
    {
        public int busyPointsCount;
        public HashSet<IDistributablePoint> FreePoints { get; private set; }
        public int TotalPointsCount { get; private set; }
        /// <summary>
        /// Every cell gets the total count of all points as its denominator, so occupancy is
        /// proportional to busyPointsCount alone.
        /// </summary>
        public float Occupancy => (float)busyPointsCount / TotalPointsCount;

        public Cell(int gridSize, int totalPointsCount)
        {
            TotalPointsCount = totalPointsCount;
            // Capacity is twice the average points per cell, at least 8.
            int initialCapacity = totalPointsCount / (gridSize * gridSize) * 2;
            if (initialCapacity < 8)
                initialCapacity = 8;
            FreePoints = new HashSet<IDistributablePoint>(initialCapacity);
        }
    }
}
