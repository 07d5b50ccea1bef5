// Stands in for the game's InventoryGui, crafting part: the recipe list, the selected recipe with its requirements,
// crafting, upgrading and repairing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui
{
    public partial struct RecipeDataPair
    {
        public Recipe Recipe { get; }

        /// <summary>The item the recipe upgrades, or null for a new craft.</summary>
        public ItemDrop.ItemData ItemData { get; }

        /// <summary>The row of the recipe list showing it.</summary>
        public GameObject InterfaceElement { get; }

        public bool CanCraft { get; }

        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData data, GameObject element, bool canCraft)
        {
            Recipe = recipe;
            ItemData = data;
            InterfaceElement = element;
            CanCraft = canCraft;
        }
    }

    public RectTransform m_crafting;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;
    public float m_recipeListSpace = 30f;
    public float m_recipeListBaseSize = 300f;
    public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    public RecipeDataPair m_selectedRecipe;
    public int m_selectedVariant;

    public TMP_Text m_craftingStationName;
    public TMP_Text m_recipeName;
    public TMP_Text m_recipeDecription;
    public Image m_recipeIcon;
    public TMP_Text m_itemCraftType;
    public TMP_Text m_upgradeItemName;
    public GameObject[] m_recipeRequirementList;

    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public Button m_craftButton;
    public Button m_repairButton;
    public GuiBar m_craftProgressBar;

    /// <summary>Whether the upgrade tab (items the player holds) is shown instead of the craft tab.</summary>
    public bool m_upgradeTab;

    public bool m_touchMultiCrafting;
    public int m_multiCraftAmount = 5;

    /// <summary>The craft running now: the recipe, the item it upgrades, the variant and how many times.</summary>
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;
    public int m_craftVariant;
    public int m_craftMultiplier = 1;
    public float m_craftDuration = 1.5f;
    public float m_craftTimer = -1f;

    public EffectList m_craftItemEffects = new EffectList();
    public EffectList m_craftItemDoneEffects = new EffectList();

    private void BuildCrafting()
    {
        m_crafting = GuiBuild.Panel("Crafting", m_inventoryRoot, 700f, 420f);
        GuiBuild.Place(m_crafting, new Vector2(0.5f, 0.5f), new Vector2(450f, 200f), m_crafting.sizeDelta);
        m_craftingStationName = GuiBuild.Text("StationName", m_crafting, "", 20f);
        GuiBuild.PlaceTopLeft(m_craftingStationName.rectTransform, 20f, 8f, 300f, 26f);
        m_tabCraft = GuiBuild.Button("TabCraft", m_crafting, "$inventory_craftbutton", () => SetUpgradeTab(false));
        GuiBuild.PlaceTopLeft((RectTransform)m_tabCraft.transform, 340f, 6f, 160f, 28f);
        m_tabUpgrade = GuiBuild.Button("TabUpgrade", m_crafting, "$inventory_upgradebutton", () => SetUpgradeTab(true));
        GuiBuild.PlaceTopLeft((RectTransform)m_tabUpgrade.transform, 510f, 6f, 160f, 28f);

        // The recipe list on the left.
        RectTransform list = GuiBuild.Rect("RecipeList", m_crafting);
        GuiBuild.PlaceTopLeft(list, 20f, 44f, 280f, m_recipeListBaseSize);
        m_recipeListRoot = GuiBuild.Rect("Recipes", list);
        GuiBuild.PlaceTopLeft(m_recipeListRoot, 0f, 0f, 280f, m_recipeListBaseSize);
        ScrollRect scroll = list.gameObject.AddComponent<ScrollRect>();
        scroll.content = m_recipeListRoot;
        scroll.viewport = list;
        scroll.horizontal = false;
        scroll.vertical = true;
        m_recipeElementPrefab = RecipeElementPrefab();

        // The selected recipe on the right.
        RectTransform description = GuiBuild.Rect("Decription", m_crafting);
        GuiBuild.PlaceTopLeft(description, 320f, 44f, 360f, 360f);
        m_recipeIcon = GuiBuild.Image("icon", description, Color.white);
        GuiBuild.PlaceTopLeft(m_recipeIcon.rectTransform, 0f, 0f, 64f, 64f);
        m_recipeName = GuiBuild.Text("name", description, "", 20f);
        GuiBuild.PlaceTopLeft(m_recipeName.rectTransform, 72f, 0f, 288f, 26f);
        m_itemCraftType = GuiBuild.Text("craftType", description, "", 14f);
        GuiBuild.PlaceTopLeft(m_itemCraftType.rectTransform, 72f, 28f, 288f, 20f);
        m_recipeDecription = GuiBuild.Text("description", description, "", 14f);
        GuiBuild.PlaceTopLeft(m_recipeDecription.rectTransform, 0f, 72f, 360f, 140f);
        RectTransform upgrade = GuiBuild.Rect("UpgradeItem", description);
        GuiBuild.PlaceTopLeft(upgrade, 0f, 216f, 360f, 22f);
        m_upgradeItemName = GuiBuild.Text("name", upgrade, "", 14f);
        GuiBuild.Stretch(m_upgradeItemName.rectTransform);
        upgrade.gameObject.SetActive(false);
        RectTransform requirements = GuiBuild.Rect("Requirements", description);
        GuiBuild.PlaceTopLeft(requirements, 0f, 242f, 360f, 64f);
        m_recipeRequirementList = new GameObject[4];
        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            m_recipeRequirementList[i] = CreateRequirementElement("res" + i, requirements);
            GuiBuild.PlaceTopLeft((RectTransform)m_recipeRequirementList[i].transform, i * 90f, 0f, 86f, 64f);
        }
        m_craftButton = GuiBuild.Button("CraftButton", description, "$inventory_craftbutton", OnCraftPressed);
        GuiBuild.PlaceTopLeft((RectTransform)m_craftButton.transform, 0f, 316f, 200f, 36f);
        m_repairButton = GuiBuild.Button("RepairButton", m_crafting, "$inventory_repairbutton", OnRepairPressed);
        GuiBuild.Place((RectTransform)m_repairButton.transform, new Vector2(0f, 1f), new Vector2(-50f, -6f), new Vector2(44f, 44f));
        RectTransform progress = GuiBuild.Rect("CraftProgress", description);
        GuiBuild.PlaceTopLeft(progress, 210f, 330f, 150f, 8f);
        m_craftProgressBar = progress.gameObject.AddComponent<GuiBar>();
        m_craftProgressBar.SetWidth(150f);
        progress.gameObject.SetActive(false);
    }

    private void AwakeCrafting()
    {
        m_craftTimer = -1f;
    }

    /// <summary>A requirement slot: "res_icon", "res_name" and "res_amount".</summary>
    public static GameObject CreateRequirementElement(string name, Transform parent)
    {
        RectTransform root = GuiBuild.Rect(name, parent);
        root.gameObject.AddComponent<UITooltip>();
        GuiBuild.PlaceTopLeft(GuiBuild.Image("res_icon", root, Color.white).rectTransform, 25f, 0f, 36f, 36f);
        TMP_Text resName = GuiBuild.Text("res_name", root, "", 12f);
        GuiBuild.PlaceTopLeft(resName.rectTransform, 0f, 38f, 86f, 14f);
        TMP_Text amount = GuiBuild.Text("res_amount", root, "", 12f);
        GuiBuild.PlaceTopLeft(amount.rectTransform, 0f, 50f, 86f, 14f);
        root.gameObject.SetActive(false);
        return root.gameObject;
    }

    private GameObject RecipeElementPrefab()
    {
        RectTransform root = GuiBuild.Rect("RecipeElement", null);
        root.sizeDelta = new Vector2(280f, m_recipeListSpace - 2f);
        root.anchorMin = root.anchorMax = new Vector2(0f, 1f);
        root.pivot = new Vector2(0f, 1f);
        Image background = root.gameObject.AddComponent<Image>();
        background.color = new Color(0f, 0f, 0f, 0.3f);
        Button button = root.gameObject.AddComponent<Button>();
        button.targetGraphic = background;
        GuiBuild.PlaceTopLeft(GuiBuild.Image("icon", root, Color.white).rectTransform, 2f, 0f, m_recipeListSpace - 2f, m_recipeListSpace - 2f);
        TMP_Text name = GuiBuild.Text("name", root, "", 14f);
        GuiBuild.PlaceTopLeft(name.rectTransform, m_recipeListSpace + 4f, 0f, 200f, m_recipeListSpace - 2f);
        TMP_Text quality = GuiBuild.Text("QualityLevel", root, "", 12f);
        GuiBuild.PlaceTopLeft(quality.rectTransform, 250f, 0f, 28f, m_recipeListSpace - 2f);
        GameObject selected = GuiBuild.Image("selected", root, new Color(1f, 0.8f, 0.3f, 0.3f)).gameObject;
        GuiBuild.Stretch((RectTransform)selected.transform);
        selected.SetActive(false);
        return GuiBuild.AsPrefab(root.gameObject);
    }

    public bool InUpgradeTab() => m_upgradeTab;

    public void SetUpgradeTab(bool upgrade)
    {
        m_upgradeTab = upgrade;
        UpdateCraftingPanel(true);
    }

    /// <summary>Fills the recipe list for the station the player stands at (or none).</summary>
    public void UpdateCraftingPanel(bool focusView = false)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        CraftingStation station = player.GetCurrentCraftingStation();
        m_craftingStationName.text = Localization.instance.Localize(station != null ? station.m_name : "$hud_crafting");
        var recipes = new List<Recipe>();
        player.GetAvailableRecipes(ref recipes);
        UpdateRecipeList(recipes);
        if (focusView && m_availableRecipes.Count > 0 && m_selectedRecipe.Recipe == null) SetRecipe(0);
    }

    /// <summary>
    /// One row per recipe (craft tab), or per item of the player the recipe upgrades (upgrade tab), with whether it
    /// can be made now. The selection stays on the same recipe and item when they are still listed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        Recipe selectedRecipe = m_selectedRecipe.Recipe;
        ItemDrop.ItemData selectedItem = m_selectedRecipe.ItemData;
        foreach (RecipeDataPair pair in m_availableRecipes)
            if (pair.InterfaceElement != null) Destroy(pair.InterfaceElement);
        m_availableRecipes.Clear();
        if (player == null) return;

        foreach (Recipe recipe in recipes)
        {
            if (recipe == null || recipe.m_item == null) continue;
            if (m_upgradeTab)
            {
                foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                {
                    if (item.m_shared.m_name != recipe.m_item.m_itemData.m_shared.m_name) continue;
                    if (item.m_quality >= item.m_shared.m_maxQuality) continue;
                    AddRecipeToList(player, recipe, item, player.HaveRequirements(recipe, false, item.m_quality + 1));
                }
            }
            else
            {
                AddRecipeToList(player, recipe, null, player.HaveRequirements(recipe, false, 1));
            }
        }
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace));

        m_selectedRecipe = default;
        for (int i = 0; i < m_availableRecipes.Count; i++)
            if (m_availableRecipes[i].Recipe == selectedRecipe && m_availableRecipes[i].ItemData == selectedItem)
                m_selectedRecipe = m_availableRecipes[i];
        MarkSelected();
    }

    private void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        int index = m_availableRecipes.Count;
        GameObject element = Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.name = "Recipe " + index;
        ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, -index * m_recipeListSpace);
        ItemDrop.ItemData shown = item ?? recipe.m_item.m_itemData;
        element.transform.Find("icon").GetComponent<Image>().sprite = shown.GetIcon();
        TMP_Text name = element.transform.Find("name").GetComponent<TMP_Text>();
        string text = Localization.instance.Localize(shown.m_shared.m_name);
        if (recipe.m_amount > 1 && item == null) text += " x" + recipe.m_amount;
        name.text = text;
        name.color = canCraft ? Color.white : new Color(0.66f, 0.66f, 0.66f, 1f);
        TMP_Text quality = element.transform.Find("QualityLevel").GetComponent<TMP_Text>();
        quality.text = item != null ? (item.m_quality + 1).ToString() : "";
        var pair = new RecipeDataPair(recipe, item, element, canCraft);
        element.GetComponent<Button>().onClick.AddListener(() => OnSelectedRecipe(element));
        m_availableRecipes.Add(pair);
    }

    private void OnSelectedRecipe(GameObject element)
    {
        for (int i = 0; i < m_availableRecipes.Count; i++)
            if (m_availableRecipes[i].InterfaceElement == element) SetRecipe(i);
    }

    /// <summary>Selects the recipe row at the index (-1 clears the selection).</summary>
    public void SetRecipe(int index)
    {
        m_selectedRecipe = index >= 0 && index < m_availableRecipes.Count ? m_availableRecipes[index] : default;
        m_selectedVariant = 0;
        MarkSelected();
        Player player = Player.m_localPlayer;
        if (player != null) UpdateRecipe(player, 0f);
    }

    /// <summary>Selects the first listed recipe that makes the named item (prefab name or $token); true when found.</summary>
    public bool SelectRecipe(string item)
    {
        for (int i = 0; i < m_availableRecipes.Count; i++)
        {
            Recipe r = m_availableRecipes[i].Recipe;
            if (r.m_item.name == item || r.m_item.m_itemData.m_shared.m_name == item || r.name == item)
            {
                SetRecipe(i);
                return true;
            }
        }
        return false;
    }

    private void MarkSelected()
    {
        foreach (RecipeDataPair pair in m_availableRecipes)
        {
            if (pair.InterfaceElement == null) continue;
            Transform selected = pair.InterfaceElement.transform.Find("selected");
            bool on = pair.Recipe == m_selectedRecipe.Recipe && pair.ItemData == m_selectedRecipe.ItemData;
            if (selected != null) selected.gameObject.SetActive(on);
        }
    }

    /// <summary>Shows the selected recipe: name, description, icon, what it costs, and whether it can be made.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        Recipe recipe = m_selectedRecipe.Recipe;
        m_upgradeItemName.transform.parent.gameObject.SetActive(m_selectedRecipe.ItemData != null);
        if (recipe == null)
        {
            m_recipeName.text = "";
            m_recipeDecription.text = "";
            m_itemCraftType.text = "";
            m_recipeIcon.enabled = false;
            foreach (GameObject element in m_recipeRequirementList) HideRequirement(element.transform);
            m_craftButton.interactable = false;
            return;
        }
        ItemDrop.ItemData upgrade = m_selectedRecipe.ItemData;
        ItemDrop.ItemData shown = upgrade ?? recipe.m_item.m_itemData;
        int quality = upgrade != null ? upgrade.m_quality + 1 : 1;
        m_recipeIcon.enabled = true;
        m_recipeIcon.sprite = shown.GetIcon();
        m_recipeName.text = Localization.instance.Localize(shown.m_shared.m_name)
                            + (recipe.m_amount > 1 && upgrade == null ? " x" + recipe.m_amount : "");
        m_recipeDecription.text = Localization.instance.Localize(shown.GetTooltip());
        m_itemCraftType.text = upgrade != null ? Localization.instance.Localize("$inventory_upgradebutton") + " " + quality : "";
        if (upgrade != null) m_upgradeItemName.text = Localization.instance.Localize(upgrade.m_shared.m_name);
        SetupRequirementList(quality, player);
        bool can = player.HaveRequirements(recipe, false, quality) || player.NoCostCheat();
        m_craftButton.interactable = can && m_craftTimer < 0f;
    }

    private void SetupRequirementList(int quality, Player player)
    {
        Piece.Requirement[] resources = m_selectedRecipe.Recipe.m_resources ?? new Piece.Requirement[0];
        int slot = 0;
        foreach (Piece.Requirement req in resources)
        {
            if (slot >= m_recipeRequirementList.Length) break;
            if (SetupRequirement(m_recipeRequirementList[slot].transform, req, player, true, quality, CraftMultiplier())) slot++;
        }
        for (; slot < m_recipeRequirementList.Length; slot++) HideRequirement(m_recipeRequirementList[slot].transform);
    }

    /// <summary>
    /// Fills a requirement slot (icon, name, amount needed) for a requirement at a quality; the amount turns red
    /// when the player has less. False (slot hidden) when the requirement asks for nothing at that quality.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier)
    {
        if (req == null || req.m_resItem == null)
        {
            HideRequirement(elementRoot);
            return false;
        }
        int amount = (craft ? req.GetAmount(quality) : req.m_amount) * craftMultiplier;
        if (amount <= 0)
        {
            HideRequirement(elementRoot);
            return false;
        }
        elementRoot.gameObject.SetActive(true);
        Image icon = elementRoot.Find("res_icon").GetComponent<Image>();
        TMP_Text name = elementRoot.Find("res_name").GetComponent<TMP_Text>();
        TMP_Text text = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        ItemDrop.ItemData resource = req.m_resItem.m_itemData;
        icon.gameObject.SetActive(true);
        icon.sprite = resource.GetIcon();
        icon.color = Color.white;
        name.gameObject.SetActive(true);
        name.text = Localization.instance.Localize(resource.m_shared.m_name);
        text.gameObject.SetActive(true);
        text.text = amount.ToString();
        int have = player != null ? player.GetInventory().CountItems(resource.m_shared.m_name) : 0;
        text.color = have < amount && (player == null || !player.NoCostCheat()) ? Color.red : Color.white;
        UITooltip tooltip = elementRoot.GetComponent<UITooltip>();
        if (tooltip != null) tooltip.Set(resource.m_shared.m_name, resource.m_shared.m_description);
        return true;
    }

    public static void HideRequirement(Transform elementRoot)
    {
        elementRoot.gameObject.SetActive(false);
    }

    private int CraftMultiplier()
    {
        bool multi = m_selectedRecipe.ItemData == null && (ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick") || m_touchMultiCrafting);
        return multi ? Mathf.Max(1, m_multiCraftAmount) : 1;
    }

    /// <summary>The craft button: the selected recipe starts; it is made when the craft time has passed.</summary>
    public void OnCraftPressed()
    {
        Player player = Player.m_localPlayer;
        if (player == null || m_selectedRecipe.Recipe == null || m_craftTimer >= 0f) return;
        int quality = m_selectedRecipe.ItemData != null ? m_selectedRecipe.ItemData.m_quality + 1 : 1;
        if (!player.HaveRequirements(m_selectedRecipe.Recipe, false, quality) && !player.NoCostCheat())
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        m_craftVariant = m_selectedVariant;
        m_craftMultiplier = CraftMultiplier();
        m_craftTimer = 0f;
        m_craftProgressBar.gameObject.SetActive(true);
        m_craftItemEffects.Create(player.transform.position, Quaternion.identity);
    }

    private void UpdateCrafting(Player player, float dt)
    {
        if (m_craftTimer < 0f) return;
        m_craftTimer += dt;
        m_craftProgressBar.SetValue(m_craftTimer / m_craftDuration);
        if (m_craftTimer < m_craftDuration) return;
        m_craftTimer = -1f;
        m_craftProgressBar.gameObject.SetActive(false);
        DoCrafting(player);
        m_craftRecipe = null;
        m_craftUpgradeItem = null;
        UpdateCraftingPanel();
    }

    /// <summary>
    /// Makes the craft that was started: the requirements are taken from the player and the item goes into the
    /// inventory; for an upgrade, the old item is replaced by a new one of the next quality (keeping its variant and
    /// crafter).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        Recipe recipe = m_craftRecipe;
        if (recipe == null || player == null || recipe.m_item == null) return;
        Inventory inventory = player.GetInventory();
        ItemDrop.ItemData upgrade = m_craftUpgradeItem;
        int quality = upgrade != null ? upgrade.m_quality + 1 : 1;
        int multiplier = upgrade != null ? 1 : Mathf.Max(1, m_craftMultiplier);
        if (upgrade != null && !inventory.ContainsItem(upgrade)) return;
        if (!player.NoCostCheat() && !player.HaveRequirements(recipe, false, quality, multiplier))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }

        ItemDrop.ItemData made = recipe.m_item.m_itemData.Clone();
        made.m_dropPrefab = recipe.m_item.gameObject;
        made.m_stack = upgrade != null ? 1 : recipe.m_amount * multiplier;
        made.m_quality = quality;
        made.m_variant = upgrade != null ? upgrade.m_variant : m_craftVariant;
        made.m_durability = made.GetMaxDurability(quality);
        made.m_crafterID = upgrade != null ? upgrade.m_crafterID : player.GetPlayerID();
        made.m_crafterName = upgrade != null ? upgrade.m_crafterName : player.GetPlayerName();
        made.m_worldLevel = Game.m_worldLevel;

        if (upgrade != null)
        {
            // The old item goes and the new one takes a free cell of the grid, like any item added.
            if (player.IsItemEquiped(upgrade)) player.UnequipItem(upgrade, true);
            inventory.RemoveItem(upgrade);
            if (!inventory.AddItem(made))
            {
                inventory.m_inventory.Add(upgrade);
                inventory.Changed();
                player.Message(MessageHud.MessageType.Center, "$inventory_full");
                return;
            }
        }
        else if (!inventory.CanAddItem(made, made.m_stack) || !inventory.AddItem(made))
        {
            player.Message(MessageHud.MessageType.Center, "$inventory_full");
            return;
        }

        if (!player.NoCostCheat()) player.ConsumeResources(recipe.m_resources, quality, -1, multiplier);
        m_craftItemDoneEffects.Create(player.transform.position, Quaternion.identity);
        player.Message(MessageHud.MessageType.TopLeft, "$msg_crafted " + made.m_shared.m_name, made.m_stack, made.GetIcon());
    }

    /// <summary>The repair button: repairs the most worn item the station can repair.</summary>
    public void OnRepairPressed()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        CraftingStation station = player.GetCurrentCraftingStation();
        ItemDrop.ItemData worst = null;
        foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
        {
            if (!item.m_shared.m_useDurability || item.m_durability >= item.GetMaxDurability()) continue;
            if (!CanRepair(item, station)) continue;
            // This stub keeps the repairable item with the lowest durability share and repairs
            // that one. The game's repair button instead walks the player's worn items in order
            // and repairs the first one it can repair.
            if (worst == null || item.GetDurabilityPercentage() < worst.GetDurabilityPercentage()) worst = item;
        }
        if (worst == null)
        {
            player.Message(MessageHud.MessageType.Center, "$msg_doesnotneedrepair");
            return;
        }
        worst.m_durability = worst.GetMaxDurability();
        player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_repaired", worst.m_shared.m_name));
    }

    /// <summary>An item can be repaired at the station its recipe is made at (or its repair station), at the level needed.</summary>
    public static bool CanRepair(ItemDrop.ItemData item, CraftingStation station)
    {
        // Unlike the game's check, this stub looks at neither the item's can-be-repaired flag nor
        // the no-cost cheat. The game refuses items whose shared data forbids repair, and with the
        // no-cost cheat it allows repair without a station.
        if (station == null || ObjectDB.instance == null) return false;
        Recipe recipe = ObjectDB.instance.GetRecipe(item);
        if (recipe == null) return false;
        CraftingStation needed = recipe.m_repairStation != null ? recipe.m_repairStation : recipe.m_craftingStation;
        // Here the station's level is held against the recipe's minimum station level, where the
        // game compares the station's level with the item's quality.
        return needed != null && needed.m_name == station.m_name && station.GetLevel() >= recipe.m_minStationLevel;
    }
}
