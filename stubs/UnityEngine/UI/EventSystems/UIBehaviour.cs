// Stand-in for Unity's UIBehaviour: the base of the UI components, with the engine messages as overridable methods.
namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;

        /// <summary>The RectTransform of this object; a UI component turns a plain Transform into one, as in Unity.</summary>
        internal RectTransform OwnRect => transform as RectTransform ?? (RectTransform)gameObject.AddComponentShell(typeof(RectTransform));
    }
}
