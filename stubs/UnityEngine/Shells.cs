// Type shells for the engine stand-in, to be filled from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed partial class CanvasGroup : Behaviour
    {
    }
    public sealed partial class Canvas : Behaviour
    {
    }
    [Serializable] public partial class RectOffset
    {
    }
    public static partial class RectTransformUtility
    {
    }
}

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
    }
    public partial interface IEventSystemHandler
    {
    }
    public partial interface IPointerClickHandler : IEventSystemHandler
    {
    }
    public partial interface IPointerDownHandler : IEventSystemHandler
    {
    }
    public partial interface IPointerUpHandler : IEventSystemHandler
    {
    }
    public partial interface IPointerEnterHandler : IEventSystemHandler
    {
    }
    public partial interface IPointerExitHandler : IEventSystemHandler
    {
    }
    public partial interface IScrollHandler : IEventSystemHandler
    {
    }
    public partial interface IDragHandler : IEventSystemHandler
    {
    }
    public partial class BaseEventData
    {
    }
    public partial class PointerEventData : BaseEventData
    {
    }
    public partial class EventSystem : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
    }
    public abstract partial class MaskableGraphic : Graphic
    {
    }
    public partial class Image : MaskableGraphic
    {
    }
    public partial class Selectable : UIBehaviour
    {
    }
    public partial class Button : Selectable
    {
    }
    public partial class ScrollRect : UIBehaviour
    {
    }
    public partial class RawImage : MaskableGraphic
    {
    }
    public partial class LayoutElement : UIBehaviour
    {
    }
    public abstract partial class LayoutGroup : UIBehaviour
    {
    }
    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }
    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
    public partial class GridLayoutGroup : LayoutGroup
    {
    }
    public partial class ContentSizeFitter : UIBehaviour
    {
    }
    public partial class AspectRatioFitter : UIBehaviour
    {
    }
    public partial class RectMask2D : UIBehaviour
    {
    }
    public partial class Mask : UIBehaviour
    {
    }
    public partial class Scrollbar : Selectable
    {
    }
    [Serializable] public partial struct ColorBlock
    {
    }
    public partial class Shadow : UIBehaviour
    {
    }
    public partial class Outline : Shadow
    {
    }
    public static partial class LayoutRebuilder
    {
    }
}

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
    }
    public partial class TextMeshProUGUI : TMP_Text
    {
    }
    public partial class TMP_FontAsset : ScriptableObject
    {
    }
    public partial class TMP_InputField : Selectable
    {
    }
    public partial class TextMeshPro : TMP_Text
    {
    }
    public static partial class ShaderUtilities
    {
    }
}

namespace UnityEngine.Events
{
    [Serializable] public partial class UnityEvent
    {
    }
}
