// The UI tests' shared steps: the player's clean state, items into an inventory, clicks and keys through the pointer.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RunasDeYggdrasil.Tests
{
    internal static class UiSteps
    {
        internal static InventoryGui Gui => InventoryGui.instance;
        internal static Player Local => Player.m_localPlayer;

        /// <summary>The player with nothing carried or worn, the inventory window closed, no key held.</summary>
        internal static void Reset()
        {
            if (Gui != null && InventoryGui.IsVisible()) Gui.Hide();
            Local.UnequipAllItems();
            Local.GetInventory().RemoveAll();
            Local.SetCraftingStation(null);
            EngineLoop.Frame();
        }

        /// <summary>A new item of a prefab (in no inventory).</summary>
        internal static ItemDrop.ItemData Make(string prefab, int stack = 1, int quality = 1)
        {
            ItemDrop drop = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = drop.gameObject;
            item.m_stack = stack;
            item.m_quality = quality;
            item.m_durability = item.GetMaxDurability();
            return item;
        }

        /// <summary>A new item of a prefab into the inventory, at a cell when one is given.</summary>
        internal static ItemDrop.ItemData Give(Inventory inventory, string prefab, int stack = 1, int x = -1, int y = -1, int quality = 1)
        {
            ItemDrop.ItemData item = Make(prefab, stack, quality);
            bool added = x >= 0 ? inventory.AddItem(item, stack, x, y) : inventory.AddItem(item);
            if (!added) throw new System.InvalidOperationException("no room for " + prefab);
            return x >= 0 ? inventory.GetItemAt(x, y) : item;
        }

        /// <summary>A left (or right) click on an object, then a frame.</summary>
        internal static void Click(GameObject target, bool right = false)
        {
            EventSystem.Click(target, right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
            EngineLoop.Frame();
        }

        /// <summary>A click on a cell of a grid, then a frame.</summary>
        internal static void ClickCell(InventoryGrid grid, int x, int y, bool right = false)
        {
            grid.ClickCell(x, y, right);
            EngineLoop.Frame();
        }

        /// <summary>A key pressed for one frame, then let go for one.</summary>
        internal static void Key(KeyCode key)
        {
            Input.Press(key);
            EngineLoop.Frame();
            EngineLoop.Frame();
        }

        /// <summary>The button at a place of the mod's column beside a window (0 is the top).</summary>
        internal static GameObject ColumnButton(RectTransform window, int index) =>
            window.Find("Bkg/RdY_Botoes").GetChild(index).GetComponentInChildren<UnityEngine.UI.Button>(true).gameObject;

        /// <summary>The visible texts under an object, in hierarchy order.</summary>
        internal static string[] Texts(Transform root) =>
            root.GetComponentsInChildren<TMP_Text>().Where(t => t.enabled && t.text.Length > 0).Select(t => t.text).ToArray();

        /// <summary>The first active button under an object whose label reads the text.</summary>
        internal static GameObject ButtonLabelled(Transform root, string label) =>
            root.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.GetComponentInChildren<TMP_Text>()?.text == label).gameObject;
    }
}
