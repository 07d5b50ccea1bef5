// Type shells for the engine stand-in, to be filled from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed partial class Sprite : Object
    {
    }
    public partial class Texture : Object
    {
    }
    public sealed partial class Texture2D : Texture
    {
    }
    public partial class RenderTexture : Texture
    {
    }
    public sealed partial class Mesh : Object
    {
    }
    public partial class Material : Object
    {
    }
    public sealed partial class Shader : Object
    {
    }
    public sealed partial class AudioClip : Object
    {
    }
    public partial class AssetBundle : Object
    {
    }
    public partial class Renderer : Component
    {
    }
    public partial class MeshRenderer : Renderer
    {
    }
    public partial class SkinnedMeshRenderer : Renderer
    {
    }
    public sealed partial class SpriteRenderer : Renderer
    {
    }
    public sealed partial class LineRenderer : Renderer
    {
    }
    public sealed partial class MeshFilter : Component
    {
    }
    public sealed partial class Camera : Behaviour
    {
    }
    public sealed partial class Light : Behaviour
    {
    }
    public partial class Animator : Behaviour
    {
    }
    public sealed partial class AudioSource : Behaviour
    {
    }
    public partial class Collider : Component
    {
    }
    public partial class BoxCollider : Collider
    {
    }
    public partial class Rigidbody : Component
    {
    }
    public sealed partial class CanvasGroup : Behaviour
    {
    }
    public sealed partial class GraphicsBuffer : IDisposable { public void Dispose() { } }
    public partial struct BoneWeight
    {
    }
    public sealed partial class GUIStyle
    {
    }
    public sealed partial class Canvas : Behaviour
    {
    }
    public sealed partial class ParticleSystem : Component
    {
    }
    public sealed partial class ParticleSystemRenderer : Renderer
    {
    }
    public sealed partial class TrailRenderer : Renderer
    {
    }
    [Serializable] public partial class Gradient
    {
    }
    [Serializable] public partial struct GradientAlphaKey
    {
    }
    [Serializable] public partial struct GradientColorKey
    {
    }
    [Serializable] public partial class AnimationCurve
    {
    }
    [Serializable] public partial struct Keyframe
    {
    }
    [Serializable] public partial class RectOffset
    {
    }
    public partial struct RaycastHit
    {
    }
    public partial class LODGroup : Component
    {
    }
    public sealed partial class MaterialPropertyBlock
    {
    }
    public sealed partial class CapsuleCollider : Collider
    {
    }
    public partial class Joint : Component
    {
    }
    public static partial class ImageConversion
    {
    }
    public static partial class GUI
    {
    }
    public static partial class GUILayout
    {
    }
    public static partial class Physics
    {
    }
    public partial struct LayerMask
    {
    }
    public static partial class ColorUtility
    {
    }
    public static partial class SystemInfo
    {
    }
    public static partial class Graphics
    {
    }
    public static partial class PlayerPrefs
    {
    }
    public static partial class RenderSettings
    {
    }
    public static partial class RectTransformUtility
    {
    }
    public enum MeshTopology
    {
    }
    public enum TextureFormat
    {
    }
    public enum TextureWrapMode
    {
    }
    public enum FilterMode
    {
    }
    public enum LightType
    {
    }
    public enum LightShadows
    {
    }
    public enum FontStyle
    {
    }
    public enum SpriteMeshType
    {
    }
    public enum RenderTextureFormat
    {
    }
    public enum RenderTextureReadWrite
    {
    }
    public enum CameraClearFlags
    {
    }
    public enum LineAlignment
    {
    }
    public enum LineTextureMode
    {
    }
    public enum AudioRolloffMode
    {
    }
    public enum ParticleSystemStopBehavior
    {
    }
    public enum ParticleSystemShapeType
    {
    }
    public enum ParticleSystemSimulationSpace
    {
    }
    public enum ParticleSystemRenderMode
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum VertexAttributeFormat
    {
    }
    public enum VertexAttribute
    {
    }
    public enum GraphicsDeviceType
    {
    }
    public enum ShadowCastingMode
    {
    }
    public enum BlendMode
    {
    }
    public enum CullMode
    {
    }
    public enum CompareFunction
    {
    }
    public enum ShaderPropertyType
    {
    }
    public enum IndexFormat
    {
    }
    public partial struct SubMeshDescriptor
    {
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
    }
    public partial class AudioMixer : Object
    {
    }
}

namespace UnityEngine.PostProcessing
{
    public partial class ColorGradingModel
    {
        [Serializable] public partial struct Settings
        {
        }
    }
    public partial class PostProcessingBehaviour : MonoBehaviour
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

namespace MagicaCloth2
{
    public partial class MagicaCloth : MonoBehaviour
    {
    }
    public abstract partial class ColliderComponent : MonoBehaviour
    {
    }
    public partial class MagicaCapsuleCollider : ColliderComponent
    {
    }
}

namespace UnityEngine.Events
{
    [Serializable] public partial class UnityEvent
    {
    }
}
