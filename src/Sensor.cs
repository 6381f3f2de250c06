using UnityEngine;

/// <summary>
/// Base of every sensor on the robot. At Start it puts its SensorUI on the sensor canvas and
/// each frame it updates itself through UpdateSensor.
/// </summary>
public abstract class Sensor : MonoBehaviour
{
    [Header("Sensor")]
    public SensorDescription SensorInfo;

    [Tooltip("Full-screen sensors are listed in the canvas navigation bar and can be focused")]
    public bool fullScreenSensor;

    [Header("References")]
    [SerializeField]
    [Tooltip("Prefab of the UI that shows this sensor")]
    private SensorUI sensorUIPrefab;

    /// <summary>
    /// Subclasses set up what the UI reads (e.g. a render texture) before calling base.Start().
    /// </summary>
    protected virtual void Start()
    {
        SensorUICanvasManager canvasManager = SensorUICanvasManager.Instance;
        if (sensorUIPrefab == null || canvasManager == null)
        {
            return;
        }

        // Full-screen UIs start under SensorUIParent; the others go to the runtime parent if
        // there is one.
        Transform parent = canvasManager.SensorUIParent;
        if (!fullScreenSensor && canvasManager.RuntimeSensorUIParent != null)
        {
            parent = canvasManager.RuntimeSensorUIParent;
        }

        SensorUI sensorUI = Instantiate(sensorUIPrefab, parent);

        // Initialize gives full-screen UIs the minimized size, so it runs before UpdateSetup,
        // which may focus this UI at the maximized size.
        sensorUI.Initialize(this);

        if (fullScreenSensor)
        {
            canvasManager.navigationBar.Add(sensorUI.gameObject);
            canvasManager.UpdateSetup();
        }
    }

    private void Update()
    {
        UpdateSensor();
    }

    protected abstract void UpdateSensor();
}
