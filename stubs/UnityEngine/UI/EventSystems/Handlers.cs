// Stand-in for Unity's event handler interfaces (UnityEngine.EventSystems) that UI objects and scripts implement.
namespace UnityEngine.EventSystems
{
    public partial interface IEventSystemHandler { }

    public partial interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public partial interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public partial interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }

    public partial interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public partial interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public partial interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public partial interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}
