using System;
using System.Linq;
using HarmonyLib;
using Jotunn;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static RunasDeYggdrasil.Equipment.EquipmentPanel;

namespace RunasDeYggdrasil.Equipment
{
    /// <summary>
    /// Shows the carried bag as a grid window of its own, with tabs to switch
    /// between it and an open chest.
    /// </summary>
    internal static class BagWindow
    {
        private const float Pad = 18f;
        private const float TitleHeight = 34f;
        private const float DisabledAlpha = 0.2f;

        /// <summary>
        /// How many rows the window shows before it scrolls – and how tall the
        /// frame stretches to.
        /// </summary>
        private const int MaxVisibleRows = 6;

        // Which inventory the bag grid shows, so its view is reset only when that changes.
        private static Inventory _shownInventory;
        private static RectTransform _panel;
        private static InventoryGrid _grid;
        private static TMP_Text _title;

        /// <summary>The bag's carried weight, reusing the chest's own "Weight" badge.</summary>
        private static RectTransform _weight;
        private static TMP_Text _weightText;

        /// <summary>
        /// Vanilla cell size. Kept so the window and its slots match the chest's
        /// grid exactly, whatever resolution or UI scale the game runs at.
        /// </summary>
        private static float _pitch;

        private static RectTransform _tabs;
        private static Button _chestTab;
        private static Button _bagTab;
        private static TMP_Text _chestTabText;
        private static TMP_Text _bagTabText;
        private static bool _showBag;
        private static Container _lastContainer;

