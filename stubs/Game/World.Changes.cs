// Stands in for what the player sees change after an action: the printer the verbs share (inventory lines, items on
// the ground, the open container, health, eitr).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public partial class World
{
    /// <summary>What the player could see before an action, to tell what the action changed.</summary>
    private sealed class Sight
    {
        public float Health;
        public float MaxHealth;
        public float Eitr;
        public float MaxEitr;
        public bool Dead;
        public bool InventoryOpen;
        public Dictionary<ItemDrop.ItemData, string> Inventory;
        public Inventory Container;
        public Dictionary<ItemDrop.ItemData, string> ContainerItems;
        public Dictionary<ItemDrop, string> Ground;
    }

    private Sight Look()
    {
        Player player = Player.m_localPlayer;
        Inventory container = InventoryGui.instance != null && InventoryGui.instance.m_currentContainer != null
            ? InventoryGui.instance.m_currentContainer.GetInventory() : null;
        return new Sight
        {
            Health = player != null ? player.GetHealth() : 0f,
            MaxHealth = player != null ? player.GetMaxHealth() : 0f,
            Eitr = player != null ? player.GetEitr() : 0f,
            MaxEitr = player != null ? player.GetMaxEitr() : 0f,
            Dead = player == null || player.IsDead(),
            InventoryOpen = InventoryGui.IsVisible(),
            Inventory = Lines(player != null ? player.GetInventory() : null),
            Container = container,
            ContainerItems = Lines(container),
            Ground = ItemDrop.s_instances.Where(d => d != null).ToDictionary(d => d, d => ItemLine(d.m_itemData) + " at " + Place(d.transform.position))
        };
    }

    private static Dictionary<ItemDrop.ItemData, string> Lines(Inventory inventory)
    {
        var lines = new Dictionary<ItemDrop.ItemData, string>();
        if (inventory != null)
            foreach (ItemDrop.ItemData item in inventory.GetAllItems()) lines[item] = ItemLine(item);
        return lines;
    }

    /// <summary>Runs an action and says what it changed: inventory, open container, items on the ground, health, eitr.</summary>
    public void Act(Action action)
    {
        Sight before = Look();
        action();
        Tell(before, Look());
    }

    private void Tell(Sight before, Sight after)
    {
        if (before.InventoryOpen != after.InventoryOpen) Say("inventory window " + (after.InventoryOpen ? "open" : "closed"));
        Compare("inventory", before.Inventory, after.Inventory);
        if (before.Container != after.Container)
        {
            if (after.Container != null) Say("container " + Localization.instance.Localize(after.Container.GetName()) + " open");
            else Say("container closed");
            if (after.Container != null) before.ContainerItems = new Dictionary<ItemDrop.ItemData, string>();
        }
        if (after.Container != null) Compare("container", before.ContainerItems, after.ContainerItems);
        foreach (var pair in after.Ground)
            if (!before.Ground.ContainsKey(pair.Key)) Say("ground + " + pair.Value);
        foreach (var pair in before.Ground)
            if (!after.Ground.ContainsKey(pair.Key)) Say("ground - " + pair.Value);
        if (Tenths(before.Health) != Tenths(after.Health) || Tenths(before.MaxHealth) != Tenths(after.MaxHealth))
            Say("health " + Number(before.Health) + " -> " + Number(after.Health) + " (max " + Number(after.MaxHealth) + ")");
        if (Tenths(before.Eitr) != Tenths(after.Eitr) || Tenths(before.MaxEitr) != Tenths(after.MaxEitr))
            Say("eitr " + Number(before.Eitr) + " -> " + Number(after.Eitr) + " (max " + Number(after.MaxEitr) + ")");
        if (!before.Dead && after.Dead) Say("the player is dead");
    }

    private void Compare(string what, Dictionary<ItemDrop.ItemData, string> before, Dictionary<ItemDrop.ItemData, string> after)
    {
        foreach (var pair in after)
        {
            if (!before.TryGetValue(pair.Key, out string old)) Say(what + " + " + pair.Value);
            else if (old != pair.Value) Say(what + " ~ " + pair.Value + " (was " + old + ")");
        }
        foreach (var pair in before)
            if (!after.ContainsKey(pair.Key)) Say(what + " - " + pair.Value);
    }

    /// <summary>
    /// One stack: prefab, shown name, stack, quality, grid position, equipped, wear, custom data. For example
    /// <c>SwordIron "$item_sword_iron" x1 q2 (0,0) equipped {RdY_Sockets=2}</c>.
    /// </summary>
    public static string ItemLine(ItemDrop.ItemData item)
    {
        string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : "?";
        string line = prefab + " \"" + Localization.instance.Localize(item.m_shared.m_name) + "\" x" + item.m_stack + " q" + item.m_quality
                      + " (" + item.m_gridPos.x + "," + item.m_gridPos.y + ")";
        if (item.m_equipped) line += " equipped";
        if (item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability())
            line += " durability " + Number(item.m_durability) + "/" + Number(item.GetMaxDurability());
        if (item.m_customData.Count > 0)
            line += " {" + string.Join("; ", item.m_customData.Select(p => p.Key + "=" + p.Value)) + "}";
        return line;
    }

    /// <summary>The items of an inventory as lines, by row and column.</summary>
    public static IEnumerable<string> InventoryLines(Inventory inventory) =>
        inventory.GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).Select(ItemLine);

    private static string Tenths(float value) => value.ToString("0.0", CultureInfo.InvariantCulture);

    public static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    public static string Place(Vector3 p) => "(" + Number(p.x) + ", " + Number(p.y) + ", " + Number(p.z) + ")";
}
