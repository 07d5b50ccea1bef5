using RunasDeYggdrasil.Equipment;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Balão de dica ao lado de um botão: um só na tela, reaproveitado. Quem mostra chama Show a
    /// cada quadro enquanto o mouse está em cima, e o texto é atualizado no lugar.
    /// </summary>
    internal static class FloatingTip
    {
        private const float Gap = 8f;

        private static RectTransform _root;
        private static TMP_Text _text;
        private static RectTransform _anchor;

        /// <summary>
        /// Shows <paramref name="text"/> beside <paramref name="anchor"/>, on its left or right
        /// side. A null or empty text hides the balloon.
        /// </summary>
        public static void Show(RectTransform anchor, string text, bool left)
        {
            if (anchor == null || string.IsNullOrEmpty(text))
            {
                Hide(anchor);
                return;
            }
            Canvas canvas = anchor.GetComponentInParent<Canvas>()?.rootCanvas;
            if (canvas == null) return;
            // Built on first use, and again when its canvas went away with the scene.
            if (_root == null || _root.parent != canvas.transform) Build(canvas);

            _anchor = anchor;
            if (_text.text != text) _text.text = text;
            _root.pivot = new Vector2(left ? 1f : 0f, 0.5f);
            // The anchor's edge, at its vertical middle: corners 0 and 1 are the left edge, 2 and
            // 3 the right one.
            Vector3[] corners = new Vector3[4];
            anchor.GetWorldCorners(corners);
            _root.position = left ? (corners[0] + corners[1]) * 0.5f : (corners[2] + corners[3]) * 0.5f;
            _root.anchoredPosition += new Vector2(left ? -Gap : Gap, 0f);
            // Drawn above the windows it points at.
            _root.SetAsLastSibling();
            if (!_root.gameObject.activeSelf) _root.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the balloon when it belongs to <paramref name="anchor"/>; null hides it whatever
        /// it shows.
        /// </summary>
        public static void Hide(RectTransform anchor)
        {
            if (_root == null || (anchor != null && anchor != _anchor)) return;
            _root.gameObject.SetActive(false);
            _anchor = null;
        }

        private static void Build(Canvas canvas)
        {
            if (_root != null) Object.Destroy(_root.gameObject);
            var go = new GameObject("RdY_Dica", typeof(RectTransform), typeof(Image), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter));
            _root = (RectTransform)go.transform;
            _root.SetParent(canvas.transform, false);
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);

            var back = go.GetComponent<Image>();
            back.sprite = EquipmentPanel.RoundedSprite();
            back.type = Image.Type.Sliced;
            back.pixelsPerUnitMultiplier = 2f;
            back.color = ItemTooltip.Background;
            // Neither the balloon nor its text takes the pointer, or it would steal the hover from
            // the button it describes.
            back.raycastTarget = false;

            var layout = go.GetComponent<HorizontalLayoutGroup>();
            layout.padding = new RectOffset(10, 10, 6, 6);
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;
            var fitter = go.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _text = EquipmentPanel.NewText(_root, "", 15f, Color.white, TextAlignmentOptions.MidlineLeft, ModFonts.Body);
            _text.textWrappingMode = TextWrappingModes.NoWrap;
            go.SetActive(false);
        }
    }
}
