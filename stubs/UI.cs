// Stand-in for Unity's UI (uGUI): Canvas, CanvasGroup, RectTransformUtility and UnityEngine.UI's
// Graphic, Image and RawImage (plain values, no drawing) — written from the game's callers.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { set => m_BlocksRaycasts = value; }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen-space overlay: a world point is already in screen pixels, so its x, y (the camera is not used).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of the drawn UI elements: a colour on a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : Behaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}
