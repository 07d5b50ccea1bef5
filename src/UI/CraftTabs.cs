/*
 * Restyles the game's crafting category tabs and the recipe list border, using sprites painted in
 * code on first use. Style gives a tab a sliced dark sprite with a rounded top and gold rim, turns
 * off the button's own transition, and hides its "Selected" child. It then attaches a CraftTabs
 * instance whose LateUpdate keeps that child hidden and colors the label every frame.
 * ReplaceBorder hides a border image and lays a gold line with faded ends across its middle. Both
 * sprites are cached in static fields and shared by every styled element.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Abas de categoria da fabricação como bandeiras: topo arredondado e contorno dourado, com o
    /// texto branco nas abas clicáveis e dourado na que o jogo deixa inativa.
    /// </summary>
    internal sealed class CraftTabs : MonoBehaviour
    {
        /// <summary>
        /// The same gold is used for the tab rim, the inactive label and the border line.
        /// </summary>
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f);
        /// <summary>
        /// Painted once by TabSprite or FadedLine and then shared; a sprite is painted again only
        /// if its cached one is gone.
        /// </summary>
        private static Sprite _sprite;
        private static Sprite _faded;
        private UnityEngine.UI.Button _button;
        private TMPro.TMP_Text _text;

        /// <summary>Bandeira com o topo arredondado e contorno dourado; o realce "Selected" do jogo fica escondido.</summary>
        public static void Style(UnityEngine.UI.Button tab)
        {
            // An existing CraftTabs component marks the tab as already styled, so repeated calls
            // return early and never add a second component.
            if (tab == null || tab.GetComponent<CraftTabs>() != null)
                return;
            Image tabImage = tab.GetComponent<Image>();
            if (tabImage != null)
            {
                tabImage.sprite = CraftTabs.TabSprite();
                // Slicing with a pixelsPerUnitMultiplier of 2 keeps the rounded corners and rim at
                // a fixed size, drawn at half the texture's pixel size, while the tab stretches.
                tabImage.type = Image.Type.Sliced;
                tabImage.pixelsPerUnitMultiplier = 2f;
                tabImage.color = Color.white;
                tabImage.material = null;
            }
            // Without this, the button's own tint or sprite swap would override the sprite set
            // here.
            tab.transition = Selectable.Transition.None;
            Transform child = tab.transform.Find("Selected");
            if (child != null)
                child.gameObject.SetActive(false);
            CraftTabs craftTabs = tab.gameObject.AddComponent<CraftTabs>();
            craftTabs._button = tab;
            // Inactive children are included, so a label that is hidden at this moment is still
            // found.
            craftTabs._text = tab.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (craftTabs._text == null)
                return;
            InventoryRestyle.TitleFont(craftTabs._text);
            craftTabs._text.fontStyle |= TMPro.FontStyles.UpperCase;
        }

        /// <summary>Troca a borda da lista de receitas por uma linha dourada de pontas esmaecidas.</summary>
        public static void ReplaceBorder(Image border)
        {
            // A child named RdY_Linha marks a border that was already replaced, so the call runs
            // only once per border.
            if (border == null || border.transform.Find("RdY_Linha") != null)
                return;
            border.enabled = false;
            GameObject gameObject = new GameObject("RdY_Linha", new System.Type[2]
            {
                typeof (RectTransform),
                typeof (Image)
            });
            RectTransform transform = (RectTransform)gameObject.transform;
            transform.SetParent(border.rectTransform, false);
            // The line stretches across the border at its vertical center; the offsets push it 4
            // units past each end and give it 2 units of height below the center.
            transform.anchorMin = new Vector2(0.0f, 0.5f);
            transform.anchorMax = new Vector2(1f, 0.5f);
            transform.offsetMin = new Vector2(-4f, -2f);
            transform.offsetMax = new Vector2(4f, 0.0f);
            Image component = gameObject.GetComponent<Image>();
            component.sprite = CraftTabs.FadedLine();
            component.type = Image.Type.Sliced;
            component.color = Gold;
            // The line is decorative only and must not swallow clicks meant for the list.
            component.raycastTarget = false;
        }

        /// <summary>Faixa branca, tingida de dourado no uso, cujas pontas somem numa rampa de 15 pixels.</summary>
        private static Sprite FadedLine()
        {
            if (CraftTabs._faded != null)
                return CraftTabs._faded;
            Texture2D tex = new Texture2D(32, 4, TextureFormat.RGBA32, false);
            for (int index = 0; index < 32; ++index)
            {
                // Alpha ramps up over columns 0 to 14 and back down over columns 17 to 31, with 15
                // and 16 fully opaque. For example, column 0 gets 0.5/15 ≈ 0.03, column 14 gets
                // 14.5/15 ≈ 0.97, and column 31 mirrors column 0.
                float alpha = index < 15 ? (index + 0.5f) / 15f : (index >= 17 ? (32 - index - 0.5f) / 15f : 1f);
                for (int y = 0; y < 4; ++y)
                    tex.SetPixel(index, y, new Color(1f, 1f, 1f, alpha));
            }
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply();
            // The 15-pixel left and right borders keep both fades at a fixed width when sliced, so
            // only the two opaque middle columns stretch.
            CraftTabs._faded = Sprite.Create(tex, new Rect(0.0f, 0.0f, 32f, 4f), new Vector2(0.5f, 0.5f), 100f, 0U, SpriteMeshType.FullRect, new Vector4(15f, 0.0f, 15f, 0.0f));
            return CraftTabs._faded;
        }

        /// <summary>Escura com o topo do contorno arredondado, o jeito igual da coluna da esquerda.</summary>
        private static Sprite TabSprite()
        {
            if (CraftTabs._sprite != null)
                return CraftTabs._sprite;
            Color a = new Color(0.086f, 0.086f, 0.106f, 1f);
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            for (int y = 0; y < 32; ++y)
            {
                for (int x = 0; x < 32; ++x)
                {
                    float px = x + 0.5f;
                    float py = y + 0.5f;
                    // outer is the coverage of the whole shape with radius 10. inner is the same
                    // shape inset 4 pixels, with radius 6 and an open bottom. Their difference
                    // leaves a 4-pixel rim on the sides and top, and none along the bottom.
                    float outer = TopRounded(px, py, 32, 10f, 0.0f);
                    float inner = TopRounded(px, py, 32, 10f, 4f, true);
                    float rim = Mathf.Clamp01(outer - inner);
                    // Dividing rim by outer makes the color mix independent of edge coverage, so
                    // antialiased edge pixels stay fully gold and alpha alone carries the fade.
                    Color color = Color.Lerp(a, CraftTabs.Gold, rim / Mathf.Max(outer, 0.0001f));
                    color.a = outer;
                    tex.SetPixel(x, y, color);
                }
            }
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply();
            // Borders of 11 on the left, right and top protect the radius-10 corners and rim when
            // sliced; the bottom border is 2.
            CraftTabs._sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f, 0U, SpriteMeshType.FullRect, new Vector4(11f, 2f, 11f, 11f));
            return CraftTabs._sprite;
        }

        /// <summary>Cobertura antialiased do retângulo com o topo arredondado; <c>inset</c> é a fina que sobra dentro.</summary>
        private static float TopRounded(float px, float py, int size, float r, float inset, bool openBottom = false)
        {
            // Returns 0 outside the box, otherwise a coverage from 0 to 1 with a one-pixel soft
            // edge. In the top band, whose height equals the radius, distance is measured to the
            // segment joining the corner centers. Below that band only the horizontal distance to
            // the nearer side counts, so the bottom edge is never softened.
            float low = inset;
            float high = size - inset;
            float bottom = openBottom ? -1f : 0.0f;
            if (px < low || px > high || py < bottom || py > high)
                return 0.0f;
            // The 0.5 floor keeps the corner valid when the inset reaches or passes r.
            float radius = Mathf.Max(0.5f, r - inset);
            if (py > high - radius)
            {
                float x = Mathf.Clamp(px, low + radius, high - radius);
                float distance = Vector2.Distance(new Vector2(px, py), new Vector2(x, high - radius));
                // For example, with radius 10 the pixel center (16.5, 31.5) keeps x at 16.5 and
                // gets distance 31.5 − 22 = 9.5, so coverage is 10 − 9.5 + 0.5 = 1.
                return Mathf.Clamp01(radius - distance + 0.5f);
            }
            return Mathf.Clamp01(Mathf.Min(px - low, high - px) + 0.5f);
        }

        private void LateUpdate()
        {
            if (this._text == null || this._button == null)
                return;
            // Interactable tabs get white text; the tab the game makes inactive gets gold.
            this._text.color = this._button.interactable ? Color.white : CraftTabs.Gold;
            // The game can turn the Selected highlight back on, so it is switched off again
            // whenever it reappears.
            Transform child = this.transform.Find("Selected");
            if (child == null || !child.gameObject.activeSelf)
                return;
            child.gameObject.SetActive(false);
        }
    }
}
