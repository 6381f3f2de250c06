using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sensor inventory: a panel with one or more grids of cells that collected sensors are
/// dragged onto (see SensorDrag). A sensor covers size.y cells across and size.x cells down,
/// starting at its top-left cell.
/// </summary>
public class SensorSwapUI : MonoBehaviour
{
    /// <summary>
    /// One cell of a grid: its anchor (whose position is the cell centre) and the sensor holding it.
    /// </summary>
    public class CellData
    {
        public Transform anchor;
        public Sensor sensor;
    }

    [Serializable]
    public class GridSetup
    {
        public int width;
        public int height;
        [Tooltip("width * height cells, row by row from the top-left, CellSize apart")]
        public Transform[] cells;
    }

    public static SensorSwapUI Instance { get; private set; }

    [Header("References")]
    [SerializeField] private GameObject panel;
    [SerializeField] private GridSetup[] gridSetups;
    [SerializeField][Tooltip("Parent of the collected sensor items")] private Transform inventoryArea;
    [SerializeField] private SensorDrag itemPrefab;

    [Header("Grid")]
    [Tooltip("The side of a cell in pixels")]
    public float CellSize = 64f;
    [SerializeField] private Color freeColor = new Color(1f, 1f, 1f, 0.25f);
    [SerializeField] private Color heldColor = new Color(1f, 0.6f, 0f, 0.6f);

    private CellData[][,] grids;

    private void Awake()
    {
        Instance = this;

        // Grids are indexed [x, y] with y going down, as SensorDrag reads them.
        grids = new CellData[gridSetups.Length][,];
        for (int i = 0; i < gridSetups.Length; i++)
        {
            GridSetup setup = gridSetups[i];
            grids[i] = new CellData[setup.width, setup.height];
            for (int y = 0; y < setup.height; y++)
            {
                for (int x = 0; x < setup.width; x++)
                {
                    grids[i][x, y] = new CellData { anchor = setup.cells[y * setup.width + x] };
                }
            }
        }
    }

    private void Start()
    {
        RefreshIndicators();
    }

    public void ToggleUI()
    {
        panel.SetActive(!panel.activeSelf);
    }

    /// <summary>
    /// Adds an item for the sensor to the inventory area; a null sensor is ignored.
    /// </summary>
    public void AddSensorsToInventory(Sensor sensor)
    {
        if (sensor == null)
        {
            return;
        }

        SensorDrag item = Instantiate(itemPrefab, inventoryArea);
        item.Initialize(sensor);
        SensorManager.Instance?.PickupSensor(sensor);
    }

    public Vector2 GetVisualSize(Sensor sensor)
    {
        return new Vector2(sensor.SensorInfo.size.y, sensor.SensorInfo.size.x) * CellSize;
    }

    /// <summary>
    /// Finds the grid cell whose square contains the screen point.
    /// </summary>
    public bool TryGetCell(Vector2 screenPos, Sensor sensor, out CellData[,] grid, out int x, out int y)
    {
        float halfCell = CellSize * 0.5f;
        return FindCell(cell => Mathf.Abs(screenPos.x - cell.anchor.position.x) <= halfCell
            && Mathf.Abs(screenPos.y - cell.anchor.position.y) <= halfCell, out grid, out x, out y);
    }

    /// <summary>
    /// The centre of the cells the sensor covers when its top-left cell is (x, y).
    /// </summary>
    public Vector3 GetSnappedItemCenterWorldPosition(CellData[,] grid, int x, int y, Sensor sensor)
    {
        Vector2Int size = sensor.SensorInfo.size;
        // For size (2,1) and CellSize 50 the centre lies 0 right and 25 down from the top-left cell.
        return grid[x, y].anchor.position + new Vector3((size.y - 1) * CellSize * 0.5f, -(size.x - 1) * CellSize * 0.5f, 0f);
    }

    /// <summary>
    /// Places the sensor with its top-left cell at (x, y) when all its cells lie inside the grid
    /// and are free or its own; otherwise nothing changes and false is returned.
    /// </summary>
    public bool CommitPlacementOnly(Sensor sensor, CellData[,] grid, int x, int y)
    {
        int across = sensor.SensorInfo.size.y;
        int down = sensor.SensorInfo.size.x;
        if (x < 0 || y < 0 || x + across > grid.GetLength(0) || y + down > grid.GetLength(1))
        {
            return false;
        }

        for (int cx = x; cx < x + across; cx++)
        {
            for (int cy = y; cy < y + down; cy++)
            {
                if (grid[cx, cy].sensor != null && grid[cx, cy].sensor != sensor)
                {
                    return false;
                }
            }
        }

        LiftSensor(sensor);
        for (int cx = x; cx < x + across; cx++)
        {
            for (int cy = y; cy < y + down; cy++)
            {
                grid[cx, cy].sensor = sensor;
            }
        }
        return true;
    }

    public bool IsSensorPlaced(Sensor sensor)
    {
        return TryGetSensorPlacement(sensor, out _, out _, out _);
    }

    /// <summary>
    /// Finds the grid and top-left cell of a placed sensor.
    /// </summary>
    public bool TryGetSensorPlacement(Sensor sensor, out CellData[,] grid, out int x, out int y)
    {
        return FindCell(cell => sensor != null && cell.sensor == sensor, out grid, out x, out y);
    }

    /// <summary>
    /// The first matching cell; rows are scanned from the top and each row from the left, so for
    /// a placed sensor the first hit is its top-left cell.
    /// </summary>
    private bool FindCell(Func<CellData, bool> match, out CellData[,] grid, out int x, out int y)
    {
        foreach (CellData[,] candidate in grids)
        {
            for (int cy = 0; cy < candidate.GetLength(1); cy++)
            {
                for (int cx = 0; cx < candidate.GetLength(0); cx++)
                {
                    if (match(candidate[cx, cy]))
                    {
                        grid = candidate;
                        x = cx;
                        y = cy;
                        return true;
                    }
                }
            }
        }

        grid = null;
        x = -1;
        y = -1;
        return false;
    }

    /// <summary>
    /// Frees every cell the sensor holds.
    /// </summary>
    public void LiftSensor(Sensor sensor)
    {
        foreach (CellData[,] grid in grids)
        {
            foreach (CellData cell in grid)
            {
                if (cell.sensor == sensor)
                {
                    cell.sensor = null;
                }
            }
        }
    }

    /// <summary>
    /// Tints each cell's Image as free or held.
    /// </summary>
    public void RefreshIndicators()
    {
        foreach (CellData[,] grid in grids)
        {
            foreach (CellData cell in grid)
            {
                Image image = cell.anchor.GetComponent<Image>();
                if (image != null)
                {
                    image.color = cell.sensor != null ? heldColor : freeColor;
                }
            }
        }
    }
}
