// Stand-in for UnityEngine.EventSystems: the pointer and drag handler interfaces and the event data
// the host passes to them (no raycasting; the host decides what is under the pointer) — written from
// the game's callers.
namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        /// <summary>Screen position of the pointer (pixels).</summary>
        public Vector2 position { get; set; }
        /// <summary>The camera of the pressed UI; null on a screen-space overlay canvas.</summary>
        public Camera pressEventCamera { get; }
    }
}
