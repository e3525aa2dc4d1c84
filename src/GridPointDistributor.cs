using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GridPointDistributor
{
    [HideInInspector]
    public bool drawGridGizmo;

    private int detailLevelsCount;
    private const int baseGridSize = 2;
    private HashSet<IDistributablePoint>[,] grid;
    private int[][,] occupancyGrids;
    private int[][,] fakeOccupancyGrids;
    private bool useFakeOccupancy; // used for big-spawning-scale objects, for tests where we dont need collider, but need object to be placed
    private List<List<Vector2Int>> levelToSortedCellsByOccupancy;
    private List<List<Vector2Int>> levelToLeastOccupiedCells;
    private List<IDistributablePoint> suitablePoints;
    private System.Random random;
    private Bounds mapBounds;

    private Vector3 TerrainCenter => Terrain.activeTerrain.transform.position + Terrain.activeTerrain.terrainData.size / 2;
    private Vector3 TerrainExtents => Terrain.activeTerrain.terrainData.size;

    public void Initialize(List<IDistributablePoint> points, int maxBusyPointsCount, System.Random random = null, bool useFakeOccupancy = false)
    {
        Bounds mapBounds = new Bounds(TerrainCenter, TerrainExtents);
        Initialize(points, maxBusyPointsCount, mapBounds, random, useFakeOccupancy);
    }

    public void Initialize(List<IDistributablePoint> points, int maxBusyPointsCount, Bounds mapBounds, System.Random random = null, bool useFakeOccupancy = false)
    {
        this.mapBounds = mapBounds;
        if (random is not null)
            this.random = random;
        else
            this.random = new System.Random();
        this.useFakeOccupancy = useFakeOccupancy;

        // for each detail level there should be 2^detailLevel x 2^detailLevel cells on map
        // detail level for finest grid is calculated from root of maxBusyPointsCount, but rounded to power of 2
        int baseInRightDegreeSqrt = Mathf.CeilToInt(Mathf.Sqrt(maxBusyPointsCount));
        detailLevelsCount = 1;
        while (Mathf.Pow(2, detailLevelsCount) < baseInRightDegreeSqrt)
            detailLevelsCount++;
        int gridSize = (int)Mathf.Pow(2, detailLevelsCount);

        // Point sets exist only at the finest resolution; coarser levels keep counts alone.
        grid = new HashSet<IDistributablePoint>[gridSize, gridSize];
        for (int i = 0; i < gridSize; i++)
            for (int j = 0; j < gridSize; j++)
                grid[i, j] = new HashSet<IDistributablePoint>((int)Mathf.Max((float)points.Count / grid.Length * 2, 1));
        suitablePoints = new List<IDistributablePoint>((int)Mathf.Max((float)points.Count / grid.Length, 1) * 4);

        occupancyGrids = new int[detailLevelsCount][,];
        if (useFakeOccupancy)
            fakeOccupancyGrids = new int[detailLevelsCount][,];
        for (int i = 0; i < detailLevelsCount; i++)
        {
            // Level i has 2^(i+1) cells per side, so level 0 is 2x2 and the last level matches the
            // size of grid.
            int size = (int)Mathf.Pow(2, i + 1);
            occupancyGrids[i] = new int[size, size];
            if (useFakeOccupancy)
                fakeOccupancyGrids[i] = new int[size, size];
        }

        levelToSortedCellsByOccupancy = new List<List<Vector2Int>>();

        for (int i = 0; i < detailLevelsCount; i++)
            levelToSortedCellsByOccupancy.Add(new(4));

        levelToLeastOccupiedCells = new(detailLevelsCount);
        for (int i = 0; i < detailLevelsCount; i++)
            levelToLeastOccupiedCells.Add(new(4));

        // assigning cells to points according to their position
        foreach (IDistributablePoint point in points)
        {
            // Points outside mapBounds are clamped into border cells rather than dropped.
            Vector2Int cellIndex = GetCellIndex(detailLevelsCount - 1, point.Position.x, point.Position.z);
            grid[cellIndex.x, cellIndex.y].Add(point);
        }
    }

    /// <summary>
    /// Returns index of grid cell at the given detail level that contains position (x, z), clamped to the grid
    /// </summary>
    private Vector2Int GetCellIndex(int detailLevel, float x, float z)
    {
        int size = (int)Mathf.Pow(2, detailLevel + 1);
        // InverseLerp clamps to 0..1, so a position on the max edge yields size and needs the
        // clamp below.
        int cellIndexX = Mathf.FloorToInt(Mathf.InverseLerp(mapBounds.min.x, mapBounds.max.x, x) * size);
        int cellIndexZ = Mathf.FloorToInt(Mathf.InverseLerp(mapBounds.min.z, mapBounds.max.z, z) * size);
        return new Vector2Int(Mathf.Clamp(cellIndexX, 0, size - 1), Mathf.Clamp(cellIndexZ, 0, size - 1));
    }

    /// <summary>
    /// Returns point based on uniform distrubution + consideration of entities' density for map regions
    /// </summary>
    public IDistributablePoint GetPoint(Predicate<IDistributablePoint> predicate)
    {
        GetPoint(out IDistributablePoint point, 0, Vector2Int.zero, predicate);
        return point;
    }

    /// <param name="detailLevel">Level of examining data grid, representing 2^zeroDetailLevel x 2^zeroDetailLevel -size grid of everything on map
    /// zeroDetailLevel == 0 - corresponds 2x2 grid (i.e. biggest regions of the map)
    /// zeroDetailLevel == SelectedGridSize - corresponds to selected grid with points in it (i.e. most detailed map view)</param>
    /// <param name="cellIndex">Index of cell of grid of detail level to test, together with detailLevel allows to identify position of cell on map</param>
    // Suppose we have some grid of detail level i and we want to find a cell in it which has the least occupancy
    // We also have grid of detail level below, grid[i+1], and its cells allows us to understand total occupancy of cells from grid[i+1] that belongs to cell from grid[i]
    // So we have parent-child relation between cells from grid[i] and grid[i+1], 4 children to 1 parent
    // And if we chose one of the parent cells with the least occupancy, it doesn't mean we will find a child which has the least occupancy, there can be a cell from grid[i+1], which has the least occupancy, but is child for another cell from grid[i]
    // So we need to find many most occupancy-free children belonging to parent cell with least occupancy and examine them not going through grids of lower levels of detailing ("R" recursion part)
    // If the most occupancy-free child has no free points inside - not return, because some other sibling of it can have free points inside
    // And repeat finding more and more occupancy-free children of cell from grid above in hierarchy ("T" iteration part in cycle of sorted data)
    // Because we only need cell with least occupancy, we will also stop search if all children with the same occupancy as the least occupied one fail to yield free point
    private bool GetPoint(out IDistributablePoint point, int detailLevel, Vector2Int cellIndex, Predicate<IDistributablePoint> predicate)
    {
        // detailLevel equal to detailLevelsCount means cellIndex is already a cell of the finest
        // grid, one level past the last occupancy grid.
        if (detailLevel == detailLevelsCount)
        {
            if (useFakeOccupancy)
            {
                // An empty finest cell gets fake occupancy at every level so later searches rank
                // it lower instead of retrying it each time.
                if (grid[cellIndex.x, cellIndex.y].Count == 0)
                {
                    int curFakeOccupancyDetailLevel = detailLevel - 1;
                    fakeOccupancyGrids[curFakeOccupancyDetailLevel][cellIndex.x, cellIndex.y]++;
                    Vector2Int cellIndexToOccupy = cellIndex;
                    while (curFakeOccupancyDetailLevel > 0)
                    {
                        cellIndexToOccupy = DescendDetailLevel(cellIndexToOccupy, curFakeOccupancyDetailLevel);
                        curFakeOccupancyDetailLevel--;
                        fakeOccupancyGrids[curFakeOccupancyDetailLevel][cellIndexToOccupy.x, cellIndexToOccupy.y]++;
                    }
                }
            }

            // suitablePoints is a shared buffer, so this method is not reentrant across concurrent
            // calls.
            suitablePoints.Clear();
            foreach (IDistributablePoint ifp in grid[cellIndex.x, cellIndex.y])
                if (predicate is null || predicate.Invoke(ifp))
                    suitablePoints.Add(ifp);
            if (suitablePoints.Count > 0)
            {
                int indexOfChosenPoint = random.Next(0, suitablePoints.Count);
                point = suitablePoints[indexOfChosenPoint];
                // Only the point set is updated here; occupancy counts are raised by the callers
                // as the recursion unwinds, one per level.
                grid[cellIndex.x, cellIndex.y].Remove(point);
                return true;
            }
            else
            {
                point = null;
                return false;
            }
        }

        // The four children of cellIndex in the next finer grid; at level 0 with cell zero this
        // covers the whole 2x2 root grid.
        var (botLeftIndices, topRightIndices) = AscendDetailLevel(cellIndex);

        // indexing of cells in grid at final level of detail -------------------------------> x
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  0  |  1  |  2  |  3  |  4  |  5  |  6  |  7  |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  8  |  9  |  10 |  11 |  12 |  13 |  14 |  15 |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  16 |  17 |  18 |  19 |  20 |  21 |  22 |  23 |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  24 |  25 |  26 |  27 |  28 |  29 |  30 |  31 |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  32 |  33 |  34 |  35 |  36 |  37 |  38 |  39 |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  40 |  41 |  42 |  43 |  44 |  45 |  46 |  47 |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  48 |  49 |  50 |  51 |  52 |  53 |  54 |  55 |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |  56 |  57 |  58 |  59 |  60 |  61 |  62 |  63 |
        // +-----+-----+-----+-----+-----+-----+-----+-----+
        // |
        // V
        // z

        // indexing of its cells at pre-final level of detail 
        // +-----------+-----------+-----------+-----------+
        // |           |           |           |           |
        // |     0     |     1     |     2     |     3     |
        // |           |           |           |           |
        // +-----------+-----------+-----------+-----------+
        // |           |           |           |           |
        // |     4     |     5     |     6     |     7     |
        // |           |           |           |           |
        // +-----------+-----------+-----------+-----------+
        // |           |           |           |           |
        // |     8     |     9     |     10    |     11    |
        // |           |           |           |           |
        // +-----------+-----------+-----------+-----------+
        // |           |           |           |           |
        // |     12    |     13    |     14    |     15    |
        // |           |           |           |           |
        // +-----------+-----------+-----------+-----------+

        // indexing of its cells at pre-pre-final level of detail 
        // +-----------------------+-----------------------+
        // |                       |                       |
        // |           0           |           1           |
        // |                       |                       |
        // +-----------------------+-----------------------+
        // |                       |                       |
        // |           2           |           3           |
        // |                       |                       |
        // +-----------------------+-----------------------+

        List<Vector2Int> sourcePos = levelToSortedCellsByOccupancy[detailLevel];
        // Each level has its own reused buffer, so recursion into deeper levels does not overwrite
        // this level's list.
        sourcePos.Clear();

        for (int i = botLeftIndices.x; i <= topRightIndices.x; i++)
            for (int j = botLeftIndices.y; j <= topRightIndices.y; j++)
                sourcePos.Add(new Vector2Int(i, j));
        SortByCapacity(sourcePos, detailLevel);

        int i0 = 0;
        float curOccupancy = GetOccupancy(sourcePos[0], detailLevel);
        while (i0 < sourcePos.Count)
        {
            var tempCells = levelToLeastOccupiedCells[detailLevel];
            tempCells.Clear();

            int i1 = i0;
            curOccupancy = GetOccupancy(sourcePos[i0], detailLevel);
            // Cells are grouped by equal occupancy; the whole least occupied group is tried, in
            // random order, before moving on to the next one.
            while (i1 < sourcePos.Count && Mathf.Approximately(GetOccupancy(sourcePos[i1], detailLevel), curOccupancy))
            {
                tempCells.Add(sourcePos[i1]);
                i1++;
            }
            // example:
            // 1.0 1.2
            // 1.1 1.4
            // occupancies of all these cells = 0
            // we first find least occupied one (we chose random, but for example we has chosen 1.0)
            // we then need to perform IDistributablePoint search not only on 1.0, but also on other least occupied ones within tempCells list (i.e. 1.2, 1.1 and 1.2)
            while (tempCells.Count > 0)
            {
                int chosenPosIndex = random.Next(0, tempCells.Count);
                Vector2Int chosenPos = tempCells[chosenPosIndex];
                if (GetPoint(out point, detailLevel + 1, chosenPos, predicate))
                {
                    // Incremented only on success, so occupancy counts one per point actually
                    // handed out under this cell.
                    occupancyGrids[detailLevel][chosenPos.x, chosenPos.y]++;
                    return true;
                }
                tempCells.RemoveAt(chosenPosIndex);
            }
            i0 = i1;
            if (i0 < sourcePos.Count)
                curOccupancy = GetOccupancy(sourcePos[i0], detailLevel);
        }

        // No child at this level yielded a point matching the predicate.
        point = null;
        return false;
    }

    private (Vector2Int, Vector2Int) AscendDetailLevel(Vector2Int cellIndex)
    {
        // Ascending the detail level:
        // each cell at level i corresponds to 4 cells at level i+1
        // we know that we deal with square grid with indices 0-2^k, each dimension, one cell stores square - 2x2 part of grid below
        // so the bottom left cell index, is just twice more than present index (it should be < 2^k, which is true since we have 0 - 2^k range)
        // 2x2 cell then contains 1 cell of the level below and 3 more cells in positive x,z and diagonal direction by 1

        int GetFirstAscendNumber(int sourceNumber)
        {
            // Example: parent x 3 covers children x 6 and 7.
            return sourceNumber * baseGridSize;
        }

        int GetSecondAscendNumber(int sourceNumber)
        {
            return sourceNumber * baseGridSize + baseGridSize - 1;
        }

        Vector2Int botLeftIndices = new(GetFirstAscendNumber(cellIndex.x), GetFirstAscendNumber(cellIndex.y));
        Vector2Int topRightIndices = new(GetSecondAscendNumber(cellIndex.x), GetSecondAscendNumber(cellIndex.y));

        return (botLeftIndices, topRightIndices);
    }

    // maps cell of the given detail level to its parent cell at the coarser detail level above in hierarchy
    private Vector2Int DescendDetailLevel(Vector2Int cellIndex, int curDetailLevel)
    {
        // Example: at level 2 (8 cells per side), cell 5 has center 5.5/8, which maps to 2 in the
        // 4-wide grid, the same as 5 / 2.
        Vector2Int curGridMinMaxIndices = new(0, (int)Mathf.Pow(2, curDetailLevel + 1));
        float posX = Mathf.InverseLerp(curGridMinMaxIndices.x, curGridMinMaxIndices.y, cellIndex.x + .5f);
        float posY = Mathf.InverseLerp(curGridMinMaxIndices.x, curGridMinMaxIndices.y, cellIndex.y + .5f);

        int descendedLevel = curDetailLevel - 1;
        Vector2Int nextGridMinMaxIndices = new(0, (int)Mathf.Pow(2, descendedLevel + 1));
        int chosenCellIndexX = Mathf.FloorToInt(Mathf.Lerp(nextGridMinMaxIndices.x, nextGridMinMaxIndices.y, posX));
        int chosenCellIndexY = Mathf.FloorToInt(Mathf.Lerp(nextGridMinMaxIndices.x, nextGridMinMaxIndices.y, posY));
        return new(chosenCellIndexX, chosenCellIndexY);
    }

    /// <summary>
    /// Put object, which was previously got and occupied, back to free points
    /// and decrease occupancy of its cells on every detail level
    /// </summary>
    public bool FreePoint(IDistributablePoint point)
    {
        var cellIndexes = GetCellIndex(detailLevelsCount - 1, point.Position.x, point.Position.z);
        // Add returns false for a point that is already free, so counts are decreased only once
        // per occupied point.
        if (grid[cellIndexes.x, cellIndexes.y].Add(point))
        {
            // occupancy
            var cellIndexes0 = cellIndexes;
            for (int dl = detailLevelsCount - 1; dl >= 0; dl--)
            {
                // Counts are decreased from the finest level up to level 0, mirroring OccupyPoint.
                occupancyGrids[dl][cellIndexes0.x, cellIndexes0.y]--;
                if (dl > 0)
                    cellIndexes0 = DescendDetailLevel(cellIndexes0, dl);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Occupy(mark) as displayed/doing something else, remove from lists (grids etc, that make point occupapied by level)
    /// Lists are necessary to reflect actual state of map (grid) and to make other function act properly
    /// </summary>
    public bool OccupyPoint(IDistributablePoint point)
    {
        var cellIndexes0 = GetCellIndex(detailLevelsCount - 1, point.Position.x, point.Position.z);
        // Remove fails for a point not currently free, which prevents counting it twice.
        if (grid[cellIndexes0.x, cellIndexes0.y].Remove(point))
        {
            // occupancy => +1 by levels
            var cellIndexes = cellIndexes0;
            for (int dl = detailLevelsCount - 1; dl >= 0; dl--)
            {
                if (dl < detailLevelsCount - 1)
                    cellIndexes = DescendDetailLevel(cellIndexes, dl + 1);
                occupancyGrids[dl][cellIndexes.x, cellIndexes.y]++;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses classic swap approach (bubble sort)
    /// </summary>
    public void SortByCapacity(List<Vector2Int> sortedCellsByOccupancy, int detailLevel)
    {
        int n = sortedCellsByOccupancy.Count;
        bool hasSwapped;
        do
        {
            hasSwapped = false;
            for (int i = 1; i < n; i++)
            {
                Vector2Int first = sortedCellsByOccupancy[i - 1], second = sortedCellsByOccupancy[i];
                var firstOccupancy = GetOccupancy(first, detailLevel);
                var secondOccupancy = GetOccupancy(second, detailLevel);
                // Stable sort, so cells with equal occupancy keep their row-major order; the
                // random choice among ties happens in GetPoint.
                if (firstOccupancy.CompareTo(secondOccupancy) > 0)
                {
                    Swap(sortedCellsByOccupancy, i - 1, i);
                    hasSwapped = true;
                }
            }
            // After each pass the largest remaining value is in its final place, so the scan
            // shortens by one.
            n--;
        } while (hasSwapped);
    }

    private float GetOccupancy(Vector2Int cellIndex, int detailLevel)
    {
        float result = occupancyGrids[detailLevel][cellIndex.x, cellIndex.y];
        if (useFakeOccupancy)
            result += fakeOccupancyGrids[detailLevel][cellIndex.x, cellIndex.y];
        return result;
    }

    private static void Swap(List<Vector2Int> sortedCellsByOccupancy, int i, int j)
    {
        Vector2Int temp = sortedCellsByOccupancy[i];
        sortedCellsByOccupancy[i] = sortedCellsByOccupancy[j];
        sortedCellsByOccupancy[j] = temp;
    }
}
