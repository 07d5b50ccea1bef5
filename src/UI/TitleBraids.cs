using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    // Draws two braided `BraidLineHorisontalMedium` edges beside a section title, borrowed from the
    // vanilla info panel's title, and keeps them hugging the text.
    internal sealed class TitleBraids : MonoBehaviour
    {
        private const float Inset = 30f;  // vanilla title-panel border is 30 px.
        private const float Gap = 10f;    // edge of the text → end of the braid.

        private TMP_Text _text;
        private RectTransform _holder;
        private RectTransform _left;
        private RectTransform _right;

        public static void Attach(TMP_Text text)
        {
            var inv = InventoryGui.instance;
            // Attaching twice does nothing, and without the inventory UI there is nothing to copy
            // from.
            if (text == null || inv == null || text.GetComponent<TitleBraids>() != null) return;

            // Matched by path on the vanilla info panel.
            var h1 = inv.m_infoPanel?.Find("TitlePanel/BraidLineHorisontalMedium (1)")?.GetComponent<Image>();
            var h2 = inv.m_infoPanel?.Find("TitlePanel/BraidLineHorisontalMedium (2)")?.GetComponent<Image>();
            // If the vanilla braids are missing, the title is left plain.
            if (h1 == null || h2 == null || h1.sprite == null || h2.sprite == null) return;

            var booster = text.gameObject.AddComponent<TitleBraids>();
            booster._text = text;

            // Parented INSIDE the text, clipping on, so the braids stay within the inset border.
            var holder = new GameObject("RdY_Trancas", typeof(RectTransform), typeof(RectMask2D));
            booster._holder = (RectTransform)holder.transform;
            booster._holder.SetParent(text.rectTransform, false);
            booster._holder.anchorMin = Vector2.zero;
            booster._holder.anchorMax = Vector2.one;
            // The holder spans the text rect minus 30 px per side, and RectMask2D cuts the braids
            // off at those edges.
            booster._holder.offsetMin = new Vector2(Inset, 0f);
            booster._holder.offsetMax = new Vector2(-Inset, 0f);

            // Both braids anchor at the centre. The left one pivots on its right end and grows
            // leftward, and the right one does the opposite.
            booster._left = Braid(booster._holder, h1, new Vector2(1f, 0.5f));
            booster._right = Braid(booster._holder, h2, new Vector2(0f, 0.5f));
        }

        // The same left/right pair the vanilla panels use.
        public static bool TryGetSprites(out Sprite left, out Sprite right)
        {
            var inv = InventoryGui.instance;
            left = inv?.m_infoPanel?.Find("TitlePanel/BraidLineHorisontalMedium (1)")?.GetComponent<Image>()?.sprite;
            right = inv?.m_infoPanel?.Find("TitlePanel/BraidLineHorisontalMedium (2)")?.GetComponent<Image>()?.sprite;
            return left != null && right != null;
        }

        private static RectTransform Braid(RectTransform parent, Image source, Vector2 pivot)
        {
            var go = new GameObject("Tranca", typeof(RectTransform), typeof(Image));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = pivot;
            var size = source.rectTransform.rect.size;
            // Fallback size for when the source rect reports zero width or height.
            rt.sizeDelta = new Vector2(size.x > 0f ? size.x : 241f, size.y > 0f ? size.y : 16f);

            var img = go.GetComponent<Image>();
            img.sprite = source.sprite;
            img.color = new Color(0.85f, 0.66f, 0.36f); // warm gold.
            // Keeps the braids from catching clicks.
            img.raycastTarget = false;
            return rt;
        }

        private void LateUpdate()
        {
            if (_holder == null) return;
            bool hasTitle = _text.enabled && !string.IsNullOrEmpty(_text.text);
            if (_holder.gameObject.activeSelf != hasTitle) _holder.gameObject.SetActive(hasTitle);
            if (!hasTitle) return;

            // Hug the word — never an indent, which reads as a second bar.
            float half = Mathf.Min(_text.preferredWidth, _text.rectTransform.rect.width) * 0.5f + Gap;
            _left.anchoredPosition = new Vector2(-half, 0f);
            _right.anchoredPosition = new Vector2(half, 0f);
        }
    }
}