        /// <summary>
        /// A floating window beside the chest grid. Built on first use.
        /// </summary>
        private static void Create(InventoryGui gui)
        {
            var chest = gui.m_container;
            RectTransform panel = new GameObject("RdY_JanelaBolsa", typeof(RectTransform), typeof(Image)).transform as RectTransform;
            _panel = panel;
            panel.SetParent(chest.parent, false);
            // Right after the chest grid, so the window draws on top of it.
            panel.SetSiblingIndex(chest.GetSiblingIndex() + 1);

            // Same frame and paper as the character sheet.
            Image image = panel.GetComponent<Image>();
            image.sprite = EquipmentPanel.RoundedSprite();
            image.type = Image.Type.Sliced;
            image.color = ItemTooltip.Background;
            ItemTooltip.AddCorners(panel);

            _title = EquipmentPanel.NewText(panel, "", 22f, new Color(0.85f, 0.66f, 0.36f), TextAlignmentOptions.Center, "Alegreya.ttf");
            RectTransform t = _title.rectTransform;
            t.anchorMin = new Vector2(0f, 1f);
            t.anchorMax = new Vector2(1f, 1f);
            t.pivot = new Vector2(0.5f, 1f);
            t.sizeDelta = new Vector2(0f, TitleHeight);
            t.anchoredPosition = new Vector2(0f, -9f);
            TitleBraids.Attach(_title);

            CreateWeight(gui);

            InventoryGrid source = gui.m_containerGrid;
            _grid = UnityEngine.Object.Instantiate(source.gameObject, panel).GetComponent<InventoryGrid>();
            _grid.name = "RdY_GradeBolsa";
            // Any smooth scroll copied with the chest grid is replaced by a fresh one
            // on the copy's own ScrollRect.
            foreach (SmoothScroll filter in _grid.GetComponentsInChildren<SmoothScroll>(true))
            {
                UnityEngine.Object.DestroyImmediate(filter);
            }
            SmoothScroll.Attach(_grid.GetComponentInChildren<ScrollRect>(true));

            // The copied UIGroupHandler is never updated by the bag window, so its
            // elements would stay dimmed.
            foreach (UIGroupHandler handler in _grid.GetComponentsInChildren<UIGroupHandler>(true))
            {
                UnityEngine.Object.DestroyImmediate(handler);
            }

            // Any copied CanvasGroup is forced interactive, so clicks reach the window.
            foreach (CanvasGroup group in _grid.GetComponentsInChildren<CanvasGroup>(true))
            {
                group.interactable = true;
                group.blocksRaycasts = true;
            }
            // The handlers are bound to InventoryGui, so drag, equip and the
            // modifier clicks work on this grid as on the vanilla ones.
            _grid.m_onSelected = gui.OnSelectedItem;
            _grid.m_onRightClick = gui.OnRightClickItem;
            _grid.m_onReleased = gui.OnReleasedItem;
            _grid.CanDropDragOntoItem = gui.CanDropDragOntoItem;
            _pitch = source.m_elementSpace;

            RectTransform grid = (RectTransform)_grid.transform;
            grid.anchorMin = Vector2.zero;
            grid.anchorMax = Vector2.one;
            grid.pivot = new Vector2(0.5f, 0.5f);
            // The horizontal inset here is only a fallback - FitGridWidth() recentres
            // the grid once the slot width is known.
            grid.offsetMin = new Vector2(Pad, Pad);
            // Same 18 as Pad.
            grid.offsetMax = new Vector2(-18f, -(18f + TitleHeight));

            RectTransform tabs = new GameObject("RdY_AbasBauBolsa", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform as RectTransform;
            _tabs = tabs;
            tabs.SetParent(chest.parent, false);
            HorizontalLayoutGroup layout = tabs.GetComponent<HorizontalLayoutGroup>();
            layout.spacing = 28f;
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = false;
            _chestTab = Tab(tabs, bag: false, out _chestTabText);
            _bagTab = Tab(tabs, bag: true, out _bagTabText);
        }

        private static readonly Color Active = new Color(1f, 0.83f, 0.3f);
        private static readonly Color Inactive = new Color(0.72f, 0.72f, 0.72f);

        private static Button Tab(RectTransform parent, bool bag, out TMP_Text label)
        {
            label = EquipmentPanel.NewText(parent, "", 22f, Color.white, TextAlignmentOptions.Center, "Alegreya.ttf");
            // Must be a ray target, or the Button on the same object can never be clicked.
            label.raycastTarget = true;
            label.textWrappingMode = TextWrappingModes.NoWrap;

            // The Button lives on the label itself: the label has to be the target graphic.
            Button button = label.gameObject.AddComponent<Button>();
            button.targetGraphic = label;
            button.onClick.AddListener(() => OnTab(bag));
            return button;
        }

        /// <summary>
        /// Which tab is shown, as colour alone. The whole ColorBlock is set, so no
        /// default tint is left over.
        /// </summary>
        private static void Paint(Button button, bool active)
        {
            ColorBlock colors = button.colors;
            colors.normalColor = active ? Active : Inactive;
            colors.highlightedColor = active ? Active : Color.white;
            // Selected matches normal, so a tab keeps its colour after it takes focus from a
            // click.
            colors.selectedColor = colors.normalColor;
            colors.pressedColor = Color.white;
            colors.colorMultiplier = 1f;
            button.colors = colors;
        }

        /// <summary>
        /// The same parchment badge with the gold "Weight" the chest uses.
        /// </summary>
        private static void CreateWeight(InventoryGui gui)
        {
            _weightText = InventoryButtons.WeightBadge(gui, _panel);
            _weight = (RectTransform)_weightText.transform.parent;
        }

        private static void PlaceWeight(InventoryGui gui, ItemDrop.ItemData bag)
        {
            if (_weightText == null)
            {
                return;
            }
            // Shown with the bag's weight reduction applied.
            string value = Mathf.CeilToInt(BagStorage.ContentWeight(bag) * (1f - Bags.WeightReduction(bag))).ToString();
            // Assigned only on change, so the text is not re-set on every refresh.
            if (_weightText.text != value)
            {
                _weightText.text = value;
            }
        }

        internal static RectTransform Panel
        {
            get { return _panel; }
        }

        /// <summary>Whether the bag window is currently the one on screen.</summary>
        internal static bool BagShown
        {
            // Also false while any parent is inactive.
            get { return _panel != null && _panel.gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// The chest the player has open, if any.
        /// </summary>
        internal static Inventory OpenChest(InventoryGui gui)
        {
            return Chest(gui);
        }

        /// <summary>Whether the chest grid is showing, and not the bag's.</summary>
        internal static bool ChestShown(InventoryGui gui)
        {
            // A leftover bag-tab choice does not hide the chest once no bag is carried.
            return Chest(gui) != null && (!_showBag || BagStorage.Current(Player.m_localPlayer) == null);
        }

        private static Inventory Chest(InventoryGui gui)
        {
            // A container that is set while its grid is inactive counts as no chest.
            if (gui.m_currentContainer == null || !gui.m_container.gameObject.activeInHierarchy)
            {
                return null;
            }
            return gui.m_currentContainer.GetInventory();
        }

        /// <summary>
        /// The chest grid underneath the bag window. It stays active; only its
        /// alpha and raycasting change while the bag window is on top.
        /// </summary>
        private static void SetContainerVisible(InventoryGui gui, bool visible)
        {
            CanvasGroup group = gui.m_container.GetComponent<CanvasGroup>();
            // Showing needs nothing when no group exists. The group is only added the first time
            // the chest is hidden.
            if (group == null)
            {
                if (visible)
                {
                    return;
                }
                group = gui.m_container.gameObject.AddComponent<CanvasGroup>();
            }
            group.alpha = visible ? 1f : 0f;
            group.blocksRaycasts = visible;
            group.interactable = visible;
        }

        private static void Refresh(InventoryGui gui, Player player)
        {
            // A null player takes the same path as carrying no bag: window and tabs hidden.
            Inventory bag = player != null ? BagStorage.Current(player) : null;
            Inventory chest = Chest(gui);

            // A different container opens on the chest tab.
            if (gui.m_currentContainer != _lastContainer)
            {
                // Remembered so the next refresh with the same container keeps the chosen tab.
                _lastContainer = gui.m_currentContainer;
                _showBag = false;
            }
            // With no bag or the inventory closed, the window and tabs go away and
            // the chest grid is shown again.
            if (bag == null || !InventoryGui.IsVisible())
            {
                if (_panel != null && _panel.gameObject.activeSelf)
                {
                    _panel.gameObject.SetActive(false);
                }
                if (_tabs != null && _tabs.gameObject.activeSelf)
                {
                    _tabs.gameObject.SetActive(false);
                }
                // The chest's CanvasGroup is only touched after the window was built, since
                // nothing could have hidden it before.
                if (_panel != null)
                {
                    SetContainerVisible(gui, true);
                }
                return;
            }
            if (_panel == null)
            {
                Create(gui);
            }

            bool tabs = chest != null;
            // With no chest open there are no tabs, and the window always shows. With a chest
            // open, it shows only while the bag tab is chosen.
            bool show = !tabs || _showBag;
            if (_panel.gameObject.activeSelf != show)
            {
                _panel.gameObject.SetActive(show);
            }
            if (_tabs.gameObject.activeSelf != tabs)
            {
                _tabs.gameObject.SetActive(tabs);
            }
            // The chest grid is hidden exactly when the bag window covers it, meaning a chest is
            // open and the bag tab is chosen.
            SetContainerVisible(gui, !tabs || !_showBag);
            string bagName = Localization.instance.Localize(BagStorage.Bag(player).m_shared.m_name);
            // While the tabs are up, the bag tab carries the name, so the window's own title is
            // hidden.
            _title.enabled = !tabs;
            _title.text = bagName;
            if (tabs)
            {
                _chestTabText.text = Localization.instance.Localize(chest.GetName());
                _bagTabText.text = bagName;
                Paint(_chestTab, active: !_showBag);
                Paint(_bagTab, active: _showBag);
                PlaceTabs(gui);
                // Moved last so the tabs draw above both the chest frame and the bag window, which
                // sits right after the chest.
                _tabs.SetAsLastSibling();
            }
            // The tabs are kept current even while the chest tab is showing; sizing and filling
            // the grid is only needed when the window is shown.
            if (!show)
            {
                return;
            }

            int visibleRows = Mathf.Min(bag.GetHeight(), MaxVisibleRows);
            // The 36 is both Pads, matching the grid's insets of 18 below and 18 + TitleHeight
            // above. A 9-row bag is capped at 6 rows: 6 * pitch + 36 + 34.
            _panel.sizeDelta = new Vector2(FrameWidth(gui), visibleRows * _pitch + 36f + TitleHeight);
            // Must come after the sizeDelta above, because FitGridWidth reads the frame width from
            // it.
            FitGridWidth();
            PlacePanel(gui);
            PlaceWeight(gui, BagStorage.Bag(player));

            // Redrawn on every refresh; the view is reset only when the grid
            // switches to another inventory.
            _grid.UpdateInventory(bag, null, gui.m_dragItem);
            if (_shownInventory != bag)
            {
                _shownInventory = bag;
                _grid.ResetView();
            }
        }

        /// <summary>
        /// Centres the grid's columns in the frame. The usable width is eight
        /// columns of the vanilla pitch plus a small margin; any gap between the
        /// pitch and the cell prefab's width is split between the sides.
        /// </summary>
        private static void FitGridWidth()
        {
            RectTransform gridRect = (RectTransform)_grid.transform;
            RectTransform cell = _grid.m_elementPrefab != null ? _grid.m_elementPrefab.transform as RectTransform : null;
            // A missing prefab or a zero-width cell falls back to the pitch, which makes the
            // remainder 0 and centres the grid exactly.
            float cellWidth = cell != null && cell.rect.width > 0 ? cell.rect.width : _pitch;
            float remainder = Mathf.Max(0f, _pitch - cellWidth);
            // Eight columns plus a small margin.
            float usable = 8 * _pitch + 4f;
            float frame = _panel.sizeDelta.x;
            // The grid always ends up exactly "usable" wide, nudged right by half the remainder.
            // With a frame of 600, a pitch of 64 and 60-wide cells: usable 516, remainder 4, left
            // inset 44, right inset 40.
            float side = (frame - usable) * 0.5f + remainder * 0.5f;
            // Copying the whole inset - left AND right - puts the grid's centre
            // on the frame's.
            gridRect.offsetMin = new Vector2(side, gridRect.offsetMin.y);
            gridRect.offsetMax = new Vector2(-(frame - side - usable), gridRect.offsetMax.y);
            // Usable depends only on the pitch, so after the first call this resets m_width again
            // only if the pitch changes.
            if (Mathf.Abs(usable - _gridWidth) > 0.5f)
            {
                _gridWidth = usable;
                // m_width is the grid's own cached copy of that layout; resetting it
                // makes the next UpdateGui() actually move and resize the elements.
                _grid.m_width = 0;
            }
        }

        // -1 rather than 0: the very first width must always count as a change,
        // whatever the grid's own pitch happens to be.
        private static float _gridWidth = -1f;

        /// <summary>
        /// The width of the chest's frame, in the panel parent's unscaled units.
        /// </summary>
        private static float FrameWidth(InventoryGui gui)
        {
            Vector3[] corners = new Vector3[4];
            ContainerFrame(gui).GetWorldCorners(corners);
            Transform parentTransform = _panel.parent;
            // Divided by the parent's scale to turn world units into the parent's local units; a
            // zero or negative scale falls back to 1.
            float scale = parentTransform != null && parentTransform.lossyScale.x > 0f ? parentTransform.lossyScale.x : 1f;
            // Unity's world corners run bottom-left, top-left, top-right, bottom-right, so 2 minus
            // 1 is the top edge's width.
            return (corners[2].x - corners[1].x) / scale;
        }

        /// <summary>The part of the vanilla window whose corners define the frame.</summary>
        private static RectTransform ContainerFrame(InventoryGui gui)
        {
            Transform card = gui.m_container.Find("Bkg");
            return card != null ? (card as RectTransform) : gui.m_container;
        }

        /// <summary>
        /// Sits the bag window over the chest's frame, copied from its corners
        /// rather than predicted.
        /// </summary>
        private static void PlacePanel(InventoryGui gui)
        {
            Vector3[] corners = new Vector3[4];
            ContainerFrame(gui).GetWorldCorners(corners);
            // Pinned by its top-left corner to the frame's.
            _panel.anchorMin = _panel.anchorMax = new Vector2(0.5f, 0.5f);
            _panel.pivot = new Vector2(0f, 1f);
            // Set in world space, so the frame's top-left corner becomes the window's pivot,
            // whatever the anchors.
            _panel.position = corners[1];
        }

        /// <summary>
        /// Puts the two tabs along the top of the chest's frame, centred over it
        /// and as wide as it, in the parent's actual scale.
        /// </summary>
        private static void PlaceTabs(InventoryGui gui)
        {
            Vector3[] corners = new Vector3[4];
            ContainerFrame(gui).GetWorldCorners(corners);
            RectTransform parent = (RectTransform)_tabs.parent;
            float scale = parent.lossyScale.y > 0f ? parent.lossyScale.y : 1f;
            _tabs.anchorMin = _tabs.anchorMax = new Vector2(0.5f, 0.5f);
            _tabs.pivot = new Vector2(0.5f, 1f);
            _tabs.sizeDelta = new Vector2((corners[2].x - corners[1].x) / scale, TitleHeight);
            // The 9-unit drop matches the title's -9 offset, scaled into world units.
            _tabs.position = (corners[1] + corners[2]) * 0.5f - new Vector3(0f, 9f * scale, 0f);
        }

        private static bool AltHeld()
        {
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        }

        /// <summary>
        /// Moves one whole stack, checking what actually fits: a bag already at its
        /// limit receives nothing instead of growing past it.
        /// </summary>
        private static bool MoveStack(Inventory from, Inventory to, ItemDrop.ItemData item)
        {
            // Moving into the source itself, or an item the source no longer holds, moves nothing.
            if (from == null || to == null || from == to || item == null || !from.ContainsItem(item))
            {
                return false;
            }
            if (!to.CanAddItem(item, 1))
            {
                return false;
            }
            to.MoveItemToThis(from, item);
            return true;
        }

        /// <summary>
        /// Sends every stack like the one clicked. Stops at the first stack that
        /// cannot be moved.
        /// </summary>
        private static void MoveAllOfType(Inventory from, Inventory to, ItemDrop.ItemData sample)
        {
            // A snapshot list, because each move changes the source's items while the loop runs.
            // Stacks are matched by shared name alone.
            foreach (ItemDrop.ItemData item in from.GetAllItems().Where(i => i.m_shared.m_name == sample.m_shared.m_name).ToList())
            {
                if (!MoveStack(from, to, item))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Both tabs work like drop targets: with an item from the chest or the bag
        /// in hand, a click on a tab puts it into THAT container (alt: all stacks of
        /// that item). Otherwise the tab just switches the view.
        /// </summary>
        private static void OnTab(bool bag)
        {
            InventoryGui gui = InventoryGui.instance;
            Player player = Player.m_localPlayer;
            if (gui == null || player == null)
            {
                return;
            }
            Inventory bagInventory = BagStorage.Current(player);
            Inventory chest = Chest(gui);
            Inventory target = bag ? bagInventory : chest;
            ItemDrop.ItemData item = gui.m_dragItem;

            // Acts only on a live drag from another inventory. A drag onto the inventory it came
            // from falls through to the view switch.
            if (gui.m_dragGo && item != null && target != null && gui.m_dragInventory != null && gui.m_dragInventory != target)
            {
                // Only drags that came from the chest or the bag are moved. A drag from the
                // player's own inventory just switches the view.
                if (gui.m_dragInventory == chest || gui.m_dragInventory == bagInventory)
                {
                    if (AltHeld())
                    {
                        MoveAllOfType(gui.m_dragInventory, target, item);
                    }
                    else
                    {
                        MoveStack(gui.m_dragInventory, target, item);
                    }
                    gui.m_moveItemEffects.Create(gui.transform.position, Quaternion.identity);
                    // The drag is always cleared here. An item that did not move stays in its
                    // source.
                    gui.SetupDragItem(null, null, 1);
                    return;
                }
            }
            // Takes effect at the next refresh, which reads _showBag.
            _showBag = bag;
        }

        // Refreshes the bag window whenever the inventory screen is updated.
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateInventory))]
        private static class RefreshPatch
        {
            private static void Postfix(InventoryGui __instance, Player player)
            {
                // Caught and logged so a failure here does not escape into the vanilla
                // UpdateInventory; it logs on every refresh that fails.
                try { Refresh(__instance, player); }
                catch (Exception ex) { Jotunn.Logger.LogWarning("Janela da bolsa: " + ex.Message); }
            }
        }

        /// <summary>
        /// The chest's own name plate: centred over the window's frame, in the same
        /// serif face and ochre as the character sheet, with the same braids.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
        private static class ContainerNamePatch
        {
            /// <summary>
            /// The plate last styled, so each window's plate is styled once.
            /// </summary>
            private static TMP_Text _styled;

            private static void Postfix(InventoryGui __instance)
            {
                TMP_Text label = __instance.m_containerName;
                if (label == null)
                {
                    return;
                }
                if (_styled != label)
                {
                    _styled = label;
                    TitleBraids.Attach(label);
                    label.font = ModFonts.Get("Alegreya.ttf", label.font);
                    label.fontStyle = FontStyles.Normal;
                    label.fontSize = 22f;
                    label.enableAutoSizing = false;
                    label.color = new Color(0.85f, 0.66f, 0.36f);
                    label.alignment = TextAlignmentOptions.Center;
                    label.textWrappingMode = TextWrappingModes.NoWrap;
                }
                // While the tab bar is up it names the chest, so the plate hides
                // rather than overlap it.
                label.enabled = BagWindow._tabs == null || !BagWindow._tabs.gameObject.activeSelf;
                if (!label.enabled)
                {
                    return;
                }
                Vector3[] c = new Vector3[4];
                BagWindow.ContainerFrame(__instance).GetWorldCorners(c);
                RectTransform rect = label.rectTransform;
                Transform parent = rect.parent;
                float scale = parent != null && parent.lossyScale.y > 0f ? parent.lossyScale.y : 1f;
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 1f);
                rect.sizeDelta = new Vector2((c[2].x - c[1].x) / scale, TitleHeight);
                // Same placement as the tabs, so the plate and the tab bar occupy the same spot.
                rect.position = (c[1] + c[2]) * 0.5f - new Vector3(0f, 9f * scale, 0f);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
        private static class HidePatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                if (BagWindow._panel != null)
                {
                    // Hidden at once, without waiting for the next refresh.
                    BagWindow._panel.gameObject.SetActive(false);
                }
                if (BagWindow._tabs != null)
                {
                    BagWindow._tabs.gameObject.SetActive(false);
                }
                // Restores the chest grid's alpha and clicks, so it is not left hidden when the
                // screen opens again.
                BagWindow.SetContainerVisible(__instance, true);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
        private static class KeepBagDragPatch
        {
            private static void Prefix(InventoryGui __instance, out Inventory __state)
            {
                __state = null;
                // With no chest open, a drag from the bag is kept away from
                // UpdateContainer and handed back afterwards.
                if (__instance.m_currentContainer == null && BagStorage.IsBagInventory(__instance.m_dragInventory))
                {
                    __state = __instance.m_dragInventory;
                    __instance.m_dragInventory = null;
                }
            }

            private static void Postfix(InventoryGui __instance, Inventory __state)
            {
                // Restored only when the prefix took it out; any other drag is left untouched.
                if (__state != null)
                {
                    __instance.m_dragInventory = __state;
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
        private static class CellsPatch
        {
            /// <summary>
            /// Cells the bag does not allow are dimmed and stop taking clicks.
            /// </summary>
            private static void Postfix(InventoryGrid __instance)
            {
                // The patch runs for every InventoryGrid; only the bag grid's cells are changed.
                if (__instance != _grid || _grid == null)
                {
                    return;
                }
                Inventory inventory = __instance.m_inventory;
                foreach (InventoryElement element in __instance.m_elements)
                {
                    if (element == null)
                    {
                        continue;
                    }
                    bool open = BagStorage.IsCellAllowed(inventory, element.Position.x, element.Position.y);
                    // A CanvasGroup is added only on an element's first pass and reused
                    // afterwards.
                    CanvasGroup group = element.GetComponent<CanvasGroup>() ?? element.gameObject.AddComponent<CanvasGroup>();
                    group.alpha = open ? 1f : DisabledAlpha;
                    // Locked cells stop taking pointer events as well as being dimmed.
                    group.blocksRaycasts = open;
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
        private static class ClickPatch
        {
            /// <summary>
            /// High priority, so this runs ahead of normal-priority prefixes on the same method.
            /// </summary>
            [HarmonyPriority(Priority.High)]
            private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod)
            {
                Player player = Player.m_localPlayer;
                // Clicks during a drag or on an empty cell go to the vanilla handler.
                if (player == null || __instance.m_dragGo || item == null)
                {
                    return true;
                }
                Inventory bag = BagStorage.Current(player);
                if (bag == null || !InventoryGui.IsVisible())
                {
                    return true;
                }
                Inventory chest = Chest(__instance);
                Inventory inventory = grid.GetInventory();

                // Alt with a chest open comes before any modifier: chest stacks go to the bag and
                // bag stacks to the chest.
                if (AltHeld() && chest != null && (inventory == chest || inventory == bag))
                {
                    // The ghost's sign follows the direction: +1 from the chest, -1 from the bag.
                    ItemGhost.Play(grid, item.m_gridPos, inventory == chest ? +1f : -1f);
                    MoveStack(inventory, inventory == chest ? bag : chest, item);
                    __instance.m_moveItemEffects.Create(__instance.transform.position, Quaternion.identity);
                    return false;
                }

                // Only the Move modifier is handled past this point; every other click goes to
                // vanilla.
                if (mod != InventoryGrid.Modifier.Move)
                {
                    return true;
                }
                if (inventory == bag)
                {
                    // A bag stack goes to the player's inventory, whether or not a chest is open.
                    MoveStack(bag, player.m_inventory, item);
                    __instance.m_moveItemEffects.Create(__instance.transform.position, Quaternion.identity);
                    return false;
                }
                // With a chest shown, the click is left to vanilla, which moves the item into the
                // chest.
                if (inventory == player.m_inventory && (chest == null || _showBag))
                {
                    // With no chest to take it (or the bag tab open), the item goes
                    // into the bag; quest items stay where they are.
                    if (item.m_shared.m_questItem)
                    {
                        // The click is still consumed, so a quest item moves nowhere.
                        return false;
                    }
                    if (player.IsItemEquiped(item) && bag.CanAddItem(item, 1))
                    {
                        // Unequipped first, so the item leaves the player's inventory without
                        // staying equipped.
                        player.UnequipItem(item);
                    }
                    MoveStack(player.m_inventory, bag, item);
                    __instance.m_moveItemEffects.Create(__instance.transform.position, Quaternion.identity);
                    return false;
                }
                return true;
            }
        }
    }
}
