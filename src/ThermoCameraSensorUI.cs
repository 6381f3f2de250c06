using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/// <summary>
/// UI for a thermo camera sensor; it shows the camera's render texture in a raw image.
/// </summary>
public class ThermoCameraSensorUI : SensorUI
{
    [Header("References")]
    [SerializeField][Tooltip("ref to the rawImage component")]private RawImage rawImage;

    /// <summary>
    /// initialize the Sensor ui: size it for fullscreen sensors and show the thermo camera texture
    /// </summary>
    /// <param name="sensorScript">the sensor this ui displays</param>
    public override void Initialize(Sensor sensorScript)
    {
        // Fullscreen sensors are shrunk to the canvas manager's minimized resolution.
        if(sensorScript.fullScreenSensor)
        {
            GetComponent<RectTransform>().sizeDelta = SensorUICanvasManager.Instance.minimizedRes;
        }
        // Only a ThermoCamera supplies a texture; any other sensor leaves the raw image unchanged.
        if (sensorScript is ThermoCamera)
        {
            ThermoCamera script = (ThermoCamera)sensorScript;
            rawImage.texture = script.renderTexture;
        }
    }
}
