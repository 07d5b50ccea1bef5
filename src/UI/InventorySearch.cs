/*
 * Builds the inventory's search control and animates it. Build places a root under the player
 * panel that holds a rounded box, an underline, a text input field and the magnifier button.
 * Typing writes the trimmed text into InventoryButtons.Query. Clicking the magnifier opens the box
 * and focuses the field. Clicking it again with the field empty, or calling Collapse, closes the
 * box and clears the query. A Follower on the root pins it to the given spot in each LateUpdate
 * and eases the box width and the magnifier position between closed and open. OnLupa and Follower
 * rely on fields that only Build sets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Text;
using static RunasDeYggdrasil.Equipment.EquipmentPanel;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// The inventory's search button: a magnifier that slides to the right and draws a box behind it,
    /// reaching back to the left. The text typed there becomes the inventory's query.
    /// </summary>
    internal static class InventorySearch
    {
        /// <summary>
        /// Extra width the box gains when fully open, on top of the button's own width. The
        /// magnifier moves right by the same amount.
        /// </summary>
        private const float BoxWidth = 220f;
        /// <summary>
        /// Seconds for a full open or close. Each frame's step is unscaled delta time divided by
        /// this, so the animation still runs when the game's time scale is slowed or stopped.
        /// </summary>
        private const float AnimTime = 0.18f;

        private static RectTransform _root, _spot, _box, _lupa;
        private static TMP_InputField _field;
        /// <summary>
        /// Animation progress from 0 (closed) to 1 (open). It trails behind _open, which is why
        /// Expanded stays true until it is back at 0.
        /// </summary>
        private static float _t;
        private static bool _open;

        /// <summary>It's open, or still shuttering closed.</summary>
        public static bool Expanded => _open || _t > 0f;

        /// <summary>Has the player's keyboard.</summary>
        public static bool Focused => _field != null && _field.isFocused;

        public static void Build(InventoryGui gui, RectTransform spot)
        {
            _spot = spot;

            // Paints above the icons, so the box can cover them when it opens.
            var root = new GameObject("RdY_Busca", typeof(RectTransform));
            _root = (RectTransform)root.transform;
            _root.SetParent(gui.m_player, false);
            _root.SetAsLastSibling();
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);
            _root.pivot = new Vector2(0f, 1f);              // hangs from the button's top-left corner, grows to the right
            float size = InventoryButtons.ButtonSize;
            _root.sizeDelta = new Vector2(size, size);
            // Follower moves the root onto the spot every frame, so no position is set here.
            root.AddComponent<Follower>();

            // The box the magnifier slides out.
            var boxGo = new GameObject("Caixa", typeof(RectTransform), typeof(Image));
            _box = (RectTransform)boxGo.transform;
            _box.SetParent(_root, false);
            // The box hangs from the root's left edge and stretches to its height. Its width
            // starts at one button, so when closed it sits entirely behind the magnifier.
            _box.anchorMin = new Vector2(0f, 0f);
            _box.anchorMax = new Vector2(0f, 1f);
            _box.pivot = new Vector2(0f, 0.5f);
            _box.sizeDelta = new Vector2(size, 0f);
            var image = boxGo.GetComponent<Image>();
            image.sprite = RoundedSprite();
            image.type = Image.Type.Sliced;
            image.pixelsPerUnitMultiplier = 2.5f;
            image.color = new Color(0.086f, 0.086f, 0.106f, 1f);

            var lineGo = new GameObject("Linha", typeof(RectTransform), typeof(Image));
            var line = (RectTransform)lineGo.transform;
            line.SetParent(_box, false);
            line.anchorMin = new Vector2(0f, 0f);
            line.anchorMax = new Vector2(1f, 0f);
            line.offsetMin = new Vector2(6f, 0f);
            // The underline runs along the bottom, 2 units tall, from 6 units in on the left to
            // half a button short of the right end.
            line.offsetMax = new Vector2(-size * 0.5f, 2f);
            var fitinha = lineGo.GetComponent<Image>();
            fitinha.color = new Color(0.85f, 0.66f, 0.36f);
            fitinha.raycastTarget = false;

            CreateField(_box, size);
            // Hidden until the first open. Follower hides it again once a close finishes.
            _box.gameObject.SetActive(false);

            _lupa = InventoryButtons.CreateButton(_root, IconPainter.Magnifier(),
                () => Texts.T("runas_btn_search"), OnLupa, null).Rect;
            // Starts at the root's origin over the closed box. Follower shifts it right as the box
            // grows.
            _lupa.anchoredPosition = Vector2.zero;
        }

        private static void CreateField(RectTransform box, float size)
        {
            var fieldGo = new GameObject("Campo", typeof(RectTransform));
            fieldGo.SetActive(false);   // Awake and OnEnable come off the activation, not the instancing
            var fieldRt = (RectTransform)fieldGo.transform;
            fieldRt.SetParent(box, false);
            fieldRt.anchorMin = Vector2.zero;
            fieldRt.anchorMax = Vector2.one;
            fieldRt.offsetMin = new Vector2(10f, 2f);
            // The right inset is one button width plus 4, so typed text stops before the magnifier
            // at the box's right end.
            fieldRt.offsetMax = new Vector2(-(size + 4f), -2f);

            var viewport = (RectTransform)new GameObject("Area", typeof(RectTransform), typeof(RectMask2D)).transform;
            viewport.SetParent(fieldRt, false);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = viewport.offsetMax = Vector2.zero;

            var input = NewText(viewport, "", 16f, Color.white, TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
            Fill(input.rectTransform);
            input.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
            input.raycastTarget = true;

            var placeholder = NewText(viewport, Texts.T("runas_search_placeholder"), 16f,
                new Color(0.55f, 0.55f, 0.58f), TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
            Fill(placeholder.rectTransform);
            placeholder.fontStyle = FontStyles.Italic;
            placeholder.textWrappingMode = TMPro.TextWrappingModes.NoWrap;

            _field = fieldGo.AddComponent<TMP_InputField>();
            _field.textViewport = viewport;
            _field.textComponent = input;
            _field.placeholder = placeholder;
            _field.fontAsset = input.font;
            _field.pointSize = 16f;
            _field.caretColor = new Color(0.85f, 0.66f, 0.36f);
            _field.selectionColor = new Color(0.85f, 0.66f, 0.36f, 0.35f);
            _field.lineType = TMP_InputField.LineType.SingleLine;
            // Every edit updates the query. Trimming means leading or trailing spaces never change
            // it, and null text becomes an empty query.
            _field.onValueChanged.AddListener(q => InventoryButtons.Query = q?.Trim() ?? "");
            fieldGo.SetActive(true);
        }

        private static void Fill(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        /// <summary>Opens the box and gives it the keyboard; collapses it when it's empty again.</summary>
        private static void OnLupa()
        {
            if (!_open)
            {
                _open = true;
                _box.gameObject.SetActive(true);
                _field.ActivateInputField();
                return;
            }
            // On a later click, an empty field closes the box. Any text keeps it open and only
            // gives the keyboard back.
            if (string.IsNullOrEmpty(_field.text)) Collapse();
            else _field.ActivateInputField();
        }

        public static void Collapse()
        {
            _open = false;
            // The field is checked for null because Collapse is public and may be called before
            // Build. The query below is cleared either way.
            if (_field != null)
            {
                _field.text = "";
                _field.DeactivateInputField(false);
            }
            InventoryButtons.Query = "";
        }

        private sealed class Follower : MonoBehaviour
        {
            private void LateUpdate()
            {
                // Until a spot exists, the root does not move and the animation does not advance.
                if (_spot == null) return;
                _root.position = _spot.position;
                // Moving it to the last sibling every frame keeps it above siblings that were
                // added after Build.
                _root.SetAsLastSibling();

                float target = _open ? 1f : 0f;
                // Once progress reaches its target, the sizes stay as they are and no further work
                // is done.
                if (_t == target) return;
                _t = Mathf.MoveTowards(_t, target, Time.unscaledDeltaTime / AnimTime);
                // Smoothstep easing. For example, _t 0.25 gives e 0.15625, so the box is a button
                // plus about 34.4 wide; _t 0.5 gives exactly 0.5, or 110 extra.
                float e = _t * _t * (3f - 2f * _t);
                float size = InventoryButtons.ButtonSize;
                _box.sizeDelta = new Vector2(size + e * BoxWidth, 0f);
                _lupa.anchoredPosition = new Vector2(e * BoxWidth, 0f);
                // The box is switched off only at full close, so it stays visible while it
                // shrinks.
                if (_t <= 0f) _box.gameObject.SetActive(false);
            }
        }
    }
}
