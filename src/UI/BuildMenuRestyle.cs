using System;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Menu de construção com o visual do mod.
    /// </summary>
    internal static class BuildMenuRestyle
    {
        static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f);
        /// <summary>
        /// The menu the one-time steps ran on, set before they run. If one of them throws, they are
        /// still not retried on that menu's later opens; a new menu is styled again.
        /// </summary>
        static BuildUi _styled = null;

        /// <summary>Roda depois do OpenBuildMenu/SelectPieceList do vanilla.</summary>
        [HarmonyPatch(typeof(BuildUi), "OpenBuildMenu")]
        static class OpenPatch
        {
            /// <summary>
            /// Runs on every open and on every tab switch. Work that must happen only once is
            /// guarded by _styled or FontMark.
            /// </summary>
            static void Postfix(BuildUi __instance) { Apply(__instance); }
        }

        [HarmonyPatch(typeof(BuildUi), "SelectPieceList")]
        static class TabPatch
        {
            static void Postfix(BuildUi __instance) { Apply(__instance); }
        }

        /// <summary>Marca os textos que já receberam a fonte.</summary>
        sealed class FontMark : MonoBehaviour
        {
        }

        static void Apply(BuildUi ui)
        {
            try
            {
                if (_styled != ui)
                {
                    _styled = ui;
                    RestyleBackground(ui);
                    RestyleTabs(ui);
                    RestyleScrollbars(ui);
                    RestyleSearch(ui);
                }
                // These run on every call, so children added after the first open are also
                // covered.
                Fonts(ui);
                RestyleButtons(ui);
            }
            catch (Exception e) { Jotunn.Logger.LogWarning("Menu de construção: " + e.Message); }
        }

        /// <summary>O painel grande é a imagem maior de tipo "woodpanel" no prefab.</summary>
        static void RestyleBackground(BuildUi ui)
        {
            RectTransform root = (RectTransform)ui.transform;
            Image best = null;
            float bestArea = 0f;
            // Includes inactive children. The largest area wins, and on a tie the first one found
            // is kept. Abs guards against negative rect sizes.
            foreach (Image img in ui.GetComponentsInChildren<Image>(true))
            {
                if (img.sprite == null) continue;
                // Case-insensitive substring match, unlike the exact "button_tab" check in
                // RestyleTabs.
                if (!img.sprite.name.ToLowerInvariant().Contains("woodpanel")) continue;
                float a = Mathf.Abs(img.rectTransform.rect.width * img.rectTransform.rect.height);
                if (a > bestArea) { bestArea = a; best = img; }
            }
            if (best == null) return;
            best.sprite = Equipment.EquipmentPanel.RoundedSprite();
            best.type = Image.Type.Sliced;
            best.color = ItemTooltip.Background;
            // Clearing the material drops the vanilla one, so the Image uses Unity's default UI
            // material.
            best.material = null;
            ItemTooltip.AddCorners(best.rectTransform);
            Jotunn.Logger.LogInfo("Menu de construção: fundo '" + best.name + "' trocado.");
        }

        /// <summary>Textos em Roboto; os das abas e o título ficam com a fonte própria.</summary>
        static void Fonts(BuildUi ui)
        {
            foreach (TMP_Text t in ui.GetComponentsInChildren<TMP_Text>(true))
            {
                if (t.GetComponent<FontMark>() != null) continue;
                t.gameObject.AddComponent<FontMark>();
                // Texts under CraftTabs keep their font, but they are still marked above.
                if (t.GetComponentInParent<CraftTabs>() != null) continue;
                // O título do menu herda a MESMA fonte dos títulos do inventário.
                if (ui.m_tabContainer != null && t.transform.IsChildOf(ui.m_tabContainer))
                { InventoryRestyle.TitleFont(t); continue; }
                t.font = ModFonts.Get("Roboto.ttf", t.font);
            }
        }

        /// <summary>Abas no estilo de CraftTabs.</summary>
        static void RestyleTabs(BuildUi ui)
        {
            if (ui.m_tabContainer == null) return;
            foreach (Button b in ui.m_tabContainer.GetComponentsInChildren<Button>(true))
                if (b.GetComponent<Image>() != null && b.GetComponent<Image>().sprite != null &&
                    b.GetComponent<Image>().sprite.name == "button_tab")
                    CraftTabs.Style(b);
            // A moldura do painel das abas (TabBorder) é trocada pela do mod.
            foreach (Image img in ui.GetComponentsInChildren<Image>(true))
                if (img.name == "TabBorder") CraftTabs.ReplaceBorder(img);
        }

        /// <summary>A caixa de busca do menu fica arredondada e escura, com linha dourada.</summary>
        static void RestyleSearch(BuildUi ui)
        {
            TMP_InputField f = ui.GetComponentInChildren<TMP_InputField>(true);
            if (f == null) return;
            Image img = f.GetComponent<Image>();
            if (img == null) return;
            img.sprite = Equipment.EquipmentPanel.RoundedSprite();
            img.type = Image.Type.Sliced;
            // A higher multiplier makes the sliced corners render smaller.
            img.pixelsPerUnitMultiplier = 2.5f;
            img.color = new Color(0.086f, 0.086f, 0.106f, 1f);
            img.material = null;
            // A strip along the bottom edge, inset 6 px on each side and 2 px tall.
            GameObject line = new GameObject("RdY_Linha", typeof(RectTransform), typeof(Image));
            RectTransform lr = (RectTransform)line.transform;
            lr.SetParent(img.rectTransform, false);
            lr.anchorMin = new Vector2(0, 0);
            lr.anchorMax = new Vector2(1, 0);
            lr.offsetMin = new Vector2(6, 0);
            lr.offsetMax = new Vector2(-6, 2);
            Image l = line.GetComponent<Image>();
            l.color = Gold;
            // Clicks pass through the line to the input field.
            l.raycastTarget = false;
        }

        /// <summary>Barras de rolagem sem a cara de madeira do vanilla: trilho escuro discreto,
        /// polegar dourado arredondado.</summary>
        static void RestyleScrollbars(BuildUi ui)
        {
            foreach (Scrollbar sb in ui.GetComponentsInChildren<Scrollbar>(true))
            {
                Image bg = sb.GetComponent<Image>();
                if (bg != null) bg.color = new Color(0f, 0f, 0f, 0.35f);
                if (sb.handleRect != null)
                {
                    Image h = sb.handleRect.GetComponent<Image>();
                    if (h != null)
                    {
                        h.sprite = Equipment.EquipmentPanel.RoundedSprite();
                        h.type = Image.Type.Sliced;
                        h.pixelsPerUnitMultiplier = 4f;
                        h.color = new Color(Gold.r, Gold.g, Gold.b, 0.55f);
                    }
                }
                ColorBlock cb = sb.colors;
                cb.normalColor = Color.white;
                // Tint components above 1 brighten the handle on hover.
                cb.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f);
                sb.colors = cb;
            }
        }

        /// <summary>A caixinha de cada peça ganha a borda de slot; os filtros ativos ganham
        /// um fundo escuro.</summary>
        static void RestyleButtons(BuildUi ui)
        {
            foreach (BuildUiPieceButton b in ui.GetComponentsInChildren<BuildUiPieceButton>(true))
                Equipment.EquipmentPanel.AddSlotBorder((RectTransform)b.transform);
            foreach (BuildUiTagButton tb in ui.GetComponentsInChildren<BuildUiTagButton>(true))
            {
                // Only the image of the toggled-on object is recoloured. The off state keeps its
                // vanilla look.
                Image on = tb.m_toggledOnObject != null ? tb.m_toggledOnObject.GetComponent<Image>() : null;
                if (on != null) on.color = new Color(0.32f, 0.24f, 0.11f, 1f);
            }
        }

    }
}
