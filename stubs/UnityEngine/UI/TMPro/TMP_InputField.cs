// Stand-in for TextMeshPro's TMP_InputField: an editable text with focus, submit/cancel keys and its events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable, IPointerDownHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private RectTransform m_TextViewport;
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private TMP_FontAsset m_GlobalFontAsset;
        [SerializeField] private float m_GlobalPointSize = 14f;
        [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private string m_Text = "";
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [NonSerialized] private bool m_AllowInput;
        [NonSerialized] private bool m_WasCanceled;
        [NonSerialized] private string m_OriginalText = "";

        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set { m_TextComponent = value; UpdateLabel(); }
        }

        /// <summary>Shown instead of the text while the text is empty.</summary>
        public Graphic placeholder
        {
            get => m_Placeholder;
            set { m_Placeholder = value; UpdateLabel(); }
        }

        /// <summary>The font of the text and of a text placeholder.</summary>
        public TMP_FontAsset fontAsset
        {
            get => m_GlobalFontAsset;
            set
            {
                m_GlobalFontAsset = value;
                if (m_TextComponent != null) m_TextComponent.font = value;
                if (m_Placeholder is TMP_Text p) p.font = value;
            }
        }

        /// <summary>The font size of the text and of a text placeholder.</summary>
        public float pointSize
        {
            get => m_GlobalPointSize;
            set
            {
                m_GlobalPointSize = value;
                if (m_TextComponent != null) m_TextComponent.fontSize = value;
                if (m_Placeholder is TMP_Text p) p.fontSize = value;
            }
        }

        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                if (value == ContentType.Password) m_InputType = InputType.Password;
                UpdateLabel();
            }
        }

        public InputType inputType
        {
            get => m_InputType;
            set { m_InputType = value; UpdateLabel(); }
        }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

        /// <summary>The text; setting a different one raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        /// <summary>Whether the field has the keyboard.</summary>
        public bool isFocused => m_AllowInput;

        /// <summary>Whether the last edit ended with Escape (the text then went back to what it was).</summary>
        public bool wasCanceled => m_WasCanceled;

        /// <summary>Gives the field the keyboard (and the selection).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (EventSystem.SelectedObject != gameObject) EventSystem.SetSelected(gameObject);
            if (m_AllowInput) return;
            m_AllowInput = true;
            m_WasCanceled = false;
            m_OriginalText = m_Text;
        }

        /// <summary>Takes the keyboard away; the edit ends and onEndEdit is raised with the text.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
            if (clearSelection && EventSystem.SelectedObject == gameObject) EventSystem.SetSelected(null);
        }

        public override void Select()
        {
            base.Select();
            ActivateInputField();
        }

        internal override void OnDeselected() => DeactivateInputField();

        /// <summary>A left press on the field gives it the keyboard.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        /// <summary>While focused: Enter submits a single-line field (onSubmit, then the edit ends); Escape cancels the edit.</summary>
        private void Update()
        {
            if (!m_AllowInput) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                m_WasCanceled = true;
                SetText(m_OriginalText, true);
                DeactivateInputField();
            }
            else if (m_LineType != LineType.MultiLineNewline && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            {
                m_OnSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        private void SetText(string value, bool notify)
        {
            value ??= "";
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\r", "");
            if (value == m_Text) return;
            m_Text = value;
            UpdateLabel();
            if (notify) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>The text component shows the text (as asterisks for a password); the placeholder shows while it is empty.</summary>
        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }
    }
}
