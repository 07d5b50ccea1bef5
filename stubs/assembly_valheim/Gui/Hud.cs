// Stands in for the game's Hud: the in-game overlay (health, stamina, foods, guardian power, build panel, hotbar).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Hud : MonoBehaviour
{
    private static Hud m_instance;

    public static Hud instance => m_instance;

    public const int FoodSlots = 3;

    public GameObject m_rootObject;
    public RectTransform m_healthPanel;
    public GuiBar m_healthBar;
    public TMP_Text m_healthText;
    public RectTransform m_staminaPanel;
    public GuiBar m_staminaBar;
    public TMP_Text m_staminaText;

    public RectTransform m_gpRoot;
    public Image m_gpIcon;
    public TMP_Text m_gpName;
    public TMP_Text m_gpCooldown;

    public Image[] m_foodIcons;
    public Image[] m_foodBars;
    public TMP_Text[] m_foodTime;

    public GameObject m_buildHud;
    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;
    public Image m_buildIcon;
    public GameObject[] m_requirementItems;

    public HotkeyBar m_hotkeyBar;

    public void Awake()
    {
        m_instance = this;
        if (m_rootObject == null) Build();
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    private void Build()
    {
        RectTransform root = GuiBuild.Rect("hudroot", transform);
        GuiBuild.Stretch(root);
        m_rootObject = root.gameObject;

        m_healthPanel = GuiBuild.Rect("healthpanel", root);
        GuiBuild.Place(m_healthPanel, new Vector2(0f, 0f), new Vector2(40f, 40f), new Vector2(200f, 30f));
        m_healthBar = Bar("HealthBar", m_healthPanel, new Color(0.8f, 0.1f, 0.1f));
        m_healthText = GuiBuild.Text("HealthText", m_healthPanel, "", 16f);
        GuiBuild.Stretch(m_healthText.rectTransform);

        m_staminaPanel = GuiBuild.Rect("staminapanel", root);
        GuiBuild.Place(m_staminaPanel, new Vector2(0.5f, 0f), new Vector2(0f, 100f), new Vector2(200f, 16f));
        m_staminaBar = Bar("StaminaBar", m_staminaPanel, new Color(1f, 0.8f, 0.1f));
        m_staminaText = GuiBuild.Text("StaminaText", m_staminaPanel, "", 12f);
        GuiBuild.Stretch(m_staminaText.rectTransform);

        m_gpRoot = GuiBuild.Rect("GuardianPower", root);
        GuiBuild.Place(m_gpRoot, new Vector2(0f, 0f), new Vector2(40f, 80f), new Vector2(64f, 64f));
        m_gpIcon = GuiBuild.Image("GuardianPowerIcon", m_gpRoot, Color.white);
        GuiBuild.Stretch(m_gpIcon.rectTransform);
        // The guardian power icon starts hidden, and Update never fills in the icon, name or
        // cooldown in this stub, unlike the game's Hud, which shows the player's guardian power
        // and its cooldown.
        m_gpIcon.enabled = false;
        m_gpName = GuiBuild.Text("Name", m_gpRoot, "", 12f);
        GuiBuild.Place(m_gpName.rectTransform, new Vector2(0.5f, 0f), new Vector2(0f, -16f), new Vector2(120f, 16f));
        m_gpCooldown = GuiBuild.Text("TimeText", m_gpRoot, "", 12f);
        GuiBuild.Stretch(m_gpCooldown.rectTransform);

        RectTransform food = GuiBuild.Rect("Food", root);
        GuiBuild.Place(food, new Vector2(0f, 0f), new Vector2(250f, 40f), new Vector2(3 * 40f, 60f));
        m_foodIcons = new Image[FoodSlots];
        m_foodBars = new Image[FoodSlots];
        m_foodTime = new TMP_Text[FoodSlots];
        for (int i = 0; i < FoodSlots; i++)
        {
            RectTransform slot = GuiBuild.Rect("food" + i, food);
            GuiBuild.PlaceTopLeft(slot, i * 40f, 0f, 36f, 60f);
            m_foodBars[i] = GuiBuild.Image("foodbar", slot, new Color(0.6f, 0.4f, 0.2f));
            GuiBuild.PlaceTopLeft(m_foodBars[i].rectTransform, 0f, 0f, 36f, 36f);
            m_foodIcons[i] = GuiBuild.Image("foodicon", slot, Color.white);
            GuiBuild.PlaceTopLeft(m_foodIcons[i].rectTransform, 2f, 2f, 32f, 32f);
            m_foodTime[i] = GuiBuild.Text("time", slot, "", 12f);
            GuiBuild.PlaceTopLeft(m_foodTime[i].rectTransform, 0f, 38f, 36f, 18f);
            slot.gameObject.SetActive(false);
        }

        RectTransform build = GuiBuild.Panel("BuildHud", root, 400f, 160f);
        GuiBuild.Place(build, new Vector2(0.5f, 1f), new Vector2(0f, -20f), new Vector2(400f, 160f));
        m_buildHud = build.gameObject;
        m_buildIcon = GuiBuild.Image("SelectedIcon", build, Color.white);
        GuiBuild.PlaceTopLeft(m_buildIcon.rectTransform, 10f, 10f, 48f, 48f);
        m_buildSelection = GuiBuild.Text("SelectedText", build, "", 20f);
        GuiBuild.PlaceTopLeft(m_buildSelection.rectTransform, 66f, 10f, 320f, 26f);
        m_pieceDescription = GuiBuild.Text("PieceDescription", build, "", 14f);
        GuiBuild.PlaceTopLeft(m_pieceDescription.rectTransform, 66f, 38f, 320f, 40f);
        RectTransform requirements = GuiBuild.Rect("Requirements", build);
        GuiBuild.PlaceTopLeft(requirements, 10f, 90f, 380f, 60f);
        m_requirementItems = new GameObject[4];
        for (int i = 0; i < m_requirementItems.Length; i++)
        {
            m_requirementItems[i] = InventoryGui.CreateRequirementElement("res" + i, requirements);
            GuiBuild.PlaceTopLeft((RectTransform)m_requirementItems[i].transform, i * 95f, 0f, 90f, 60f);
        }
        m_buildHud.SetActive(false);

        RectTransform bar = GuiBuild.Rect("HotKeyBar", root);
        GuiBuild.Place(bar, new Vector2(0f, 1f), new Vector2(20f, -20f), new Vector2(8 * 70f, 70f));
        m_hotkeyBar = bar.gameObject.AddComponent<HotkeyBar>();
    }

    private static GuiBar Bar(string name, RectTransform parent, Color color)
    {
        RectTransform rt = GuiBuild.Rect(name, parent);
        GuiBuild.Stretch(rt);
        GuiBar bar = rt.gameObject.AddComponent<GuiBar>();
        bar.m_bar.GetComponent<Image>().color = color;
        bar.ResetColor();
        bar.SetWidth(parent.sizeDelta.x);
        return bar;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        Player player = Player.m_localPlayer;
        m_rootObject.SetActive(player != null);
        if (player == null) return;
        UpdateHealth(player);
        UpdateFood(player);
        UpdateBuild(player);
    }

    private void UpdateHealth(Player player)
    {
        float health = player.GetHealth();
        float maxHealth = player.GetMaxHealth();
        m_healthBar.SetValue(maxHealth > 0f ? health / maxHealth : 0f);
        m_healthText.text = Mathf.CeilToInt(health).ToString();
        float stamina = player.GetStamina();
        float maxStamina = player.GetMaxStamina();
        m_staminaBar.SetValue(maxStamina > 0f ? stamina / maxStamina : 0f);
        m_staminaText.text = Mathf.CeilToInt(stamina).ToString();
    }

    /// <summary>One slot per food being eaten: its icon, how much of it is left, its time left.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(Player player)
    {
        List<Player.Food> foods = player.GetFoods();
        for (int i = 0; i < m_foodIcons.Length; i++)
        {
            bool shown = i < foods.Count;
            m_foodIcons[i].transform.parent.gameObject.SetActive(shown);
            if (!shown) continue;
            Player.Food food = foods[i];
            m_foodIcons[i].sprite = food.m_item.GetIcon();
            float burn = food.m_item.m_shared.m_foodBurnTime;
            m_foodBars[i].fillAmount = burn > 0f ? Mathf.Clamp01(food.m_time / burn) : 0f;
            m_foodTime[i].gameObject.SetActive(true);
            m_foodTime[i].text = food.m_time >= 60f ? Mathf.CeilToInt(food.m_time / 60f) + "m" : Mathf.FloorToInt(food.m_time) + "s";
        }
    }

    /// <summary>While the player places pieces: the selected piece's name, description and what it costs.</summary>
    private void UpdateBuild(Player player)
    {
        Piece piece = player.InPlaceMode() ? player.GetSelectedPiece() : null;
        m_buildHud.SetActive(piece != null);
        if (piece == null) return;
        m_buildSelection.text = Localization.instance.Localize(piece.m_name);
        m_pieceDescription.text = Localization.instance.Localize(piece.m_description);
        m_buildIcon.sprite = piece.m_icon;
        Piece.Requirement[] resources = piece.m_resources ?? new Piece.Requirement[0];
        for (int i = 0; i < m_requirementItems.Length; i++)
        {
            GameObject element = m_requirementItems[i];
            if (i < resources.Length)
            {
                element.SetActive(true);
                InventoryGui.SetupRequirement(element.transform, resources[i], player, false, 0, 1);
            }
            else
            {
                InventoryGui.HideRequirement(element.transform);
            }
        }
    }
}
