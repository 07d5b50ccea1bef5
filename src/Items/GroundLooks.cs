/*
 * Two Harmony postfixes on ItemDrop mark dropped items that carry socketed runes: when the drop
 * starts, a LootBeam component is added to it, and its hover text has the leading name recoloured.
 * Both use IsMagic as the gate and Word to tell runeword items apart. Runeword items get purple,
 * the runeword's own name and the taller beam; other magic items get a beam in the rune tint from
 * InventoryFrames and a blue name. Exceptions are logged as warnings instead of thrown, so a
 * failure leaves the game's default look.
 */
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Legibilidade no chão: todo item do mod ganha um feixe colorido — roxo na
    /// Palavra Rúnica, na cor da runa nos mágicos — e o nome cai na cor dele.
    /// </summary>
    internal static class GroundLooks
    {
        /// <summary>
        /// Purple and PurpleHex are the same colour: 0.7137255 × 255 = 182 = B6, and so on. Blue
        /// matches BlueHex the same way. Change each pair together.
        /// </summary>
        internal static readonly Color Purple = new Color(0.7137255f, 0.36078432f, 0.9098039f);
        internal static readonly Color Blue = new Color(0.3529412f, 0.63529414f, 1f);
        public const string PurpleHex = "#B65CE8";
        public const string BlueHex = "#5AA2FF";

        /// <summary>
        /// Beam heights: runeword drops stand taller (3.5) than other magic drops (2.4).
        /// </summary>
        private const float MagicBeam = 2.4f;
        private const float WordBeam = 3.5f;

        /// <summary>
        /// Null for a null item, for an item with no runeword id, or for an id the catalog doesn't
        /// know.
        /// </summary>
        internal static RunewordDefinition Word(ItemDrop.ItemData item)
        {
            var id = item == null ? null : RuneInsertion.GetRuneword(item);
            return id == null ? null : RunewordCatalog.Find(id);
        }

        /// <summary>
        /// Empty sockets are not enough: the item needs custom data, at least one socket and at
        /// least one rune.
        /// </summary>
        internal static bool IsMagic(ItemDrop.ItemData item)
        {
            return item?.m_customData != null
                && SocketData.GetSocketCount(item) > 0
                && SocketData.HasAnyRune(item);
        }

        [HarmonyLib.HarmonyPatch(typeof(ItemDrop), "Start")]
        private static class BeamPatch
        {
            private static void Postfix(ItemDrop __instance)
            {
                try
                {
                    var item = __instance.m_itemData;
                    // The existing-beam check keeps a repeated Start from adding a second
                    // LootBeam.
                    if (!GroundLooks.IsMagic(item) || __instance.GetComponent<LootBeam>() != null)
                    {
                        return;
                    }
                    bool word = GroundLooks.Word(item) != null;
                    var beam = __instance.gameObject.AddComponent<LootBeam>();
                    // Falls back to the colour of RuneElement.None when RuneTint finds no
                    // recognised rune.
                    beam.m_color = word
                        ? GroundLooks.Purple
                        : (InventoryFrames.RuneTint(item) ?? RuneColors.Of(RuneElement.None));
                    beam.m_height = word ? WordBeam : GroundLooks.MagicBeam;
                }
                catch (System.Exception ex)
                {
                    Jotunn.Logger.LogWarning("Feixe do item no chão: " + ex.Message);
                }
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverText))]
        private static class NamePatch
        {
            private static void Postfix(ItemDrop __instance, ref string __result)
            {
                try
                {
                    var item = __instance.m_itemData;
                    // Items with empty hover text or no runes keep the game's text unchanged.
                    if (string.IsNullOrEmpty(__result) || !GroundLooks.IsMagic(item))
                    {
                        return;
                    }
                    var word = GroundLooks.Word(item);
                    string name = Localization.instance.Localize(item.m_shared.m_name);
                    // Only rewrites when the text begins with the localized name. For example,
                    // "Sword\n[E] Pick up" with name "Sword" becomes "<color=#B65CE8>Runeword
                    // name</color>\n[E] Pick up". If the text did not start with the name, the
                    // Substring would cut the wrong text.
                    if (!__result.StartsWith(name))
                    {
                        return;
                    }
                    string display = word != null ? Texts.T(word.NameToken) : name;
                    __result = $"<color={(word != null ? GroundLooks.PurpleHex : GroundLooks.BlueHex)}>{display}</color>"
                        + __result.Substring(name.Length);
                }
                catch (System.Exception ex)
                {
                    Jotunn.Logger.LogWarning("Nome do item no chão: " + ex.Message);
                }
            }
        }
    }
}
