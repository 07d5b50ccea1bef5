/*
 * Handles the altar table's tab bar and item sub-tabs, moving items between the player and the
 * vault, and the enhancement queue. TabRow builds each row of tab buttons. Each button's click
 * calls ShowTab or ShowItemTab with its index cast to an enum. TabRow returns a painter delegate,
 * stored in _paintTabs or _paintItemTabs, which is invoked after every switch to highlight the
 * chosen tab. The switching methods share state with the rest of the class: _tab, _itemTab,
 * _resumeItem, _item and EnhanceQueue. The tab rows and views must be built before ShowTab or
 * ApplyLevelTabs runs, because ShowTab uses the views without null checks and ApplyLevelTabs reads
 * the TopTabs list that BuildTopTabs fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;

namespace RunasDeYggdrasil.UI
{
    internal static partial class RuneTable
    {
        /// <summary>
        /// Moves items whose drop prefab name matches from every deposit source into the vault.
        /// With Shift held it moves everything, otherwise one unit. Each stack gives at most what
        /// is still wanted, and only the amount that storage.Add reports is removed from the
        /// inventory. If Add accepts nothing, the full message is shown and wanted is set to zero,
        /// so no later stack or inventory gives anything. The storage view is refreshed afterwards.
        /// </summary>
        private static void StoreOne(string prefab)
        {
            VaultStorage storage = Items.AltarStore.Storage; if (storage == null) return;
            int wanted = ShiftDown ? int.MaxValue : 1;
            foreach (Inventory inv in DepositSources())
            {
                // The matches are copied to a list first, so removing items inside the loop does
                // not change the sequence being walked.
                List<ItemDrop.ItemData> items = inv.GetAllItems().Where(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab).ToList();
                foreach (ItemDrop.ItemData item in items)
                {
                    if (wanted <= 0) break;
                    // Without Shift, wanted is 1, so a single unit is offered. With Shift, wanted
                    // is int.MaxValue, so the whole stack (m_stack) is offered.
                    int stored = storage.Add(prefab, Mathf.Min(wanted, item.m_stack));
                    if (stored <= 0)
                    {
                        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, Texts("runas_sto_full", VaultStorage.Capacity.ToString("N0")));
                        wanted = 0;
                        break;
                    }
                    inv.RemoveItem(item, stored);
                    wanted -= stored;
                }
            }
            RefreshStorage();
        }

        /// <summary>
        /// Takes items of one prefab out of the vault into the player's inventory. Ctrl takes
        /// everything stored, Shift takes one full stack, otherwise it takes one unit. The amount
        /// is capped by what is stored and by the room in the inventory. The storage's Remove
        /// result is the actual count handed to Enhancements.Give.
        /// </summary>
        private static void Withdraw(string prefab)
        {
            VaultStorage storage = Items.AltarStore.Storage; Player player = Player.m_localPlayer;
            ItemDrop.ItemData data = PrefabItem(prefab);
            if (storage == null || player == null || data == null) return;
            int amount = storage.Get(prefab); if (amount <= 0) return;
            // The minimum of 1 keeps the room calculation and the Shift amount above zero when an
            // item reports a max stack size of 0.
            int max = Mathf.Max(1, data.m_shared.m_maxStackSize);
            int wanted = CtrlDown ? amount : ShiftDown ? max : 1;
            Inventory inventory = player.GetInventory();
            // Room is empty slots times max stack, plus the free space in partial stacks with the
            // same shared name. Example: max 50, two empty slots and one stack of 30 give 100 + 20
            // = 120.
            int room = inventory.GetEmptySlots() * max + inventory.GetAllItems().Where(i => i.m_shared.m_name == data.m_shared.m_name && i.m_stack < max).Sum(i => max - i.m_stack);
            // Continuing that example, Shift with 200 stored takes min(50, min(200, 120)) = 50.
            int take = Mathf.Min(wanted, Mathf.Min(amount, room));
            if (take <= 0) { MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, Texts("runas_sto_inventory_full")); return; }
            // The count actually removed replaces the requested one, so Give never receives more
            // than the vault gave up.
            take = storage.Remove(prefab, take);
            if (take > 0) Items.Enhancements.Give(player, prefab, take);
            RefreshStorage();
        }


        /// <summary>
        /// English strings for the tab labels and the enhancement panel. Placeholders such as {0}
        /// and {1} are filled from the arguments passed to Texts, for example the current level and
        /// 5 for runas_mesa_enh_total.
        /// </summary>
        public static Dictionary<string, string> TabTextsEn() => new Dictionary<string, string>
        {
            ["runas_mesa_tab_items"] = "Items", ["runas_mesa_tab_extract"] = "Extraction", ["runas_mesa_tab_restore"] = "Restoration", ["runas_mesa_tab_runes"] = "Runes", ["runas_mesa_tab_enhance"] = "Enhancement", ["runas_mesa_soon"] = "Under construction: coming in the next block.",
            ["runas_mesa_tab_reforge"] = "Reforge", ["runas_mesa_tab_storage"] = "Storage", ["runas_mesa_carve"] = "Carve Sockets",
            ["runas_mesa_enh_title"] = "Enhancements", ["runas_mesa_enh_total"] = "+{0} / +{1}", ["runas_mesa_enh_apply"] = "Enhance",
            ["runas_mesa_enh_queue"] = "{0} → +{1}. Cost: {2} Volatile Eitr (you have {3}).", ["runas_mesa_enh_applying"] = "Enhancing...",
            ["runas_mesa_enh_applied_many"] = "{0} received {1} enhancements: now +{2}.", ["runas_mesa_in_queue"] = "{0} queued",
            ["runas_mesa_queue_ready"] = "{0} rune(s) queued: engrave to apply them.", ["runas_mesa_queue_count"] = "Queued: {0}.", ["runas_mesa_ready_more"] = "Engrave, or choose another rune to add it to the queue.",
            ["runas_mesa_confirm_many"] = "Engrave {0} on {1}?", ["runas_mesa_confirm_word"] = "Completes the runeword {0}.", ["runas_mesa_inserted_many"] = "{0} runes engraved on {1}.", ["runas_mesa_engraving"] = "Engraving...",
            ["runas_mesa_enh_none"] = "No enhancement fits this item.", ["runas_mesa_enh_pick"] = "Click an enhancement to add a level; right-click removes one. You can choose several.",
            ["runas_mesa_enh_max"] = "This item has already reached +{0}.", ["runas_mesa_enh_missing"] = "You don't have a restored {0}.",
            ["runas_mesa_enh_green"] = "In green: the totals after applying; in blue: what the enhancements add.",
            ["runas_mesa_enh_no_eitr"] = "Not enough Volatile Eitr: it costs {0} and you have {1}.", ["runas_mesa_enh_applied"] = "{0} received {1}: now +{2}.",
        };

        /// <summary>
        /// Portuguese strings with the same keys as TabTextsEn, so either table can answer every
        /// token the UI looks up.
        /// </summary>
        public static Dictionary<string, string> TabTextsPt() => new Dictionary<string, string>
        {
            ["runas_mesa_tab_items"] = "Itens", ["runas_mesa_tab_extract"] = "Extração", ["runas_mesa_tab_restore"] = "Restauração", ["runas_mesa_tab_runes"] = "Runas", ["runas_mesa_tab_enhance"] = "Aprimoramento", ["runas_mesa_soon"] = "Em construção: chega no próximo bloco.",
            ["runas_mesa_tab_reforge"] = "Reforja", ["runas_mesa_tab_storage"] = "Armazém", ["runas_mesa_carve"] = "Entalhar espaços",
            ["runas_mesa_enh_title"] = "Aprimoramentos", ["runas_mesa_enh_total"] = "+{0} / +{1}", ["runas_mesa_enh_apply"] = "Aprimorar",
            ["runas_mesa_enh_queue"] = "{0} → +{1}. Custo: {2} Eitr Volátil (você tem {3}).", ["runas_mesa_enh_applying"] = "Aprimorando...",
            ["runas_mesa_enh_applied_many"] = "{0} recebeu {1} aprimoramentos: agora +{2}.", ["runas_mesa_in_queue"] = "{0} na fila",
            ["runas_mesa_queue_ready"] = "{0} runa(s) na fila: grave para aplicá-las.", ["runas_mesa_queue_count"] = "Na fila: {0}.", ["runas_mesa_ready_more"] = "Grave, ou escolha outra runa para pô-la na fila.",
            ["runas_mesa_confirm_many"] = "Gravar {0} em {1}?", ["runas_mesa_confirm_word"] = "Completa a palavra rúnica {0}.", ["runas_mesa_inserted_many"] = "{0} runas gravadas em {1}.", ["runas_mesa_engraving"] = "Gravando...",
            ["runas_mesa_enh_none"] = "Nenhum aprimoramento serve neste item.", ["runas_mesa_enh_pick"] = "Clique num aprimoramento para somar um nível; o botão direito tira. Dá para escolher vários.",
            ["runas_mesa_enh_max"] = "Este item já chegou a +{0}.", ["runas_mesa_enh_missing"] = "Você não tem {0} restaurado.",
            ["runas_mesa_enh_green"] = "Em verde: os totais depois de aplicar; em azul: o que os aprimoramentos somam.",
            ["runas_mesa_enh_no_eitr"] = "Eitr Volátil insuficiente: custa {0} e você tem {1}.", ["runas_mesa_enh_applied"] = "{0} recebeu {1}: agora +{2}.",
        };


        /// <summary>
        /// Decides whether an inventory item can be opened on the altar. Null items and
        /// non-equipment item types are rejected, as are chisel items, enhancement items and eitr.
        /// What remains is accepted only if it can hold runes or can be enhanced. ShowTab uses this
        /// to check whether a remembered item may be reopened.
        /// </summary>
        private static bool CanUseAltar(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null) return false;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Material:
                case ItemDrop.ItemData.ItemType.Consumable:
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.Trophy:
                case ItemDrop.ItemData.ItemType.Misc:
                case ItemDrop.ItemData.ItemType.Fish:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable: return false;
            }
            if (ModItems.KindOf(item) != ChiselKind.Nenhum || Enhancements.KindOf(item) != null || Enhancements.IsEitr(item)) return false;
            return CanHoldRunes(item) || Enhancements.CanEnhance(item);
        }

        /// <summary>
        /// Builds a horizontal row of tab buttons, one per text token. Each tab has a sliced
        /// background, a centred label and a 2-pixel gold line on its top or bottom edge. Tab
        /// objects are added to created when that list is given. The returned delegate marks the
        /// tab at the given index active, marks every other tab inactive, and repaints them all.
        /// </summary>
        private static Action<int> TabRow(RectTransform parent, string[] tokens, Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax, bool lineOnTop, Action<int> onClick, List<GameObject> created = null)
        {
            GameObject row = new GameObject("Abas", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            RectTransform box = (RectTransform)row.transform; box.SetParent(parent, false);
            Place(box, anchorMin, anchorMax, offsetMin, offsetMax);
            HorizontalLayoutGroup layout = row.GetComponent<HorizontalLayoutGroup>();
            layout.childAlignment = TextAnchor.MiddleCenter; layout.spacing = 6f; layout.childControlWidth = layout.childControlHeight = true; layout.childForceExpandWidth = layout.childForceExpandHeight = false;
            List<TabLook> tabs = new List<TabLook>();
            for (int i = 0; i < tokens.Length; i++)
            {
                // The loop variable is copied so that each click lambda keeps its own index.
                // Without the copy, every lambda would see i after the loop ends, which is
                // tokens.Length.
                int index = i;
                GameObject tab = new GameObject("Aba", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
                created?.Add(tab);
                RectTransform rect = (RectTransform)tab.transform; rect.SetParent(box, false);
                LayoutElement sizing = tab.GetComponent<LayoutElement>();
                sizing.preferredWidth = TabWidth; sizing.preferredHeight = TabHeight;
                Image back = tab.GetComponent<Image>();
                // Tabs whose line is on the bottom get rounded top corners, and tabs whose line is
                // on top get rounded bottom corners, so the flat side always carries the line.
                back.sprite = HalfRounded(!lineOnTop);
                back.type = Image.Type.Sliced;
                // A multiplier of 2 draws the sliced corner borders at half their sprite size on
                // screen.
                back.pixelsPerUnitMultiplier = 2f;
                TMPro.TMP_Text label = EquipmentPanel.NewText(rect, Texts(tokens[i]), 18f, Muted, TMPro.TextAlignmentOptions.Center, "Alegreya.ttf");
                Stretch(label.rectTransform, 2f); label.textWrappingMode = TMPro.TextWrappingModes.NoWrap; label.raycastTarget = false;
                GameObject bar = new GameObject("Linha", typeof(RectTransform), typeof(Image));
                RectTransform line = (RectTransform)bar.transform; line.SetParent(rect, false);
                // The anchors and pivot share the same edge value, so the 2-pixel bar sits flush
                // inside the tab on that edge.
                float edge = lineOnTop ? 1f : 0f;
                line.anchorMin = new Vector2(0f, edge); line.anchorMax = new Vector2(1f, edge); line.pivot = new Vector2(0.5f, edge);
                line.sizeDelta = new Vector2(0f, 2f); line.anchoredPosition = Vector2.zero;
                Image stroke = bar.GetComponent<Image>(); stroke.color = Gold; stroke.raycastTarget = false;
                TabLook look = tab.AddComponent<TabLook>(); look.Back = back; look.Label = label; look.Line = stroke;
                tabs.Add(look);
                Button button = tab.GetComponent<Button>(); button.transition = Selectable.Transition.None;
                button.onClick.AddListener(() => onClick(index));
            }
            return (active) => { for (int i = 0; i < tabs.Count; i++) { tabs[i].Active = i == active; tabs[i].Paint(false); } };
        }

        /// <summary>
        /// Generates, once per variant, a 32x32 white sprite whose two top or two bottom corners
        /// are rounded, and caches it in _roundTop or _roundBottom. Pixels are sampled at their
        /// centres. A pixel counts as a corner pixel when it lies in the rounded rows and beyond
        /// BraidHeight or 22 horizontally. Its alpha falls off with its distance from the corner's
        /// circle centre, which gives an antialiased edge about one pixel wide.
        /// </summary>
        private static Sprite HalfRounded(bool roundTop)
        {
            Sprite cached = roundTop ? _roundTop : _roundBottom;
            if (cached != null) return cached;
            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    float px = x + .5f, py = y + .5f, alpha = 1f;
                    bool corner = true;
                    if (roundTop) corner = py > 22f; else corner = py < BraidHeight;
                    bool edge = px < BraidHeight || px > 22f;
                    if (corner && edge)
                    {
                        Vector2 center = new Vector2(px < BraidHeight ? BraidHeight : 22f, roundTop ? 22f : BraidHeight);
                        // Pixels up to BraidHeight from the centre stay opaque, and pixels more
                        // than half a pixel beyond that become fully transparent.
                        alpha = Mathf.Clamp01(BraidHeight - Vector2.Distance(new Vector2(px, py), center) + .5f);
                    }
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            texture.wrapMode = TextureWrapMode.Clamp; texture.Apply();
            // The 11-pixel borders on each side make the Sliced image keep the corners intact and
            // stretch only the middle.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(11, 11, 11, 11));
            if (roundTop) _roundTop = sprite; else _roundBottom = sprite;
            return sprite;
        }

        /// <summary>
        /// Rebuilds the top tab row and the thin separator under it. The token order must match the
        /// AltarTab values, because clicks cast the index to AltarTab and painting casts _tab back
        /// to int. ApplyLevelTabs also relies on this order: index 3 is Reforge and index 4 is
        /// Storage. TopTabs is cleared first so that a rebuild does not keep the old tab objects.
        /// </summary>
        private static void BuildTopTabs()
        {
            TopTabs.Clear();
            _paintTabs = TabRow(_window, new[] { "runas_mesa_tab_items", "runas_mesa_tab_extract", "runas_mesa_tab_restore", "runas_mesa_tab_reforge", "runas_mesa_tab_storage" },
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(Margin, -94f), new Vector2(-28f, -60f), false, i => ShowTab((AltarTab)i), TopTabs);
            GameObject bar = new GameObject("Separador", typeof(RectTransform), typeof(Image));
            RectTransform line = (RectTransform)bar.transform; line.SetParent(_window, false);
            Place(line, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(Margin, -95f), new Vector2(-28f, -94f));
            Image strip = bar.GetComponent<Image>(); strip.color = new Color(1f, 1f, 1f, 0.08f); strip.raycastTarget = false;
        }

        /// <summary>
        /// Shrinks the install view from the bottom by ItemTabsHeight and places the Runes and
        /// Enhancement tabs along its bottom edge, with their lines on top. The token order must
        /// match the ItemTab values, because clicks cast the index to ItemTab. A faint separator is
        /// drawn at the top of the tab strip.
        /// </summary>
        private static void BuildItemTabs()
        {
            _installView.offsetMin = new Vector2(0f, ItemTabsHeight);
            _paintItemTabs = TabRow(_installView, new[] { "runas_mesa_tab_runes", "runas_mesa_tab_enhance" },
                Vector2.zero, new Vector2(1f, 0f), new Vector2(Margin, -26f), new Vector2(-28f, 8f), true, i => ShowItemTab((ItemTab)i), null);
            GameObject bar = new GameObject("Separador", typeof(RectTransform), typeof(Image));
            RectTransform line = (RectTransform)bar.transform; line.SetParent(_installView, false);
            float bottom = 8f;
            Place(line, Vector2.zero, new Vector2(1f, 0f), new Vector2(Margin, bottom), new Vector2(-28f, bottom + 1f));
            Image strip = bar.GetComponent<Image>(); strip.color = new Color(1f, 1f, 1f, 0.08f); strip.raycastTarget = false;
        }

        /// <summary>
        /// Creates a hidden layer that shows a title and the under-construction text. It is left
        /// inactive until a caller shows it.
        /// </summary>
        private static RectTransform PlaceholderView(string name, string titleToken)
        {
            RectTransform view = Layer(name);
            RectTransform content = (RectTransform)new GameObject("Area", typeof(RectTransform)).transform;
            content.SetParent(view, false);
            Place(content, Vector2.zero, Vector2.one, new Vector2(Margin, Margin), new Vector2(-28f, Top));
            Label(content, Texts(titleToken), Vector2.zero, 600f);
            Place(EquipmentPanel.NewText(content, Texts("runas_mesa_soon"), 17f, Muted, TMPro.TextAlignmentOptions.Center, "Roboto.ttf").rectTransform, Vector2.zero, Vector2.one, Vector2.zero, new Vector2(0f, -30f));
            view.gameObject.SetActive(false);
            return view;
        }

        /// <summary>
        /// Builds the enhancement column on the right: title, level total, scrollable list of
        /// choices, band for level slots, and the Enhance button that calls ApplyEnhancement. Every
        /// part is added to EnhanceOnly so that ShowItemTab can show or hide them together. The
        /// status text is parented to _installView rather than the column, and is placed with the
        /// rectangle the caller passes in.
        /// </summary>
        private static void BuildEnhancePanel(Vector2 statusMin, Vector2 statusMax)
        {
            RectTransform panel = Column(new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(-368f, Margin), new Vector2(-28f, Top));
            panel.name = "Aprimoramentos"; EnhanceOnly.Add(panel.gameObject);
            Label(panel, Texts("runas_mesa_enh_title"), Vector2.zero, RightWidth);
            _enhanceTotal = EquipmentPanel.NewText(panel, "", 16f, EnhanceBlue, TMPro.TextAlignmentOptions.CaplineRight, "Alegreya.ttf");
            _enhanceTotal.rectTransform.pivot = _enhanceTotal.rectTransform.anchorMax = _enhanceTotal.rectTransform.anchorMin = new Vector2(1f, 1f); _enhanceTotal.rectTransform.anchoredPosition = Vector2.zero; _enhanceTotal.rectTransform.sizeDelta = new Vector2(140f, 22f);
            _enhanceList = ScrollList(panel, new Vector2(0f, 100f), new Vector2(0f, -30f), 6f);
            RectTransform slotsBand = (RectTransform)new GameObject("Niveis", typeof(RectTransform)).transform; slotsBand.SetParent(panel, false);
            Place(slotsBand, Vector2.zero, new Vector2(1f, 0f), new Vector2(0f, 58f), new Vector2(0f, 88f));
            _enhanceSlots = (RectTransform)new GameObject("Fila", typeof(RectTransform)).transform; _enhanceSlots.SetParent(slotsBand, false);
            _enhanceSlots.pivot = _enhanceSlots.anchorMax = _enhanceSlots.anchorMin = new Vector2(.5f, .5f);
            _applyButton = SmallButton(panel, ApplyEnhancement, out _applyText); _applyText.text = Texts("runas_mesa_enh_apply"); _applyText.fontSize = 19f;
            Place((RectTransform)_applyButton.transform, Vector2.zero, new Vector2(1f, 0f), Vector2.zero, new Vector2(0f, EngraveHeight));
            _enhanceStatus = EquipmentPanel.NewText(_installView, "", 14f, Muted, TMPro.TextAlignmentOptions.CaplineLeft, "Roboto.ttf"); Place(_enhanceStatus.rectTransform, Vector2.zero, new Vector2(1f, 0f), statusMin, statusMax); _enhanceStatus.textWrappingMode = TMPro.TextWrappingModes.Normal; EnhanceOnly.Add(_enhanceStatus.gameObject);
        }

        /// <summary>
        /// Each view is null-checked so this can run before all of the views exist.
        /// </summary>
        private static void HideTabViews()
        {
            if (_extractView != null) _extractView.gameObject.SetActive(false);
            if (_restoreView != null) _restoreView.gameObject.SetActive(false);
            if (_reforgeView != null) _reforgeView.gameObject.SetActive(false);
            if (_storageView != null) _storageView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows or hides the top tabs according to what the player may use. Storage (index 4) is
        /// shown only when vault storage exists, and Reforge (index 3) only when _arkAccess is set.
        /// All other tabs are always shown.
        /// </summary>
        private static void ApplyLevelTabs()
        {
            for (int i = 0; i < TopTabs.Count; i++)
            {
                if (TopTabs[i] == null) continue;
                bool visible = i == 4 ? Items.AltarStore.Storage != null : (i != 3 || _arkAccess);
                TopTabs[i].SetActive(visible);
            }
        }

        /// <summary>
        /// Switches the top tab after closing any open list, confirmation or chisel overlay.
        /// Clicking Items again while an item is open goes back to the item list. Returning to
        /// Items from another tab reopens the item that was open before, if it is still in the
        /// inventory and CanUseAltar accepts it. Moving to any other tab clears placement and
        /// preview, hides the item views, shows only the chosen view and refreshes it.
        /// </summary>
        private static void ShowTab(AltarTab tab)
        {
            CloseList(); CloseConfirm(); CloseChisel();
            if (tab == AltarTab.Items)
            {
                if (_tab == AltarTab.Items) { if (_installView.gameObject.activeSelf) ShowList(); }
                else
                {
                    _tab = tab; HideTabViews();
                    Inventory inv = Player.m_localPlayer?.GetInventory();
                    if (_resumeItem != null && inv != null && inv.ContainsItem(_resumeItem) && CanUseAltar(_resumeItem)) ShowInstall(_resumeItem);
                    else ShowList();
                }
                // _resumeItem is cleared on every visit to Items, so an item is reopened at most
                // once.
                _resumeItem = null; _paintTabs?.Invoke((int)_tab);
                return;
            }
            // The open item is recorded only when leaving Items. Moving between two other tabs
            // therefore keeps the item remembered from the last Items visit.
            if (_tab == AltarTab.Items) _resumeItem = _installView.gameObject.activeSelf ? _item : null;
            _tab = tab; ForgetPlacement(); ClearPreview(); SetPreviewActive(false);
            _installView.gameObject.SetActive(false); _listView.gameObject.SetActive(false); HideTabViews();
            _extractView.gameObject.SetActive(tab == AltarTab.Extraction);
            _restoreView.gameObject.SetActive(tab == AltarTab.Restoration);
            _reforgeView.gameObject.SetActive(tab == AltarTab.Reforge);
            _storageView.gameObject.SetActive(tab == AltarTab.Storage);
            if (tab == AltarTab.Extraction) RefreshExtract(); else if (tab == AltarTab.Reforge) RefreshReforge(); else if (tab == AltarTab.Storage) RefreshStorage(); else if (tab == AltarTab.Restoration) RefreshRestore();
            _paintTabs?.Invoke((int)_tab);
        }

        /// <summary>
        /// Switches between the rune and enhancement sub-tabs by toggling the RuneOnly and
        /// EnhanceOnly objects. Going to Enhancement drops the chosen rune and its placement, and
        /// going to Runes empties the enhancement queue, so a pending choice from one side never
        /// carries over to the other. Both sides are then refreshed and the sub-tab highlight is
        /// repainted.
        /// </summary>
        private static void ShowItemTab(ItemTab tab)
        {
            CloseList(); CloseConfirm();
            _itemTab = tab;
            bool runes = tab == ItemTab.Runes;
            foreach (GameObject item in RuneOnly) if (item != null) item.SetActive(runes);
            foreach (GameObject item in EnhanceOnly) if (item != null) item.SetActive(!runes);
            if (!runes) { _runeKey = null; ForgetPlacement(); } else EnhanceQueue.Clear();
            RefreshRunes(); RefreshStats(); UpdateStatus();
            RefreshEnhance();
            _paintItemTabs?.Invoke((int)_itemTab);
        }

        /// <summary>
        /// Counts the queued picks with this exact kind and tier.
        /// </summary>
        private static int Queued(EnhancementKind kind, int tier) => EnhanceQueue.Count(p => p.Kind == kind && p.Tier == tier);

        /// <summary>
        /// Each queued pick is priced at the level it would bring the item to. Example: an item at
        /// +2 with two picks queued costs ApplyCost(3) + ApplyCost(4).
        /// </summary>
        private static int QueueCost()
        {
            int level = Enhancements.TotalLevel(_item), total = 0;
            for (int i = 0; i < EnhanceQueue.Count; i++) total += Enhancements.ApplyCost(level + i + 1);
            return total;
        }

        /// <summary>
        /// Allows another pick only when nothing is being applied, an item is open, the current
        /// level plus the queue stays under 5, and restored copies of this kind and tier remain
        /// unqueued. Example: at +3 with one pick queued, 3 + 1 = 4 still allows one more. With 2
        /// restored copies and 2 already queued, 2 - 2 = 0 refuses the pick.
        /// </summary>
        private static bool CanQueue(EnhancementPick pick, int count) =>
            !_enhancing && _item != null && Enhancements.TotalLevel(_item) + EnhanceQueue.Count < 5 && count - Queued(pick.Kind, pick.Tier) > 0;

        /// <summary>
        /// Rebuilds the enhancement list for the open item, then updates the status text, the level
        /// slots, the Enhance button and, on the enhancement tab, the stats.
        /// </summary>
        private static void RefreshEnhance()
        {
            if (_enhanceList == null) return;
            // Unity defers Object.Destroy to the end of the frame, so the old rows still count as
            // children until then. The loop walks the indices backwards.
            for (int i = _enhanceList.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(_enhanceList.GetChild(i).gameObject);
            List<EnhancementKind> kinds = _item != null ? Enhancements.For(_item) : new List<EnhancementKind>();
            // Queued picks whose kind no longer fits the item are pruned, except while an
            // enhancement is being applied, when the queue is left as it is.
            if (!_enhancing) EnhanceQueue.RemoveAll(p => !kinds.Contains(p.Kind));
            int level = Enhancements.TotalLevel(_item);
            _enhanceTotal.text = kinds.Count > 0 ? Texts("runas_mesa_enh_total", level, 5) : "";
            if (kinds.Count == 0)
            {
                TMPro.TMP_Text none = EquipmentPanel.NewText(_enhanceList, Texts("runas_mesa_enh_none"), 14f, Muted, TMPro.TextAlignmentOptions.TopLeft, "Roboto.ttf");
                none.textWrappingMode = TMPro.TextWrappingModes.Normal;
                none.gameObject.AddComponent<LayoutElement>().minHeight = 40f;
            }

            Inventory inv = Player.m_localPlayer?.GetInventory();
            foreach (EnhancementKind kind in kinds)
            {
                // Tiers 0 to 6 are listed when the player holds restored copies of them or already
                // has them queued. A queued tier therefore keeps its row after its last copy is
                // used up.
                List<int> tiers = Enumerable.Range(0, 7)
                    .Where(t => Enhancements.CountRestored(inv, kind, t) > 0 || Queued(kind, t) > 0).ToList();
                // A kind with no usable tier still gets one row at tier 0 with a count of 0, so
                // every kind that fits the item is listed.
                if (tiers.Count == 0) { EnhanceRow(new EnhancementPick(kind, 0), 0, level); continue; }
                foreach (int tier in tiers) EnhanceRow(new EnhancementPick(kind, tier), Enhancements.CountRestored(inv, kind, tier), level);
            }
            UpdateEnhanceStatus();
            RefreshEnhanceSlots(kinds.Count > 0);
            // The button is enabled only when nothing is being applied, an item is open, some
            // enhancement fits it and the item is below +5.
            PaintButton(_applyButton, _applyText, !_enhancing && _item != null && kinds.Count > 0 && level < 5);
            if (_itemTab == ItemTab.Enhance) RefreshStats();
        }
    }
}
