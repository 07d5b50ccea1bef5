// Stand-in for the game's chest (Container), grave (TombStone) and cart (Vagon): inventory kept in the ZDO, loot, use, take all.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Container : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;

    /// <summary>Loot a new chest is filled with.</summary>
    public DropTable m_defaultItems = new DropTable();

    /// <summary>The cart this chest belongs to, if any.</summary>
    public Vagon m_wagon;

    // The looks of the lid.
    public GameObject m_open;
    public GameObject m_closed;
    public EffectList m_openEffects = new EffectList();
    public EffectList m_closeEffects = new EffectList();

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public Inventory m_inventory;
    [NonSerialized] public bool m_inUse;
    [NonSerialized] public bool m_loading;

    /// <summary>Makes the inventory (from the ZDO when saved there) and fills a new chest with its loot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        m_inventory.m_onChanged += OnContainerChanged;
        if (m_nview == null || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        string saved = zdo.GetString("items", "");
        if (saved.Length > 0) Load(saved);
        if (!zdo.GetBool("addedDefaultItems"))
        {
            AddDefaultItems();
            zdo.Set("addedDefaultItems", true);
        }
        UpdateUseVisual();
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Puts the default loot into the chest.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddDefaultItems()
    {
        if (m_defaultItems == null) return;
        foreach (ItemDrop.ItemData item in m_defaultItems.GetDropListItems())
            m_inventory.AddItem(item);
    }

    /// <summary>The inventory is saved into the ZDO after every change.</summary>
    public void OnContainerChanged()
    {
        if (m_loading || m_nview == null || !m_nview.IsValid()) return;
        var pkg = new ZPackage();
        m_inventory.Save(pkg);
        m_nview.GetZDO().Set("items", Convert.ToBase64String(pkg.GetArray()));
    }

    public void Load(string base64)
    {
        m_loading = true;
        try { m_inventory.Load(new ZPackage(Convert.FromBase64String(base64))); }
        finally { m_loading = false; }
    }

    /// <summary>Open in someone's window: set while open, and while it is the container the inventory window shows.</summary>
    public bool IsInUse()
    {
        if (m_inUse && (InventoryGui.instance == null || InventoryGui.instance.m_currentContainer != this)) SetInUse(false);
        return m_inUse;
    }

    public void SetInUse(bool inUse)
    {
        if (m_inUse == inUse) return;
        m_inUse = inUse;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("InUse", inUse ? 1 : 0);
        UpdateUseVisual();
        if (inUse) m_openEffects.Create(transform.position, transform.rotation);
        else m_closeEffects.Create(transform.position, transform.rotation);
    }

    /// <summary>The lid shows open while in use.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateUseVisual()
    {
        if (m_open != null) m_open.SetActive(m_inUse);
        if (m_closed != null) m_closed.SetActive(!m_inUse);
    }

    /// <summary>The local player's items of kinds already in the chest go into it.</summary>
    public void StackAll()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        m_inventory.StackAll(player.GetInventory(), true);
    }

    public string GetHoverName() => m_name;

    public string GetHoverText()
    {
        string text = m_name + (m_inventory.GetAllItems().Count == 0 ? " ( $piece_container_empty )" : "");
        return text + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open";
    }

    /// <summary>Opening the chest (not while someone else has it open, not inside a foreign ward).</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !(character is Player player) || player != Player.m_localPlayer) return false;
        if (!PrivateArea.CheckAccess(transform.position, 0f)) return false;
        if (IsInUse()) return false;
        SetInUse(true);
        if (InventoryGui.instance != null) InventoryGui.instance.Show(this, 1);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    /// <summary>Takes everything that fits into the character's inventory.</summary>
    public bool TakeAll(Humanoid character)
    {
        if (character == null || IsInUse() && (InventoryGui.instance == null || InventoryGui.instance.m_currentContainer != this)) return false;
        RPC_TakeAllResponse(ZDOMan.GetSessionID(), true);
        return true;
    }

    /// <summary>The answer to a take-all request: when granted, the local player takes what fits.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_TakeAllResponse(long uid, bool granted)
    {
        Player player = Player.m_localPlayer;
        if (!granted || player == null) return;
        player.GetInventory().MoveAll(m_inventory);
    }
}

/// <summary>The grave of a dead player: a chest with the player's items, taken back all at once.</summary>
public partial class TombStone : MonoBehaviour, Hoverable, Interactable
{
    [NonSerialized] public Container m_container;
    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public string m_ownerName = "";
    [NonSerialized] public long m_owner;

    public void Awake()
    {
        m_container = GetComponent<Container>();
        m_nview = GetComponent<ZNetView>();
    }

    public void Setup(string ownerName, long ownerUID)
    {
        m_ownerName = ownerName;
        m_owner = ownerUID;
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set("ownerName", ownerName);
            m_nview.GetZDO().Set("owner", ownerUID);
        }
    }

    /// <summary>Whether the player has the cells and the carry weight for everything in the grave.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EasyFitInInventory(Player player)
    {
        Inventory grave = m_container.GetInventory();
        Inventory own = player.GetInventory();
        if (own.GetEmptySlots() < grave.GetAllItems().Count) return false;
        return own.GetTotalWeight() + grave.GetTotalWeight() <= player.GetMaxCarryWeight();
    }

    public string GetHoverName() => "$piece_tombstone " + m_ownerName;

    public string GetHoverText() => GetHoverName() + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open";

    /// <summary>Everything comes back at once when it fits; otherwise the grave opens like a chest. An empty grave goes.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !(character is Player player)) return false;
        bool done = EasyFitInInventory(player) ? m_container.TakeAll(player) : m_container.Interact(player, false, false);
        if (m_container.GetInventory().GetAllItems().Count == 0)
        {
            player.Message(MessageHud.MessageType.Center, "$piece_tombstone_recovered");
            if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
            else Destroy(gameObject);
        }
        return done;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

/// <summary>A cart: here only the owner of a chest (a chest on a cart is not a base chest).</summary>
public partial class Vagon : MonoBehaviour
{
}
