/*
 * Streams terrain around the drill: each frame it fills grid cells within a horizontal radius of
 * the drill, from the top row down to a distance below the drill, handling each cell at most once.
 * Stone cells take hit points and resources from layered Perlin noise seeded per run. Station rows
 * get modules and elevators instead, and cells in a circular chamber around the core stay empty.
 * Near the target depth it spawns the core, and destroyed blocks are pooled and reported through
 * OnBlockDestroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer;
using VContainer.Unity;

public class BlockGenerator : MonoBehaviour
{
    [Header("Configs")]
    [SerializeField] private Block _blockPrefab;
    [SerializeField] private BlockConfig _stoneConfig;
    [SerializeField] private int _baseStoneHp = 1;

    [Header("Stations")]
    [SerializeField] private GameObject _stationPrefab;
    [SerializeField] private StationElevator _elevatorPrefab;
    [SerializeField] private float _elevatorYOffset = -0.5f;
    [SerializeField] private int _stationCount = 4;
    [SerializeField] private int _stationWidthBlocks = 3;
    [SerializeField] private int _stationHeightBlocks = 2;
    [SerializeField] private bool _spawnSurfaceStation = true;

    [Header("Earth Core")]
    [SerializeField] private EarthCore _corePrefab;
    [SerializeField] private int _coreApproachMeters = 8;
    [SerializeField] private int _coreRadiusBlocks = 21;
    [SerializeField] private int _chamberCeilingOffset = 4;

    [Header("Noise Layers")]
    [SerializeField] private HardnessLayerData[] _hardnessLayers;
    [SerializeField] private ResourceLayerData[] _resourceLayers;
    [SerializeField] private int _horizontalRadiusBlocks = 15;

    [Header("Grid Settings")]
    [SerializeField] private Transform _drillTransform;
    [SerializeField] private float _blockSize = 1f;
    [SerializeField] private Transform _spawnRoot;
    [SerializeField] private int _prewarmRows = 20;
    [SerializeField] private float _spawnAheadDistance = 15f;

    /// <summary>
    /// Inactive blocks awaiting reuse; a block enters the pool only through ReturnToPool when it
    /// raises OnDestroyed.
    /// </summary>
    private readonly Queue<Block> _pool = new();
    /// <summary>
    /// Start rows of pending station bands, shallowest first, consumed as generation reaches each
    /// one.
    /// </summary>
    private readonly Queue<int> _stationSpawnRows = new();
    /// <summary>
    /// Every stone cell ever handled, including skipped chamber cells, so mined cells are never
    /// refilled.
    /// </summary>
    private readonly HashSet<Vector2Int> _generatedCells = new();
    /// <summary>
    /// Maps each row of a station band to that band; these rows get no stone.
    /// </summary>
    private readonly Dictionary<int, StationBand> _stationRowLookup = new();
    private readonly List<StationBand> _activeStations = new();

    /// <summary>
    /// Set only in Start, so every later scan begins at the same top row; rows grow downward into
    /// negative Y.
    /// </summary>
    private int _topGeneratedRowY;
    private int _minGeneratedRowY;
    /// <summary>
    /// Widest column range generated so far, used for elevator bounds; the sentinels let the first
    /// GenerateArea call overwrite them.
    /// </summary>
    private int _minGeneratedGridX = int.MaxValue;
    private int _maxGeneratedGridX = int.MinValue;

    private int _coreSurfaceRowY;
    private int _coreRowY;
    private int _coreGridX;
    private bool _isCoreSpawned;
    private EarthCore _spawnedCore;

    private Vector2 _seedOffset;
    private IObjectResolver _resolver;
    private DepthTracker _depthTracker;
    public event Action<ResourceConfig> OnBlockDestroyed;

    /// <summary>
    /// Wherever this layer's noise exceeds Threshold the cell takes Hp; later layers in the array
    /// override earlier ones.
    /// </summary>
    [Serializable]
    public struct HardnessLayerData
    {
        public int Hp;
        public float Scale;
        public float Threshold;
        public Vector2 Offset;
    }

    /// <summary>
    /// Same scheme as the hardness layers, but it picks the resource overlay, and the last matching
    /// layer wins.
    /// </summary>
    [Serializable]
    public struct ResourceLayerData
    {
        public ResourceConfig Resource;
        public float Scale;
        public float Threshold;
        public Vector2 Offset;
    }

    /// <summary>
    /// A strip of _stationHeightBlocks rows running downward from StartRowY; modules are spawned
    /// lazily, per index, as the generated width grows.
    /// </summary>
    private class StationBand
    {
        public int StartRowY;
        public float CenterY;
        public bool HasElevator;
        public readonly HashSet<int> SpawnedModuleIndices = new();
        public StationElevator Elevator;
    }

    [Inject]
    public void Construct(IObjectResolver resolver, DepthTracker depthTracker)
    {
        _resolver = resolver;
        _depthTracker = depthTracker;
    }

    private void Start()
    {
        // A random offset into the Perlin plane gives each run a different layout; every noise
        // sample adds it.
        _seedOffset = new Vector2(UnityEngine.Random.Range(0f, 10000f), UnityEngine.Random.Range(0f, 10000f));

        // With TargetDepth 100, UnitsPerMeter 1 and block size 1, the core surface is row -100,
        // and with radius 21 the core centre row is -121.
        _coreSurfaceRowY = -Mathf.RoundToInt(_depthTracker.TargetDepth * _depthTracker.UnitsPerMeter / _blockSize);
        _coreRowY = _coreSurfaceRowY - _coreRadiusBlocks;

        if (_spawnSurfaceStation)
        {
            // The surface station covers rows _stationHeightBlocks down to 1, above ground row 0,
            // and has no elevator.
            _topGeneratedRowY = _stationHeightBlocks;
            CreateStationBand(_topGeneratedRowY, false);
        }
        else
        {
            _topGeneratedRowY = 0;
        }

        CalculateStationRows();
        _depthTracker.OnDepthChanged += HandleDepthChanged;

        int horizontalAnchor = WorldToGridX(_drillTransform.position.x);
        _minGeneratedRowY = _topGeneratedRowY;

        // Prewarms from the top row down to row -(_prewarmRows - 1), e.g. rows 2 to -19 for 20
        // prewarm rows and a two-row surface station.
        int bottomRow = -_prewarmRows + 1;
        GenerateArea(
            horizontalAnchor - _horizontalRadiusBlocks,
            horizontalAnchor + _horizontalRadiusBlocks,
            _topGeneratedRowY,
            bottomRow
        );
    }

    private void OnDestroy()
    {
        _depthTracker.OnDepthChanged -= HandleDepthChanged;
    }

    private void Update()
    {
        int horizontalAnchor = WorldToGridX(_drillTransform.position.x);
        int minX = horizontalAnchor - _horizontalRadiusBlocks;
        int maxX = horizontalAnchor + _horizontalRadiusBlocks;

        // Targets rows _spawnAheadDistance world units below the drill, but never above the lowest
        // row already generated. Each frame therefore re-walks every generated row, and the cell
        // set and station lookup skip finished work.
        int minRowY = Mathf.FloorToInt((_drillTransform.position.y - _spawnAheadDistance) / _blockSize);

        if (minRowY > _minGeneratedRowY)
        {
            minRowY = _minGeneratedRowY;
        }

        GenerateArea(minX, maxX, _topGeneratedRowY, minRowY);
    }

    private void HandleDepthChanged(int currentDepth, int targetDepth)
    {
        // Runs once, when depth comes within _coreApproachMeters of the target: with target 100
        // and approach 8, depth 92 spawns the core.
        if (_isCoreSpawned || currentDepth < (targetDepth - _coreApproachMeters))
            return;

        _isCoreSpawned = true;
        // The core column is locked to the drill's column at this moment; until then, chamber
        // checks follow the drill's current column.
        _coreGridX = WorldToGridX(_drillTransform.position.x);

        var spawnPos = new Vector3(_coreGridX * _blockSize, _coreRowY * _blockSize, 0f);
        _spawnedCore = _resolver.Instantiate(_corePrefab, spawnPos, Quaternion.identity, _spawnRoot);
        _spawnedCore.BeginApproachSequence();
    }

    private void CalculateStationRows()
    {
        _stationSpawnRows.Clear();
        if (_stationCount <= 0) return;

        // Spaces stations evenly between the surface and the target: 4 stations over depth 100
        // gives a step of 20, so rows -20, -40, -60 and -80 at one unit per metre.
        float step = (float)_depthTracker.TargetDepth / (_stationCount + 1);
        for (int i = 1; i <= _stationCount; i++)
        {
            int rowY = -Mathf.RoundToInt(step * i * _depthTracker.UnitsPerMeter / _blockSize);
            _stationSpawnRows.Enqueue(rowY);
        }
    }

    private void GenerateArea(int minX, int maxX, int maxRowY, int minRowY)
    {
        if (minRowY < _minGeneratedRowY)
        {
            _minGeneratedRowY = minRowY;
        }

        if (minX < _minGeneratedGridX) _minGeneratedGridX = minX;
        if (maxX > _maxGeneratedGridX) _maxGeneratedGridX = maxX;

        for (int rowY = maxRowY; rowY >= minRowY; rowY--)
        {
            // Runs before the lookup, so a band whose first row is this row is registered in time
            // to replace its stone.
            EnsureStationBandForRow(rowY);

            if (_stationRowLookup.TryGetValue(rowY, out StationBand activeBand))
            {
                ExpandStationHorizontally(activeBand, minX, maxX);
                // Station rows skip the cell loop, so their cells are never added to
                // _generatedCells.
                continue;
            }

            for (int gridX = minX; gridX <= maxX; gridX++)
            {
                var gridPos = new Vector2Int(gridX, rowY);

                if (!_generatedCells.Add(gridPos))
                    continue;

                if (IsInsideCoreChamber(gridX, rowY))
                    continue;

                SpawnBlockAt(gridX, rowY);
            }
        }
    }

    private bool IsInsideCoreChamber(int gridX, int gridY)
    {
        // The chamber radius is the core radius plus the ceiling offset. With 21 and 4, cells
        // within 25 blocks of the core centre stay open, so the empty space begins 4 rows above
        // the core's surface row.
        int coreX = _isCoreSpawned ? _coreGridX : WorldToGridX(_drillTransform.position.x);
        int rSquared = (_coreRadiusBlocks + _chamberCeilingOffset) * (_coreRadiusBlocks + _chamberCeilingOffset);

        int dx = gridX - coreX;
        int dy = gridY - _coreRowY;

        return (dx * dx + dy * dy) <= rSquared;
    }


    private void EnsureStationBandForRow(int rowY)
    {
        // Only the shallowest pending station is checked; it is created once the top-down walk
        // reaches its start row.
        if (_stationSpawnRows.Count == 0 || rowY > _stationSpawnRows.Peek())
            return;

        int stationStartRow = _stationSpawnRows.Dequeue();
        CreateStationBand(stationStartRow, true);
    }

    private void CreateStationBand(int startRowY, bool hasElevator)
    {
        // Start row 2 with height 2 covers rows 2 and 1, so the centre is at 1.5 block units.
        float centerY = (startRowY - (_stationHeightBlocks - 1) * 0.5f) * _blockSize;
        var band = new StationBand { StartRowY = startRowY, CenterY = centerY, HasElevator = hasElevator };
        _activeStations.Add(band);

        for (int rowOffset = 0; rowOffset < _stationHeightBlocks; rowOffset++)
            _stationRowLookup[startRowY - rowOffset] = band;
    }

    private void ExpandStationHorizontally(StationBand band, int minX, int maxX)
    {
        float moduleWidth = _stationWidthBlocks * _blockSize;

        // Covers the generated width plus one module on each side. With width 3, block size 1 and
        // columns -15..15, modules -6..6 are spawned, each centred at (index + 0.5) × 3.
        int minModule = Mathf.FloorToInt(minX * _blockSize / moduleWidth) - 1;
        int maxModule = Mathf.CeilToInt(maxX * _blockSize / moduleWidth) + 1;

        for (int moduleIndex = minModule; moduleIndex <= maxModule; moduleIndex++)
        {
            if (!band.SpawnedModuleIndices.Add(moduleIndex))
                continue;

            float centerX = (moduleIndex + 0.5f) * moduleWidth;

            _resolver.Instantiate(
                _stationPrefab,
                new Vector3(centerX, band.CenterY, 0f),
                Quaternion.identity,
                _spawnRoot
            );
        }

        // Only bands taken from the station queue get an elevator. Its bounds span the edge of
        // every column generated so far and widen as generation spreads.
        if (!band.HasElevator) return;

        float leftBound = (_minGeneratedGridX - 0.5f) * _blockSize;
        float rightBound = (_maxGeneratedGridX + 0.5f) * _blockSize;

        if (band.Elevator == null)
        {
            float elevatorY = band.CenterY + _elevatorYOffset;
            var elevatorPos = new Vector3(_drillTransform.position.x, elevatorY, 0f);

            band.Elevator = _resolver.Instantiate(
                _elevatorPrefab,
                elevatorPos,
                Quaternion.identity,
                _spawnRoot
            );
            band.Elevator.Initialize(leftBound, rightBound);
        }
        else
        {
            band.Elevator.UpdateBounds(leftBound, rightBound);
        }
    }

    private void SpawnBlockAt(int gridX, int gridY)
    {
        float worldX = gridX * _blockSize;
        float worldY = gridY * _blockSize;

        var block = GetFromPool();

        int hp = DetermineStoneHp(worldX, worldY);
        var resource = DetermineResource(worldX, worldY);

        block.Initialize(_stoneConfig, hp, resource);
        block.transform.position = new Vector3(worldX, worldY, 0f);
    }

    private int WorldToGridX(float worldX)
    {
        return Mathf.RoundToInt(worldX / _blockSize);
    }

    private int DetermineStoneHp(float x, float y)
    {
        // Each layer whose noise exceeds its threshold overwrites hp, so array order settles
        // overlaps: layers with hp 2 and hp 3 that both pass give 3, not 5.
        int hp = _baseStoneHp;
        foreach (var layer in _hardnessLayers)
        {
            float noise = Mathf.PerlinNoise(
                x * layer.Scale + layer.Offset.x + _seedOffset.x,
                y * layer.Scale + layer.Offset.y + _seedOffset.y);

            if (noise > layer.Threshold)
                hp = layer.Hp;
        }

        return hp;
    }

    private ResourceConfig DetermineResource(float x, float y)
    {
        // Null means plain stone, and Block then hides its overlay.
        ResourceConfig resource = null;
        foreach (var layer in _resourceLayers)
        {
            float noise = Mathf.PerlinNoise(
                x * layer.Scale + layer.Offset.x + _seedOffset.x,
                y * layer.Scale + layer.Offset.y + _seedOffset.y);

            if (noise > layer.Threshold)
                resource = layer.Resource;
        }

        return resource;
    }

    private Block GetFromPool()
    {
        if (_pool.TryDequeue(out var pooledBlock))
        {
            pooledBlock.gameObject.SetActive(true);
            return pooledBlock;
        }

        var newBlock = _resolver.Instantiate(_blockPrefab, _spawnRoot, false);
        // Subscribed once per instance, at creation, so a reused block keeps a single handler.
        newBlock.OnDestroyed += ReturnToPool;
        return newBlock;
    }

    private void ReturnToPool(Block instance)
    {
        // Reports the resource before deactivating, so CurrencyService can credit the block's
        // mineral reward.
        OnBlockDestroyed?.Invoke(instance.Resource);
        instance.gameObject.SetActive(false);
        _pool.Enqueue(instance);
    }
}
