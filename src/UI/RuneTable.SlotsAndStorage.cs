/*
 * Reforges an item's socket count, draws the bar of diamond-shaped sockets for the item on the
 * table, and runs the Vault storage view with its tabs, cards and Store all button. A reforge pays
 * fuel through AltarStore before it rolls and writes a new count through SocketData, then shows a
 * message and refreshes. BuildSlots must run before RefreshSlots, because it creates the
 * containers and braids held in static fields that RefreshSlots tears down and refills on each
 * call. The storage view works the same way: BuildStorageView creates the list, button and tabs,
 * and RefreshStorage rebuilds the cards from StorageSections each time the tab changes or StoreAll
 * moves items from DepositSources into VaultStorage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    internal static partial class RuneTable
    {
        /// <summary>
        /// Pays for a reforge from the Vault and rolls a new number of Sockets for the item.
        /// </summary>
        private static void DoReforge()
        {
            // Works on the item chosen for reforging; it does nothing when there is none or
            // CanReforge rejects it.
            ItemDrop.ItemData item = _reforgeItem;
            if (item == null || !CanReforge(item)) return;

            // The cost is worked out before paying. Refined fuel is matched by shared name against
            // FuelToken(true), and plain fuel by Enhancements.IsEitr. When Take returns false, the
            // panel is refreshed and the sockets stay as they were.
            int cost = ReforgeCost(item, _useRefined);
            if (!(_useRefined
                    ? AltarStore.Take(i => i.m_shared.m_name == FuelToken(true), cost)
                    : AltarStore.Take(Enhancements.IsEitr, cost)))
            {
                RefreshReforgePanel();
                return;
            }

            // The old count is read before SetSocketCount, so the message can compare the two.
            int before = SocketData.GetSocketCount(item);
            // The roll can raise, keep or lower the count, depending on the chances ReforgeChances
            // gives for this item and fuel.
            int after = RollChances(ReforgeChances(item, _useRefined));
            SocketData.SetSocketCount(item, after);
            AltarFx.AtAltar(AltarFx.Action.Reforge, _station);
            // Both null-conditional calls mean no inventory change is signalled when there is no
            // local player.
            Player.m_localPlayer?.GetInventory()?.Changed(false, false);

            string name = NameOf(item);
            // Picks the message by comparing the counts: 2 to 3 uses runas_ref_up with name, 2 and
            // 3; 3 to 3 uses runas_ref_same with only the count; 3 to 1 uses runas_ref_down.
            string text = after > before ? Texts("runas_ref_up", name, before, after)
                : after == before ? Texts("runas_ref_same", name, after)
                : Texts("runas_ref_down", name, before, after);
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, text);
            RefreshReforge();
        }

        /// <summary>
        /// The bar with the Sockets. Each one is a rounded square with an outline, turned into a
        /// diamond, with the rune's colour on top. The braids at the sides get shorter as the row grows.
        /// </summary>
        private static void BuildSlots(RectTransform column, float bottom)
        {
            // Place gets anchors (0,0)–(1,0) and a 30-unit band starting at bottom, so the bar
            // spans the column's width at that height.
            _slots = (RectTransform)new GameObject("Espacos", typeof(RectTransform)).transform;
            _slots.SetParent(column, false);
            Place(_slots, Vector2.zero, new Vector2(1, 0), new Vector2(0, bottom), new Vector2(0, bottom + 30));

            _slotRow = (RectTransform)new GameObject("Fila", typeof(RectTransform)).transform;
            _slotRow.SetParent(_slots, false);
            // The row is centred in the bar; RefreshSlots sets its width to fit the socket count.
            _slotRow.anchorMin = _slotRow.anchorMax = _slotRow.pivot = new Vector2(0.5f, 0.5f);

            // Without braid sprites, _braidLeft and _braidRight stay null, and RefreshSlots skips
            // them.
            if (TitleBraids.TryGetSprites(out Sprite left, out Sprite right))
            {
                // The left braid pivots on its right edge and the right braid on its left edge, so
                // each one extends outward from the point RefreshSlots places it at.
                _braidLeft = Braid(left, new Vector2(1, 0.5f));
                _braidRight = Braid(right, new Vector2(0, 0.5f));
            }
        }

        /// <summary>
        /// The RectMask2D clips the image. Narrowing the braid's sizeDelta cuts off its outer end,
        /// while the image keeps its full length anchored at the inner edge.
        /// </summary>
        private static RectTransform Braid(Sprite sprite, Vector2 pivot)
        {
            RectTransform braid = (RectTransform)new GameObject("Tranca",
                typeof(RectTransform), typeof(RectMask2D)).transform;
            braid.SetParent(_slots, false);
            braid.anchorMin = braid.anchorMax = new Vector2(0.5f, 0.5f);
            braid.pivot = pivot;
            braid.sizeDelta = new Vector2(SlotBraid, BraidHeight);

            GameObject imageObject = new GameObject("Imagem", typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)imageObject.transform;
            rect.SetParent(braid, false);
            rect.anchorMin = rect.anchorMax = rect.pivot = pivot;
            rect.anchoredPosition = Vector2.zero;
            // The sprite's width-to-height ratio keeps the braid unstretched. A zero height falls
            // back to 15 so there is no division by zero.
            float aspect = sprite.rect.height > 0 ? sprite.rect.width / sprite.rect.height : 15f;
            // With a 300×20 sprite the aspect is 15, so the image is 15 × BraidHeight wide.
            rect.sizeDelta = new Vector2(BraidHeight * aspect, BraidHeight);

            Image image = imageObject.GetComponent<Image>();
            image.sprite = sprite;
            image.color = BraidGray;
            image.raycastTarget = false;
            return braid;
        }

        private static void RefreshSlots()
        {
            // Does nothing until BuildSlots has created the row.
            if (_slotRow == null) return;
            // Every slot from the last refresh is destroyed before new ones are drawn.
            for (int i = _slotRow.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(_slotRow.GetChild(i).gameObject);

            // With no item, or an item with no sockets, the whole bar is hidden.
            int count = _item != null ? SocketData.GetSocketCount(_item) : 0;
            _slots.gameObject.SetActive(count > 0);
            if (count == 0) return;

            // -1 means no socket is marked. A socket is only marked when a rune group is selected,
            // the work item has no block, and either a placement is set or HasModel is false, and
            // then only if the preview says the rune can go in.
            int applying = -1;
            ItemDrop.ItemData work = Work();
            RuneGroup selected = Selected();
            if (selected != null && ItemBlock(work) == null && (_placement.HasValue || !HasModel))
            {
                InsertPreview preview = RuneInsertion.Preview(work, selected.Rune);
                if (preview.CanInsert) applying = preview.SocketIndex;
            }

            // Runes come from both the work copy and the original item. A socket counts as added
            // when the work copy has a real rune (not empty, not "~") where the original was empty
            // or had no entry.
            List<string> runes = SocketData.GetRunes(work);
            List<string> original = SocketData.GetRunes(_item);
            // The row spans one diagonal plus a step per extra socket: 3 sockets give 2 × SlotStep
            // + SlotDiagonal.
            float width = (count - 1) * SlotStep + SlotDiagonal;
            _slotRow.sizeDelta = new Vector2(width, SlotDiagonal);

            for (int i = 0; i < count; i++)
            {
                // Sockets past the end of the rune list are drawn as empty.
                string rune = i < runes.Count ? runes[i] : "";
                bool added = rune.Length > 0 && rune != "~" && (i >= original.Count || original[i].Length == 0);
                // Precedence: the marked or added socket takes Applying, "~" is a fixed grey, any
                // other rune is Occupied, and an empty socket has no dot.
                Color? dot = i == applying || added ? Applying
                    : rune == "~" ? new Color(0.45f, 0.45f, 0.48f)
                    : rune.Length > 0 ? Occupied
                    : (Color?)null;
                // The first centre sits half a diagonal in from the row's left edge, and the last
                // one half a diagonal in from the right. With one socket the width is SlotDiagonal
                // and x is 0.
                Slot(i * SlotStep - width * 0.5f + SlotDiagonal * 0.5f, dot, i == applying, rune == "~");
            }

            // The braids start 10 units beyond the row's half-width. Their width is 170 − reach,
            // clamped to 0..SlotBraid, so the outer ends stay at 170 from the centre until the
            // clamp applies. A 100-wide row gives a reach of 60 and a braid of 110 if SlotBraid
            // allows it; once reach reaches 170 the braids are 0 wide.
            float reach = width * 0.5f + 10f;
            float braidWidth = Mathf.Clamp(170f - reach, 0, SlotBraid);
            foreach (RectTransform braid in new[] { _braidLeft, _braidRight })
            {
                if (braid == null) continue;
                braid.anchoredPosition = new Vector2(braid == _braidLeft ? -reach : reach, 0);
                braid.sizeDelta = new Vector2(braidWidth, BraidHeight);
            }
        }

        /// <summary>
        /// Defaults to _slotRow as parent; another RectTransform can be passed to draw the same
        /// socket elsewhere.
        /// </summary>
        private static void Slot(float x, Color? dot, bool pulse, bool sealedSlot, RectTransform parent = null)
        {
            GameObject slotObject = new GameObject("Espaco", typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)slotObject.transform;
            rect.SetParent(parent != null ? parent : _slotRow, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(x, 0);
            rect.sizeDelta = new Vector2(SlotSize, SlotSize);
            // The 45° turn makes the square a diamond. The dots are children, so they turn with
            // it.
            rect.localRotation = Quaternion.Euler(0, 0, 45f);

            Image back = slotObject.GetComponent<Image>();
            back.sprite = EquipmentPanel.RoundedSprite();
            back.type = Image.Type.Sliced;
            back.pixelsPerUnitMultiplier = 4;
            back.color = new Color(0, 0, 0, 0.45f);
            back.raycastTarget = false;

            GameObject border = new GameObject("Borda", typeof(RectTransform), typeof(Image));
            RectTransform borderRect = (RectTransform)border.transform;
            borderRect.SetParent(rect, false);
            Stretch(borderRect, 0);
            Image outline = border.GetComponent<Image>();
            outline.sprite = InventoryButtons.OutlineSprite(4f);
            outline.type = Image.Type.Sliced;
            outline.pixelsPerUnitMultiplier = 4;
            outline.color = new Color(1, 1, 1, 0.22f);
            outline.raycastTarget = false;

            // An empty socket keeps only its dark back and faint outline.
            if (!dot.HasValue) return;
            Color color = dot.Value;
            // A "~" socket gets no glow, and its centre keeps the given colour. Other sockets get
            // a glow at 0.85 alpha and a centre lerped 35% toward white.
            if (!sealedSlot)
            {
                Image glow = Dot(rect, 17.5f, new Color(color.r, color.g, color.b, 0.85f), DiamondGlow());
                // Only the marked socket pulses; SlotPulse is given the glow image it drives.
                if (pulse) glow.gameObject.AddComponent<SlotPulse>().Glow = glow;
            }
            Dot(rect, 5.25f, Color.Lerp(color, Color.white, sealedSlot ? 0 : 0.35f), EquipmentPanel.RoundedSprite());
        }

        /// <summary>A soft diamond-shaped glow, drawn once and reused.</summary>
        private static Sprite DiamondGlow()
        {
            // Built on the first call and kept in _diamondGlow for later calls.
            if (_diamondGlow != null) return _diamondGlow;
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - 32f);
                    float dy = Mathf.Abs(y + 0.5f - 32f);
                    // Alpha falls off with max(dx, dy), giving a square that becomes a diamond
                    // inside the rotated slot. The centre pixel gives about 0.98, squared to about
                    // 0.97; a corner gives 1 − 31.5/32 ≈ 0.016, squared to nearly 0.
                    float alpha = Mathf.Clamp01(1f - Mathf.Max(dx, dy) / 32f);
                    texture.SetPixel(x, y, new Color(1, 1, 1, alpha * alpha));
                }
            }
            // Clamp keeps the transparent edge from wrapping around to the opposite side when
            // sampled; Apply uploads the pixels set above.
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.Apply();
            // 64 pixels per unit with a centred pivot, covering the whole texture.
            _diamondGlow = Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64);
            return _diamondGlow;
        }

        /// <summary>A soft round glow, white so the user tints it, drawn once and reused. The sparks
        /// take its texture and the chisel's carving glows with it.</summary>
        private static Sprite GlowSprite()
        {
            // Cached in _glow like the diamond, so each caller tints its own Image rather than a
            // new texture.
            if (_glow != null) return _glow;
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // The same falloff as DiamondGlow, but by distance from the centre, so the
                    // glow is round: 16 px out gives 0.5, drawn as 0.25.
                    float distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(32f, 32f));
                    float alpha = Mathf.Clamp01(1f - distance / 32f);
                    texture.SetPixel(x, y, new Color(1, 1, 1, alpha * alpha));
                }
            }
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.Apply();
            _glow = Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64);
            return _glow;
        }

        /// <summary>
        /// A square child centred on its parent, with raycastTarget off so it never catches pointer
        /// clicks meant for what lies under it.
        /// </summary>
        private static Image Dot(RectTransform parent, float size, Color color, Sprite sprite)
        {
            GameObject dotObject = new GameObject("Ponto", typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)dotObject.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(size, size);
            Image image = dotObject.GetComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// English texts for the storage view. {0} is filled by Texts: the stored count, the
        /// capacity, a tier name or a biome name.
        /// </summary>
        public static Dictionary<string, string> StorageTextsEn() => new Dictionary<string, string>
        {
            ["runas_sto_title"] = "Vault storage",
            ["runas_sto_tab_trophies"] = "Trophies",
            ["runas_sto_tab_runes"] = "Runes",
            ["runas_sto_tab_materials"] = "Materials",
            ["runas_sto_store_all"] = "Store all",
            ["runas_sto_stored"] = "{0} items stored in the Vault.",
            ["runas_sto_full"] = "That slot is full ({0}).",
            ["runas_sto_inventory_full"] = "Your inventory is full.",
            ["runas_sto_bosses"] = "Bosses",
            ["runas_sto_runes_tier"] = "{0} runes",
            ["runas_sto_eitr"] = "Volatile Eitr",
            ["runas_sto_worn"] = "Worn items",
            ["runas_sto_restored"] = "Enhancement items · {0}",
        };

        /// <summary>
        /// Portuguese texts with the same keys as StorageTextsEn, so either table serves every
        /// lookup in the view.
        /// </summary>
        public static Dictionary<string, string> StorageTextsPt() => new Dictionary<string, string>
        {
            ["runas_sto_title"] = "Armazém do Cofre",
            ["runas_sto_tab_trophies"] = "Troféus",
            ["runas_sto_tab_runes"] = "Runas",
            ["runas_sto_tab_materials"] = "Materiais",
            ["runas_sto_store_all"] = "Guardar tudo",
            ["runas_sto_stored"] = "{0} itens guardados no Cofre.",
            ["runas_sto_full"] = "Esse espaço está cheio ({0}).",
            ["runas_sto_inventory_full"] = "O inventário está cheio.",
            ["runas_sto_bosses"] = "Chefes",
            ["runas_sto_runes_tier"] = "Runas {0}",
            ["runas_sto_eitr"] = "Eitr Volátil",
            ["runas_sto_worn"] = "Itens desgastados",
            ["runas_sto_restored"] = "Itens de aprimoramento · {0}",
        };

        /// <summary>
        /// True while either Control key is held.
        /// </summary>
        private static bool CtrlDown => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

        private static RectTransform BuildStorageView()
        {
            RectTransform view = Layer("Armazem");
            // Layout from the bottom: the tabs up to y = 44, a one-unit separator at 44, a
            // braid-high gap, the controls band of EngraveHeight, another braid-high gap, then the
            // list up to Top.
            float tabsY = 44;
            float bandTop = tabsY + BraidHeight;
            float controlsTop = bandTop + EngraveHeight;

            RectTransform list = Area(view, new Vector2(Margin, controlsTop + BraidHeight), new Vector2(-28, Top),
                Vector2.zero, Vector2.one);
            Label(list, Texts("runas_sto_title"), Vector2.zero, 600);
            // The scroll list starts 30 units below the area's top, under the title label.
            _storageList = ScrollList(list, Vector2.zero, new Vector2(0, -30), 6);

            RectTransform controls = Area(view, new Vector2(Margin, bandTop), new Vector2(-28, controlsTop),
                Vector2.zero, new Vector2(1, 0));
            _storeButton = SmallButton(controls, StoreAll, out _storeText);
            _storeText.text = Texts("runas_sto_store_all");
            _storeText.fontSize = 19;
            // The Store all button is 280 units wide, centred, and fills the controls band's
            // height.
            Place(_storeButton.transform as RectTransform, new Vector2(0.5f, 0), new Vector2(0.5f, 1), new Vector2(-140, 0), new Vector2(140, 0));

            // Cleared before being handed to TabRow, so a rebuilt view starts from an empty list.
            StorageTabs.Clear();
            _paintStorageTabs = TabRow(view, new[] { "runas_sto_tab_trophies", "runas_sto_tab_runes", "runas_sto_tab_materials" },
                Vector2.zero, new Vector2(1, 0), new Vector2(Margin, BraidHeight), new Vector2(-28, tabsY), true,
                tab =>
                {
                    // The index from TabRow is cast straight to StorageTab, so the key order above
                    // has to follow the enum's numbering.
                    _storageTab = (StorageTab)tab;
                    RefreshStorage();
                }, StorageTabs);

            UnityEngine.GameObject separator = new UnityEngine.GameObject("Separador",
                typeof(RectTransform), typeof(Image));
            RectTransform sep = (RectTransform)separator.transform;
            sep.SetParent(view, false);
            Place(sep, Vector2.zero, new Vector2(1, 0), new Vector2(Margin, tabsY), new Vector2(-28, tabsY + 1));
            Image sepImg = separator.GetComponent<Image>();
            sepImg.color = new Color(1, 1, 1, 0.08f);
            sepImg.raycastTarget = false;

            // The view starts hidden.
            view.gameObject.SetActive(false);
            return view;
        }

        /// <summary>
        /// What belongs in each tab. Detected from the item itself, so everything new that
        /// falls into a group — a new boss's trophy, a new rune colour — lands there too.
        /// </summary>
        private static bool InTab(ItemDrop.ItemData item, StorageTab tab)
        {
            // The Vault keys its stock by drop-prefab name, so items without a drop prefab or
            // shared data never belong to a tab.
            if (item?.m_shared == null || item.m_dropPrefab == null) return false;
            switch (tab)
            {
                case StorageTab.Trophies:
                    return item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
                case StorageTab.Runes:
                    return RuneItems.TryGetRune(item, out _, out _);
                default:
                    // Materials holds Volatile Eitr and anything Enhancements.KindOf recognises.
                    return Enhancements.IsEitr(item) || Enhancements.KindOf(item) != null;
            }
        }

        /// <summary>The sections of a tab, each a heading and the prefabs under it.</summary>
        private static List<KeyValuePair<string, List<string>>> StorageSections(StorageTab tab)
        {
            List<KeyValuePair<string, List<string>>> sections = new List<KeyValuePair<string, List<string>>>();
            switch (tab)
            {
                case StorageTab.Trophies:
                    // Trophies come from every ObjectDB prefab with a trophy ItemDrop, keeping
                    // only those whose localised name doesn't start with "[" and that
                    // IsDroppedTrophy accepts, with duplicates removed.
                    List<string> trophies = ObjectDB.instance.m_items
                        .Where(go => go != null && go.GetComponent<ItemDrop>() is { } d
                                     && d.m_itemData?.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                        .Where(go => !Localization.instance.Localize(go.GetComponent<ItemDrop>().m_itemData.m_shared.m_name).StartsWith("["))
                        .Where(go => Enhancements.IsDroppedTrophy(go.name))
                        .Select(go => go.name)
                        .Distinct().ToList();
                    // Boss trophies come first, in BossOrder.
                    AddSection(Texts("runas_sto_bosses"),
                        trophies.Where(Enhancements.IsBossTrophy).OrderBy(Enhancements.BossOrder), false, sections);
                    Dictionary<int, List<string>> byBiome = trophies.Where(t => !Enhancements.IsBossTrophy(t))
                        .GroupBy(Enhancements.TrophyBiome).ToDictionary(g => g.Key, g => g.ToList());
                    // Biomes 0 to 7 each get a section sorted by display name. Biome 7 joins biome
                    // 6's section, and trophies keyed outside 0–7 are not listed.
                    for (int biome = 0; biome <= 7; biome++)
                    {
                        string title = Texts("runas_biome_" + biome);
                        AddSection(title, byBiome.TryGetValue(biome, out List<string> t)
                            ? t.OrderBy(n => PrefabDisplayName(n)) : Enumerable.Empty<string>(), biome == 7, sections);
                    }
                    break;
                case StorageTab.Runes:
                    // One section per tier, listing each rune's prefab for that tier.
                    foreach (RuneTier tier in RuneCatalog.Tiers)
                        AddSection(Texts("runas_sto_runes_tier", Texts("runas_tier_" + tier)),
                            RuneCatalog.All.Select(r => r.PrefabName(tier)), false, sections);
                    break;
                default:
                    // Volatile Eitr on top, then the worn enhancement items, then the
                    // enhancement items of each biome.
                    AddSection(Texts("runas_sto_eitr"), new[] { "RdY_EitrVolatil" }, false, sections);
                    // The worn section has each EnhancementKind's prefab with true and 0; the
                    // seven biome sections that follow use false and the biome number.
                    List<EnhancementKind> kinds = Enum.GetValues(typeof(EnhancementKind)).Cast<EnhancementKind>().ToList();
                    AddSection(Texts("runas_sto_worn"),
                        kinds.Select(k => Enhancements.PrefabOf(k, true, 0)), false, sections);
                    for (int biome = 0; biome <= 6; biome++)
                    {
                        // The lambda captures tier, and a for loop's variable is shared by every
                        // iteration, so each pass copies it into its own local.
                        int tier = biome;
                        AddSection(Texts("runas_sto_restored", Texts("runas_biome_" + tier)),
                            kinds.Select(k => Enhancements.PrefabOf(k, false, tier)), false, sections);
                    }
                    break;
            }
            return sections;
        }

        /// <summary>
        /// Adds a heading and its prefabs to the sections of a tab. With <paramref name="joinPrevious"/>
        /// the prefabs go under the section before instead: the Deep North's trophies share the
        /// Ashlands heading, as the Deep North shares the Ashlands tier for materials and drops.
        /// </summary>
        private static void AddSection(string title, IEnumerable<string> prefabs, bool joinPrevious,
            List<KeyValuePair<string, List<string>>> sections)
        {
            // Empty sections are still added, so biome 7 always finds biome 6's entry to join.
            // With no section yet, a joining call adds a section of its own.
            if (joinPrevious && sections.Count > 0)
            {
                sections[sections.Count - 1].Value.AddRange(prefabs);
                return;
            }
            sections.Add(new KeyValuePair<string, List<string>>(title, prefabs.ToList()));
        }

        /// <summary>
        /// Null when ObjectDB isn't ready or has no such prefab.
        /// </summary>
        private static ItemDrop.ItemData PrefabItem(string prefab) =>
            ObjectDB.instance?.GetItemPrefab(prefab)?.GetComponent<ItemDrop>()?.m_itemData;

        /// <summary>
        /// Falls back to the raw prefab name when no item is found.
        /// </summary>
        private static string PrefabDisplayName(string prefab) =>
            PrefabItem(prefab) is ItemDrop.ItemData d ? Localization.instance.Localize(d.m_shared.m_name) : prefab;

        /// <summary>The vault's cards: what it holds, with a button to take it out.</summary>
        private static void RefreshStorage()
        {
            if (_storageList == null) return;
            // Cards from the previous refresh are removed first.
            ClearChildren(_storageList);

            VaultStorage s = AltarStore.Storage;
            // The tabs are repainted before the Vault check, so the current tab shows even when
            // there is nothing to list.
            _paintStorageTabs?.Invoke((int)_storageTab);
            if (s == null || !s.Valid) return;

            Player player = Player.m_localPlayer;
            foreach (KeyValuePair<string, List<string>> section in StorageSections(_storageTab))
            {
                // Things you have seen but do not hold show as darkened cards, so you can see
                // what the tab will have. Things you never found stay out of it entirely.
                List<string> prefabs = section.Value
                    .Where(p => s.Get(p) > 0 || (player != null && player.IsKnownMaterial(PrefabItem(p).m_shared.m_name)))
                    .ToList();
                // A section with no card to show gets no heading either.
                if (prefabs.Count == 0) continue;

                SectionTitle(_storageList, section.Key);
                RectTransform grid = WorkGrid(_storageList, new Vector2(SquareSize, SquareSize), 22, false);
                foreach (string prefab in prefabs)
                {
                    ItemDrop.ItemData data = PrefabItem(prefab);
                    int count = s.Get(prefab);
                    // Boss trophies are purple, the other trophies blue.
                    Color accent = _storageTab == StorageTab.Trophies
                        ? (Enhancements.IsBossTrophy(prefab) ? GroundLooks.Purple : GroundLooks.Blue)
                        : Color.white;
                    // Cards of items the Vault holds none of are drawn at 0.6 instead of 1.
                    // Withdraw and StoreOne are the card's two actions, bound to this prefab.
                    SquareCard(grid, data.GetIcon(), Localization.instance.Localize(data.m_shared.m_name), accent, null,
                        null, count, 0, false, () => Withdraw(prefab), () => StoreOne(prefab), count > 0 ? 1 : 0.6f);
                }
            }
            // The button is painted by whether any deposit source holds an item that belongs to
            // the current tab.
            PaintButton(_storeButton, _storeText, DepositSources()
                .Any(inv => inv.GetAllItems().Any(i => InTab(i, _storageTab))));
        }

        /// <summary>
        /// What the player stores from — their inventory, and the bag on their back when they
        /// have one — in that order. <c>Store all</c> pulls from the same list.</summary>
        private static List<Inventory> DepositSources()
        {
            List<Inventory> sources = new List<Inventory>();
            Player player = Player.m_localPlayer;
            // Without a local player there are no sources.
            if (player == null) return sources;
            sources.Add(player.GetInventory());
            Inventory bag = BagStorage.Current(player);
            if (bag != null) sources.Add(bag);
            return sources;
        }

        /// <summary>Puts the player's own stock of the current tab into the Vault.</summary>
        private static void StoreAll()
        {
            VaultStorage storage = AltarStore.Storage;
            if (storage == null) return;
            int stored = 0;
            bool full = false;
            foreach (Inventory source in DepositSources())
            {
                // ToList copies the matches first, because RemoveItem changes the inventory during
                // the loop.
                foreach (ItemDrop.ItemData item in source.GetAllItems().Where(i => InTab(i, _storageTab)).ToList())
                {
                    // Add returns how many units the Vault accepted. Only that many are removed,
                    // and a shortfall marks the Vault as full.
                    int taken = storage.Add(item.m_dropPrefab.name, item.m_stack);
                    if (taken < item.m_stack) full = true;
                    if (taken > 0) source.RemoveItem(item, taken);
                    stored += taken;
                }
            }
            // A stored count takes precedence over the full message, which formats the capacity
            // with N0 (10000 prints as 10,000 in English). With nothing stored and nothing
            // refused, no message is shown.
            string text = stored > 0 ? Texts("runas_sto_stored", stored)
                : full ? Texts("runas_sto_full", VaultStorage.Capacity.ToString("N0")) : null;
            if (text != null)
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, text);
            // The cards and button are rebuilt to show the new stock.
            RefreshStorage();
        }
    }
}
