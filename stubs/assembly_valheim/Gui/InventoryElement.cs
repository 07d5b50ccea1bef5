// Stands in for the game's InventoryElement: one cell of an inventory grid (icon, amount, quality, durability, marks).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryElement : MonoBehaviour
{
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public TMP_Text m_binding;
    public GuiBar m_durability;
    public Image m_equiped;
    public Image m_queued;
    public Image m_noteleport;
    public Image m_food;
    public GameObject m_selected;
    public UITooltip m_tooltip;
    public UIInputHandler m_input;

    /// <summary>The cell of the inventory this element shows.</summary>
    public Vector2i Position;

    public void Initialize(int x, int y)
    {
        Position = new Vector2i(x, y);
        name = "Element (" + x + "," + y + ")";
    }

    /// <summary>Shows nothing: the cell is empty.</summary>
    public void Clear()
    {
        m_icon.enabled = false;
        m_icon.sprite = null;
        m_amount.enabled = false;
        m_quality.enabled = false;
        m_equiped.enabled = false;
        m_queued.enabled = false;
        m_noteleport.enabled = false;
        m_food.enabled = false;
        m_durability.gameObject.SetActive(false);
        if (m_tooltip != null) m_tooltip.Set("", "");
    }

    /// <summary>The cell prefab the grids clone when their own prefab is not set.</summary>
    public static GameObject CreatePrefab(float size)
    {
        RectTransform root = GuiBuild.Rect("InventoryElement", null);
        root.sizeDelta = new Vector2(size, size);
        root.anchorMin = root.anchorMax = new Vector2(0f, 1f);
        root.pivot = new Vector2(0f, 1f);
        GameObject go = root.gameObject;
        var background = go.AddComponent<Image>();
        background.color = new Color(0f, 0f, 0f, 0.5f);
        var element = go.AddComponent<InventoryElement>();
        element.m_input = go.AddComponent<UIInputHandler>();
        element.m_tooltip = go.AddComponent<UITooltip>();

        element.m_selected = GuiBuild.Image("selected", root, new Color(1f, 0.8f, 0.3f, 0.5f)).gameObject;
        GuiBuild.Stretch((RectTransform)element.m_selected.transform);
        element.m_selected.SetActive(false);

        element.m_equiped = GuiBuild.Image("equiped", root, new Color(0.3f, 0.5f, 1f, 0.6f));
        GuiBuild.Stretch(element.m_equiped.rectTransform);

        element.m_icon = GuiBuild.Image("icon", root, Color.white);
        GuiBuild.Stretch(element.m_icon.rectTransform);
        element.m_icon.rectTransform.offsetMin = new Vector2(4f, 4f);
        element.m_icon.rectTransform.offsetMax = new Vector2(-4f, -4f);

        element.m_queued = GuiBuild.Image("queued", root, new Color(1f, 1f, 1f, 0.4f));
        GuiBuild.Stretch(element.m_queued.rectTransform);

        element.m_noteleport = GuiBuild.Image("noteleport", root, Color.red);
        GuiBuild.Place(element.m_noteleport.rectTransform, new Vector2(1f, 1f), new Vector2(-2f, -2f), new Vector2(14f, 14f));

        element.m_food = GuiBuild.Image("foodicon", root, Color.yellow);
        GuiBuild.Place(element.m_food.rectTransform, new Vector2(0f, 1f), new Vector2(2f, -2f), new Vector2(14f, 14f));

        element.m_amount = GuiBuild.Text("amount", root, "", 14f);
        GuiBuild.Place(element.m_amount.rectTransform, new Vector2(1f, 0f), new Vector2(-3f, 3f), new Vector2(size - 6f, 18f));

        element.m_quality = GuiBuild.Text("quality", root, "", 14f);
        GuiBuild.Place(element.m_quality.rectTransform, new Vector2(1f, 1f), new Vector2(-3f, -3f), new Vector2(20f, 18f));

        element.m_binding = GuiBuild.Text("binding", root, "", 12f);
        GuiBuild.Place(element.m_binding.rectTransform, new Vector2(0f, 1f), new Vector2(3f, -3f), new Vector2(16f, 16f));

        RectTransform bar = GuiBuild.Rect("durability", root);
        GuiBuild.Place(bar, new Vector2(0f, 0f), new Vector2(4f, 3f), new Vector2(size - 8f, 4f));
        element.m_durability = bar.gameObject.AddComponent<GuiBar>();
        element.m_durability.SetWidth(size - 8f);

        element.Clear();
        return GuiBuild.AsPrefab(go);
    }
}
