using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// The little window where the player types the server address and the account
    /// password for the one-click path of the Apps icon. Both values are kept in the
    /// mod's settings; a bare host gets the default port 2456.
    /// </summary>
    internal static class QuickLoginDialog
    {
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f);
        private static readonly Color Dark = new Color(0.14901961f, 0.14901961f, 0.14901961f, 1f);

        private static GameObject _root;

        public static bool IsOpen => _root != null;

        public static void Open(Transform menuRoot, System.Action onSaved)
        {
            // Only one window at a time: a second Open while one is showing, or one without a menu
            // root, is ignored without calling anything.
            if (_root != null || menuRoot == null) return;
            // The root canvas is used so the overlay covers the whole screen, not just a nested
            // canvas under the menu.
            Canvas canvas = menuRoot.GetComponentInParent<Canvas>()?.rootCanvas;
            if (canvas == null) return;

            _root = new GameObject("RdY_LoginRapidoJanela", typeof(RectTransform), typeof(Image));
            var overlay = (RectTransform)_root.transform;
            overlay.SetParent(canvas.transform, false);
            Fill(overlay);
            // The full-screen image dims the menu to 55% black and, as a raycast target, takes the
            // clicks meant for the menu behind it.
            _root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);

            // The window: rounded panel with the gold corner braids, title, two fields
            // and the two buttons.
            RectTransform panel = Panel(overlay, new Vector2(480f, 300f));

            // The title carries the Apps window's gold braids.
            TMP_Text title = EquipmentPanel.NewText(panel, Texts.T("runas_ql_title"), 28f, Gold, TextAlignmentOptions.Center, "Alegreya.ttf");
            Place(title.rectTransform, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -58f), new Vector2(0f, -16f));
            TitleBraids.Attach(title);

            ModConfig settings = Plugin.Settings;
            TMP_InputField address = Field(panel,
                Texts.T("runas_ql_address"),
                "127.0.0.1:2456", settings?.LoginRapidoEndereco?.Value ?? "", false, -78f);
            TMP_InputField password = Field(panel,
                Texts.T("runas_ql_password"),
                Texts.T("runas_ql_password_hint"), settings?.LoginRapidoSenha?.Value ?? "", true, -146f);

            TMP_Text error = EquipmentPanel.NewText(panel, "", 14f, new Color(0.9f, 0.35f, 0.3f), TextAlignmentOptions.Center, "Roboto.ttf");
            // The error line sits 72 to 94 above the panel bottom, clear of the buttons at 22 to
            // 62.
            Place(error.rectTransform, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(24f, 72f), new Vector2(-24f, 94f));

            RectTransform ok = Button(panel, Texts.T("runas_ql_ok"), () =>
            {
                string addr = (address.text ?? "").Trim();
                // An empty or whitespace-only address shows the error and keeps the window open
                // with nothing saved; an empty password is accepted.
                if (addr.Length == 0) { error.text = Texts.T("runas_ql_need_address"); return; }
                // A bare host means port 2456.
                if (!addr.Contains(":")) addr += ":2456";
                // Without settings nothing is stored, but the window still closes and the callback
                // still runs.
                if (settings != null)
                {
                    settings.LoginRapidoEndereco.Value = addr;
                    // The password is saved exactly as typed, without trimming.
                    settings.LoginRapidoSenha.Value = password.text ?? "";
                }

                // Close runs before the callback so IsOpen is already false inside it and Open can
                // build a new window; Open returns early while _root is set.
                Close();
                onSaved?.Invoke();
            });
            // Each button is 160 wide, and they are set 10 either side of the centre, leaving a 20
            // gap between them.
            Place(ok, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-170f, 22f), new Vector2(-10f, 62f));

            RectTransform cancel = Button(panel, Texts.T("runas_ql_cancel"), Close);
            Place(cancel, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(10f, 22f), new Vector2(170f, 62f));

            // Submitting the address moves on to the password.
            address.onSubmit.AddListener(_ => password.ActivateInputField());

            // Typing starts in the address field.
            address.ActivateInputField();
        }

        public static void Close()
        {
            if (_root != null) Object.Destroy(_root);
            // Object.Destroy only removes the object at the end of the frame, so _root is cleared
            // at once to make IsOpen false immediately. Calling Close when nothing is open does
            // nothing.
            _root = null;
        }

        // The box stays inactive while its text area, text and placeholder are built, and
        // is only switched on once the input field is wired, so it finds them in place.
        private static TMP_InputField Field(RectTransform parent, string label, string placeholderText, string value, bool secret, float rowTop)
        {
            const float rowHeight = 58f;
            const float labelHeight = 22f;

            TMP_Text labelText = EquipmentPanel.NewText(parent, label, 15f, Gold, TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
            // With rowTop -78 the label spans 100 to 78 below the panel top and the box spans 136
            // to 102, leaving a 2-unit gap. The password row at -146 gives 168 to 146 and 204 to
            // 170.
            Place(labelText.rectTransform, new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(32f, rowTop - labelHeight), new Vector2(-32f, rowTop));

            var box = new GameObject("Campo", typeof(RectTransform), typeof(Image));
            box.SetActive(false);
            var boxRt = (RectTransform)box.transform;
            boxRt.SetParent(parent, false);
            Place(boxRt, new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(32f, rowTop - rowHeight), new Vector2(-32f, rowTop - labelHeight - 2f));
            Image boxImage = box.GetComponent<Image>();
            boxImage.sprite = EquipmentPanel.RoundedSprite();
            boxImage.type = Image.Type.Sliced;
            boxImage.pixelsPerUnitMultiplier = 2f;
            boxImage.color = Dark;

            var area = (RectTransform)new GameObject("Area", typeof(RectTransform), typeof(RectMask2D)).transform;
            area.SetParent(boxRt, false);
            Fill(area);
            area.offsetMin = new Vector2(10f, 2f);
            area.offsetMax = new Vector2(-10f, -2f);

            TMP_Text texto = EquipmentPanel.NewText(area, "", 17f, Color.white, TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
            Fill(texto.rectTransform);
            texto.textWrappingMode = TextWrappingModes.NoWrap;
            texto.raycastTarget = true;

            TMP_Text placeholder = EquipmentPanel.NewText(area, placeholderText, 17f, new Color(0.55f, 0.55f, 0.58f), TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
            Fill(placeholder.rectTransform);
            // The game's own main-menu Esc label is rendered italic; the field's
            // "click to type" hint matches it.
            placeholder.fontStyle = FontStyles.Italic;
            placeholder.textWrappingMode = TextWrappingModes.NoWrap;

            var field = box.AddComponent<TMP_InputField>();
            field.textViewport = area;
            field.textComponent = texto;
            field.placeholder = placeholder;
            field.fontAsset = texto.font;
            field.pointSize = 17f;
            field.caretColor = Gold;
            field.selectionColor = new Color(Gold.r, Gold.g, Gold.b, 0.35f);
            field.lineType = TMP_InputField.LineType.SingleLine;
            if (secret)
            {
                field.contentType = TMP_InputField.ContentType.Password;
                field.inputType = TMP_InputField.InputType.Password;
            }

            box.SetActive(true);
            field.text = value;
            return field;
        }

        internal static RectTransform Button(RectTransform parent, string text, System.Action onClick)
        {
            var go = new GameObject("Botao", typeof(RectTransform), typeof(Image), typeof(Button));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);

            // Rounded face, same family as the first screen's Log in: the backing stops
            // the title showing through the transparent middle of the outline.
            Image backing = go.GetComponent<Image>();
            backing.sprite = EquipmentPanel.RoundedSprite();
            backing.type = Image.Type.Sliced;
            backing.pixelsPerUnitMultiplier = 2f;
            backing.color = Dark;

            // One outline child, faded white (255, 255, 255, 0.6) at rest, turned gold on hover.
            var outline = new GameObject("Borda", typeof(RectTransform), typeof(Image));
            var outlineRt = (RectTransform)outline.transform;
            outlineRt.SetParent(rt, false);
            Fill(outlineRt);
            Image outlineImg = outline.GetComponent<Image>();
            outlineImg.sprite = InventoryButtons.OutlineSprite(2.5f);
            outlineImg.type = Image.Type.Sliced;
            outlineImg.pixelsPerUnitMultiplier = 2f;
            outlineImg.color = new Color(1f, 1f, 1f, 0.6f);
            // The outline ignores the pointer so clicks fall through to the button's own backing
            // image.
            outlineImg.raycastTarget = false;
            go.AddComponent<Hover>().Border = outlineImg;

            Button button = go.GetComponent<Button>();
            // Hover colouring comes only from the outline, so the button's own tint transition is
            // turned off.
            button.transition = Selectable.Transition.None;
            button.onClick.AddListener(() => onClick());

            TMP_Text label = EquipmentPanel.NewText(rt, text, 18f, Gold, TextAlignmentOptions.Center, "Alegreya.ttf");
            Fill(label.rectTransform);
            return rt;
        }

        /// <summary>The window's rounded panel, centred on the overlay, with the gold corner braids.</summary>
        internal static RectTransform Panel(RectTransform overlay, Vector2 size)
        {
            var panelGo = new GameObject("Janela", typeof(RectTransform), typeof(Image));
            var panel = (RectTransform)panelGo.transform;
            panel.SetParent(overlay, false);
            panel.pivot = panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
            panel.sizeDelta = size;
            Image panelImg = panelGo.GetComponent<Image>();
            panelImg.sprite = EquipmentPanel.RoundedSprite();
            panelImg.type = Image.Type.Sliced;
            // Opaque panel with the same dark tone the Apps window uses, so the game's
            // main menu doesn't show through behind the window or behind the buttons'
            // rounded corners.
            panelImg.color = new Color(ItemTooltip.Background.r, ItemTooltip.Background.g, ItemTooltip.Background.b, 1f);
            ItemTooltip.AddCorners(panel);
            return panel;
        }

        internal static void Fill(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        internal static void Place(RectTransform rt, Vector2 min, Vector2 max, Vector2 offMin, Vector2 offMax)
        {
            rt.anchorMin = min;
            rt.anchorMax = max;
            rt.offsetMin = offMin;
            rt.offsetMax = offMax;
        }

        // The Close / Log in hover behaviour, applied to this window's buttons.
        private sealed class Hover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
        {
            public Image Border;
            public void OnPointerEnter(PointerEventData e) { if (Border != null) Border.color = Gold; }
            /// <summary>
            /// This resting colour must match the one the outline is given when it is built.
            /// </summary>
            public void OnPointerExit(PointerEventData e) { if (Border != null) Border.color = new Color(1f, 1f, 1f, 0.6f); }
        }
    }
}
