using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Text;
using RunasDeYggdrasil.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.Equipment
{
    /// <summary>
    ///     Equipment window beside the inventory.
    ///     <para>
    ///         Its slots are clones of the player grid's element, so they look like the game's
    ///         cells. Food and potion slots sit in wings that fold open and shut. The armor and
    ///         weight readings are moved here from their stock tab.
    ///     </para>
    /// </summary>
    [PublicAPI]
    internal static class EquipmentPanel
    {
        /// <summary>
        /// The same size PlaceStat gives a reading's icon. With a 70px pitch: (35 − 6) × 0.6 =
        /// 17.4px.
        /// </summary>
        internal static float StatIconSize(InventoryGui gui) => (gui.m_playerGrid.m_elementSpace * 0.5f - SideGap * 0.5f) * StatIconScale;

        private sealed class SlotView
        {
            public SlotKind Kind;
            public InventoryElement Element;

            /// <summary>Text shown while the slot is empty (the slot's name).</summary>
            public TMP_Text Placeholder;
        }

        /// <summary>
        /// Positions are in cells, x the column and y the row counted down from below the title.
        /// Columns −1 and 3 are the food and potion wings, and half rows set the side slots between
        /// the middle ones.
        /// </summary>
        private static readonly Dictionary<SlotKind, Vector2> Layout = new Dictionary<SlotKind, Vector2>
        {
            {SlotKind.Helmet, new Vector2(1f, 0f)},
            {SlotKind.Cape, new Vector2(0f, 0.5f)},
            {SlotKind.Bag, new Vector2(2f, 0.5f)},
            {SlotKind.Chest, new Vector2(1f, 1f)},
            {SlotKind.Ring1, new Vector2(0f, 1.5f)},
            {SlotKind.Ring2, new Vector2(2f, 1.5f)},
            {SlotKind.Legs, new Vector2(1f, 2f)},
            {SlotKind.Belt, new Vector2(1f, 3f)},

            // Bottom row: three slots across.
            {SlotKind.Extra1, new Vector2(0f, 4.4f)},
            {SlotKind.Extra2, new Vector2(1f, 4.4f)},
            {SlotKind.Extra3, new Vector2(2f, 4.4f)},

            // Foods to the left of the equipment.
            {SlotKind.Food1, new Vector2(-1f, 1.5f)},
            {SlotKind.Food2, new Vector2(-1f, 2.5f)},
            {SlotKind.Food3, new Vector2(-1f, 3.5f)},

            // Potions to the right, mirrored.
            {SlotKind.Potion1, new Vector2(3f, 1.5f)},
            {SlotKind.Potion2, new Vector2(3f, 2.5f)},
            {SlotKind.Potion3, new Vector2(3f, 3.5f)}
        };

        /// <summary>The wings' toggle buttons sit either side of the belt.</summary>
        private static readonly Vector2 FoodButtonCell = new Vector2(0f, 3f);

        private static readonly Vector2 PotionButtonCell = new Vector2(2f, 3f);

        private static readonly List<SlotView> Slots = new List<SlotView>();
        private static RectTransform _panel;

        /// <summary>Each wing's amount of reveal, between 0 (folded) and 1 (open). Animated.</summary>
        private static float _foodT;

        private static float _potionT;
        private static bool _animating;
        private static RectTransform _foodButton, _potionButton;
        private static TMP_Text _foodButtonText, _potionButtonText;
        private static RectTransform _title, _armorStat, _weightStat;
        private static TMP_Text _weightNow, _weightMax;

        /// <summary>Last layout placed: the capacities and which wings are shown.</summary>
        private static int _layoutState = -1;

        /// <summary>The capacities at the last layout: how many food and potion slots the player has.</summary>
        private static int _capState = -1;

        /// <summary>Font size of the armor and weight readings.</summary>
        internal const float StatFontSize = 13f;

        private const string PanelName = "RdY_Equipamentos";

        /// <summary>Time a wing takes to open or close (seconds).</summary>
        private const float AnimTime = 0.2f;

        /// <summary>
        ///     Gap between a stat's icon and its reading - and either way from the stat to the grid
        ///     column beside it and to the window's edge.
        /// </summary>
        private const float SideGap = 12f;

        /// <summary>Padding inside the window.</summary>
        private const float Pad = 18f;

        private const float TitleHeight = 34f;

        /// <summary>Typeface of the readings, buttons and slot labels.</summary>
        private const string Font = "Roboto.ttf";

        /// <summary>Each reading's icon is this fraction of its own height.</summary>
        private const float StatIconScale = 0.6f;

        /// <summary>The window's rounded background, built once.</summary>
        private static Sprite _rounded;

        /// <summary><see cref="SlotBorderSprite" />: the slots' border, built once.</summary>
        private static Sprite _slotBorder;

        /// <summary>Row step, in pixels. We match the player grid's own pitch.</summary>
        private static float _pitch;

        /// <summary>Fallback top offset when there is no player background to measure.</summary>
        private static float InventoryTopOffset() => _pitch * 0.11f;

        /// <summary>
        ///     The window's background: a white rounded square, sliced so its corners keep their
        ///     radius at any size.
        /// </summary>
        internal static Sprite RoundedSprite()
        {
            if (_rounded != null) return _rounded;

            const int size = 32;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, RoundedCoverage(x, y, size, 10f)));

            texture.Apply();
            texture.wrapMode = TextureWrapMode.Clamp;
            // The 11px borders cover the 10px corner and its anti-aliased pixel, so sliced drawing
            // stretches only the straight middle.
            _rounded = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(11f, 11f, 11f, 11f));
            return _rounded;
        }

        /// <summary>
        ///     The slots' border: a rounded grey outline, clear inside, strongest at the bottom
        ///     edge and fading toward the top.
        /// </summary>
        internal static Sprite SlotBorderSprite()
        {
            if (_slotBorder != null) return _slotBorder;

            const int size = 64;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (var y = 0; y < size; y++)
            {
                // Texture rows count up from the bottom, so above is 1 on the bottom row and 0 on
                // the top.
                var above = 1f - (float) y / (size - 1);
                for (var x = 0; x < size; x++)
                {
                    const float outer = 4.5f, inner = 3.1f; // corner radii; the hole is inset 1.4px
                    var outside = RoundedCoverage(x, y, size, outer);
                    var hole = RoundedCoverage(x - 1.4f, y - 1.4f, size - 2.8f, inner, x >= 1.4f && y >= 1.4f);
                    // The outer shape minus the inset hole leaves a ring about 1.4px wide.
                    var ring = Mathf.Clamp01(outside - hole);
                    // Alpha runs from 0.45 at the bottom edge to 0.025 at the top.
                    texture.SetPixel(x, y, new Color(0.62f, 0.62f, 0.64f, ring * Mathf.Lerp(0.05f, 0.9f, above) * 0.5f));
                }
            }

            texture.Apply();
            texture.wrapMode = TextureWrapMode.Clamp;
            _slotBorder = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
            return _slotBorder;
        }

        /// <summary>
        /// Alpha of pixel (x, y) in a square size pixels wide with corners of radius r. It is 0
        /// outside the square or when inside is false.
        /// </summary>
        private static float RoundedCoverage(float x, float y, float size, float r, bool inside = true)
        {
            if (!inside || x < 0f || y < 0f || x >= size || y >= size) return 0f;
            // Distance from the pixel centre to the nearest point of the square shrunk by r on
            // every side. Coverage falls from 1 to 0 across one pixel at distance r. Example with
            // size 32 and r 10: pixel (0,0) is 13.4 away and gets 0, and any middle pixel gets 1.
            float cx = Mathf.Clamp(x + 0.5f, r, size - r), cy = Mathf.Clamp(y + 0.5f, r, size - r);
            var d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
            return Mathf.Clamp01(r - d + 0.5f);
        }

        /// <summary>
        ///     Outlines a slot with <see cref="SlotBorderSprite" />, behind its contents. Idempotent.
        /// </summary>
        internal static void AddSlotBorder(RectTransform slot)
        {
            // Checked by name, so a second call adds nothing.
            if (slot.Find("RdY_Borda") != null) return;
            var border = new GameObject("RdY_Borda", typeof(RectTransform), typeof(Image));
            var rt = (RectTransform) border.transform;
            rt.SetParent(slot, false);
            rt.SetAsFirstSibling(); // behind the item's icon
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            var image = border.GetComponent<Image>();
            image.sprite = SlotBorderSprite();
            image.raycastTarget = false;
        }

        private static float ColumnX(float col, float left)
        {
            // Food columns past the window's left edge, potions past its right edge.
            if (col < 0f) return Pad;
            // Example with a 70px pitch and no food wing: column 3 sits at 18 + 210 + 12 = 240,
            // one SideGap past the third column.
            if (col > 2f) return Pad + left + 3f * _pitch + SideGap;
            return Pad + left + col * _pitch;
        }

        /// <summary>
        /// Rows start 52px down, which is Pad plus TitleHeight (18 + 34). Y is negative because
        /// everything hangs from the window's top edge.
        /// </summary>
        private static float RowY(float row) => -(52f + row * _pitch);

        private static void PlaceButton(RectTransform button, Vector2 cell, float left, bool visible)
        {
            button.gameObject.SetActive(visible);
            if (!visible) return;
            const float inset = 3f;
            var height = _pitch * 0.5f;
            button.sizeDelta = new Vector2(_pitch - inset * 2f, height);
            // The half-height button is centred in the cell's inset area. With a 70px pitch the
            // button is 64 by 35 and drops (64 − 35) / 2 = 14.5px below the row's top.
            button.anchoredPosition = new Vector2(ColumnX(cell.x, left), RowY(cell.y) - (_pitch - inset * 2f - height) * 0.5f);
        }

        /// <summary>
        ///     Distance from the player background's top to the top of the panel's parent, in the
        ///     parent's units.
        ///     <para>
        ///         Without the background, the fallback <see cref="InventoryTopOffset" />.
        ///     </para>
        /// </summary>
        private static float BackgroundTop()
        {
            var bg = InventoryRestyle.PlayerBackground;
            var panelParent = _panel.parent as RectTransform;
            if (bg == null || panelParent == null) return InventoryTopOffset();
            var corners = new Vector3[4];
            bg.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1 is
            // the background's top-left. It is measured from the parent's top because the window
            // is anchored to that edge.
            var topLocal = panelParent.InverseTransformPoint(corners[1]).y;
            return topLocal - panelParent.rect.yMax;
        }

        /// <summary>
        ///     How far the player background's right edge pokes past its parent's right edge - what
        ///     the panel has to clear to its left.
        /// </summary>
        private static float BackgroundOverhang()
        {
            var bg = InventoryRestyle.PlayerBackground;
            var panelParent = _panel.parent as RectTransform;
            if (bg == null || panelParent == null) return 0f;
            var corners = new Vector3[4];
            bg.GetWorldCorners(corners);
            // Index 2 is the background's top-right corner.
            var rightLocal = panelParent.InverseTransformPoint(corners[2]).x;
            // Clamped at 0, so a background lying inside its parent never pulls the window
            // inwards.
            return Mathf.Max(0f, rightLocal - panelParent.rect.xMax);
        }

        /// <summary>
        /// 0 while settings are not loaded.
        /// </summary>
        private static float OffsetX => Plugin.Settings?.EquipamentosX?.Value ?? 0f;

        private static float OffsetY => Plugin.Settings?.EquipamentosY?.Value ?? 0f;

        /// <summary>
        ///     The slot's name, shown while it is empty; storage slots add their shortcut below it.
        /// </summary>
        internal static TMP_Text SlotLabel(RectTransform slot, SlotKind kind)
        {
            // Storage captions add the shortcut at 75% size and half opacity, then restore full
            // opacity.
            var caption = Texts.T("runas_eq_slot_" + kind);
            if (EquipSlots.IsStorage(kind))
                caption += "\n<size=75%><alpha=#80>" + BeltStorage.ShortcutText(kind) + "<alpha=#FF></size>";

            var label = NewText(slot, caption, 11f, new Color(0.75f, 0.72f, 0.68f, 0.55f), TextAlignmentOptions.Center, Font);
            var labelRt = label.rectTransform;
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = new Vector2(2f, 2f);
            labelRt.offsetMax = new Vector2(-2f, -2f);
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.enableAutoSizing = true;
            label.fontSizeMin = 7f;
            label.fontSizeMax = 11f;
            return label;
        }

        /// <summary>A text in the mod's fonts, without raycasts.</summary>
        internal static TMP_Text NewText(Transform parent, string text, float size, Color color,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string fontFile = Font)
        {
            var label = ModFonts.NewText(parent, ModFonts.Get(fontFile, null));
            label.fontSize = size;
            label.color = color;
            label.alignment = align;
            label.raycastTarget = false;
            label.text = text;
            return label;
        }

        private static void Create(InventoryGui gui)
        {
            // Create can run again for a new InventoryGui, and the old window's views are dropped.
            Slots.Clear();

            var grid = gui.m_playerGrid;
            var player = gui.m_player;
            var elementSpace = grid.m_elementSpace;

            var panel = new GameObject(PanelName, typeof(RectTransform), typeof(Image));
            _panel = (RectTransform) panel.transform;
            _panel.SetParent(player, false);

            // The mask clips wing slots that lie outside the window while a wing is folded or
            // folding.
            panel.AddComponent<RectMask2D>();
            var background = panel.GetComponent<Image>();
            background.sprite = RoundedSprite();
            background.type = Image.Type.Sliced;
            background.color = ItemTooltip.Background;
            background.raycastTarget = true;
            ItemTooltip.AddCorners(_panel);

            _pitch = elementSpace;
            _layoutState = -1; // the first Relayout places everything at once
            // Anchored at the parent's top-right corner with a top-left pivot, the window extends
            // rightward from the parent's edge.
            _panel.anchorMin = _panel.anchorMax = new Vector2(1f, 1f);
            _panel.pivot = new Vector2(0f, 1f);

            _title = NewText(_panel, Texts.T("runas_eq_title"), 24f, new Color(0.85f, 0.66f, 0.36f), TextAlignmentOptions.Center, "Alegreya.ttf").rectTransform;
            _title.anchorMin = _title.anchorMax = new Vector2(0f, 1f);
            _title.pivot = new Vector2(0.5f, 1f);
            _title.sizeDelta = new Vector2(3f * elementSpace, TitleHeight);

            // Each slot: the player grid's element, cloned into the window.
            foreach (var kind in EquipSlots.All)
                if (Layout.ContainsKey(kind))
                {
                    var position = Layout[kind];

                    var element = UnityEngine.Object.Instantiate(grid.m_elementPrefab, _panel).GetComponent<InventoryElement>();
                    var rt = (RectTransform) element.transform;
                    rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
                    // This is only a first placement, as Relayout moves every slot. Initialize
                    // gets truncated cells, so the cape at row 0.5 reports row 0.
                    rt.anchoredPosition = new Vector2(Pad + position.x * elementSpace, -(52f + position.y * elementSpace));
                    element.Initialize((int) position.x, (int) position.y);

                    var binding = element.transform.Find("binding");
                    if (binding != null) binding.gameObject.SetActive(false); // it shows the hotbar key

                    var handler = element.GetComponentInChildren<UIInputHandler>();
                    var captured = kind;
                    handler.m_onLeftDown += _ => OnLeft(captured);
                    handler.m_onRightDown += _ => OnRight(captured);

                    // Outline behind the slot's contents: it marks the cell as a slot while it's
                    // empty.
                    AddSlotBorder(rt);

                    var placeholder = SlotLabel(rt, kind);
                    Slots.Add(new SlotView {Kind = kind, Element = element, Placeholder = placeholder});
                }

            _foodButton = ToggleButton("runas_eq_foods", () => Toggle(Plugin.Settings.MostrarComidas), out _foodButtonText);
            _potionButton = ToggleButton("runas_eq_potions", () => Toggle(Plugin.Settings.MostrarPocoes), out _potionButtonText);

            _armorStat = Stat(gui, gui.m_armor, "RdY_Armadura");
            _weightStat = Stat(gui, gui.m_weight, "RdY_Peso");
            WeightFraction(gui);
        }

        /// <summary>
        ///     Armor and weight readings: the stock reading is moved into the window, with the
        ///     smallest image of its stock tab as its icon, and the stock tab is hidden.
        /// </summary>
        private static RectTransform Stat(InventoryGui gui, TMP_Text text, string name)
        {
            if (text == null) return null;

            var tab = text.transform.parent;

            // The icon is the tab's smallest image outside the reading itself.
            Sprite icon = null;
            // The smallest image by area wins, skipping the tab's own image and anything inside
            // the reading.
            var best = float.MaxValue;
            if (tab != null)
                foreach (var image in tab.GetComponentsInChildren<Image>(true))
                {
                    if (image.transform == tab || image.sprite == null) continue;
                    if (image.transform.IsChildOf(text.transform)) continue;
                    var area = Mathf.Abs(image.rectTransform.rect.width * image.rectTransform.rect.height);
                    if (area >= best) continue;
                    icon = image.sprite;
                    best = area;
                }

            var stat = new GameObject(name, typeof(RectTransform));
            var root = (RectTransform) stat.transform;
            root.SetParent(_panel, false);
            root.anchorMin = root.anchorMax = new Vector2(0f, 1f);
            root.pivot = new Vector2(0f, 1f);

            var drawing = new GameObject("Icone", typeof(RectTransform), typeof(Image));
            var figure = (RectTransform) drawing.transform;
            figure.SetParent(root, false);
            figure.anchorMin = figure.anchorMax = new Vector2(0f, 0.5f);
            figure.pivot = new Vector2(0f, 0.5f);
            var iconImage = drawing.GetComponent<Image>();
            iconImage.sprite = icon;
            iconImage.color = new Color(0.85f, 0.66f, 0.36f);
            iconImage.preserveAspect = true;
            iconImage.raycastTarget = false;
            // With no image found, the icon is drawn off.
            iconImage.enabled = icon != null;

            // The reading moves out of its tab into the window, with its own images off.
            text.transform.SetParent(root, false);
            foreach (var image in text.GetComponentsInChildren<Image>(true))
                image.enabled = false;
            var rt = text.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            text.color = new Color(1f, 1f, 1f);
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.enableAutoSizing = false;
            text.font = ModFonts.Get(Font, text.font);
            text.fontStyle = FontStyles.Normal;
            text.fontSize = StatFontSize;
            text.raycastTarget = false;
            Jotunn.Logger.LogInfo($"{name}: aba original '{(tab != null ? tab.name : "-")}', ícone '{(icon != null ? icon.name : "nenhum")}'.");

            // The stock tab goes out of view; the reading now lives in the window.
            if (tab != null && tab != gui.m_player && tab != _panel) tab.gameObject.SetActive(false);

            return root;
        }

        /// <summary>
        ///     The weight reading as a fraction: the carried weight above the carry capacity,
        ///     divided by a gold rule.
        /// </summary>
        private static void WeightFraction(InventoryGui gui)
        {
            if (_weightStat == null || gui.m_weight == null) return;
            // The stock number is hidden but stays in the stat, where its rect still follows
            // CenterStat.
            gui.m_weight.enabled = false; // replaced by the fraction
            var fraction = new GameObject("Fracao", typeof(RectTransform));
            var box = (RectTransform) fraction.transform;
            box.SetParent(_weightStat, false);
            box.anchorMin = Vector2.zero;
            box.anchorMax = Vector2.one;
            box.offsetMin = box.offsetMax = Vector2.zero;

            _weightNow = NewText(box, "", StatFontSize, Color.white, TextAlignmentOptions.Bottom);
            // The carried weight goes above the rule and the capacity below it.
            Half(_weightNow.rectTransform, 0.5f, 1f, 1f);
            _weightMax = NewText(box, "", StatFontSize, Color.white, TextAlignmentOptions.Top);
            Half(_weightMax.rectTransform, 0f, 0.5f, -1f);

            var rule = new GameObject("Linha", typeof(RectTransform), typeof(Image));
            var rt = (RectTransform) rule.transform;
            rt.SetParent(box, false);
            rt.anchorMin = new Vector2(0f, 0.5f);
            rt.anchorMax = new Vector2(1f, 0.5f);
            // A 1px rule across the middle of the box.
            rt.offsetMin = new Vector2(0f, -0.5f);
            rt.offsetMax = new Vector2(0f, 0.5f);
            var image = rule.GetComponent<Image>();
            image.color = new Color(0.85f, 0.66f, 0.36f);
            image.raycastTarget = false;
        }

        /// <summary>
        ///     Centers a stat's icon and reading together within the stat, with a small gap
        ///     between them.
        ///     <para>
        ///         Done on the refresh path, once the reading's text has its width.
        ///     </para>
        /// </summary>
        private static void CenterStat(RectTransform stat, float textWidth)
        {
            var icon = (RectTransform) stat.Find("Icone");
            if (icon == null) return;
            const float spacing = 5f;
            var iconWidth = icon.sizeDelta.x;
            var statWidth = stat.sizeDelta.x;
            // Icon, spacing and text are centred as one group, and the margin stops at 0 when they
            // are wider than the stat. Example: a stat of 82px, an icon of 17.4px and a text of
            // 20px give a margin of 19.8px.
            var margin = Mathf.Max(0f, (statWidth - (iconWidth + spacing + textWidth)) * 0.5f);

            icon.anchoredPosition = new Vector2(margin, 0f);
            var textLeft = margin + iconWidth + spacing;
            var textRight = Mathf.Max(0f, statWidth - (textLeft + textWidth));
            // Every child but the icon is a reading: the stock text and, for weight, also the
            // fraction box.
            foreach (Transform child in stat)
                if (child != icon && child is RectTransform reading)
                {
                    reading.offsetMin = new Vector2(textLeft, 0f);
                    reading.offsetMax = new Vector2(-textRight, 0f);
                }
        }

        private static void Half(RectTransform rt, float yMin, float yMax, float nudge)
        {
            rt.anchorMin = new Vector2(0f, yMin);
            rt.anchorMax = new Vector2(1f, yMax);
            rt.offsetMin = new Vector2(0f, nudge); // a pixel of air each way, so they don't touch the rule
            rt.offsetMax = new Vector2(0f, nudge);
        }

        /// <summary>
        ///     Weight over capacity, with the weight tinted: white, yellow from 50%, orange from 80%,
        ///     red when overloaded.
        /// </summary>
        private static void UpdateWeight(Player player)
        {
            if (_weightNow == null) return;
            // Both are rounded up, so the shown numbers and the colour use the same whole values.
            var weight = Mathf.CeilToInt(player.m_inventory.GetTotalWeight());
            var capacity = Mathf.CeilToInt(player.GetMaxCarryWeight());
            var now = weight.ToString();
            var max = capacity.ToString();
            // Texts are assigned only when they change.
            if (_weightNow.text != now) _weightNow.text = now;
            if (_weightMax.text != max) _weightMax.text = max;
            // Zero capacity gives 0 and leaves the number white. Example: 240 of 300 is 0.8 and
            // turns orange, and 301 of 300 turns red.
            var fraction = capacity > 0 ? (float) weight / capacity : 0f;
            _weightNow.color = fraction > 1f
                ? new Color(1f, 0.3f, 0.25f)
                : fraction >= 0.8f
                    ? new Color(1f, 0.55f, 0.15f)
                    : fraction >= 0.5f
                        ? new Color(1f, 0.86f, 0.25f)
                        : Color.white;
        }

        /// <summary>A reading's icon and number, over its own column in the top row.</summary>
        private static void PlaceStat(RectTransform stat, float col, float left, float slotWidth)
        {
            if (stat == null) return;
            // Half a cell minus half a SideGap. The cape and bag start at row 0.5, so the readings
            // take the upper half of the side columns. With a 70px pitch that is 29px.
            var height = _pitch * 0.5f - SideGap * 0.5f;
            var width = slotWidth + SideGap; // between a grid column's edge and the window's
            stat.sizeDelta = new Vector2(width, height);
            // Shifted left by half a gap, so the widened box stays centred on its column.
            stat.anchoredPosition = new Vector2(ColumnX(col, left) - SideGap * 0.5f, RowY(0f) + 1f);

            var iconSize = height * StatIconScale;
            ((RectTransform) stat.Find("Icone")).sizeDelta = new Vector2(iconSize, iconSize);
        }

        private static void Toggle(ConfigEntry<bool> entry) => entry.Value = !entry.Value;

        private static RectTransform ToggleButton(string token, Action onClick, out TMP_Text label)
        {
            var button = new GameObject($"RdY_{token}", typeof(RectTransform), typeof(Image), typeof(Button));
            var rt = (RectTransform) button.transform;
            rt.SetParent(_panel, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            var image = button.GetComponent<Image>();
            image.color = new Color(1f, 1f, 1f, 0.06f);
            var btn = button.GetComponent<Button>();
            btn.targetGraphic = image;
            btn.onClick.AddListener(() => onClick());

            // SideGap doubles as the label's largest font size.
            label = NewText(rt, Texts.T(token), SideGap, new Color(0.85f, 0.66f, 0.36f),
                TextAlignmentOptions.Center, "Roboto.ttf");
            var labelRt = label.rectTransform;
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = new Vector2(2f, 2f);
            labelRt.offsetMax = new Vector2(-2f, -2f);
            // One line, shrinking to fit down to 7pt
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.enableAutoSizing = true;
            label.fontSizeMin = 7f;
            label.fontSizeMax = SideGap;
            return rt;
        }

        /// <summary>
        ///     Smoothstep: the wings ease in and out instead of moving at a constant rate.
        /// </summary>
        private static float Smooth(float t) => t * t * (3f - 2f * t);

        /// <summary>
        ///     Sizes the panel and places its sections for this frame: each wing's current width,
        ///     the slots, title, readings and buttons. While a wing is animating, its slots fade
        ///     with it.
        /// </summary>
        private static void Relayout(int foodCap, int potionCap, bool food, bool potion)
        {
            // A wing with no capacity counts as closed, whatever its setting.
            food &= foodCap > 0;
            potion &= potionCap > 0;
            // Capacities are packed into one key, food in bits 0–1 and potions in bits 2–3, so
            // each must stay below 4 to keep keys distinct. Example: 3 food and 2 potion slots
            // give 3 | 8 = 11.
            var cap = (foodCap << 0) | (potionCap << 2);
            var foodDesired = food ? 1f : 0f;
            var potionDesired = potion ? 1f : 0f;

            // A change of capacity snaps the wings into place; a toggle animates them.
            var capped = _layoutState == -1 || cap != _capState;
            // The first layout and any change of capacity jump straight to the target, so a wing
            // never slides when the inventory opens or slots are gained.
            if (capped)
            {
                _foodT = foodDesired;
                _potionT = potionDesired;
            }
            else
            {
                // The step is per frame, so a full fold takes AnimTime of real time whatever the
                // time scale. At 60 fps that is about 0.083 per frame, twelve frames.
                var max = Time.unscaledDeltaTime / AnimTime;
                _foodT = Mathf.MoveTowards(_foodT, foodDesired, max);
                _potionT = Mathf.MoveTowards(_potionT, potionDesired, max);
            }

            // Bits 16 and 32 add the two wing toggles above the capacity bits. With key 11, an
            // open food wing and a folded potion wing give 27.
            var state = cap | (food ? 16 : 0) | (potion ? 32 : 0);
            var animating = _foodT != foodDesired || _potionT != potionDesired;
            // _animating still holds last frame's value, so the frame on which a wing reaches 0 or
            // 1 lays out once more at its final position before layouts stop.
            if (!capped && !animating && !_animating && state == _layoutState) return; // nothing to change
            _layoutState = state;
            _capState = cap;
            _animating = animating;

            var pitch = _pitch;
            var wing = pitch + SideGap;
            var foodEase = Smooth(_foodT);
            var potionEase = Smooth(_potionT);
            // Each wing is one column plus SideGap wide, scaled by its eased reveal. With a 70px
            // pitch a wing is 82px, and with both open the window is 3*70 + 36 + 164 = 410px wide.
            var foodLeft = foodEase * wing;
            var potionRight = potionEase * wing;

            var width = 3f * pitch + Pad * 2f + foodLeft + potionRight;
            // 5.4 rows: the bottom row starts at 4.4 and is one cell tall.
            _panel.sizeDelta = new Vector2(width, 5.4f * pitch + Pad * 2f + TitleHeight);
            // Subtracting foodLeft makes the window grow to the left as the food wing opens, so
            // the equipment columns keep their place on screen.
            _panel.anchoredPosition = new Vector2(
                // Past the player background's own overhang.
                BackgroundOverhang() + InventoryButtons.ColumnSpace + SideGap + pitch + SideGap - foodLeft + OffsetX,
                BackgroundTop() + OffsetY);

            // A wing's slots hide only once it's fully folded, and storage slots show only as far
            // as the capacity reaches.
            foreach (var view in Slots)
            {
                var position = Layout[view.Kind];
                var foodSlot = position.x < 0f;
                var potionSlot = position.x > 2f;
                // Wing slots stay active until their wing is fully folded, so they can slide and
                // fade out.
                var visible = foodSlot ? _foodT > 0f : potionSlot ? _potionT > 0f : true;
                if (visible && EquipSlots.IsStorage(view.Kind))
                    visible = EquipSlots.StorageIndex(view.Kind) < (EquipSlots.IsFood(view.Kind) ? foodCap : potionCap);
                view.Element.gameObject.SetActive(visible);
                if (!visible) continue;

                // Open, a food slot sits at Pad. Folded, it sits one wing further left, outside
                // the window, where the RectMask2D clips it. Potion slots stay put and are
                // uncovered as the window's right edge moves.
                var x = foodSlot ? Pad + foodLeft - wing
                    : potionSlot ? ColumnX(position.x, foodLeft)
                    : ColumnX(position.x, foodLeft);
                ((RectTransform) view.Element.transform).anchoredPosition = new Vector2(x, RowY(position.y));

                // Wing slots fade with their wing.
                if (foodSlot || potionSlot)
                {
                    // The CanvasGroup is added on the first fade and reused on later frames.
                    var group = view.Element.GetComponent<CanvasGroup>() ?? view.Element.gameObject.AddComponent<CanvasGroup>();
                    group.alpha = foodSlot ? foodEase : potionEase;
                }
            }

            // Title over the middle column, now that it has its final place.
            var cell = Slots.Count > 0 ? ((RectTransform) Slots[0].Element.transform).rect.width : pitch;
            _title.anchoredPosition = new Vector2(ColumnX(1f, foodLeft) + cell * 0.5f, -9f);

            // Readings over the side columns.
            PlaceStat(_armorStat, 0f, foodLeft, cell);
            PlaceStat(_weightStat, 2f, foodLeft, cell);

            PlaceButton(_foodButton, FoodButtonCell, foodLeft, foodCap > 0);
            PlaceButton(_potionButton, PotionButtonCell, foodLeft, potionCap > 0);

            var lit = new Color(0.85f, 0.66f, 0.36f);
            var dim = new Color(0.55f, 0.55f, 0.55f);
            _foodButtonText.color = food ? lit : dim;
            _potionButtonText.color = potion ? lit : dim;
        }

        private static void Refresh(InventoryGui gui, Player player)
        {
            UpdateWeight(player);
            var inventory = player.m_inventory;
            var dragging = gui.m_dragItem;
            var foodCap = BeltStorage.FoodCapacity(player);
            var potionCap = BeltStorage.PotionCapacity(player);

            var foods = 0;
            var potions = 0;
            // Counts every food slot holding an item, for the folded button's label.
            foreach (var kind in EquipSlots.Foods)
                if (EquipSlots.ItemIn(inventory, kind) != null)
                    foods++;
            foreach (var kind in EquipSlots.Potions)
                if (EquipSlots.ItemIn(inventory, kind) != null)
                    potions++;
            var food = foodCap > 0 && Plugin.Settings.MostrarComidas.Value;
            var potion = potionCap > 0 && Plugin.Settings.MostrarPocoes.Value;

            Relayout(foodCap, potionCap, food, potion);

            // The readings are centered here, once their texts have their widths.
            if (_armorStat != null && gui.m_armor != null) CenterStat(_armorStat, gui.m_armor.preferredWidth);
            if (_weightStat != null && _weightNow != null)
                CenterStat(_weightStat, Mathf.Max(_weightNow.preferredWidth, _weightMax.preferredWidth));

            // A folded wing's button counts its filled slots.
            _foodButtonText.text = Texts.T("runas_eq_foods") + (food ? "" : $" ({foods})");
            _potionButtonText.text = Texts.T("runas_eq_potions") + (potion ? "" : $" ({potions})");

            // Relayout has placed and shown the slots; here, only their contents.
            foreach (var view in Slots)
            {
                var element = view.Element;
                // Relayout decided visibility, so hidden slots skip their contents.
                if (!element.gameObject.activeSelf) continue;

                var item = EquipSlots.ItemIn(inventory, view.Kind);
                var empty = item == null;
                view.Placeholder.enabled = empty;
                element.m_icon.enabled = !empty;
                // Quality shows only for items with more than one level, and the amount, as
                // "stack/max", only for stackable items.
                element.m_quality.enabled = !empty && item.m_shared.m_maxQuality > 1;
                element.m_amount.enabled = !empty && item.m_shared.m_maxStackSize > 1;
                if (element.m_amount.enabled)
                    element.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
                element.m_queued.enabled = false;
                element.m_food.enabled = false;
                // The no-teleport mark stays off once the world key allowing all teleports is set.
                element.m_noteleport.enabled = !empty && !item.m_shared.m_teleportable && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll);
                element.m_equiped.enabled = !empty && item.m_equipped;
                if (element.m_selected != null) element.m_selected.SetActive(false);
                InventoryFrames.ApplyEquipped(element.m_equiped);
                var damaged = !empty && item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability();
                element.m_durability.gameObject.SetActive(damaged);
                if (damaged)
                {
                    // A broken item shows a full bar blinking red. sin(time × 10) changes sign
                    // every π/10 seconds, about 0.31s.
                    if (item.m_durability <= 0f)
                    {
                        element.m_durability.SetValue(1f);
                        element.m_durability.SetColor(Mathf.Sin(Time.time * 10f) > 0f ? Color.red : new Color(0f, 0f, 0f, 0f));
                    }
                    else
                    {
                        element.m_durability.SetValue(item.GetDurabilityPercentage());
                        element.m_durability.ResetColor();
                    }

                    InventoryFrames.FitDurability(element.m_durability, element.m_equiped.rectTransform);
                }

                if (empty)
                {
                    // Empty slots clear their tooltip, so the last item's text does not linger.
                    element.m_tooltip.Set("", "", null, default);
                    continue;
                }

                element.m_icon.sprite = item.GetIcon();
                // The item being dragged is greyed in its slot.
                element.m_icon.color = item == dragging ? Color.grey : Color.white;
                if (element.m_quality.enabled) element.m_quality.text = item.m_quality.ToString();

                // The tooltip is built only for the slot under the pointer.
                if (RectTransformUtility.RectangleContainsScreenPoint(element.transform as RectTransform, ZInput.pointerPosition))
                {
                    ItemTooltip.Track(element.m_tooltip, item);
                    element.m_tooltip.Set(item.m_shared.m_name, item.GetTooltip(), gui.m_playerGrid.m_tooltipAnchor, default);
                }
            }
        }

        /// <summary>A left click: drops the dragged item into the slot, or picks up the slot's item.</summary>
        private static void OnLeft(SlotKind slot)
        {
            var gui = InventoryGui.instance;
            var player = Player.m_localPlayer;
            // No drag or drop while teleporting.
            if (gui == null || player == null || player.IsTeleporting()) return;

            var inventory = player.m_inventory;
            var item = EquipSlots.ItemIn(inventory, slot);

            if (gui.m_dragGo)
            {
                var dragged = gui.m_dragItem;
                // Drops only when the dragged item is not this slot's own item and is still in the
                // inventory it was dragged from.
                if (dragged != null && !ReferenceEquals(dragged, item)
                    && gui.m_dragInventory != null && gui.m_dragInventory.ContainsItem(dragged))
                {
                    if (EquipSlots.IsStorage(slot))
                        BeltStorage.StoreIntoSlot(player, dragged, gui.m_dragInventory, gui.m_dragAmount, slot);
                    else
                        EquipLogic.PlaceIntoSlot(player, dragged, gui.m_dragInventory, slot);
                }

                // Any click during a drag ends it, with the move effect, even when nothing was
                // placed.
                gui.m_moveItemEffects.Create(gui.transform.position, Quaternion.identity);
                gui.SetupDragItem(null, null, 1);
                return;
            }

            // Picks up the whole stack.
            if (item != null) gui.SetupDragItem(item, inventory, item.m_stack);
        }

        /// <summary>A right click: cancels a drag, uses a food or potion, or takes the item out.</summary>
        private static void OnRight(SlotKind slot)
        {
            var gui = InventoryGui.instance;
            var player = Player.m_localPlayer;
            if (gui == null || player == null) return;

            if (gui.m_dragGo)
            {
                // A right click during a drag only cancels the drag.
                gui.SetupDragItem(null, null, 1);
                return;
            }

            if (EquipSlots.IsStorage(slot))
            {
                BeltStorage.Use(player, slot); // foods eat, potions drink
                return;
            }

            var container = gui.m_currentContainer;
            // With a container window open, the item goes into that container.
            if (container != null && gui.m_container.gameObject.activeInHierarchy)
                EquipLogic.TakeOut(player, slot, container.GetInventory());
            else
                EquipLogic.TakeOut(player, slot);
        }

        /// <summary>Builds the window when the inventory GUI wakes.</summary>
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
        private static class CreatePatch
        {
            [UsedImplicitly]
            private static void Postfix(InventoryGui __instance)
            {
                try
                {
                    // Exceptions are caught so a failure here costs only the window, not the
                    // game's own Awake.
                    Create(__instance);
                }
                catch (Exception ex)
                {
                    Jotunn.Logger.LogWarning($"Janela de equipamentos falhou ao ser criada: {ex}");
                }
            }
        }

        /// <summary>Refreshes the window whenever the inventory updates.</summary>
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateInventory))]
        private static class RefreshPatch
        {
            [UsedImplicitly]
            private static void Postfix(InventoryGui __instance, Player player)
            {
                // There is nothing to refresh when the window was never built.
                if (_panel == null || player == null) return;
                try
                {
                    Refresh(__instance, player);
                }
                catch (Exception ex)
                {
                    Jotunn.Logger.LogWarning($"Janela de equipamentos: {ex.Message}");
                }
            }
        }
    }
}
