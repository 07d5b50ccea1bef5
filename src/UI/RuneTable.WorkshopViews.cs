/*
 * Builds the two Rune Table pages, Extraction and Restoration, out of plain Unity UI objects,
 * along with the shared widget builders that fill them: icon rows, square cards, grids,
 * separators, empty-state text and section titles. Each Build*View method creates a layer, splits
 * it into a stretching left area and a fixed 380 px right area, and stores its list, panel, text
 * and button objects in static fields that the rest of the partial class shares. Both views are
 * returned inactive. Their buttons are wired to DoExtract and DoRestore. ClearChildren clears a
 * container so it can be filled again with the card and row builders.
 */
using System;
using System.Collections.Generic;
using RunasDeYggdrasil.Equipment;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Mesa de Runas, com duas páginas:
    /// - Extração: troféus escolhidos viram Eitr Volátil.
    /// - Restauração: itens desgastados, itens de aprimoramento e runas do
    ///   inventário, da bolsa e dos baús da base.
    /// </summary>
    internal static partial class RuneTable
    {
        /// <summary>
        /// Returns a fresh dictionary on every call, so a caller that changes it does not affect
        /// later calls; entries holding {0} or {1} are format strings that expect that many
        /// arguments, e.g. runas_ext_done takes the Eitr amount first and the trophy count second.
        /// </summary>
        public static Dictionary<string, string> WorkshopTextsPt() => new Dictionary<string, string>
        {
            ["runas_ext_title"] = "Troféus",
            ["runas_ext_bosses"] = "Chefes",
            ["runas_ext_none"] = "Nenhum troféu no inventário.",
            ["runas_ext_pick"] = "Clique num troféu para somá-lo; o botão direito tira um. Shift: a pilha toda (menos troféus de chefes).",
            ["runas_ext_selected"] = "Escolhidos",
            ["runas_ext_none_selected"] = "Nenhum troféu escolhido ainda.",
            ["runas_ext_total"] = "Total: {0}",
            ["runas_ext_button"] = "Extrair",
            ["runas_ext_done"] = "Extraídos {0} Eitr Volátil de {1} troféus.",

            ["runas_res_title"] = "Materiais rúnicos",
            ["runas_res_none"] =
                "Nenhum item desgastado, item de aprimoramento ou runa no inventário, na bolsa ou nos baús da base.",
            ["runas_res_craft"] = "Fabricação",
            ["runas_res_cat_worn"] = "Itens desgastados",
            ["runas_res_cat_upgrade"] = "Itens de aprimoramento",
            ["runas_res_cat_runes"] = "Runas",
            ["runas_res_runes_minor"] = "Runas Menores",
            ["runas_res_runes_common"] = "Runas Comuns",
            ["runas_res_current"] = "Atual: {0}",
            ["runas_res_result"] = "Resultado:",
            ["runas_res_combine"] = "{0} iguais viram um do nível seguinte.",
            ["runas_res_upgrade"] = "Combinar",
            ["runas_res_done_many"] = "{0}× {1} criados.",
            ["runas_res_select"] = "Escolha um item desgastado à esquerda.",
            ["runas_res_bonus"] = "Bônus de Material: {0}",
            ["runas_res_material"] = "Material usado na restauração:",
            ["runas_res_costs"] = "Custos de restauração:",
            ["runas_res_button"] = "Restaurar",
            ["runas_res_done_one"] = "{0} criado.",
            ["runas_res_done"] = "{0} itens restaurados.",
        };

        /// <summary>
        /// Reads Unity's legacy Input state at the moment the property is read, so either Shift key
        /// held down counts, and nothing is cached between frames.
        /// </summary>
        private static bool ShiftDown =>
            Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        /// <summary>
        /// Each null-conditional step yields null instead of throwing if ObjectDB is not ready, the
        /// prefab is not registered, or it has no ItemDrop, so callers must accept a null sprite.
        /// </summary>
        private static Sprite EitrIcon() =>
            ObjectDB.instance?.GetItemPrefab("RdY_EitrVolatil")?.GetComponent<ItemDrop>()?.m_itemData?.GetIcon();

        /// <summary>
        /// Takes offsets before anchors, the reverse of Place's order, and swaps them when
        /// forwarding; with anchors (0,0)-(1,1) and offsets (Margin,Margin)/(-428,Top), the area
        /// stretches with the parent but stops 428 px short of its right edge.
        /// </summary>
        private static RectTransform Area(RectTransform parent,
            Vector2 offsetMin, Vector2 offsetMax, Vector2 anchorMin, Vector2 anchorMax)
        {
            RectTransform area = new GameObject("Area", typeof(RectTransform)).transform as RectTransform;
            area.SetParent(parent, false);
            Place(area, anchorMin, anchorMax, offsetMin, offsetMax);
            return area;
        }

        /// <summary>
        /// The left side holds the trophy list and a hint line, and the right side holds the chosen
        /// trophies, the total with the Eitr icon, and the extract button; the list, status, side,
        /// total and button are kept in static fields for later refresh.
        /// </summary>
        private static RectTransform BuildExtractView()
        {
            RectTransform view = Layer("Extracao");
            // The left area ends 428 px before the right edge while the right area starts at 408
            // px, which leaves a 20 px gutter between the two columns.
            RectTransform left = Area(view, new Vector2(Margin, Margin), new Vector2(-428f, Top),
                Vector2.zero, Vector2.one);
            Label(left, Texts("runas_ext_title"), Vector2.zero, 600f);
            // A 34 px bottom offset keeps the scroll list clear of the status hint placed along
            // the bottom edge below, and a -30 px top offset leaves room for the label above it.
            _extractList = ScrollList(left, new Vector2(0, 34f), new Vector2(0, -30f), 6f);
            _extractStatus = EquipmentPanel.NewText(left, Texts("runas_ext_pick"), 14f, Muted,
                TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
            // Anchored to the bottom edge with height Margin, indented 4 px on the left.
            Place(_extractStatus.rectTransform, Vector2.zero, new Vector2(1f, 0f), new Vector2(4f, 0f),
                new Vector2(0f, Margin));
            _extractStatus.textWrappingMode = TextWrappingModes.Normal;

            // Both anchors sit at x = 1, so the width is fixed: -28 - (-408) = 380 px, which
            // matches the 380 width given to the label.
            RectTransform right = Area(view, new Vector2(-408f, Margin), new Vector2(-28f, Top),
                new Vector2(1, 0), Vector2.one);
            Label(right, Texts("runas_ext_selected"), Vector2.zero, 380f);

            // the selection grid scrolls on its own, above the footer (the
            // total plus the button).
            float totalHeight = 58f;
            // With totalHeight 58, the grid's bottom sits at 108 px: above the separator at 100 to
            // 101, the total row at 62 to 96, and the button below that.
            _extractSide = ScrollList(right, new Vector2(0, totalHeight + 50f), new Vector2(0, -30f),
                2f);

            GameObject sep = new GameObject("Separador", typeof(RectTransform), typeof(Image));
            RectTransform sepT = (RectTransform)sep.transform;
            sepT.SetParent(right, false);
            // A 1 px horizontal line spanning the full width, 100 px above the bottom of the right
            // area (58 + 42).
            Place(sepT, Vector2.zero, new Vector2(1, 0), new Vector2(0f, totalHeight + 42f),
                new Vector2(0, totalHeight + 43f));
            sep.GetComponent<Image>().color = new Color(Gold.r, Gold.g, Gold.b, 0.45f);

            GameObject totalObj = new GameObject("Total", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            RectTransform totalRT = (RectTransform)totalObj.transform;
            totalRT.SetParent(right, false);
            // The total row sits between 62 and 96 px, ending 6 px before the right edge so the
            // icon does not touch the border.
            Place(totalRT, Vector2.zero, new Vector2(1, 0), new Vector2(0f, totalHeight + 4f),
                new Vector2(-6f, totalHeight + 38f));
            HorizontalLayoutGroup totalLayout = totalObj.GetComponent<HorizontalLayoutGroup>();
            totalLayout.childAlignment = TextAnchor.MiddleRight;
            totalLayout.spacing = 6f;
            // Children are sized to their preferred sizes and aligned to the right, so the total
            // text and the 24 px icon stay together at the right end.
            totalLayout.childControlWidth = totalLayout.childControlHeight = true;
            totalLayout.childForceExpandWidth = totalLayout.childForceExpandHeight = false;
            _extractTotal = EquipmentPanel.NewText(totalRT, "", 18f, Color.white,
                TextAlignmentOptions.MidlineRight, "Alegreya.ttf");
            // If EitrIcon returns null, this Image has no sprite, and Unity draws such an Image as
            // a plain white square.
            InlineIcon(totalRT, EitrIcon(), 24f);

            // Clicking the button calls DoExtract; the out parameter returns the button's label so
            // its text and font size can be set here.
            _extractButton = SmallButton(right, DoExtract, out _extractText);
            _extractText.text = Texts("runas_ext_button");
            _extractText.fontSize = 19f;
            // Stretches the button across the bottom of the right area, with height EngraveHeight.
            Place((RectTransform)_extractButton.transform,
                Vector2.zero, new Vector2(1f, 0f), Vector2.zero, new Vector2(0f, EngraveHeight));

            // Built hidden; the page stays invisible until something activates this layer.
            view.gameObject.SetActive(false);
            return view;
        }

        /// <summary>
        /// Uses the same column geometry as the extract view, but the right side is a single padded
        /// panel of stacked rows in place of a scroll grid and total footer.
        /// </summary>
        private static RectTransform BuildRestoreView()
        {
            RectTransform view = Layer("Restauracao");
            RectTransform left = Area(view, new Vector2(Margin, Margin), new Vector2(-428f, Top),
                Vector2.zero, Vector2.one);
            Label(left, Texts("runas_res_title"), Vector2.zero, 600f);
            // No bottom offset here, unlike the extract list, because this column has no status
            // line under the list.
            _restoreList = ScrollList(left, Vector2.zero, new Vector2(0, -30f), 6f);

            RectTransform right = Area(view, new Vector2(-408f, Margin), new Vector2(-28f, Top),
                new Vector2(1, 0), Vector2.one);
            Label(right, Texts("runas_res_craft"), Vector2.zero, 380f);
            GameObject panel =
                new GameObject("Menu", typeof(RectTransform), typeof(Image), typeof(VerticalLayoutGroup));
            _restorePanel = (RectTransform)panel.transform;
            _restorePanel.SetParent(right, false);
            // The panel fills the right area except the top 30 px for the label and the bottom 58
            // px kept for the restore button.
            Place(_restorePanel, Vector2.zero, Vector2.one, new Vector2(0, 58f), new Vector2(0, -30f));
            Image panelImage = panel.GetComponent<Image>();
            panelImage.sprite = EquipmentPanel.RoundedSprite();
            panelImage.type = Image.Type.Sliced;
            panelImage.color = new Color(0f, 0f, 0f, 0.18f);
            VerticalLayoutGroup panelLayout = panel.GetComponent<VerticalLayoutGroup>();
            // The layout controls child widths and heights and forces widths to expand, so every
            // row added to the panel spans its full inner width (panel width minus 28 px of
            // padding).
            panelLayout.padding = new RectOffset(14, 14, 12, 12);
            panelLayout.spacing = 6f;
            panelLayout.childControlWidth = panelLayout.childControlHeight = true;
            panelLayout.childForceExpandWidth = true;
            panelLayout.childForceExpandHeight = false;

            // Clicking the button calls DoRestore; its label text is not set in this method.
            _restoreButton = SmallButton(right, DoRestore, out _restoreText);
            _restoreText.fontSize = 19f;
            Place((RectTransform)_restoreButton.transform,
                Vector2.zero, new Vector2(1f, 0f), Vector2.zero, new Vector2(0f, EngraveHeight));

            view.gameObject.SetActive(false);
            return view;
        }

        private static void ClearChildren(RectTransform parent)
        {
            // Destroy is deferred to the end of the frame, so the children still exist and still
            // count for the rest of this frame; walking from the last index down keeps each index
            // valid.
            for (int i = parent.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }

        /// <summary>
        /// Returns a fixed-size icon that layout groups cannot stretch or shrink, and that never
        /// takes clicks.
        /// </summary>
        private static Image InlineIcon(RectTransform parent, Sprite sprite, float size)
        {
            GameObject go = new GameObject("Icone", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            go.transform.SetParent(parent, false);
            // Setting both min and preferred sizes to size keeps the icon a size × size square
            // inside layout groups that control child size.
            go.GetComponent<LayoutElement>().minHeight = go.GetComponent<LayoutElement>().preferredHeight =
                go.GetComponent<LayoutElement>().preferredWidth = go.GetComponent<LayoutElement>().minWidth = size;
            Image image = go.GetComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            // Clicks pass through to whatever button or card lies underneath.
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Builds a row with a 26 px icon, a name that takes the remaining width and is cut off
        /// with an ellipsis, right-aligned text that does not wrap, and an optional 22 px trailing
        /// icon; size is the font size of both texts.
        /// </summary>
        private static void IconRow(RectTransform parent, Sprite icon, string name, string right,
            Sprite rightIcon, float size = 15f)
        {
            GameObject row = new GameObject("Linha", typeof(RectTransform), typeof(HorizontalLayoutGroup),
                typeof(LayoutElement));
            RectTransform rowT = (RectTransform)row.transform;
            rowT.SetParent(parent, false);
            row.GetComponent<LayoutElement>().minHeight = 30f;
            HorizontalLayoutGroup layout = row.GetComponent<HorizontalLayoutGroup>();
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.spacing = 8f;
            layout.padding = new RectOffset(4, 4, 0, 0);
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;
            InlineIcon(rowT, icon, 26f);
            TMP_Text nameText = EquipmentPanel.NewText(rowT, name, size, Color.white,
                TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
            nameText.textWrappingMode = TextWrappingModes.NoWrap;
            nameText.overflowMode = TextOverflowModes.Ellipsis;
            // flexibleWidth 1 makes the name absorb all spare width, which pushes the right text
            // and icon to the far edge.
            nameText.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            EquipmentPanel.NewText(rowT, right, size, Color.white, TextAlignmentOptions.MidlineRight, "Roboto.ttf")
                .textWrappingMode = TextWrappingModes.NoWrap;
            // With no icon, the right text ends the row and no empty slot is left.
            if (rightIcon != null)
            {
                InlineIcon(rowT, rightIcon, 22f);
            }
        }

        /// <summary>
        /// Creates top-left aligned text that wraps onto several lines, suited to descriptions
        /// inside the restore panel.
        /// </summary>
        private static TMP_Text PanelText(RectTransform parent, string text, float size, Color color,
            string font = "Roboto.ttf")
        {
            TMP_Text text2 = EquipmentPanel.NewText(parent, text, size, color, TextAlignmentOptions.TopLeft, font);
            text2.textWrappingMode = TextWrappingModes.Normal;
            return text2;
        }

        /// <summary>
        /// A GridLayoutGroup for the workshop cards.
        /// </summary>
        private static RectTransform WorkGrid(RectTransform parent, Vector2 cell, int indent = 22, bool singleRow = false)
        {
            // Padding is indent on the left, 4 on top and 10 at the bottom, with BraidHeight
            // spacing on both axes; singleRow fixes the row count at 1, so the cards extend
            // sideways in a single line and never wrap.
            GameObject grid = new GameObject("Grade", typeof(RectTransform), typeof(GridLayoutGroup));
            RectTransform gridT = (RectTransform)grid.transform;
            gridT.SetParent(parent, false);
            GridLayoutGroup group = grid.GetComponent<GridLayoutGroup>();
            group.padding = new RectOffset(indent, 0, 4, 10);
            group.cellSize = cell;
            group.spacing = new Vector2(BraidHeight, BraidHeight);
            group.childAlignment = TextAnchor.UpperLeft;
            if (singleRow)
            {
                group.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                group.constraintCount = 1;
            }

            return gridT;
        }

        private static void Separator(RectTransform parent)
        {
            GameObject sep = new GameObject("Separador", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            sep.transform.SetParent(parent, false);
            sep.GetComponent<LayoutElement>().preferredHeight = 1f;
            Image image = sep.GetComponent<Image>();
            image.color = new Color(Gold.r, Gold.g, Gold.b, 0.35f);
            image.raycastTarget = false;
        }

        /// <summary>
        /// Muted, wrapping text with a minimum height of 40 px, so an empty list still takes up
        /// visible space.
        /// </summary>
        private static void EmptyText(RectTransform parent, string text)
        {
            TMP_Text line = EquipmentPanel.NewText(parent, text, 15f, Muted, TextAlignmentOptions.TopLeft,
                "Roboto.ttf");
            line.textWrappingMode = TextWrappingModes.Normal;
            line.gameObject.AddComponent<LayoutElement>().minHeight = 40f;
        }

        /// <summary>
        /// Builds one clickable card in a grid: an icon at the top, a wrapped title, an optional
        /// value line with an icon, the count still available in the top right, and the queued
        /// count in the top left; a left click calls add and, when remove is given, a right click
        /// calls remove.
        /// </summary>
        private static void SquareCard(RectTransform grid, Sprite icon, string title, Color titleColor,
            string bottom, Sprite bottomIcon, int left, int queued, bool selected,
            Action add, Action remove, float iconAlpha = 1f)
        {
            // A card counts as marked when it is selected or has anything queued; for example,
            // left 0 with queued 2 is marked and is not dimmed by the check at the end.
            bool marked = selected || queued > 0;
            GameObject card =
                new GameObject("Card", typeof(RectTransform), typeof(Image), typeof(Button), typeof(CanvasGroup));
            RectTransform cardT = (RectTransform)card.transform;
            cardT.SetParent(grid, false);
            Image image = card.GetComponent<Image>();
            image.sprite = EquipmentPanel.RoundedSprite();
            image.type = Image.Type.Sliced;
            image.pixelsPerUnitMultiplier = 2f;
            image.color = marked ? new Color(Gold.r, Gold.g, Gold.b, 0.16f) : new Color(1, 1, 1, 0.04f);
            Image outline = Outline(cardT, marked ? Gold : new Color(1, 1, 1, 0.12f));
            // Selected cards get no HoverBorder, so their gold outline does not change while the
            // pointer moves over them.
            if (!selected)
            {
                HoverBorder hover = card.AddComponent<HoverBorder>();
                hover.Border = outline;
                hover.Normal = outline.color;
            }

            GameObject iconObj = new GameObject("Icone", typeof(RectTransform), typeof(Image));
            RectTransform iconT = (RectTransform)iconObj.transform;
            iconT.SetParent(cardT, false);
            // Anchored at the top center and shifted 9 px down, so the icon stays centered
            // whatever the cell width is.
            iconT.anchorMin = iconT.anchorMax = iconT.pivot = new Vector2(0.5f, 1f);
            iconT.anchoredPosition = new Vector2(0f, -9f);
            iconT.sizeDelta = new Vector2(SquareIcon, SquareIcon);
            Image iconImage = iconObj.GetComponent<Image>();
            iconImage.sprite = icon;
            iconImage.preserveAspect = true;
            iconImage.raycastTarget = false;
            iconImage.color = new Color(1f, 1f, 1f, iconAlpha);
            // With no sprite, the Image is hidden and a grey "?" fills the icon box in its place.
            if (icon == null)
            {
                iconImage.enabled = false;
                TMP_Text mark = EquipmentPanel.NewText(iconT, "?", 30f, new Color(0.5f, 0.5f, 0.53f),
                    TextAlignmentOptions.Center, "Alegreya.ttf");
                Stretch(mark.rectTransform, 0f);
                mark.raycastTarget = false;
            }

            // The title's bottom edge rises from 6 to 21 px when a value line exists, so the two
            // texts never overlap; its top edge is fixed 55 px below the top of the card, under
            // the icon.
            bool hasParams = !string.IsNullOrEmpty(bottom);
            float titleBottom = hasParams ? 21f : 6f;
            TMP_Text nameText = EquipmentPanel.NewText(cardT, title, 11.5f, titleColor, TextAlignmentOptions.Center,
                "Alegreya.ttf");
            Place(nameText.rectTransform, Vector2.zero, new Vector2(1f, 1f),
                new Vector2(4f, titleBottom), new Vector2(-4f, -55f));
            nameText.textWrappingMode = TextWrappingModes.Normal;
            nameText.overflowMode = TextOverflowModes.Ellipsis;
            nameText.raycastTarget = false;
            NameShadow(nameText);
            if (hasParams)
            {
                GameObject paramsObj = new GameObject("Valor", typeof(RectTransform),
                    typeof(HorizontalLayoutGroup));
                RectTransform valorT = (RectTransform)paramsObj.transform;
                valorT.SetParent(cardT, false);
                Place(valorT, Vector2.zero, new Vector2(1f, 0f), new Vector2(4f, 4f), new Vector2(-4f, Gap));
                HorizontalLayoutGroup layout = paramsObj.GetComponent<HorizontalLayoutGroup>();
                layout.childAlignment = TextAnchor.MiddleCenter;
                layout.spacing = 4f;
                layout.childControlWidth = layout.childControlHeight = true;
                layout.childForceExpandWidth = layout.childForceExpandHeight = false;
                TMP_Text praText = EquipmentPanel.NewText(valorT, bottom, ParamFont, Color.white,
                    TextAlignmentOptions.MidlineRight, "Roboto.ttf");
                praText.textWrappingMode = TextWrappingModes.NoWrap;
                praText.raycastTarget = false;
                if (bottomIcon != null)
                {
                    InlineIcon(valorT, bottomIcon, 15f);
                }
            }

            // The count box is 35 × 14 px in the top-right corner and is gold while any are left,
            // muted at zero.
            TMP_Text countText = EquipmentPanel.NewText(cardT, Texts("runas_mesa_count", left), 11f,
                left > 0 ? Gold : Muted, TextAlignmentOptions.TopRight, "Roboto.ttf");
            Place(countText.rectTransform, new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Vector2(-40f, -18f), new Vector2(-5f, -4f));
            countText.raycastTarget = false;
            // The "+N" label appears only when something is queued, in a top-left box that mirrors
            // the count box.
            if (queued > 0)
            {
                TMP_Text qText = EquipmentPanel.NewText(cardT, $"+{queued}", 11f, new Color(0.56f, 0.78f, 1f),
                    TextAlignmentOptions.TopLeft, "Roboto.ttf");
                Place(qText.rectTransform, new Vector2(0f, 1f), new Vector2(0f, 1f),
                    new Vector2(5f, -18f), new Vector2(40f, -4f));
                qText.raycastTarget = false;
            }

            Button button = card.GetComponent<Button>();
            button.transition = Selectable.Transition.None;
            // The transition is None, so the card's look comes only from the colours set above;
            // the lambda calls add when the click happens.
            button.onClick.AddListener(() => add());
            // A null remove leaves the card without right-click handling.
            if (remove != null) card.AddComponent<RightClick>().Action = remove;
            // Only cards with nothing left, nothing queued and no selection are faded to half
            // opacity; they still respond to clicks.
            if (left <= 0 && queued == 0 && !selected)
                card.GetComponent<CanvasGroup>().alpha = 0.5f;
        }

        /// <summary>
        /// Swaps the text's material for a copy with a soft dark underlay shadow, cached per source
        /// material so all titles sharing a font also share one shadow material.
        /// </summary>
        private static void NameShadow(TMP_Text text)
        {
            Material source = text.fontSharedMaterial;
            if (source == null) return;
            // The shadow == null check also catches a cached material that Unity has destroyed,
            // since destroyed objects compare equal to null, and rebuilds it.
            if (!ShadowMaterials.TryGetValue(source, out Material shadow) || shadow == null)
            {
                shadow = new Material(source) { name = source.name + " (RdY sombra)" };
                shadow.EnableKeyword(ShaderUtilities.Keyword_Underlay);
                shadow.SetColor(ShaderUtilities.ID_UnderlayColor, new Color(0f, 0f, 0f, 0.5f));
                shadow.SetFloat(ShaderUtilities.ID_UnderlayOffsetX, 0.6f);
                shadow.SetFloat(ShaderUtilities.ID_UnderlayOffsetY, -0.6f);
                shadow.SetFloat(ShaderUtilities.ID_UnderlaySoftness, 0.35f);
                ShadowMaterials[source] = shadow;
            }

            // Texts whose font has no shared material return early above and keep their plain
            // look.
            text.fontSharedMaterial = shadow;
        }

        /// <summary>
        /// Builds a heading row with the label indented 24 px, followed by a thin gold line that
        /// runs to the right edge.
        /// </summary>
        private static void SectionTitle(RectTransform parent, string label)
        {
            GameObject heading = new GameObject("Secao", typeof(RectTransform), typeof(LayoutElement),
                typeof(HorizontalLayoutGroup));
            RectTransform headingT = (RectTransform)heading.transform;
            headingT.SetParent(parent, false);
            heading.GetComponent<LayoutElement>().minHeight = 26f;
            HorizontalLayoutGroup layout = heading.GetComponent<HorizontalLayoutGroup>();
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.spacing = BraidHeight;
            layout.padding = new RectOffset(24, 4, 0, 0);
            layout.childControlWidth = true;
            // childControlHeight is false, so the layout keeps the 24 px text height and the 1 px
            // line height set by sizeDelta rather than stretching them to the row.
            layout.childControlHeight = false;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;
            TMP_Text text = EquipmentPanel.NewText(headingT, label, 16f, new Color(0.88f, 0.88f, 0.9f),
                TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
            text.rectTransform.sizeDelta = new Vector2(0, 24f);
            text.textWrappingMode = TextWrappingModes.NoWrap;

            GameObject line = new GameObject("Linha", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            ((RectTransform)line.transform).SetParent(headingT, false);
            ((RectTransform)line.transform).sizeDelta = new Vector2(0, 1f);
            // flexibleWidth 1 lets the line take all the width left after the label.
            line.GetComponent<LayoutElement>().flexibleWidth = 1f;
            line.GetComponent<Image>().color = new Color(Gold.r, Gold.g, Gold.b, 0.35f);
        }
    }
}
