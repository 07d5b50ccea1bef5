// Stands in for the game's InventoryGrid: the grid of cells showing one inventory; clicks on a cell go to its owner.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Split,
        Move,
        Drop
    }

    /// <summary>Left press on a cell: the grid, the item there (or null), the cell and the modifier keys held.</summary>
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;

    /// <summary>Right click on a cell.</summary>
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;

    /// <summary>The left button let go over another cell than the one a drag started on.</summary>
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onReleased;

    /// <summary>Whether what is being dragged may be dropped onto an item of this grid (dims the cells it may not).</summary>
    public Func<InventoryGrid, ItemDrop.ItemData, bool> CanDropDragOntoItem;

    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;
    public RectTransform m_tooltipAnchor;
    public ScrollRect m_scrollRect;
    public UIGroupHandler m_uiGroup;

    /// <summary>Distance between the starts of two cells.</summary>
    public float m_elementSpace = 70f;

    /// <summary>The size, in cells, of the layout made last (0 makes the next update lay the cells out again).</summary>
    public int m_width;
    public int m_height;

    public Inventory m_inventory;
    public List<InventoryElement> m_elements = new List<InventoryElement>();

    // Not copied with the grid: a copy lays its own cells out (and hooks them) on its first update.
    private bool m_built;

    public void Awake()
    {
        if (m_gridRoot == null)
        {
            m_gridRoot = GuiBuild.Rect("Root", transform);
            m_gridRoot.anchorMin = m_gridRoot.anchorMax = new Vector2(0f, 1f);
            m_gridRoot.pivot = new Vector2(0f, 1f);
            m_scrollRect = gameObject.GetComponent<ScrollRect>() ?? gameObject.AddComponent<ScrollRect>();
            m_scrollRect.content = m_gridRoot;
            m_scrollRect.viewport = transform as RectTransform;
            m_scrollRect.horizontal = false;
            m_scrollRect.vertical = true;
        }
        if (m_tooltipAnchor == null) m_tooltipAnchor = transform as RectTransform;
        if (m_uiGroup == null) m_uiGroup = GetComponent<UIGroupHandler>();
        if (m_elementPrefab == null) m_elementPrefab = DefaultElementPrefab(m_elementSpace - 6f);
    }

    private static GameObject s_defaultPrefab;

    private static GameObject DefaultElementPrefab(float size)
    {
        if (s_defaultPrefab == null) s_defaultPrefab = InventoryElement.CreatePrefab(size);
        return s_defaultPrefab;
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Shows the inventory: one cell per slot, each with what the slot holds.</summary>
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_inventory == null) return;
        int width = m_inventory.GetWidth();
        int height = m_inventory.GetHeight();
        if (!m_built || width != m_width || height != m_height || m_elements.Count != width * height)
            Layout(width, height);

        foreach (InventoryElement element in m_elements)
        {
            ItemDrop.ItemData item = m_inventory.GetItemAt(element.Position.x, element.Position.y);
            Fill(element, item, player, dragItem);
        }
    }

    private void Layout(int width, int height)
    {
        foreach (InventoryElement old in m_elements)
            if (old != null) DestroyImmediate(old.gameObject);
        m_elements.Clear();
        // Cells a copied grid brought along are not in the list above once it was copied: clear the root.
        for (int i = m_gridRoot.childCount - 1; i >= 0; i--)
            DestroyImmediate(m_gridRoot.GetChild(i).gameObject);

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                GameObject go = Instantiate(m_elementPrefab, m_gridRoot);
                var rt = (RectTransform)go.transform;
                rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0f, 1f);
                rt.anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                InventoryElement element = go.GetComponent<InventoryElement>();
                element.Initialize(x, y);
                if (element.m_binding != null)
                    element.m_binding.text = y == 0 && x < 8 ? (x + 1).ToString() : "";
                Hook(element);
                m_elements.Add(element);
            }
        }
        m_gridRoot.sizeDelta = new Vector2(width * m_elementSpace, height * m_elementSpace);
        m_width = width;
        m_height = height;
        m_built = true;
    }

    private void Hook(InventoryElement element)
    {
        UIInputHandler input = element.m_input != null ? element.m_input : element.GetComponent<UIInputHandler>();
        if (input == null) return;
        input.m_onLeftDown += OnLeftDown;
        input.m_onLeftUp += OnLeftUp;
        input.m_onRightClick += OnRightClick;
    }

    private void Fill(InventoryElement element, ItemDrop.ItemData item, Player player, ItemDrop.ItemData dragItem)
    {
        if (item == null)
        {
            element.Clear();
            element.m_icon.color = Color.white;
            return;
        }
        ItemDrop.ItemData.SharedData shared = item.m_shared;
        element.m_icon.enabled = true;
        element.m_icon.sprite = item.GetIcon();
        bool allowed = dragItem == null || CanDropDragOntoItem == null || CanDropDragOntoItem(this, item);
        element.m_icon.color = item == dragItem ? Color.grey : allowed ? Color.white : new Color(1f, 1f, 1f, 0.4f);

        element.m_amount.enabled = shared.m_maxStackSize > 1;
        if (element.m_amount.enabled) element.m_amount.text = item.m_stack + "/" + shared.m_maxStackSize;
        element.m_quality.enabled = shared.m_maxQuality > 1;
        if (element.m_quality.enabled) element.m_quality.text = item.m_quality.ToString();

        element.m_equiped.enabled = player != null && item.m_equipped;
        element.m_queued.enabled = false;
        element.m_food.enabled = false;
        element.m_noteleport.enabled = !shared.m_teleportable;

        bool damaged = shared.m_useDurability && item.m_durability < item.GetMaxDurability();
        element.m_durability.gameObject.SetActive(damaged);
        if (damaged)
        {
            if (item.m_durability <= 0f)
            {
                element.m_durability.SetValue(1f);
                element.m_durability.SetColor(Color.red);
            }
            else
            {
                element.m_durability.SetValue(item.GetDurabilityPercentage());
                element.m_durability.ResetColor();
            }
        }
        if (element.m_tooltip != null) CreateItemTooltip(item, element.m_tooltip);
    }

    /// <summary>Gives the cell's tooltip the item's name and description.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
    {
        tooltip.Set(item.m_shared.m_name, item.GetTooltip(), m_tooltipAnchor);
    }

    public InventoryElement GetElement(Vector2i pos)
    {
        foreach (InventoryElement e in m_elements)
            if (e != null && e.Position.x == pos.x && e.Position.y == pos.y) return e;
        return null;
    }

    /// <summary>Scrolls back to the first row.</summary>
    public void ResetView()
    {
        if (m_gridRoot != null) m_gridRoot.anchoredPosition = new Vector2(m_gridRoot.anchoredPosition.x, 0f);
        if (m_scrollRect != null) m_scrollRect.verticalNormalizedPosition = 1f;
    }

    public static Modifier CurrentModifier()
    {
        if (ZInput.GetKey(KeyCode.LeftShift) || ZInput.GetKey(KeyCode.RightShift)) return Modifier.Move;
        if (ZInput.GetKey(KeyCode.LeftControl) || ZInput.GetKey(KeyCode.RightControl)) return Modifier.Split;
        return Modifier.Select;
    }

    private InventoryElement ElementOf(UIInputHandler handler)
    {
        InventoryElement element = handler.GetComponent<InventoryElement>() ?? handler.GetComponentInParent<InventoryElement>();
        return element != null && m_elements.Contains(element) ? element : null;
    }

    private ItemDrop.ItemData ItemAt(Vector2i pos) => m_inventory?.GetItemAt(pos.x, pos.y);

    public void OnLeftDown(UIInputHandler handler)
    {
        InventoryElement element = ElementOf(handler);
        if (element == null || m_inventory == null) return;
        m_onSelected?.Invoke(this, ItemAt(element.Position), element.Position, CurrentModifier());
    }

    /// <summary>
    /// The left button let go: over another cell than the pressed one (of this grid or another), that cell's grid
    /// hears of the release.
    /// </summary>
    public void OnLeftUp(UIInputHandler handler)
    {
        InventoryElement pressed = ElementOf(handler);
        GameObject over = handler.m_releasedOver;
        if (pressed == null || over == null) return;
        InventoryElement target = over.GetComponentInParent<InventoryElement>();
        InventoryGrid grid = target != null ? target.GetComponentInParent<InventoryGrid>() : null;
        if (target == null || grid == null || target == pressed || grid.m_inventory == null) return;
        grid.m_onReleased?.Invoke(grid, grid.ItemAt(target.Position), target.Position);
    }

    public void OnRightClick(UIInputHandler handler)
    {
        InventoryElement element = ElementOf(handler);
        if (element == null || m_inventory == null) return;
        m_onRightClick?.Invoke(this, ItemAt(element.Position), element.Position);
    }

    /// <summary>Host: a click on the cell (x, y), left or right, as the pointer makes it.</summary>
    public void ClickCell(int x, int y, bool right = false)
    {
        InventoryElement element = GetElement(new Vector2i(x, y));
        if (element == null) return;
        EventSystem.Click(element.gameObject, right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
    }
}
