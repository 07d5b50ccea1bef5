using System;
using System.Collections.Generic;
using HarmonyLib;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.Equipment
{
    /// <summary>
    /// The dual hotbar: each of the hotbar slots 1–8 has an alt slot (SlotKind.Alt1–Alt8),
    /// drawn as a small tile above it on the game screen and in the inventory panel.
    /// </summary>
    internal static class AltBar
    {
        /// <summary>Opacity of an empty alt slot's tile.</summary>
        private const float EmptyAlpha = 0.38f;

        /// <summary>Parent of the inventory panel's eight minis.</summary>
        private static RectTransform _inventoryRoot;

        /// <summary>
        /// Entry i belongs to Alt(i+1). The list is cleared and refilled whenever _inventoryRoot is
        /// rebuilt.
        /// </summary>
        private static readonly List<Mini> InventoryMinis = new List<Mini>();
        /// <summary>
        /// Keyed by the hotbar element, so each element gets one mini.
        /// </summary>
        private static readonly Dictionary<GameObject, Mini> HudMinis = new Dictionary<GameObject, Mini>();

        /// <summary>
        /// The alt slot sitting under a hotbar placeholder (0–7 ↔ Alt1–Alt8).
        /// </summary>
        public static SlotKind AltOf(int index) => EquipSlots.Alts[index];

        /// <summary>
        /// Exchanges hotbar slot index's item with its alt's. Unequipping what leaves the
        /// hotbar and re-equipping what comes in keeps equipment stats in step.
        /// </summary>
        public static void Swap(Player player, int index)
        {
            // Index is 0-based here. Hotbar keys are 1-based, and HotbarPatch converts them.
            if (player == null || index < 0 || index > 7 || player.IsDead() || player.IsTeleporting())
                return;
            // Not during an attack or a dodge.
            if (player.InAttack() || player.InDodge())
                return;

            var inventory = player.GetInventory();
            var item = inventory.GetItemAt(index, 0);
            var alt = EquipSlots.ItemIn(inventory, AltOf(index));
            if (item == null && alt == null)
                return;

            // Unequipping happens before the positions move, so equipment stats leave with the
            // outgoing item.
            bool wasEquipped = item != null && player.IsItemEquiped(item);
            if (wasEquipped)
                player.UnequipItem(item, false);

            if (item != null)
            {
                // Both flags are cleared; only the EquipItem call below sets one again.
                item.m_equipped = false;
                item.m_gridPos = EquipSlots.Pos(AltOf(index));
            }
            if (alt != null)
            {
                alt.m_equipped = false;
                alt.m_gridPos = new Vector2i(index, 0);
            }
            // Called once, after both positions are written, never between them.
            inventory.Changed();

            // The incoming item is equipped only if the outgoing one was. A non-equipable alt just
            // lands on the hotbar unequipped.
            if (wasEquipped && alt != null && alt.IsEquipable())
                player.EquipItem(alt, true);
        }

        /// <summary>
        /// LeftShift applies while settings are not loaded.
        /// </summary>
        private static KeyCode Modifier => Plugin.Settings?.TrocaBarra?.Value ?? KeyCode.LeftShift;

        /// <summary>
        /// The modifier counts on either side of the keyboard.
        /// </summary>
        private static bool ModifierHeld()
        {
            var key = Modifier;
            if (Input.GetKey(key))
                return true;
            // Only a left-side key gets its right twin. Configuring RightShift does not accept
            // LeftShift.
            return key == KeyCode.LeftShift ? Input.GetKey(KeyCode.RightShift)
                : key == KeyCode.LeftAlt ? Input.GetKey(KeyCode.RightAlt)
                : key == KeyCode.LeftControl && Input.GetKey(KeyCode.RightControl);
        }

        private static Mini CreateMini(Transform parent, bool interactive, int index)
        {
            // Named by the slot number (1–8).
            var root = new GameObject("RdY_Reserva" + (index + 1), typeof(RectTransform),
                typeof(Image), typeof(CanvasGroup));
            var rootRect = (RectTransform)root.transform;
            rootRect.SetParent(parent, false);

            var image = root.GetComponent<Image>();
            image.sprite = EquipmentPanel.RoundedSprite();
            image.type = Image.Type.Sliced;
            image.pixelsPerUnitMultiplier = 3f;
            image.color = interactive
                ? new Color(0.08627451f, 0.08627451f, 0.08627451f, 1f)
                : new Color(0.1f, 0.1f, 0.12f, 0.85f);
            // The game-screen tile ignores raycasts, so clicks pass through to the hotbar beneath.
            image.raycastTarget = interactive;

            // Palavra rúnica: slab behind the icon, shown only for items with a runeword.
            var runewordBack = new GameObject("RdY_PalavraRunica", typeof(RectTransform), typeof(Image));
            var backRect = (RectTransform)runewordBack.transform;
            backRect.SetParent(rootRect, false);
            backRect.anchorMin = Vector2.zero;
            backRect.anchorMax = Vector2.one;
            backRect.offsetMin = backRect.offsetMax = Vector2.zero;
            var runewordImage = runewordBack.GetComponent<Image>();
            runewordImage.sprite = Items.EmbeddedSprites.Load("RunasDeYggdrasil.icones.molduras.palavra_runica.png");
            runewordImage.raycastTarget = false;
            runewordBack.SetActive(false);

            // Children draw in creation order: the runeword slab sits behind this border and the
            // icon, and the count is drawn on top. MatchHotbarLook finds this child by the name
            // "Borda".
            var border = new GameObject("Borda", typeof(RectTransform), typeof(Image));
            var borderRect = (RectTransform)border.transform;
            borderRect.SetParent(rootRect, false);
            borderRect.anchorMin = Vector2.zero;
            borderRect.anchorMax = Vector2.one;
            borderRect.offsetMin = borderRect.offsetMax = Vector2.zero;
            var borderImage = border.GetComponent<Image>();
            borderImage.sprite = EquipmentPanel.SlotBorderSprite();
            borderImage.raycastTarget = false;

            var icon = new GameObject("Icone", typeof(RectTransform), typeof(Image));
            var iconRect = (RectTransform)icon.transform;
            iconRect.SetParent(rootRect, false);
            iconRect.anchorMin = Vector2.zero;
            iconRect.anchorMax = Vector2.one;
            iconRect.offsetMin = new Vector2(2, 2);
            iconRect.offsetMax = new Vector2(-2, -2);
            var iconImage = icon.GetComponent<Image>();
            iconImage.preserveAspect = true;
            iconImage.raycastTarget = false;

            var amount = ModFonts.NewText(rootRect, ModFonts.Get("Roboto.ttf"));
            amount.fontSize = 11;
            amount.alignment = TextAlignmentOptions.BottomRight;
            amount.raycastTarget = false;
            amount.textWrappingMode = TextWrappingModes.NoWrap;
            amount.outlineWidth = 0.25f;
            amount.outlineColor = Color.black;
            var amountRect = amount.rectTransform;
            amountRect.anchorMin = Vector2.zero;
            amountRect.anchorMax = Vector2.one;
            amountRect.offsetMin = new Vector2(1, 0);
            amountRect.offsetMax = new Vector2(-2, 0);

            var group = root.GetComponent<CanvasGroup>();
            group.blocksRaycasts = interactive;
            group.interactable = interactive;
            // Only inventory minis take clicks.
            if (interactive)
                root.AddComponent<MiniClick>().Index = index;

            return new Mini { Root = rootRect, Group = group, Icon = iconImage, Amount = amount, Runeword = runewordImage };
        }

        /// <summary>One mini, filled in from the alt slot's item. With nothing in it the mini
        ///   is hidden, unless showEmpty asks for it to be shown dimmed.</summary>
        /// <param name="mini">The mini being shown over its element.</param>
        /// <param name="item">The alt item, or null.</param>
        /// <param name="showEmpty">Shown with no item — the inventory strip, which always shows them.</param>
        /// <param name="dragItem">The item being dragged; its copy is shown greyed out.</param>
        private static void Fill(Mini mini, ItemDrop.ItemData item, bool showEmpty,
            ItemDrop.ItemData dragItem)
        {
            bool filled = item != null;
            mini.Root.gameObject.SetActive(filled || showEmpty);
            if (!filled && !showEmpty)
                return;

            // A shown empty tile is dimmed to EmptyAlpha.
            mini.Group.alpha = filled ? 1f : EmptyAlpha;
            // An empty slot keeps its last sprite but the icon is disabled, so it never shows.
            mini.Icon.enabled = filled;

            // Palavra rúnica slab: shown only for filled slots whose item has a runeword
            bool shouldShowRunewordIcon = filled
                && mini.Runeword.sprite != null
                && RuneInsertion.GetRuneword(item) != null;
            // Toggled only when the state differs, to avoid reactivating every update.
            if (mini.Runeword.gameObject.activeSelf != shouldShowRunewordIcon)
                mini.Runeword.gameObject.SetActive(shouldShowRunewordIcon);
            if (filled)
            {
                mini.Icon.sprite = item.GetIcon();
                // The copy of the item being dragged is greyed.
                mini.Icon.color = item == dragItem ? Color.grey : Color.white;
            }
            // Only stackable items show their count.
            bool showAmount = filled && item.m_shared.m_maxStackSize > 1;
            mini.Amount.enabled = showAmount;
            if (showAmount)
            {
                mini.Amount.text = item.m_stack.ToString();
            }
        }

        /// <summary>Puts a mini above an element, measured in world space.</summary>
        private static void PlaceAbove(RectTransform mini, RectTransform element)
        {
            // size = half the element's side, converted to the parent's scale
            var co = new Vector3[4];
            element.GetWorldCorners(co);
            // Corners 1 and 2 are top-left and top-right, so side is the top edge width in world
            // units.
            float side = co[2].x - co[1].x;
            var parentImg = (RectTransform)mini.parent;
            // A zero or negative scale counts as 1 to avoid dividing by zero.
            float scale = parentImg.lossyScale.x > 0f ? parentImg.lossyScale.x : 1f;
            // Example: an element 64 world units wide under a parent scale of 0.5 gives 64 local
            // units, which is 32 on screen, half the element.
            float size = side / 2f / scale;
            mini.anchorMin = mini.anchorMax = new Vector2(0.5f, 0.5f);
            mini.pivot = new Vector2(0.5f, 0f);
            mini.sizeDelta = new Vector2(size, size);
            // The bottom-centre pivot puts the tile 3 scaled units above the midpoint of the top
            // edge.
            mini.position = (co[1] + co[2]) * 0.5f + new Vector3(0f, 3f * parentImg.lossyScale.y, 0f);
        }

        /// <summary>The game screen's mini: no border, a dark translucent rounded slab.</summary>
        private static void MatchHotbarLook(RectTransform mini, GameObject element)
        {
            var myBorder = mini.Find("Borda");
            if (myBorder != null) myBorder.gameObject.SetActive(false);

            var myImg = mini.GetComponent<Image>();
            myImg.sprite = EquipmentPanel.RoundedSprite();
            myImg.type = Image.Type.Sliced;
            myImg.pixelsPerUnitMultiplier = 3f;
            myImg.color = new Color(0.03f, 0.04f, 0.05f, 0.45f);
        }

        /// <summary>With the modifier held, a hotbar key swaps the slot with its alt instead
        ///   of using the item.</summary>
        [HarmonyPatch(typeof(Player), "UseHotbarItem")]
        private static class HotbarPatch
        {
            private static bool Prefix(Player __instance, int index)
            {
                // Without the modifier the game's own use runs.
                if (!ModifierHeld())
                    return true;
                // Hotbar keys count from 1. Returning false skips the game's use even when Swap
                // ignores the index, so with the modifier held, keys past 8 do nothing.
                Swap(__instance, index - 1);
                return false;
            }
        }

        /// <summary>One hotbar placeholder's mini: root, canvas group, icon, runeword slab, amount.</summary>
        private sealed class Mini
        {
            public RectTransform Root;
            public CanvasGroup Group;
            public Image Icon;
            public Image Runeword;
            public TMP_Text Amount;
        }

        /// <summary>The inventory panel's strip of eight minis above the hotbar row.</summary>
        [HarmonyPatch(typeof(InventoryGui), "UpdateInventory")]
        private static class InventoryPatch
        {
            private static void Postfix(InventoryGui __instance, Player player)
            {
                if (player == null)
                    return;
                try
                {
                    var grid = __instance.m_playerGrid;
                    // With fewer than eight elements, no strip is built.
                    if (grid.m_elements.Count < 8)
                        return;

                    // Unity's == null is also true for a destroyed object, so the strip is rebuilt
                    // when the panel's objects go.
                    if (_inventoryRoot == null)
                    {
                        InventoryMinis.Clear();
                        _inventoryRoot = (RectTransform)new GameObject("RdY_Reservas", typeof(RectTransform)).transform;
                        _inventoryRoot.SetParent(__instance.m_player, false);
                        for (int i = 0; i < 8; i++)
                            InventoryMinis.Add(CreateMini(_inventoryRoot, true, i));
                    }

                    for (int i = 0; i < 8; i++)
                    {
                        var mini = InventoryMinis[i];
                        Fill(mini, EquipSlots.ItemIn(player.GetInventory(), AltOf(i)), true, __instance.m_dragItem);
                        // Placed on every update so the tile follows the element when the layout
                        // moves.
                        PlaceAbove(mini.Root, (RectTransform)grid.m_elements[i].transform);
                    }
                }
                catch (Exception e)
                {
                    // Only the message is logged. The exception stops here instead of reaching the
                    // game's update.
                    Jotunn.Logger.LogWarning("Barra dupla (inventário): " + e.Message);
                }
            }
        }

        private sealed class MiniClick : MonoBehaviour, IPointerDownHandler
        {
            public int Index;

            public void OnPointerDown(PointerEventData eventData)
            {
                var inv = InventoryGui.instance;
                var player = Player.m_localPlayer;
                if (inv == null || player == null) return;

                var kind = AltOf(Index);
                var inventory = player.GetInventory();
                var target = EquipSlots.ItemIn(inventory, kind);

                // Right click: cancel a drag, or swap with the hotbar slot.
                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    // While dragging, a right click cancels the drag instead of swapping.
                    if (inv.m_dragGo)
                        inv.SetupDragItem(null, null, 1);
                    else
                        Swap(player, Index);
                    return;
                }
                if (eventData.button != PointerEventData.InputButton.Left)
                    return;

                // Left click while dragging: store the dragged item in this alt slot.
                if (inv.m_dragGo)
                {
                    var dragged = inv.m_dragItem;
                    // Skipped when the dragged item already sits in this slot or is no longer in
                    // its source inventory.
                    if (dragged != null && dragged != target && inv.m_dragInventory != null
                        && inv.m_dragInventory.ContainsItem(dragged))
                    {
                        // The item is unequipped first only when it comes from the player's own
                        // inventory.
                        if (inv.m_dragInventory == inventory && player.IsItemEquiped(dragged))
                            player.UnequipItem(dragged, false);
                        BeltStorage.StoreIntoSlot(player, dragged, inv.m_dragInventory, inv.m_dragAmount, kind);
                    }
                    // The effect plays and the drag ends even when nothing was stored.
                    inv.m_moveItemEffects.Create(inv.transform.position, Quaternion.identity, null, 1f, -1,
                        default);
                    inv.SetupDragItem(null, null, 1);
                }
                else if (target != null)
                {
                    // Picks up the whole stack.
                    inv.SetupDragItem(target, inventory, target.m_stack);
                }
            }
        }

        /// <summary>The game screen's minis, one above each of the first eight hotbar elements.</summary>
        [HarmonyPatch(typeof(HotkeyBar), "UpdateIcons")]
        private static class HotkeyBarPatch
        {
            private static void Postfix(HotkeyBar __instance, Player player)
            {
                if (player == null)
                    return;
                try
                {
                    // Only the first eight elements get minis; fewer elements give fewer minis.
                    for (int i = 0; i < __instance.m_elements.Count && i < 8; i++)
                    {
                        var element = __instance.m_elements[i]?.m_go;
                        if (element == null)
                            continue;

                        // mini.Root == null catches a destroyed mini, and a new one is built for
                        // the same element.
                        if (!HudMinis.TryGetValue(element, out var mini) || mini.Root == null)
                        {
                            mini = CreateMini(element.transform, false, i);
                            HudMinis[element] = mini;
                            var rect = mini.Root;
                            // Half the element's width in its own local units. The mini is its
                            // child, so no world-scale conversion is needed as in PlaceAbove.
                            float size = ((RectTransform)element.transform).rect.width * 0.5f;
                            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
                            rect.pivot = new Vector2(0.5f, 0f);
                            rect.sizeDelta = new Vector2(size, size);
                            rect.anchoredPosition = new Vector2(0f, 3f);
                            MatchHotbarLook(rect, element);
                        }
                        // No drag item is passed, so game-screen tiles are never greyed.
                        Fill(mini, EquipSlots.ItemIn(player.GetInventory(), AltOf(i)), false, null);
                    }
                }
                catch (Exception e)
                {
                    Jotunn.Logger.LogWarning("Barra dupla (tela de jogo): " + e.Message);
                }
            }
        }
    }
}
