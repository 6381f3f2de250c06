/*
 * Points a camera at its own ARGB32 render texture, built in Start before the base sensor start
 * runs, so a sensor UI can show the image; the texture is released again on destroy.
 */
using UnityEngine;

public class BlackAndWhiteCamera : Sensor
{
    [Header("Cam settings")]
    [SerializeField]
    [Tooltip("The resolution of the camera")]
    private Vector2Int resolution;

    [Header("References")]
    [SerializeField]
    [Tooltip("Ref to the camera component")]
    private Camera camera;

    public RenderTexture renderTexture { get; private set; }

    protected override void Start()
    {
        // Each side becomes at least 10: 0x0 turns into 10x10, and 640x4 into 640x10.
        resolution = new Vector2Int(Mathf.Max(resolution.x, 10), Mathf.Max(resolution.y, 10));
        renderTexture = new RenderTexture(resolution.x, resolution.y, 16, RenderTextureFormat.ARGB32);
        renderTexture.Create();
        camera.targetTexture = renderTexture;

        base.Start();
    }

    private void OnDestroy()
    {
        // The texture's memory is not freed with the object, so it is released here.
        if (renderTexture != null) renderTexture.Release();
    }

    protected override void UpdateSensor()
    {

    }
}
