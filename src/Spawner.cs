/*
 * Spawns and unspawns scene objects near the camera from pooled data records placed on a square
 * grid over the active terrain. Each record registers itself in every grid cell its positions fall
 * in. Each time the update timer expires, Update checks the visibility of records in the block of
 * cells around the camera's cell, spawning visible ones and unspawning hidden ones through the
 * derived class. Cells the camera has left stay tracked until none of their records has a spawned
 * object. Derived classes supply sizes, visibility, positions and the actual spawn and unspawn,
 * and take records with PullFromPool and return them with PushToPool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telranex;

/// <summary>
/// The self-referencing constraints let the nested record class reach the concrete spawner through
/// Singleton&lt;TSpawner&gt;.Instance and cast itself to TSpawnObjectData, and new() lets
/// PullFromPool create records when the pool is empty.
/// </summary>
public abstract class Spawner<TSpawner, TSpawnObjectData, TSpawnObject> : Singleton<TSpawner>
    where TSpawner : Spawner<TSpawner, TSpawnObjectData, TSpawnObject>
    where TSpawnObjectData : Spawner<TSpawner, TSpawnObjectData, TSpawnObject>.SpawnObjectData, new()
{
    [Serializable]
    public abstract class SpawnObjectData
    {
        /// <summary>
        /// Cells this record is currently added to in the spawner's map;
        /// RecalculateOccupiedMapCells and Clear use it to remove the record from exactly those
        /// cells.
        /// </summary>
        public List<Vector2Int> OccupiedMapCells { get; private set; } = new List<Vector2Int>();
        public TSpawnObject spawnedObject;
        /// <summary>
        /// Spawned state comes only from spawnedObject being non-null, so every path that unspawns
        /// must reset it to default.
        /// </summary>
        public bool IsObjectSpawned => spawnedObject != null;


        public abstract bool CheckVisibility();

        public abstract void FillPositions(ref List<Vector3> positions);

        /// <summary>
        /// Moves the record in the grid: it is removed from the cells it last occupied,
        /// FillPositions supplies its world positions, and it is added to the cell of each
        /// position. Two positions in the same cell list that cell twice in OccupiedMapCells, while
        /// the map's HashSet holds the record once.
        /// </summary>
        public void RecalculateOccupiedMapCells()
        {
            //clear previous cells 
            if (OccupiedMapCells.Count > 0)
            {
                foreach (Vector2Int vec in OccupiedMapCells)
                    Singleton<TSpawner>.Instance.map[vec.x, vec.y].Remove(this as TSpawnObjectData);
            }
            OccupiedMapCells.Clear();

            // The shared static list is filled by the derived FillPositions and cleared after use,
            // so each call starts from an empty list without allocating.
            FillPositions(ref tempGlobalPositions);
            foreach (Vector3 p in tempGlobalPositions)
            {
                // Example: with mapSize 4 over x from 0 to 1000, a position at x 600 gives
                // InverseLerp 0.6, times 4 is 2.4, so column 2.
                Vector2Int cell = Singleton<TSpawner>.Instance.GlobalToLocal(p);
                Singleton<TSpawner>.Instance.map[cell.x, cell.y].Add(this as TSpawnObjectData);
                OccupiedMapCells.Add(cell);
            }
            tempGlobalPositions.Clear();
        }

        /// <summary>
        /// Detaches the record from the spawner: its object leaves both lookups and the record
        /// leaves every grid cell, without calling the derived UnspawnObject.
        /// </summary>
        public void Clear()
        {
            if (spawnedObject != null)
            {
                Singleton<TSpawner>.Instance.SpawnObjectToData.Remove(spawnedObject);
                Singleton<TSpawner>.Instance.SpawnedObjects.Remove(spawnedObject);
                spawnedObject = default;
            }

            //clear previous cells 
            if (OccupiedMapCells.Count > 0)
            {
                foreach (Vector2Int vec in OccupiedMapCells)
                    Singleton<TSpawner>.Instance.map[vec.x, vec.y].Remove(this as TSpawnObjectData);
            }
            OccupiedMapCells.Clear();
        }

        /// <summary>
        /// Static in a generic nested class, so one list exists per closed spawner type and all its
        /// records share it.
        /// </summary>
        static List<Vector3> tempGlobalPositions = new List<Vector3>(); //to avoid garbage
    }

    private const float updateCycleDuration = 0.1f;
    /// <summary>
    /// Ticked with Time.deltaTime in Update; each expiry runs one camera-cell and visibility pass
    /// and restarts the timer.
    /// </summary>
    private Timer updateTimer = new Timer(updateCycleDuration, 0f);
    /// <summary>
    /// Holds records returned by PushToPool for reuse by PullFromPool.
    /// </summary>
    private HashSet<TSpawnObjectData> dataPool; //expensive to create/destroy
    protected abstract void InitializeSpawner();
    protected abstract void OnSpawnerDestroy();
    protected abstract void OnInitialized();
    protected abstract void FillPool();
    protected abstract int GetMaxObjectsCount();
    protected abstract float GetGraphicRangeMaximum();
    protected abstract void OnUpdate();
    protected abstract void SpawnObject(TSpawnObjectData spawnObjectData, out TSpawnObject spawnObject);
    protected abstract void UnspawnObject(TSpawnObject spawnObject);
    /// <summary>
    /// Records currently in use, pulled and not yet pushed back; RecalculateMapGrid re-registers
    /// each of them in the new grid.
    /// </summary>
    public HashSet<TSpawnObjectData> SpawnDatas { get; private set; }
    /// <summary>
    /// Maps a spawned object back to its record; it and SpawnedObjects change together on spawn,
    /// unspawn, PushToPool and Clear.
    /// </summary>
    public Dictionary<TSpawnObject, TSpawnObjectData> SpawnObjectToData { get; private set; }
    public HashSet<TSpawnObject> SpawnedObjects { get; private set; } //to fast query
    /// <summary>
    /// A record enters on unspawn and leaves on spawn or on PushToPool.
    /// </summary>
    protected HashSet<TSpawnObjectData> UnspawnObjectsInRange { get; private set; } //stores only unspawned objects in range
    /// <summary>
    /// Square grid of record sets indexed by x cell then z cell, mapSize by mapSize; each record
    /// sits in every cell listed in its OccupiedMapCells.
    /// </summary>
    private HashSet<TSpawnObjectData>[,] map;
    private HashSet<TSpawnObjectData> objectsToSpawn = new HashSet<TSpawnObjectData>();
    private HashSet<TSpawnObjectData> objectsToUnspawn = new HashSet<TSpawnObjectData>();
    /// <summary>
    /// Records pulled since the last Update; their cells are computed at the start of the next
    /// Update.
    /// </summary>
    private HashSet<TSpawnObjectData> delayedGridRecalcDatas = new HashSet<TSpawnObjectData>();
    private Bounds mapBounds;
    int mapSize;
    /// <summary>
    /// Cells outside the current block that may still hold spawned objects; ProcessOldCells
    /// unspawns hidden ones there and drops a cell once none of its records is spawned.
    /// </summary>
    private HashSet<Vector2Int> cellsToStopProcessing = new HashSet<Vector2Int>();
    private HashSet<Vector2Int> tempCells = new HashSet<Vector2Int>();
    Vector2Int prevCameraCellPosition;
    bool isCameraInitialized;
    /// <summary>
    /// Last value of GetGraphicRangeMaximum; Update rebuilds the grid when the current value
    /// differs.
    /// </summary>
    float prevGraphicRangeMaximum;

    /// <summary>
    /// The bounds are built from this center with the terrain size, so the grid spans from the
    /// terrain's position to position plus size on each axis.
    /// </summary>
    private Vector3 MapCenter => Terrain.activeTerrain.transform.position + Terrain.activeTerrain.terrainData.size / 2;
    private Vector3 MapExtents => Terrain.activeTerrain.terrainData.size;
    private bool HasCamera => CameraUtils.MainCamera != null;
    /// <summary>
    /// Falls back to the origin without a main camera; Update itself returns early in that case.
    /// </summary>
    private Vector3 CameraPosition => HasCamera ? CameraUtils.MainCamera.transform.position : Vector3.zero;


    /// <summary>
    /// The grid and collections are created before InitializeSpawner and FillPool, since
    /// PullFromPool and PushToPool write into SpawnDatas, dataPool and the other sets.
    /// </summary>
    protected override void OnSingletonInitialize()
    {
        prevGraphicRangeMaximum = GetGraphicRangeMaximum();
        int maxObjectsCount = GetMaxObjectsCount();
        InitializeMapGrid();

        SpawnedObjects = new HashSet<TSpawnObject>(maxObjectsCount);
        SpawnDatas = new HashSet<TSpawnObjectData>(maxObjectsCount);
        SpawnObjectToData = new Dictionary<TSpawnObject, TSpawnObjectData>(maxObjectsCount);
        UnspawnObjectsInRange = new HashSet<TSpawnObjectData>(maxObjectsCount);
        dataPool = new HashSet<TSpawnObjectData>(maxObjectsCount);

        InitializeSpawner();

        FillPool();

        OnInitialized();
    }

    protected override void OnSingletonDestroy()
    {
        OnSpawnerDestroy();
    }


    /// <summary>
    /// Cells per side are the longer terrain side divided by the graphic range, floored, at least
    /// 1. Example: a 1000 by 800 terrain with range 250 gives 4, so 16 cells; a range above 1000
    /// gives 0, raised to 1. Each cell set is presized to twice the integer share of the maximum
    /// object count, at least 2: 100 objects over 16 cells gives 6, times 2 is 12.
    /// </summary>
    private void InitializeMapGrid()
    {
        int maxObjectsCount = GetMaxObjectsCount();
        mapSize = Mathf.FloorToInt(Mathf.Max(MapExtents.x, MapExtents.z) / GetGraphicRangeMaximum());
        if (mapSize < 1) mapSize = 1;
        int totalCellsCount = mapSize * mapSize;
        map = new HashSet<TSpawnObjectData>[mapSize, mapSize];
        for (int i = 0; i < mapSize; i++)
            for (int j = 0; j < mapSize; j++)
                map[i, j] = new HashSet<TSpawnObjectData>(Mathf.Max(maxObjectsCount / totalCellsCount *2, 2)); //at least 2
        mapBounds = new Bounds(MapCenter, MapExtents);
    }

    /// <summary>
    /// Rebuilds the grid for a new graphic range and re-registers all active records in it. Every
    /// cell outside the block around the camera is marked for stop processing, because records
    /// spawned under the old grid may lie anywhere; ProcessOldCells later drops the cells with no
    /// spawned object.
    /// </summary>
    private void RecalculateMapGrid()
    {
        InitializeMapGrid();

        //recheckVisibility
        Vector2Int curCameraCellPosition = GlobalToLocal(CameraPosition);
        prevCameraCellPosition = curCameraCellPosition;
        cellsToStopProcessing.Clear();

        var (minCellIndexes, maxCellIndexes) = GetCellsAroundCenter(prevCameraCellPosition);
        for (int i = 0; i < mapSize; i++)
            for (int j = 0; j < mapSize; j++)
                if (i < minCellIndexes.x || i > maxCellIndexes.x || j < minCellIndexes.y || j > maxCellIndexes.y)
                    cellsToStopProcessing.Add(new Vector2Int(i, j));

        foreach (var data in SpawnDatas)
        {
            // The old cell indices belong to the replaced map and may exceed the new mapSize, so
            // they are dropped instead of being removed from the new map.
            data.OccupiedMapCells.Clear();
            data.RecalculateOccupiedMapCells();
        }
    }

    /// <summary>
    /// InverseLerp clamps to 0..1, so positions outside the bounds map to an edge cell, and Min
    /// keeps the far edge, where the product equals mapSize, in the last cell: x at 1000 with
    /// mapSize 4 gives 4, stored as 3.
    /// </summary>
    private Vector2Int GlobalToLocal(Vector3 globalPosition)
    {
        int x = Mathf.Min(Mathf.FloorToInt(Mathf.InverseLerp(mapBounds.min.x, mapBounds.max.x, globalPosition.x) * mapSize), mapSize - 1);
        int y = Mathf.Min(Mathf.FloorToInt(Mathf.InverseLerp(mapBounds.min.z, mapBounds.max.z, globalPosition.z) * mapSize), mapSize - 1);
        return new Vector2Int(x, y);
    }

    /// <summary>
    /// Returns the world center of a cell at the bounds' center height: with mapSize 4 over
    /// 0..1000, cell 1 gives 1.5 / 4 = 0.375, so x is 375.
    /// </summary>
    private Vector3 LocalToGlobal(Vector2Int localPosition)
    {
        float normalizedX = (localPosition.x + 0.5f) / mapSize;
        float normalizedY = (localPosition.y + 0.5f) / mapSize;

        float x = Mathf.Lerp(mapBounds.min.x, mapBounds.max.x, normalizedX);
        float y = Mathf.Lerp(mapBounds.min.z, mapBounds.max.z, normalizedY);
        return new Vector3(x, mapBounds.center.y, y);
    }

    /// <summary>
    /// The order matters: grid rebuild, then deferred cell registration, then on timer expiry the
    /// camera-cell update, old-cell processing and visibility pass, and finally OnUpdate every
    /// frame.
    /// </summary>
    private void Update()
    {
        if (!HasCamera) return;

        // The first frame with a camera only records its cell, so no block counts as left on that
        // frame.
        if (!isCameraInitialized)
        {
            prevCameraCellPosition = GlobalToLocal(CameraPosition);
            isCameraInitialized = true;
        }

        if (GetGraphicRangeMaximum() != prevGraphicRangeMaximum)
        {
            prevGraphicRangeMaximum = GetGraphicRangeMaximum();
            RecalculateMapGrid();
        }

        if (delayedGridRecalcDatas.Count > 0)
        {
            foreach (var data in delayedGridRecalcDatas)
                data.RecalculateOccupiedMapCells();
            delayedGridRecalcDatas.Clear();
        }

        updateTimer.Tick(Time.deltaTime);
        if (updateTimer.Expired)
        {
            updateTimer.Restart();
            Vector2Int curCameraCellPosition = GlobalToLocal(CameraPosition);
            UpdateCameraCell(curCameraCellPosition);
            ProcessOldCells();
            UpdateCellsAroundCamera(curCameraCellPosition);
            // Saved after the pass, since UpdateCameraCell compares against the previous cell and
            // reads the block around it.
            prevCameraCellPosition = curCameraCellPosition;
        }

        OnUpdate();
    }

    /// <summary>
    /// Every record in the block around the given cell is checked; visible unspawned ones are
    /// spawned and hidden spawned ones unspawned. The sets gather a record that occupies several
    /// cells only once and defer the changes, since unspawning calls RecalculateOccupiedMapCells,
    /// which edits the map cell sets being enumerated.
    /// </summary>
    private void UpdateCellsAroundCamera(Vector2Int centralCell)
    {
        var (minCellIndexes, maxCellIndexes) = GetCellsAroundCenter(centralCell);
        for (int i = minCellIndexes.x; i <= maxCellIndexes.x; i++)
        {
            for (int j = minCellIndexes.y; j <= maxCellIndexes.y; j++)
            {
                foreach (var spawnData in map[i, j])
                {
                    if (spawnData.CheckVisibility())
                    {
                        if (!spawnData.IsObjectSpawned)
                        {
                            objectsToSpawn.Add(spawnData);
                        }
                    }
                    else if (spawnData.IsObjectSpawned)
                    {
                        objectsToUnspawn.Add(spawnData);
                    }
                }
            }
        }

        if (objectsToSpawn.Count > 0)
        {
            foreach (TSpawnObjectData spawnData in objectsToSpawn)
                SpawnObject(spawnData);
            objectsToSpawn.Clear();
        }

        if (objectsToUnspawn.Count > 0)
        {
            foreach (TSpawnObjectData spawnData in objectsToUnspawn)
                UnspawnObject(spawnData);
            objectsToUnspawn.Clear();
        }
    }

    /// <summary>
    /// A cell stays tracked while any of its records has a spawned object, visible or not, so later
    /// passes check it again; cells with none are removed through tempCells because a set cannot
    /// change while it is enumerated.
    /// </summary>
    private void ProcessOldCells()
    {
        if (cellsToStopProcessing.Count > 0)
        {
            foreach (var cell in cellsToStopProcessing)
            {
                bool removeCell = true;
                foreach (var data in map[cell.x, cell.y]) 
                {
                    if (data.IsObjectSpawned)
                    {
                        removeCell = false;
                        if (!data.CheckVisibility())
                            objectsToUnspawn.Add(data);
                    }
                }

                if (removeCell) tempCells.Add(cell);
            }

            foreach (var cell in tempCells)
                cellsToStopProcessing.Remove(cell);
            tempCells.Clear();

            if (objectsToUnspawn.Count > 0)
            {
                foreach (TSpawnObjectData spawnData in objectsToUnspawn)
                    UnspawnObject(spawnData);
                objectsToUnspawn.Clear();
            }
        }
    }

    /// <summary>
    /// When the camera changes cell, the non-empty cells of the old block are marked and then every
    /// cell of the new block is unmarked, so only cells left behind remain. Example: moving from
    /// cell (5,5) to (6,5) leaves column 4, rows 4 to 6, marked.
    /// </summary>
    private void UpdateCameraCell(Vector2Int curCameraCellPosition)
    {
        if (curCameraCellPosition != prevCameraCellPosition)
        {
            var (minCellIndexes, maxCellIndexes) = GetCellsAroundCenter(prevCameraCellPosition);
            for (int i = minCellIndexes.x; i <= maxCellIndexes.x; i++)
                for (int j = minCellIndexes.y; j <= maxCellIndexes.y; j++)
                    if (map[i, j].Count > 0)
                        cellsToStopProcessing.Add(new Vector2Int(i, j));

            (minCellIndexes, maxCellIndexes) = GetCellsAroundCenter(curCameraCellPosition);
            for (int i = minCellIndexes.x; i <= maxCellIndexes.x; i++)
                for (int j = minCellIndexes.y; j <= maxCellIndexes.y; j++)
                    cellsToStopProcessing.Remove(new Vector2Int(i, j));
        }
    }

    /// <summary>
    /// Returns a block of up to 3 by 3 cells clamped to the grid. At the low edge it shifts inward:
    /// center 0 gives 0..2. At the high edge it is cut: center 4 with mapSize 5 gives 3..4. With
    /// mapSize 1 it is only cell 0.
    /// </summary>
    private (Vector2Int minCellIndexes, Vector2Int maxCellIndexes) GetCellsAroundCenter(Vector2Int centralCell)
    {
        Vector2Int minCellIndexes = new Vector2Int(Mathf.Clamp(centralCell.x - 1, 0, mapSize - 1),
                                                   Mathf.Clamp(centralCell.y - 1, 0, mapSize - 1));
        Vector2Int maxCellIndexes = new Vector2Int(Mathf.Clamp(minCellIndexes.x + 2, 0, mapSize - 1),
                                                   Mathf.Clamp(minCellIndexes.y + 2, 0, mapSize - 1));
        return (minCellIndexes, maxCellIndexes);
    }

    /// <summary>
    /// Reuses an arbitrary pooled record or creates one and marks it active. Its grid registration
    /// waits for the next Update, after the caller has set it up for FillPositions.
    /// </summary>
    protected TSpawnObjectData PullFromPool()
    {
        TSpawnObjectData data;
        if (dataPool.Count > 0)
        {
            data = dataPool.FirstOrDefault();
            dataPool.Remove(data);
        }
        else
        {
            data = new TSpawnObjectData();
        }

        delayedGridRecalcDatas.Add(data);
        SpawnDatas.Add(data);
        return data;
    }

    /// <summary>
    /// The record's object leaves the lookups, Clear removes the record from all grid cells, and
    /// the record moves from the active sets to the pool; the derived UnspawnObject is not called.
    /// </summary>
    protected void PushToPool(TSpawnObjectData spawnObjectData)
    {
        if (spawnObjectData.IsObjectSpawned)
        {
            SpawnedObjects.Remove(spawnObjectData.spawnedObject);
            SpawnObjectToData.Remove(spawnObjectData.spawnedObject);
            spawnObjectData.spawnedObject = default;
        }
        spawnObjectData.Clear();

        dataPool.Add(spawnObjectData);
        SpawnDatas.Remove(spawnObjectData);
        UnspawnObjectsInRange.Remove(spawnObjectData);
        delayedGridRecalcDatas.Remove(spawnObjectData);
    }

    protected bool IsInPool(TSpawnObjectData spawnObjectData) => dataPool.Contains(spawnObjectData);

    protected bool IsObjectUnspawnedInRange(TSpawnObjectData spawnObjectData) => UnspawnObjectsInRange.Contains(spawnObjectData);

    /// <summary>
    /// Returns true only when this call spawned the object.
    /// </summary>
    public bool SpawnObjectIfVisible(TSpawnObjectData spawnObjectData)
    {
        spawnObjectData.CheckVisibility();

        if (spawnObjectData.CheckVisibility() && !spawnObjectData.IsObjectSpawned)
        {
            SpawnObject(spawnObjectData);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The derived overload writes the new object straight into spawnData.spawnedObject; the
    /// indexer assignment replaces any earlier mapping for that object.
    /// </summary>
    private void SpawnObject(TSpawnObjectData spawnData)
    {
        SpawnObject(spawnData, out spawnData.spawnedObject);
        SpawnedObjects.Add(spawnData.spawnedObject);
        SpawnObjectToData[spawnData.spawnedObject] = spawnData;
        UnspawnObjectsInRange.Remove(spawnData);
    }

    /// <summary>
    /// The derived unspawn runs first, while the object is still referenced. If the record is not
    /// in the pool afterwards, the lookups are cleared and the record is re-registered in the grid,
    /// so later passes can spawn it again.
    /// </summary>
    private void UnspawnObject(TSpawnObjectData spawnData)
    {
        UnspawnObjectsInRange.Add(spawnData);
        UnspawnObject(spawnData.spawnedObject);
        if (!IsInPool(spawnData))
        {
            SpawnObjectToData.Remove(spawnData.spawnedObject);
            SpawnedObjects.Remove(spawnData.spawnedObject);
            spawnData.spawnedObject = default;
            spawnData.RecalculateOccupiedMapCells();
        }
    }


   
}
