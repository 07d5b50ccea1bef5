using HarmonyLib;
using RunasDeYggdrasil.Sockets;
using UnityEngine;
using YamlDotNet.RepresentationModel;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Holds at most one armed chisel at a time, in a static field; using it, cancelling or closing
    /// the inventory all set it back to null.
    /// </summary>
    internal static class ChiselUse
    {
        private static ItemDrop.ItemData _activeChisel;

        public static bool Active { get { return _activeChisel != null; } }

        private static void Start(ItemDrop.ItemData chisel)
        {
            _activeChisel = chisel;
            Message(Text.Texts.T("runas_msg_choose"));
        }

        private static void Cancel(bool showMessage)
        {
            if (_activeChisel == null) return;
            _activeChisel = null;
            if (showMessage) Message(Text.Texts.T("runas_msg_cancel"));
        }

        private static void Apply(Inventory inventory, ItemDrop.ItemData target)
        {
            // Disarms before carving, so a carve that fails or is refused still leaves nothing
            // armed and the next click behaves normally.
            ItemDrop.ItemData chisel = _activeChisel;
            _activeChisel = null;

            string reason;
            int rolled = Carve(inventory, target, chisel, out reason);
            if (rolled <= 0)
            {
                // A zero result with a null reason, such as a chisel no longer in the inventory,
                // ends without a message.
                if (reason != null) Message(reason);
                return;
            }

            string name = Localization.instance.Localize(target.m_shared.m_name);
            Message(rolled == 1
                ? Text.Texts.T("runas_msg_done_one", name)
                : Text.Texts.T("runas_msg_done", name, rolled));
        }

        /// <summary>
        /// The whole rule of the chisel, without any of the menu around it:
        /// what may be carved, the floor a Hjalti raises to, the roll, and
        /// the chisel leaving the inventory with the sockets written.
        /// Returns the sockets rolled, or 0 when the item cannot be carved;
        /// <paramref name="reason"/> is the message to show, or null on success.
        /// </summary>
        public static int Carve(Inventory inventory, ItemDrop.ItemData target,
            ItemDrop.ItemData chisel, out string reason)
        {
            reason = null;
            ChiselKind kind = ModItems.KindOf(chisel);
            if (chisel == null || target == null || !inventory.ContainsItem(chisel)
                || kind == ChiselKind.Nenhum) return 0;

            SocketGroup group = ItemClassifier.Classify(target);
            if (group == SocketGroup.Excluido)
            {
                reason = Text.Texts.T("runas_msg_excluded");
                return 0;
            }
            if (SocketData.IsCarved(target))
            {
                reason = Text.Texts.T("runas_msg_carved");
                return 0;
            }

            int max = ItemClassifier.MaxSockets(group, target);
            int rolled = SocketRoller.Roll(group, MinimumFor(kind, max), max);
            SocketData.SetSocketCount(target, rolled);

            // The chisel is spent on the attempt, whatever the result.
            inventory.RemoveItem(chisel, 1);
            inventory.Changed(false, false);
            return rolled;
        }

        /// <summary>
        /// The floor a chisel gives the roll. Dvalin never carves worth less
        /// than half the cap, rounded up; the other chisels let the roll start
        /// from its base.
        /// </summary>
        public static int MinimumFor(ChiselKind kind, int max)
        {
            // Integer division rounds up: a cap of 5 gives (5+1)/2 = 3, a cap of 4 gives 2, a cap
            // of 1 gives 1.
            return kind == ChiselKind.Dvalin ? (max + 1) / 2 : 1;
        }

        private static void Message(string text)
        {
            // Without a HUD instance the message is dropped rather than throwing.
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, text);
        }

        /// <summary>Right-clicking a chisel in the inventory arms it.</summary>
        [HarmonyPatch(typeof(InventoryGui), "OnRightClickItem")]
        private static class RightClickPatch
        {
            private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
            {
                // While armed, any right click disarms, even one on another chisel, and the game's
                // own handling is skipped.
                if (Active)
                {
                    Cancel(true);
                    return false;
                }
                // Only a chisel in the player's own grid arms; every other click goes on to the
                // game's handler.
                if (item == null || grid != __instance.m_playerGrid || !ModItems.IsChisel(item))
                    return true;

                Start(item);
                return false;
            }
        }

        /// <summary>A plain left click on an item uses the armed chisel.</summary>
        [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        private static class LeftClickPatch
        {
            private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
            {
                if (!Active) return true;
                // A click on empty space, on another grid or on the armed chisel itself disarms
                // instead of carving.
                if (item == null || grid != __instance.m_playerGrid || item == _activeChisel)
                {
                    Cancel(true);
                    return false;
                }

                Apply(grid.GetInventory(), item);
                return false;
            }
        }

        /// <summary>Closing the inventory disarms the chisel.</summary>
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
        private static class HidePatch
        {
            /// <summary>
            /// Runs after Hide and disarms silently.
            /// </summary>
            private static void Postfix() { Cancel(false); }
        }
    }
}
