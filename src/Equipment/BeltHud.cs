/*
 * Builds a row of belt slots beside the power icon and updates it every frame from a Harmony
 * postfix on Hud.Update. The first frame with a local player and an open InventoryGui instance
 * runs Create: it clones the player grid's element prefab once per belt storage slot, strips their
 * input handling, adds a key label under each, adds a separator and calls PlaceBesidePower. Every
 * frame after that, Refresh shows or hides the bar, the slots, the separator and the key labels,
 * and draws icons and stack counts from the player's inventory. The static _bar, _separator,
 * _separatorImage and Slots hold the bar between frames. If any step throws, the bar is destroyed
 * and _bar is set back to null, so Create runs again on the next frame.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.Equipment
{
    // A bar beside the power slot, visible while a belt is worn: the belt's
    // slots with their shortcut keys below them. An empty slot fades out.
    // The food slots sit apart from the potions, with a golden mark between
    // them that dims unless both sides hold something.
    internal static class BeltHud
    {
        private const string BarName = "RdY_BarraCinto";
        /// <summary>
        /// Used as the bar's localScale, as the alpha of the key labels, and in PlaceBesidePower to
        /// turn slot sizes into the parent's units.
        /// </summary>
        private const float Scale = 0.75f;
        /// <summary>
        /// Also the alpha of the separator while only one side holds items.
        /// </summary>
        private const float EmptyAlpha = 0.38f; // what an empty slot comes down to

        /// <summary>
        /// One entry per belt storage slot, in EquipSlots.BeltStorage order, so Refresh never has
        /// to search the hierarchy.
        /// </summary>
        private sealed class HudSlot
        {
            public SlotKind Kind;
            public InventoryElement Element;
            public CanvasGroup Group;
            public TMP_Text Empty;    // the slot's name, while empty
            public TMP_Text Key;      // the shortcut, once there is something
            public Image Background;
            /// <summary>
            /// Saved at creation so an empty slot is dimmed from the original colour; without it,
            /// each frame would multiply the alpha by 0.4 again until the slot vanished.
            /// </summary>
            public Color BackgroundColor;
        }

        // Colour of the separator.
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f, 1f);

        /// <summary>
        /// Null means the bar is not built; the Update patch treats that as the signal to call
        /// Create.
        /// </summary>
        private static RectTransform _bar;
        private static RectTransform _separator;
        private static Image _separatorImage;
        private static readonly List<HudSlot> Slots = new List<HudSlot>();

        private static void Create(Hud hud)
        {
            // A rebuild after a failure starts with no stale entries.
            Slots.Clear();
            // The inventory grid's own prefab and spacing make the belt slots look like inventory
            // slots.
            GameObject prefab = InventoryGui.instance.m_playerGrid.m_elementPrefab;
            float step = InventoryGui.instance.m_playerGrid.m_elementSpace;

            GameObject go = new GameObject(BarName, typeof(RectTransform), typeof(CanvasGroup));
            _bar = (RectTransform)go.transform;
            _bar.SetParent(hud.m_healthPanel, false);
            // Pins the bar to the health panel's bottom-right corner; this position stays only if
            // PlaceBesidePower finds no power slot.
            _bar.anchorMin = _bar.anchorMax = new Vector2(1f, 0f);
            _bar.pivot = new Vector2(0f, 0f);
            _bar.localScale = Vector3.one * Scale;
            _bar.anchoredPosition = new Vector2(24f + OffsetX, OffsetY);
            CanvasGroup barGroup = go.GetComponent<CanvasGroup>();
            // The bar must never take mouse clicks from the game's HUD.
            barGroup.blocksRaycasts = false;
            barGroup.interactable = false;

            int column = 0;
            foreach (SlotKind kind in EquipSlots.BeltStorage)
            {
                // Potions get an extra gap of 0.35 steps. With step 70, food columns 0, 1 and 2
                // sit at 0, 70 and 140, and potion column 3 sits at 210 + 24.5 = 234.5.
                float x = column * step + (EquipSlots.IsFood(kind) ? 0f : step * 0.35f);

                InventoryElement element = Object.Instantiate(prefab, _bar).GetComponent<InventoryElement>();
                RectTransform icon = (RectTransform)element.transform;
                icon.anchorMin = icon.anchorMax = new Vector2(0f, 0f);
                icon.pivot = new Vector2(0f, 0f);
                // Leaves a 22-unit band underneath for the key label.
                icon.anchoredPosition = new Vector2(x, 22f);
                element.Initialize(column, 0);

                foreach (Graphic graphic in element.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
                Transform binding = element.transform.Find("binding"); // the grid's own key label
                // Hides the grid's own key label, so the label added below is the only one shown.
                if (binding != null) binding.gameObject.SetActive(false);
                if (element.m_tooltip != null) element.m_tooltip.enabled = false;
                if (element.m_selected != null) element.m_selected.SetActive(false);

                // One CanvasGroup per slot lets Refresh fade the whole slot with a single alpha.
                CanvasGroup group = element.gameObject.AddComponent<CanvasGroup>();
                group.blocksRaycasts = false;

                // Uses the root's Image if there is one, otherwise the first child Image; null is
                // allowed and Refresh checks for it.
                Image background = element.GetComponent<Image>() ?? element.GetComponentInChildren<Image>(true);
                TMP_Text empty = EquipmentPanel.SlotLabel(icon, kind);
                TMP_Text key = EquipmentPanel.NewText(_bar, BeltStorage.ShortcutText(kind), 14f, new Color(1f, 1f, 1f, Scale), TextAlignmentOptions.Bottom, "Roboto.ttf");
                RectTransform keyRect = key.rectTransform;
                keyRect.anchorMin = keyRect.anchorMax = new Vector2(0f, 0f);
                keyRect.pivot = new Vector2(0.5f, 0f);
                keyRect.sizeDelta = new Vector2(step, 22f);
                // With a pivot of 0.5, adding half the icon width centres the label under its
                // slot.
                keyRect.anchoredPosition = new Vector2(x + icon.rect.width * 0.5f, 0f);

                Slots.Add(new HudSlot
                {
                    Kind = kind, Element = element, Group = group, Empty = empty, Key = key,
                    Background = background,
                    BackgroundColor = background != null ? background.color : Color.white
                });
                column++;
            }

            // The golden mark that divides them: midway between the last food
            // slot and the first potion.
            float foodWidth = ((RectTransform)Slots[0].Element.transform).rect.width;
            // Right edge of the third food slot, at column 2. With step 70 and width 64, foodRight
            // is 204 and potionLeft is 234.5, so the mark sits at 219.25.
            float foodRight = 2f * step + foodWidth;
            float potionLeft = 3f * step + step * 0.35f;
            GameObject sep = new GameObject("Separador", typeof(RectTransform), typeof(Image));
            _separator = (RectTransform)sep.transform;
            _separator.SetParent(_bar, false);
            _separator.anchorMin = _separator.anchorMax = new Vector2(0f, 0f);
            _separator.pivot = new Vector2(0.5f, 0f);
            _separator.sizeDelta = new Vector2(3f, foodWidth * 0.8f);
            // The mark is 80% of the slot height and is lifted 10%, so it sits centred in the band
            // from y 22 to y 22 + width.
            _separator.anchoredPosition = new Vector2((foodRight + potionLeft) * 0.5f, 22f + foodWidth * 0.1f);
            _separatorImage = sep.GetComponent<Image>();
            _separatorImage.raycastTarget = false;

            // 22 is the height of the key band used above, so the vertical centring matches the
            // layout.
            PlaceBesidePower(hud, 22f, foodWidth);
        }

        // Hud scales its elements with the screen; the anchor follows the
        // power slot where it is.
        private static void PlaceBesidePower(Hud hud, float keyHeight, float slotSize)
        {
            // Uses the power icon's rect first and falls back to the power root; with neither, the
            // bar keeps its position from Create.
            RectTransform power = hud.m_gpIcon != null ? hud.m_gpIcon.rectTransform : hud.m_gpRoot;
            if (power == null) return;
            Vector3[] corners = new Vector3[4];
            power.GetWorldCorners(corners);
            RectTransform parent = (RectTransform)_bar.parent;
            // middle of the power slot's right edge, in the parent's coordinates
            Vector3 local = parent.InverseTransformPoint((corners[2] + corners[3]) * 0.5f);
            // Anchoring at the parent's pivot makes the localPosition set below line up with the
            // parent's own origin.
            _bar.anchorMin = _bar.anchorMax = parent.pivot;
            // The 12 is the gap to the power slot. With a slot of 64, the bar drops (22 + 32) ×
            // 0.75 = 40.5 below the power slot's middle.
            _bar.localPosition = new Vector3(
                local.x + 12f + OffsetX,
                // the slots rise from y+22 to y+22+slot; to sit level with the
                // power slot, their middle has to go to the power slot's middle
                local.y - (keyHeight + slotSize * 0.5f) * Scale + OffsetY,
                0f);
        }

        // Offsets from the settings: plus x right, plus y up.
        private static float OffsetX => Plugin.Settings?.BarraCintoX?.Value ?? 0f;
        /// <summary>
        /// Missing settings give 0. PlaceBesidePower reads both offsets and runs only from Create,
        /// so a changed offset shows when the bar is next built.
        /// </summary>
        private static float OffsetY => Plugin.Settings?.BarraCintoY?.Value ?? 0f;

        private static void Refresh(Player player)
        {
            // A null player (as passed from the patch), a dead player or a missing belt hides the
            // whole bar.
            bool visible = player != null && !player.IsDead() && BeltStorage.HasBelt(player);
            // Calls SetActive only when the state actually changes, not on every frame.
            if (_bar.gameObject.activeSelf != visible) _bar.gameObject.SetActive(visible);
            if (!visible) return;

            Inventory inventory = player.m_inventory;
            bool foods = false, potions = false;
            // Each flag is true if any slot on its side holds an item.
            foreach (SlotKind k in EquipSlots.Foods) foods |= EquipSlots.ItemIn(inventory, k) != null;
            foreach (SlotKind k in EquipSlots.Potions) potions |= EquipSlots.ItemIn(inventory, k) != null;
            if (_separatorImage != null) _separatorImage.color = foods && potions ? Gold : new Color(Gold.r, Gold.g, Gold.b, EmptyAlpha);
            // The mark only exists when the worn belt has both food and potion capacity.
            if (_separator != null) _separator.gameObject.SetActive(BeltStorage.FoodCapacity(player) > 0 && BeltStorage.PotionCapacity(player) > 0);

            foreach (HudSlot slot in Slots)
            {
                // Slots past the belt's capacity are hidden together with their keys.
                bool available = BeltStorage.IsAvailable(player, slot.Kind);
                if (slot.Element.gameObject.activeSelf != available) slot.Element.gameObject.SetActive(available);
                if (slot.Key.gameObject.activeSelf != available) slot.Key.gameObject.SetActive(available);
                if (!available) continue;

                InventoryElement e = slot.Element;
                ItemDrop.ItemData item = EquipSlots.ItemIn(inventory, slot.Kind);
                bool filled = item != null;

                e.m_icon.enabled = filled;
                if (filled) e.m_icon.sprite = item.GetIcon();
                // Counts appear only for stackable items.
                e.m_amount.enabled = filled && item.m_shared.m_maxStackSize > 1;
                if (e.m_amount.enabled) e.m_amount.text = item.m_stack.ToString();
                // The grid's badges never apply here; the bar shows only the icon and the count.
                e.m_quality.enabled = false;
                e.m_equiped.enabled = false;
                e.m_queued.enabled = false;
                e.m_noteleport.enabled = false;
                e.m_food.enabled = false;
                e.m_durability.gameObject.SetActive(false);

                // An empty slot shows its name; a filled one shows its key instead.
                slot.Empty.enabled = !filled;
                slot.Key.enabled = filled;
                slot.Group.alpha = filled ? 1f : EmptyAlpha;
                if (slot.Background != null)
                {
                    Color c = slot.BackgroundColor;
                    slot.Background.color = filled ? c : new Color(c.r, c.g, c.b, c.a * 0.4f);
                }
            }
        }

        [HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
        private static class UpdatePatch
        {
            /// <summary>
            /// Runs after every Hud.Update. Create reads InventoryGui's grid prefab, so building
            /// waits for it and for a local player.
            /// </summary>
            private static void Postfix(Hud __instance)
            {
                try
                {
                    Player player = Player.m_localPlayer;
                    if (_bar == null)
                    {
                        if (player == null || InventoryGui.instance == null) return;
                        Create(__instance);
                    }
                    // A null player here only hides the bar.
                    Refresh(player);
                }
                catch (System.Exception e)
                {
                    Jotunn.Logger.LogWarning("Barra do cinto: " + e.Message);
                    if (_bar != null) Object.Destroy(_bar.gameObject);
                    _bar = null; // tries to rebuild on the next frame
                }
            }
        }
    }
}
