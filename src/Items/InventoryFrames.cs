/*
 * Postfixes on InventoryGrid.UpdateGui and HotkeyBar.UpdateIcons run after the game refreshes its
 * slots. For each slot element they swap the equipped marker for an embedded frame, move the
 * durability bar into a strip of that frame, and manage a coloured layer behind the item icon. The
 * layer is a sibling of the icon named RunewordLayer; it is created on first need, then reused,
 * recoloured, hidden or shown. Runeword items get the gradient as it is. Other items get a white
 * copy of it, built once, tinted by RuneTint, which GroundLooks also uses for ground beams. Each
 * step first checks whether its state already holds, so repeated refreshes mostly change nothing.
 */
using System;
using HarmonyLib;
using Jotunn.Extensions;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Moldura no slot de equipado, barra de durabilidade encaixada nela e a
    /// camada colorida por runa atrás do ícone, pintadas depois que a UI do jogo
    /// atualiza os slots do inventário e da barra de atalhos.
    /// </summary>
    internal static class InventoryFrames
    {
        // Camada filha do mesmo pai do ícone, mantida sempre abaixo dele.
        private const string RunewordLayer = "RdY_PalavraRunica";

        // Posição da barra de durabilidade, em fração da moldura de equipado.
        private const float BarLeft = 0.046875f;
        /// <summary>
        /// The fractions are relative to the frame's size. For a 64-unit frame the bar starts 3
        /// units from the left and sits 5 up, with width 64 × (0.734375 − 0.046875) = 44 and height
        /// 4.
        /// </summary>
        private const float BarRight = 0.734375f;
        private const float BarBottom = 0.078125f;
        private const float BarHeight = 0.0625f;

        /// <summary>
        /// Read through EmbeddedSprites on every access. The early return in ApplyEquipped compares
        /// the Image's sprite by reference against the value returned here.
        /// </summary>
        private static Sprite EquippedFrame =>
            EmbeddedSprites.Load("RunasDeYggdrasil.icones.molduras.moldura_equipado.png");
        private static Sprite RunewordGradient =>
            EmbeddedSprites.Load("RunasDeYggdrasil.icones.molduras.palavra_runica.png");

        /// <summary>
        /// Versão branca do degradê da Palavra Rúnica (alpha preservado), para ser
        /// tingida pela cor da runa. Criada uma vez só e guardada.
        /// </summary>
        private static Sprite _whiteGradient;
        private static Sprite WhiteGradient
        {
            get
            {
                // A successful build, or the fallback after a failure, is kept. A missing source
                // returns null without caching, so a later call tries again.
                if (_whiteGradient != null)
                {
                    return _whiteGradient;
                }
                Sprite source = RunewordGradient;
                if (source == null)
                {
                    return null;
                }
                try
                {
                    Texture2D sourceTex = source.texture;
                    // GetPixels32 throws on a texture that is not CPU-readable. In that case the
                    // catch keeps the original gradient, and the tint then multiplies its own
                    // colours instead of pure white.
                    Color32[] pixels = sourceTex.GetPixels32();
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        // RGB forced to white with alpha kept, so Image.color later yields exactly
                        // the rune colour, shaped by the gradient's alpha.
                        pixels[i] = new Color32(255, 255, 255, pixels[i].a);
                    }
                    Texture2D t = new Texture2D(sourceTex.width, sourceTex.height, TextureFormat.RGBA32, false);
                    t.SetPixels32(pixels);
                    t.wrapMode = TextureWrapMode.Clamp;
                    t.Apply();
                    _whiteGradient = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height),
                                                   new Vector2(0.5f, 0.5f), 100f);
                }
                catch (Exception e)
                {
                    Jotunn.Logger.LogWarning("Degradê das runas: " + e.Message);
                    _whiteGradient = source;
                }
                return _whiteGradient;
            }
        }


        /// <summary>Cor da runa de maior grau do item, ou null sem runa reconhecida.</summary>
        internal static Color? RuneTint(ItemDrop.ItemData item)
        {
            if (item?.m_customData == null)
            {
                return null;
            }
            var runes = SocketData.GetRunes(item);
            bool any = false;
            RuneDefinition best = null;
            RuneTier bestTier = RuneTier.Menor;
            foreach (var name in runes)
            {
                // Names that don't decode are skipped and do not count as runes.
                if (!RuneSocket.TryDecode(name, out RuneDefinition rune, out RuneTier tier))
                {
                    continue;
                }
                // any is set even for element None. An item whose only runes have element None
                // therefore gets the None colour instead of null.
                any = true;
                if (rune.Element == RuneElement.None)
                {
                    continue;
                }
                // Strictly greater: among runes of the same tier, the first in socket order wins.
                // The best == null check lets the first rune count even at tier Menor.
                if (best == null || tier > bestTier)
                {
                    best = rune;
                    bestTier = tier;
                }
            }
            if (!any)
            {
                return null;
            }
            return RuneColors.Of(best?.Element ?? RuneElement.None);
        }

        /// <summary>Moldura do slot de equipado: aplicada uma vez só.</summary>
        internal static void ApplyEquipped(Image equipped)
        {
            Sprite frame = EquippedFrame;
            // Skips when the frame is already set, so each slot is changed only once while the
            // loader returns the same Sprite.
            if (equipped == null || frame == null || equipped.sprite == frame)
            {
                return;
            }
            equipped.sprite = frame;
            equipped.color = Color.white;
            // Simple with preserveAspect off stretches the frame over the whole rect, so the
            // frame's world corners match the area FitDurability divides.
            equipped.type = Image.Type.Simple;
            equipped.preserveAspect = false;
        }

        /// <summary>
        /// Encaixa a barra de durabilidade na faixa reservada da moldura de equipado.
        /// </summary>
        internal static void FitDurability(GuiBar bar, RectTransform frame)
        {
            if (bar == null || frame == null || bar.m_bar == null)
            {
                return;
            }
            RectTransform rt = (RectTransform)bar.transform;
            RectTransform parent = rt.parent as RectTransform;
            if (parent == null)
            {
                return;
            }
            // GetWorldCorners gives bottom-left at index 0 and top-right at index 2. Converting
            // both into the parent's local space puts the size in the same units as the bar's
            // layout.
            Vector3[] corners = new Vector3[4];
            frame.GetWorldCorners(corners);
            Vector2 min = parent.InverseTransformPoint(corners[0]);
            Vector2 size = (Vector2)parent.InverseTransformPoint(corners[2]) - min;
            // A zero or negative size, as before layout, leaves the bar where it is.
            if (size.x <= 0f || size.y <= 0f)
            {
                return;
            }
            float width = size.x * (BarRight - BarLeft);
            Vector2 position = min + new Vector2(size.x * BarLeft, size.y * BarBottom);
            float height = size.y * BarHeight;
            // Already in place within 0.01 units, so nothing is rewritten on each refresh.
            if (Mathf.Abs(bar.m_width - width) < 0.01f
                && Vector2.Distance(rt.anchoredPosition, position - AnchorPoint(parent, rt)) < 0.01f)
            {
                return;   // já encaixada
            }
            // With pivot at zero and both anchors at the parent's centre, anchoredPosition is the
            // bar's bottom-left offset from that centre. AnchorPoint converts the target position
            // to that offset.
            rt.pivot = Vector2.zero;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(width, height);
            rt.anchoredPosition = position - AnchorPoint(parent, rt);
            // The fill is pinned to the bar's left edge at full height. Its width is left to
            // bar.SetWidth, called with the new total width.
            RectTransform fill = bar.m_bar;
            fill.anchorMin = new Vector2(0f, 0f);
            fill.anchorMax = new Vector2(0f, 1f);
            fill.pivot = new Vector2(0f, 0.5f);
            fill.anchoredPosition = Vector2.zero;
            fill.offsetMin = new Vector2(fill.offsetMin.x, 0f);
            fill.offsetMax = new Vector2(fill.offsetMax.x, 0f);
            bar.SetWidth(width);
        }

        /// <summary>
        /// The point in the parent's local space where the child's anchorMin lies. For a parent
        /// rect with min (−32, −32), size (64, 64) and anchor (0.5, 0.5), this gives (0, 0).
        /// </summary>
        private static Vector2 AnchorPoint(RectTransform parent, RectTransform child)
        {
            return parent.rect.min + Vector2.Scale(parent.rect.size, child.anchorMin);
        }

        /// <summary>
        /// Camada atrás do ícone: o degradê da Palavra Rúnica, ou o degradê branco
        /// tingido pela cor da runa (azul nos anéis sem runa).
        /// </summary>
        private static void ApplyRuneword(UnityEngine.UI.Image icon, ItemDrop.ItemData item)
        {
            if (icon == null)
            {
                return;
            }
            // The layer lives under the icon's parent, so it shares the slot's rect and its
            // sibling order.
            Transform parent = icon.transform.parent;
            Transform existing = parent.Find(RunewordLayer);
            // rune is true only if the item has a runeword and the gradient sprite loaded.
            bool rune = item != null
                && RuneInsertion.GetRuneword(item) != null
                && RunewordGradient != null;
            // Palavra Rúnica usa o degradê próprio; runas soltas, a cor da runa;
            // anel sem runa, azul. Sem nada disso a camada é escondida.
            Color? color = rune ? (Color?)null : RuneTint(item);
            // A ring with no recognised rune still gets a blue layer.
            if (!rune && color == null && Rings.IsRing(item))
            {
                color = new Color(0.16f, 0.30f, 0.85f);
            }
            // Hidden rather than destroyed, so the same object is reused when the slot later holds
            // a rune item.
            if (!rune && (color == null || WhiteGradient == null))
            {
                if (existing != null && existing.gameObject.activeSelf)
                {
                    existing.gameObject.SetActive(false);
                }
                return;
            }
            if (existing == null)
            {
                // Stretched over the whole parent. raycastTarget is off so clicks reach the slot
                // beneath.
                var layer = new GameObject(RunewordLayer,
                    typeof(RectTransform), typeof(UnityEngine.UI.Image));
                RectTransform rt = (RectTransform)layer.transform;
                rt.SetParent(parent, false);
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = rt.offsetMax = Vector2.zero;
                UnityEngine.UI.Image img = layer.GetComponent<UnityEngine.UI.Image>();
                img.sprite = RunewordGradient;
                img.raycastTarget = false;
                img.preserveAspect = false;                // ocupa o slot inteiro
                existing = rt;
            }
            var lay = existing.GetComponent<UnityEngine.UI.Image>();
            lay.sprite = rune ? RunewordGradient : WhiteGradient;
            lay.color = rune ? Color.white : color.Value;

            // Camada sempre abaixo do ícone.
            int iconIndex = icon.transform.GetSiblingIndex();
            // Taking the icon's index pushes the icon up by one, so the layer draws first. This
            // only happens when the layer sits above the icon.
            if (existing.GetSiblingIndex() > iconIndex)
            {
                existing.SetSiblingIndex(iconIndex);
            }
            if (!existing.gameObject.activeSelf)
            {
                existing.gameObject.SetActive(true);
            }
        }

        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
        private static class InventoryGridPatch
        {
            private static void Postfix(InventoryGrid __instance)
            {
                if (__instance.m_inventory == null)
                {
                    return;
                }
                foreach (var element in __instance.m_elements)
                {
                    if (element == null)
                    {
                        continue;
                    }
                    InventoryFrames.ApplyEquipped(element.m_equiped);
                    InventoryFrames.FitDurability(element.m_durability,
                        element.m_equiped != null ? element.m_equiped.rectTransform : null);
                    Vector2i pos = element.Position;
                    // Each grid element is matched to the item at its own Position in the grid's
                    // inventory.
                    InventoryFrames.ApplyRuneword(element.m_icon,
                        __instance.m_inventory.GetItemAt(pos.x, pos.y));
                }
            }
        }

        [HarmonyPatch(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons))]
        private static class HotkeyBarPatch
        {
            private static void Postfix(HotkeyBar __instance, Player player)
            {
                if (player == null)
                {
                    return;
                }
                var inventory = player.GetInventory();
                for (int i = 0; i < __instance.m_elements.Count; i++)
                {
                    var element = __instance.m_elements[i];
                    // Elements without a game object are skipped.
                    if (element?.m_go == null)
                    {
                        continue;
                    }
                    InventoryFrames.ApplyEquipped(
                        element.m_equiped != null ? element.m_equiped.GetComponent<Image>() : null);
                    InventoryFrames.FitDurability(element.m_durability,
                        element.m_equiped != null ? element.m_equiped.transform as RectTransform : null);
                    // Hotbar element i shows the item at column i of row 0 of the player's
                    // inventory.
                    ItemDrop.ItemData item = inventory.GetItemAt(i, 0);
                    InventoryFrames.ApplyRuneword(element.m_icon, item);
                }
            }
        }
    }
}
