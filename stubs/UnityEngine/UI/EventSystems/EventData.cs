// Stand-in for Unity's event data (BaseEventData, PointerEventData) handed to the handler interfaces.
namespace UnityEngine.EventSystems
{
    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        /// <summary>Pointer position in screen pixels.</summary>
        public Vector2 position { get; set; }
        /// <summary>Pointer movement since the last event, in screen pixels.</summary>
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        /// <summary>The object the pointer is over (during exit events, the one it is leaving).</summary>
        public GameObject pointerEnter { get; set; }
        /// <summary>The camera of the canvas the press happened on (null for an overlay canvas).</summary>
        public Camera pressEventCamera { get; set; }
    }
}
