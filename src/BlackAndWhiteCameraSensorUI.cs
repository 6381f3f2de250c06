/*
 * Hands a BlackAndWhiteCamera's render texture to a RawImage; for a full-screen sensor the panel
 * is first sized to the canvas manager's minimized resolution, and other sensor types leave the
 * image untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlackAndWhiteCameraSensorUI : SensorUI
{
    [Header("References")]
    [SerializeField]
    [Tooltip("ref to the rawImage component")]
    private RawImage rawImage;

    public override void Initialize(Sensor sensorScript)
    {
        if (sensorScript.fullScreenSensor)
            GetComponent<RectTransform>().sizeDelta = SensorUICanvasManager.Instance.minimizedRes;

        if (sensorScript is BlackAndWhiteCamera)
        {
            var castedScript = (BlackAndWhiteCamera)sensorScript;

            rawImage.texture = castedScript.renderTexture;
        }
    }
}
