// Stand-in for the game's inventory (Inventory): a grid of stacks that adds, removes, counts, moves, weighs and saves.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Inventory
{
    public string m_name = "";
    public Sprite m_bkg;
    public int m_width = 4;
    public int m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public float m_totalWeight;

    /// <summary>Called after every change of the items.</summary>
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public string GetName() => m_name;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;

    public void SetHeight(int height)
    {
        m_height = height;
        Changed();
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(i => i.m_equipped);

    public bool ContainsItem(ItemDrop.ItemData item) => item != null && m_inventory.Contains(item);

    /// <summary>The stack in cell (x, y) (cells outside the grid count too), or null.</summary>
    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        return null;
    }

    public bool IsInGrid(Vector2i pos) => pos.x >= 0 && pos.y >= 0 && pos.x < m_width && pos.y < m_height;

    // ---- free room ----

    /// <summary>Whether new stacks of this item go to the top rows (things for the hotbar) or the bottom ones.</summary>
    public bool TopFirst(ItemDrop.ItemData item)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Consumable:
            case ItemDrop.ItemData.ItemType.Ammo:
                return true;
            default:
                return false;
        }
    }

    /// <summary>The first free grid cell, rows from the top or from the bottom; (-1, -1) when full.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int i = 0; i < m_height; i++)
        {
            int y = topFirst ? i : m_height - 1 - i;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    /// <summary>Whether there are fewer stacks than cells (every stack held counts as taking a cell).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;

    /// <summary>The cells less the stacks held (every stack counts as taking a cell).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;

    /// <summary>A stack of the named item with room left (quality -1: any).</summary>
    public ItemDrop.ItemData FindFreeStackItem(string name, int quality, float worldLevel)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)
                && item.m_worldLevel == (int)worldLevel && item.m_stack < item.m_shared.m_maxStackSize)
                return item;
        return null;
    }

    /// <summary>How many more of the named item fit on the stacks already here.</summary>
    public int FindFreeStackSpace(string name, float worldLevel)
    {
        int space = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && item.m_worldLevel == (int)worldLevel)
                space += Mathf.Max(0, item.m_shared.m_maxStackSize - item.m_stack);
        return space;
    }

    /// <summary>Whether <paramref name="stack"/> of the item (its whole stack when -1) fits on stacks and free cells.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (item == null) return false;
        if (stack <= 0) stack = item.m_stack;
        int room = 0;
        foreach (ItemDrop.ItemData other in m_inventory)
            if (other != item && other.IsSameType(item))
                room += Mathf.Max(0, other.m_shared.m_maxStackSize - other.m_stack);
        room += GetEmptySlots() * Mathf.Max(1, item.m_shared.m_maxStackSize);
        return room >= stack;
    }

    // ---- adding ----

    /// <summary>
    /// Adds the stack: onto stacks of the same item first, the rest (this very item object, split into stacks of
    /// the item's max) into the first free cells. False, with nothing added, when it does not fit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || m_inventory.Contains(item) || !CanAddItem(item)) return false;
        if (item.m_shared.m_maxStackSize > 1)
        {
            foreach (ItemDrop.ItemData other in m_inventory)
            {
                if (item.m_stack <= 0) break;
                if (!other.IsSameType(item)) continue;
                int move = Mathf.Min(item.m_stack, other.m_shared.m_maxStackSize - other.m_stack);
                if (move <= 0) continue;
                other.m_stack += move;
                item.m_stack -= move;
            }
        }
        int max = Mathf.Max(1, item.m_shared.m_maxStackSize);
        while (item.m_stack > max)
        {
            // A stack larger than the item's max takes more cells.
            ItemDrop.ItemData part = item.Clone();
            part.m_stack = max;
            part.m_gridPos = FindEmptySlot(TopFirst(item));
            item.m_stack -= max;
            m_inventory.Add(part);
        }
        if (item.m_stack > 0)
        {
            Vector2i cell = FindEmptySlot(TopFirst(item));
            if (cell.x < 0) return false;
            item.m_gridPos = cell;
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    /// <summary>
    /// Puts <paramref name="amount"/> of the item into cell (x, y), taking it off the given stack: a stack of the same
    /// item there takes it, an empty cell a copy of that amount (a whole stack already here just changes cell). The
    /// caller drops a source stack left empty. False, with nothing moved, when the cell holds another item or the
    /// amount does not fit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool raiseChanged = true)
    {
        if (item == null || amount <= 0) return false;
        amount = Mathf.Min(amount, item.m_stack);
        ItemDrop.ItemData there = GetItemAt(x, y);
        if (there == item) return true;
        if (there != null)
        {
            if (!there.IsSameType(item) || there.m_stack + amount > there.m_shared.m_maxStackSize) return false;
            there.m_stack += amount;
            item.m_stack -= amount;
        }
        else if (amount >= item.m_stack && m_inventory.Contains(item))
        {
            item.m_gridPos = new Vector2i(x, y);
        }
        else
        {
            ItemDrop.ItemData placed = item.Clone();
            placed.m_stack = amount;
            placed.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(placed);
            item.m_stack -= amount;
        }
        if (raiseChanged) Changed();
        return true;
    }

    // ---- removing ----

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    /// <summary>Takes <paramref name="amount"/> off the stack (the whole stack goes when that is all of it).</summary>
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item)) return false;
        if (amount >= item.m_stack) m_inventory.Remove(item);
        else item.m_stack -= amount;
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    /// <summary>Takes <paramref name="amount"/> of the named item off its stacks, smallest stacks first (quality -1: any).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        var stacks = m_inventory.FindAll(i => i.m_shared.m_name == name && (itemQuality < 0 || i.m_quality == itemQuality));
        stacks.Sort((a, b) => a.m_stack.CompareTo(b.m_stack));
        foreach (ItemDrop.ItemData item in stacks)
        {
            if (amount <= 0) break;
            int take = Mathf.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
        Changed();
    }

    // ---- counting ----

    /// <summary>How many of the named item there are (quality -1: any).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality))
                count += item.m_stack;
        return count;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveItem(string name, bool matchWorldLevel = true)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name) return true;
        return false;
    }

    public float GetTotalWeight() => m_totalWeight;

    public void UpdateTotalWeight()
    {
        m_totalWeight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) m_totalWeight += item.GetWeight();
    }

    // ---- moving ----

    /// <summary>Moves a whole stack here from another inventory (false when it does not fit).</summary>
    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (fromInventory == null || item == null || !fromInventory.ContainsItem(item) || !CanAddItem(item)) return false;
        fromInventory.m_inventory.Remove(item);
        item.m_equipped = false;
        bool added = AddItem(item);
        fromInventory.Changed();
        return added;
    }

    /// <summary>Moves every stack here from another inventory; what does not fit stays there.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemDrop.ItemData item in fromInventory.m_inventory.ToArray())
        {
            if (!CanAddItem(item)) continue;
            fromInventory.m_inventory.Remove(item);
            item.m_equipped = false;
            AddItem(item);
        }
        fromInventory.Changed();
        Changed();
    }

    /// <summary>
    /// Moves onto this inventory the stacks of <paramref name="fromInventory"/> that are not worn and whose item
    /// is already here; returns how many items moved.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int StackAll(Inventory fromInventory, bool message = false)
    {
        int moved = 0;
        foreach (ItemDrop.ItemData item in fromInventory.m_inventory.ToArray())
        {
            if (item.m_equipped || !HaveItem(item.m_shared.m_name)) continue;
            int before = item.m_stack;
            if (CanAddItem(item))
            {
                fromInventory.m_inventory.Remove(item);
                AddItem(item);
                moved += before;
                continue;
            }
            foreach (ItemDrop.ItemData other in m_inventory)
            {
                if (item.m_stack <= 0) break;
                if (!other.IsSameType(item)) continue;
                int move = Mathf.Min(item.m_stack, other.m_shared.m_maxStackSize - other.m_stack);
                if (move <= 0) continue;
                other.m_stack += move;
                item.m_stack -= move;
                moved += move;
            }
            if (item.m_stack <= 0) fromInventory.m_inventory.Remove(item);
        }
        fromInventory.Changed();
        Changed();
        if (message && moved > 0 && Player.m_localPlayer != null)
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_stackall " + moved);
        return moved;
    }

    /// <summary>
    /// Takes every item of a dead character's inventory into this grave, in the same cells where they are free
    /// (rows are added when needed); the character's inventory is left empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInventoryToGrave(Inventory original)
    {
        foreach (ItemDrop.ItemData item in original.m_inventory.ToArray())
        {
            item.m_equipped = false;
            if (!IsInGrid(item.m_gridPos) || GetItemAt(item.m_gridPos.x, item.m_gridPos.y) != null)
            {
                Vector2i cell = FindEmptySlot(true);
                if (cell.x < 0)
                {
                    m_height++;
                    cell = FindEmptySlot(false);
                }
                item.m_gridPos = cell;
            }
            m_inventory.Add(item);
        }
        original.m_inventory.Clear();
        original.Changed();
        Changed();
    }

    /// <summary>
    /// Recomputes the weight and tells the listeners. The two flags say where the change came from (a load, a
    /// sort); every change is told the same way.
    /// </summary>
    public void Changed(bool fromLoad = false, bool fromSort = false)
    {
        UpdateTotalWeight();
        m_onChanged?.Invoke();
    }

    // ---- saving ----

    public void Save(ZPackage pkg)
    {
        pkg.Write(1);
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_crafterID);
            pkg.Write(item.m_crafterName ?? "");
            pkg.Write(item.m_worldLevel);
            pkg.Write(item.m_customData.Count);
            foreach (KeyValuePair<string, string> kv in item.m_customData)
            {
                pkg.Write(kv.Key);
                pkg.Write(kv.Value ?? "");
            }
        }
    }

    /// <summary>Replaces the items with those saved; items whose prefab ObjectDB does not know are skipped.</summary>
    public void Load(ZPackage pkg)
    {
        pkg.ReadInt();
        int count = pkg.ReadInt();
        m_inventory.Clear();
        for (int i = 0; i < count; i++)
        {
            string prefabName = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            var pos = new Vector2i(pkg.ReadInt(), pkg.ReadInt());
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            int variant = pkg.ReadInt();
            long crafterID = pkg.ReadLong();
            string crafterName = pkg.ReadString();
            int worldLevel = pkg.ReadInt();
            var customData = new Dictionary<string, string>();
            int pairs = pkg.ReadInt();
            for (int p = 0; p < pairs; p++) customData[pkg.ReadString()] = pkg.ReadString();

            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack;
            item.m_durability = durability;
            item.m_gridPos = pos;
            item.m_equipped = equipped;
            item.m_quality = quality;
            item.m_variant = variant;
            item.m_crafterID = crafterID;
            item.m_crafterName = crafterName;
            item.m_worldLevel = worldLevel;
            item.m_customData = customData;
            m_inventory.Add(item);
        }
        Changed(true);
    }
}
