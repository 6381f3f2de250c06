/*
 * Makes a sensor icon draggable between sensor grids, snapping it to cells while dragging and
 * showing a tooltip after a hover delay. Initialize sizes and fills the icon from the swap UI.
 * OnBeginDrag records the starting parent, position and grid placement, then lifts the sensor out.
 * OnDrag looks up a cell from the icon's first-cell position and snaps to it. OnEndDrag commits
 * that cell or calls Return to restore the start, and isDragging pauses the hover timer
 * throughout.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class SensorDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Sensor sensor;
    public Image icon;

    private Transform startParent;
    private Vector3 startPos;
    private RectTransform rt;

    /// <summary>
    /// Read through the singleton on every access, so SensorSwapUI.Instance must exist before any
    /// of these methods run.
    /// </summary>
    private SensorSwapUI ui => SensorSwapUI.Instance;
    private Vector3 previewWorldPos;
    /// <summary>
    /// Cell found by the latest OnDrag; previewGrid, previewX and previewY are only meaningful
    /// while hasPreviewSnap is true.
    /// </summary>
    private bool hasPreviewSnap = false;
    private SensorSwapUI.CellData[,] previewGrid;
    private int previewX, previewY;
    /// <summary>
    /// Cell the sensor held when the drag began, used by Return to put it back and by OnEndDrag to
    /// tell whether it moved; false for a sensor that was not placed.
    /// </summary>
    private bool hasStartPlacement = false;
    private SensorSwapUI.CellData[,] startGrid;
    private int startX, startY;
    [Header("Tooltip")]
    [SerializeField] private GameObject tooltipObject;
    [SerializeField] private TMP_Text sensorNameText;
    [SerializeField] private TMP_Text sensorDescriptionText;

    [SerializeField] private float hoverDelay = 1.25f;                 // seconds to hold before showing
    private float hoverTimer;
    private bool isHovering;
    private bool isDragging;

    public void Initialize(Sensor sensorData)
    {
        sensor = sensorData;

        sensorNameText.text = sensor.SensorInfo.name;
        sensorDescriptionText.text = sensor.SensorInfo.description;

        rt = (RectTransform)transform;
        // center anchoring so local X/Y are symmetric
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.localScale = Vector3.one;
        rt.localRotation = Quaternion.identity;

        rt.sizeDelta = ui.GetVisualSize(sensor);

        if (icon != null)
        {
            icon.sprite = sensor.SensorInfo.icon;
        }

        if (tooltipObject != null)
        {
            tooltipObject.SetActive(false);
        }
    }
    private void Update()
    {
        // The timer only advances while hovered and not dragging; with the default 1.25 s delay at
        // 60 fps the tooltip appears after about 75 frames.
        if (!isHovering || isDragging) return;

        hoverTimer += Time.deltaTime;
        if (hoverTimer >= hoverDelay && tooltipObject != null && !tooltipObject.activeSelf)
        {
            tooltipObject.SetActive(true);
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isDragging) return;

        // show only if sensor is placed
        if (!ui.IsSensorPlaced(sensor)) return;

        isHovering = true;
        hoverTimer = 0f;
        // tooltip will popup in Update after hoverDelay
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ResetTooltip();
    }
    private void ResetTooltip()
    {
        isHovering = false;
        hoverTimer = 0f;
        if (tooltipObject != null)
            tooltipObject.SetActive(false);
    }

    // ---------------- Drag ----------------
    public void OnBeginDrag(PointerEventData e)
    {
        isDragging = true;
        ResetTooltip();
        startParent = transform.parent;
        startPos = transform.position;
        // Queried before LiftSensor, so it records where the sensor sat before being lifted.
        hasStartPlacement = ui.TryGetSensorPlacement(sensor, out startGrid, out startX, out startY);

        rt = (RectTransform)transform;
        // Reparenting to the root with worldPositionStays true keeps the icon where it is on
        // screen while letting it move over every grid.
        transform.SetParent(ui.transform.root, true);
        rt.sizeDelta = ui.GetVisualSize(sensor);

        ui.LiftSensor(sensor);
        ui.RefreshIndicators();
        hasPreviewSnap = false;
    }

    public void OnDrag(PointerEventData e)
    {
        // Uses the pointer's screen position as the icon's position, keeping the icon's own z.
        Vector3 world = e.position;
        world.z = rt.position.z;
        rt.position = world;

        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(
            e.pressEventCamera,
            GetTopLeftCellCenterWorldPosition()
        );

        // The lookup uses the top-left cell's center rather than the icon center, so a multi-cell
        // sensor snaps by its first cell; with no cell found the icon simply follows the pointer.
        if (ui.TryGetCell(screenPos, sensor, out var grid, out int gx, out int gy))
        {
            hasPreviewSnap = true;
            previewGrid = grid;
            previewX = gx;
            previewY = gy;

            // this is the final center we want for highlight + commit
            previewWorldPos = ui.GetSnappedItemCenterWorldPosition(grid, gx, gy, sensor);

            rt.position = previewWorldPos;
        }
        else
        {
            hasPreviewSnap = false;
        }
    }

    public void OnEndDrag(PointerEventData e)
    {
        if (hasPreviewSnap)
        {
            // The icon is parented to the cell anchor before committing; if the commit fails,
            // Return reparents it to the start.
            transform.SetParent(previewGrid[previewX, previewY].anchor, true);
            rt.position = previewWorldPos;
            if (ui.CommitPlacementOnly(sensor, previewGrid, previewX, previewY))
            {
                // The click sound plays only for a sensor that was already placed and landed on a
                // different grid or cell.
                if (hasStartPlacement &&
                    (startGrid != previewGrid || startX != previewX || startY != previewY) &&
                    AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlaySfx("ButtonClick");
                }
            }
            else
            {
                Return();
            }
        }
        else
        {
            Return();
        }

        // Runs on success and failure alike, so indicators and the snap flag never carry over into
        // the next drag.
        ui.RefreshIndicators();
        hasPreviewSnap = false;
        isDragging = false;
    }

    /// <summary>
    /// Returns the icon to where the drag began, and a placed sensor to the cells it held.
    /// </summary>
    private void Return()
    {
        transform.SetParent(startParent);
        transform.position = startPos;
        // An icon that was never placed only goes back to its starting parent and position.
        if (hasStartPlacement) ui.CommitPlacementOnly(sensor, startGrid, startX, startY);
        ui.RefreshIndicators();
    }
    // ---------------- Geometry ----------------
    private Vector3 GetTopLeftCellCenterWorldPosition()
    {
        // UI sprite is authored with h:size.y, w:size.x
        float localHeight = sensor.SensorInfo.size.y * ui.CellSize;
        float localWidth = sensor.SensorInfo.size.x * ui.CellSize;

        // center -> top-left of item bounds
        Vector3 p = rt.position;
        p.x -= localHeight * 0.5f;
        p.y += localWidth * 0.5f;

        // top-left -> first cell center
        p.x += ui.CellSize * 0.5f;
        p.y -= ui.CellSize * 0.5f;

        return p;
    }

}
