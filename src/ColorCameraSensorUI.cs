/*
 * Displays a ColorCamera's render texture in a RawImage, shrinking the panel to the minimized
 * resolution when the sensor is full-screen; a sensor of another type sets no texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorCameraSensorUI : SensorUI
{
    [Header("References")]
    [SerializeField]
    [Tooltip("ref to the rawImage component")]
    private RawImage rawImage;

    public override void Initialize(Sensor sensorScript)
    {
        if (sensorScript.fullScreenSensor)
            GetComponent<RectTransform>().sizeDelta = SensorUICanvasManager.Instance.minimizedRes;

        if (sensorScript is ColorCamera)
        {
            var castedScript = (ColorCamera)sensorScript;

            rawImage.texture = castedScript.renderTexture;
        }
    }
}
