// Stand-in for Unity's Selectable and ColorBlock: the base of interactive UI controls (interactable, transition, colours, selection).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public partial class Selectable : UIBehaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public Transition transition
        {
            get => m_Transition;
            set => m_Transition = value;
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        /// <summary>Interactable, and so is every canvas group above it.</summary>
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.AllAllow(transform, g => g.interactable);

        /// <summary>Makes this the selected object of the event system.</summary>
        public virtual void Select() => EventSystem.SetSelected(gameObject);

        /// <summary>Called when the event system selects this object.</summary>
        internal virtual void OnSelected() { }

        /// <summary>Called when the event system selects another object instead.</summary>
        internal virtual void OnDeselected() { }

        protected override void OnDisable()
        {
            if (EventSystem.SelectedObject == gameObject) EventSystem.SetSelected(null);
            base.OnDisable();
        }
    }
}
