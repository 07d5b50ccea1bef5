// Stands in for the game's InventoryGui: the inventory window (player grid, open container, dragging items) and
// the crafting panel (see InventoryGui.Crafting.cs).
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui : MonoBehaviour
{
    private static InventoryGui m_instance;

    public static InventoryGui instance => m_instance;

    /// <summary>The window; active while the inventory is open.</summary>
    public RectTransform m_inventoryRoot;

    public RectTransform m_player;
    public InventoryGrid m_playerGrid;
    public TMP_Text m_playerName;
    public TMP_Text m_weight;
    public TMP_Text m_armor;

    public RectTransform m_container;
    public InventoryGrid m_containerGrid;
    public TMP_Text m_containerName;
    public TMP_Text m_containerWeight;
    public Button m_takeAllButton;
    public Button m_stackAllButton;

    public RectTransform m_infoPanel;

    /// <summary>The player's skills, opened from the player's window.</summary>
    public SkillsDialog m_skillsDialog;

    /// <summary>The drag icon's prefab and the icon following the pointer while an item is dragged.</summary>
    public GameObject m_dragItemPrefab;
    public GameObject m_dragGo;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;

    public Container m_currentContainer;

    public EffectList m_moveItemEffects = new EffectList();

    public float m_elementSpace = 70f;

    public void Awake()
    {
        m_instance = this;
        if (m_inventoryRoot == null) Build();
        m_playerGrid.m_onSelected = OnSelectedItem;
        m_playerGrid.m_onRightClick = OnRightClickItem;
        m_playerGrid.m_onReleased = OnReleasedItem;
        m_playerGrid.CanDropDragOntoItem = CanDropDragOntoItem;
        m_containerGrid.m_onSelected = OnSelectedItem;
        m_containerGrid.m_onRightClick = OnRightClickItem;
        m_containerGrid.m_onReleased = OnReleasedItem;
        m_containerGrid.CanDropDragOntoItem = CanDropDragOntoItem;
        m_takeAllButton.onClick.AddListener(OnTakeAll);
        m_stackAllButton.onClick.AddListener(OnStackAll);
        AwakeCrafting();
    }

    /// <summary>The window starts closed; it is hidden here, after everything built on it at Awake.</summary>
    public void Start()
    {
        m_inventoryRoot.gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    private void Build()
    {
        m_inventoryRoot = GuiBuild.Rect("root", transform);
        GuiBuild.Stretch(m_inventoryRoot);

        // The player's window: frame, name, grid (8 × 4 cells), weight and armour.
        m_player = GuiBuild.Panel("Player", m_inventoryRoot, 8 * m_elementSpace + 40f, 4 * m_elementSpace + 90f);
        GuiBuild.Place(m_player, new Vector2(0.5f, 0.5f), new Vector2(-300f, -120f), m_player.sizeDelta);
        m_playerName = GuiBuild.Text("Name", m_player, "", 20f);
        GuiBuild.PlaceTopLeft(m_playerName.rectTransform, 20f, 8f, 300f, 26f);
        m_playerGrid = Grid("PlayerGrid", m_player, 8, 4);
        RectTransform weight = GuiBuild.Rect("Weight", m_player);
        GuiBuild.Place(weight, new Vector2(1f, 0f), new Vector2(-20f, 10f), new Vector2(120f, 24f));
        GuiBuild.PlaceTopLeft(GuiBuild.Image("weight_icon", weight, Color.white).rectTransform, 0f, 0f, 24f, 24f);
        m_weight = GuiBuild.Text("weight_text", weight, "", 16f);
        GuiBuild.PlaceTopLeft(m_weight.rectTransform, 28f, 0f, 92f, 24f);
        RectTransform armor = GuiBuild.Rect("Armor", m_player);
        GuiBuild.Place(armor, new Vector2(0f, 0f), new Vector2(20f, 10f), new Vector2(120f, 24f));
        GuiBuild.PlaceTopLeft(GuiBuild.Image("armor_icon", armor, Color.white).rectTransform, 0f, 0f, 24f, 24f);
        m_armor = GuiBuild.Text("ac_text", armor, "", 16f);
        GuiBuild.PlaceTopLeft(m_armor.rectTransform, 28f, 0f, 92f, 24f);
        Button skills = GuiBuild.Button("Skills", m_player, "$inventory_skills", OnOpenSkills);
        GuiBuild.Place((RectTransform)skills.transform, new Vector2(1f, 1f), new Vector2(-20f, -8f), new Vector2(100f, 26f));

        // The open container's window, above the player's.
        m_container = GuiBuild.Panel("Container", m_inventoryRoot, 8 * m_elementSpace + 40f, 4 * m_elementSpace + 90f);
        GuiBuild.Place(m_container, new Vector2(0.5f, 0.5f), new Vector2(-300f, 300f), m_container.sizeDelta);
        m_containerName = GuiBuild.Text("container_name", m_container, "", 20f);
        GuiBuild.PlaceTopLeft(m_containerName.rectTransform, 20f, 8f, 300f, 26f);
        m_containerGrid = Grid("ContainerGrid", m_container, 8, 4);
        RectTransform containerWeight = GuiBuild.Rect("Weight", m_container);
        GuiBuild.Place(containerWeight, new Vector2(1f, 1f), new Vector2(-20f, -8f), new Vector2(120f, 24f));
        GuiBuild.PlaceTopLeft(GuiBuild.Image("weight_icon", containerWeight, Color.white).rectTransform, 0f, 0f, 24f, 24f);
        m_containerWeight = GuiBuild.Text("weight_text", containerWeight, "", 16f);
        GuiBuild.PlaceTopLeft(m_containerWeight.rectTransform, 28f, 0f, 92f, 24f);
        m_takeAllButton = GuiBuild.Button("TakeAll", m_container, "$inventory_takeall", null);
        GuiBuild.Place((RectTransform)m_takeAllButton.transform, new Vector2(0f, 0f), new Vector2(20f, 10f), new Vector2(140f, 30f));
        m_stackAllButton = GuiBuild.Button("StackAll", m_container, "$inventory_stackall", null);
        GuiBuild.Place((RectTransform)m_stackAllButton.transform, new Vector2(0f, 0f), new Vector2(170f, 10f), new Vector2(140f, 30f));
        m_container.gameObject.SetActive(false);

        // The information panel beside the windows: the title with its two braids.
        m_infoPanel = GuiBuild.Panel("Info", m_inventoryRoot, 300f, 200f);
        GuiBuild.Place(m_infoPanel, new Vector2(0.5f, 0.5f), new Vector2(-700f, -120f), m_infoPanel.sizeDelta);
        RectTransform title = GuiBuild.Rect("TitlePanel", m_infoPanel);
        GuiBuild.PlaceTopLeft(title, 0f, 0f, 300f, 40f);
        GuiBuild.PlaceTopLeft(GuiBuild.Image("BraidLineHorisontalMedium (1)", title, Color.white).rectTransform, 10f, 16f, 80f, 8f);
        GuiBuild.PlaceTopLeft(GuiBuild.Image("BraidLineHorisontalMedium (2)", title, Color.white).rectTransform, 210f, 16f, 80f, 8f);

        RectTransform skillsDialog = GuiBuild.Rect("SkillsDialog", m_inventoryRoot);
        GuiBuild.Stretch(skillsDialog);
        m_skillsDialog = skillsDialog.gameObject.AddComponent<SkillsDialog>();
        skillsDialog.gameObject.SetActive(false);

        BuildCrafting();

        m_dragItemPrefab = DragItemPrefab();
    }

    private InventoryGrid Grid(string name, RectTransform window, int columns, int rows)
    {
        RectTransform rt = GuiBuild.Rect(name, window);
        GuiBuild.PlaceTopLeft(rt, 20f, 44f, columns * m_elementSpace, rows * m_elementSpace);
        rt.gameObject.AddComponent<UIGroupHandler>();
        InventoryGrid grid = rt.gameObject.AddComponent<InventoryGrid>();
        grid.m_elementSpace = m_elementSpace;
        grid.m_elementPrefab = InventoryElement.CreatePrefab(m_elementSpace - 6f);
        return grid;
    }

    private GameObject DragItemPrefab()
    {
        RectTransform root = GuiBuild.Rect("DragItem", null);
        root.sizeDelta = new Vector2(m_elementSpace - 6f, m_elementSpace - 6f);
        Image icon = GuiBuild.Image("icon", root, Color.white);
        GuiBuild.Stretch(icon.rectTransform);
        TMP_Text amount = GuiBuild.Text("amount", root, "", 14f);
        GuiBuild.Place(amount.rectTransform, new Vector2(1f, 0f), new Vector2(-3f, 3f), new Vector2(60f, 18f));
        return GuiBuild.AsPrefab(root.gameObject);
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_inventoryRoot != null
                                      && m_instance.m_inventoryRoot.gameObject.activeSelf;

    /// <summary>Opens the window, with a container beside the player's grid when one is given.</summary>
    public void Show(Container container, int activeGroup = 1)
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead()) return;
        m_currentContainer = container;
        m_inventoryRoot.gameObject.SetActive(true);
        UpdateCraftingPanel(true);
        UpdateInventory(player);
        UpdateContainer(player);
    }

    /// <summary>Closes the window: the drag is dropped back, the container is let go.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        if (!m_inventoryRoot.gameObject.activeSelf) return;
        SetupDragItem(null, null, 1);
        UITooltip.HideTooltip();
        m_craftTimer = -1f;
        m_currentContainer = null;
        m_container.gameObject.SetActive(false);
        m_inventoryRoot.gameObject.SetActive(false);
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        bool visible = IsVisible();
        if (player == null || player.IsDead())
        {
            if (visible) Hide();
            return;
        }
        if (visible && (ZInput.GetButtonDown("Inventory") || ZInput.GetKeyDown(KeyCode.Escape)))
        {
            Hide();
            return;
        }
        if (!visible)
        {
            if (ZInput.GetButtonDown("Inventory") && !Console.IsVisible() && !Menu.IsVisible() && !TextInput.IsVisible())
                Show(null);
            return;
        }
        UpdateCrafting(player, Time.deltaTime);
        UpdateInventory(player);
        UpdateContainer(player);
        UpdateRecipe(player, Time.deltaTime);
        UpdateDragGo();
    }

    /// <summary>The player's grid, weight and armour.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateInventory(Player player)
    {
        Inventory inventory = player.GetInventory();
        m_playerGrid.UpdateInventory(inventory, player, m_dragItem);
        m_playerName.text = player.GetPlayerName();
        m_weight.text = Mathf.CeilToInt(inventory.GetTotalWeight()) + "/" + Mathf.CeilToInt(player.GetMaxCarryWeight());
        m_armor.text = Mathf.CeilToInt(player.GetBodyArmor()).ToString();
    }

    /// <summary>
    /// The open container's grid, name and weight; with none open its window is hidden, and an item dragged from
    /// an inventory other than the player's is let go.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateContainer(Player player)
    {
        if (m_currentContainer == null)
        {
            if (m_container.gameObject.activeSelf) m_container.gameObject.SetActive(false);
            if (m_dragInventory != null && m_dragInventory != player.GetInventory()) SetupDragItem(null, null, 1);
            return;
        }
        if (!m_container.gameObject.activeSelf) m_container.gameObject.SetActive(true);
        Inventory inventory = m_currentContainer.GetInventory();
        m_containerGrid.UpdateInventory(inventory, null, m_dragItem);
        m_containerName.text = Localization.instance.Localize(inventory.GetName());
        m_containerWeight.text = Mathf.CeilToInt(inventory.GetTotalWeight()).ToString();
    }

    /// <summary>The skills button: the skills dialog opens with the local player's skills.</summary>
    public void OnOpenSkills()
    {
        Player player = Player.m_localPlayer;
        if (player != null && m_skillsDialog != null) m_skillsDialog.Setup(player);
    }

    /// <summary>Starts dragging (an amount of) an item from an inventory, or with a null item ends the drag.</summary>
    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null)
        {
            Destroy(m_dragGo);
            m_dragGo = null;
        }
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
        if (item == null) return;
        m_dragGo = Instantiate(m_dragItemPrefab, transform);
        m_dragGo.name = "DragItem";
        m_dragGo.transform.Find("icon").GetComponent<Image>().sprite = item.GetIcon();
        TMP_Text text = m_dragGo.transform.Find("amount").GetComponent<TMP_Text>();
        text.text = amount > 1 ? amount.ToString() : "";
        UpdateDragGo();
    }

    private void UpdateDragGo()
    {
        if (m_dragGo == null) return;
        if (m_dragItem == null || m_dragInventory == null || !m_dragInventory.ContainsItem(m_dragItem))
        {
            SetupDragItem(null, null, 1);
            return;
        }
        m_dragGo.transform.position = Input.mousePosition;
    }

    /// <summary>
    /// A left press on a cell. With an item in hand it goes onto the cell (stacked, swapped or moved). Without one,
    /// the modifier decides: Move sends the item to the other window, Split takes half, Drop drops it, Select picks
    /// it up.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || grid == null) return;
        Inventory target = grid.GetInventory();
        if (target == null) return;

        if (m_dragGo != null)
        {
            DropDragOnto(player, target, item, pos);
            return;
        }
        if (item == null) return;
        switch (mod)
        {
            case InventoryGrid.Modifier.Move:
                Inventory other = OtherInventory(player, target);
                if (other == null) return;
                if (target == player.GetInventory() && player.IsItemEquiped(item)) player.UnequipItem(item, true);
                other.MoveItemToThis(target, item);
                m_moveItemEffects.Create(transform.position, Quaternion.identity);
                break;
            case InventoryGrid.Modifier.Split:
                if (item.m_stack > 1) SetupDragItem(item, target, item.m_stack / 2);
                else SetupDragItem(item, target, 1);
                break;
            case InventoryGrid.Modifier.Drop:
                player.DropItem(target, item, item.m_stack);
                break;
            default:
                SetupDragItem(item, target, item.m_stack);
                break;
        }
    }

    /// <summary>The left button let go over a cell of a grid after a drag: the item goes there.</summary>
    public void OnReleasedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        if (m_dragGo == null || player == null || grid == null || grid.GetInventory() == null) return;
        DropDragOnto(player, grid.GetInventory(), item, pos);
    }

    private void DropDragOnto(Player player, Inventory target, ItemDrop.ItemData item, Vector2i pos)
    {
        ItemDrop.ItemData dragged = m_dragItem;
        Inventory from = m_dragInventory;
        if (dragged == null || from == null || !from.ContainsItem(dragged))
        {
            SetupDragItem(null, null, 1);
            return;
        }
        if (item == dragged)
        {
            SetupDragItem(null, null, 1);
            return;
        }
        if (from == player.GetInventory() && target != from && player.IsItemEquiped(dragged))
            player.UnequipItem(dragged, true);

        bool stacks = item != null && item.m_shared.m_name == dragged.m_shared.m_name && item.m_quality == dragged.m_quality
                      && item.m_shared.m_maxStackSize > 1;
        if (item == null || stacks)
        {
            int amount = Mathf.Min(m_dragAmount, dragged.m_stack);
            MoveInto(from, dragged, amount, target, pos);
        }
        else if (m_dragAmount >= dragged.m_stack)
        {
            // A whole stack onto another item: the two change places.
            SwapItems(player, from, dragged, target, item);
        }
        m_moveItemEffects.Create(transform.position, Quaternion.identity);
        SetupDragItem(null, null, 1);
        from.Changed();
        target.Changed();
    }

    /// <summary>
    /// Puts an amount of an item into a cell: an empty one (a whole stack moving within one inventory keeps its
    /// object, else the cell gets that amount) or a stack of the same item. Nothing moves when it does not fit.
    /// </summary>
    private static bool MoveInto(Inventory from, ItemDrop.ItemData item, int amount, Inventory to, Vector2i pos)
    {
        if (!to.AddItem(item, amount, pos.x, pos.y)) return false;
        if (item.m_stack <= 0)
        {
            item.m_equipped = false;
            from.RemoveItem(item);
        }
        return true;
    }

    private static void SwapItems(Player player, Inventory from, ItemDrop.ItemData dragged, Inventory to, ItemDrop.ItemData item)
    {
        Vector2i draggedPos = dragged.m_gridPos;
        Vector2i itemPos = item.m_gridPos;
        if (from == to)
        {
            dragged.m_gridPos = itemPos;
            item.m_gridPos = draggedPos;
            return;
        }
        if (to == player.GetInventory() && player.IsItemEquiped(item)) player.UnequipItem(item, true);
        from.RemoveItem(dragged);
        to.RemoveItem(item);
        // Put back anything that did not fit where it came from.
        if (!to.AddItem(dragged, dragged.m_stack, itemPos.x, itemPos.y)) from.AddItem(dragged);
        if (!from.AddItem(item, item.m_stack, draggedPos.x, draggedPos.y)) to.AddItem(item);
    }

    /// <summary>The inventory across from the given one: the container's for the player's, the player's otherwise.</summary>
    private Inventory OtherInventory(Player player, Inventory inventory)
    {
        Inventory own = player.GetInventory();
        if (inventory != own) return own;
        return m_currentContainer != null ? m_currentContainer.GetInventory() : null;
    }

    /// <summary>Whether the dragged item may go onto this item: an empty drag, the same kind, or a whole stack to swap.</summary>
    public bool CanDropDragOntoItem(InventoryGrid grid, ItemDrop.ItemData item)
    {
        if (m_dragItem == null || item == null || item == m_dragItem) return true;
        if (item.m_shared.m_name == m_dragItem.m_shared.m_name && item.m_quality == m_dragItem.m_quality) return true;
        return m_dragAmount >= m_dragItem.m_stack;
    }

    /// <summary>A right click on a cell: the player uses (equips, eats…) the item.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        if (item == null || player == null || player.IsDead() || grid == null || m_dragGo != null) return;
        player.UseItem(grid.GetInventory(), item, true);
    }

    /// <summary>Everything in the open container goes into the player's inventory (what fits).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTakeAll()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || m_currentContainer == null) return;
        SetupDragItem(null, null, 1);
        Inventory from = m_currentContainer.GetInventory();
        player.GetInventory().MoveAll(from);
    }

    /// <summary>"Place stacks": the open container takes the player's items of kinds it already holds.</summary>
    public void OnStackAll()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || m_currentContainer == null) return;
        SetupDragItem(null, null, 1);
        m_currentContainer.StackAll();
        m_moveItemEffects.Create(transform.position, Quaternion.identity);
    }
}
