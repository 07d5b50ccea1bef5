// Stands in for the game's HotkeyBar: the HUD row showing the first row of the player's inventory (keys 1-8).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
        public TMP_Text m_bindingText;
        public GuiBar m_durability;
        public GameObject m_equiped;
        public GameObject m_queued;
        public GameObject m_selection;
        public bool m_used;
    }

    public const int Slots = 8;

    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
    public List<ElementData> m_elements = new List<ElementData>();

    /// <summary>The items shown, slot by slot (null for an empty slot).</summary>
    public List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public int m_selected = -1;

    public void Update()
    {
        UpdateIcons(Player.m_localPlayer);
    }

    /// <summary>One element per hotbar slot, showing the item in that column of the inventory's first row.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIcons(Player player)
    {
        if (player == null || player.IsDead())
        {
            foreach (ElementData e in m_elements) Destroy(e.m_go);
            m_elements.Clear();
            m_items.Clear();
            return;
        }
        if (m_elementPrefab == null) m_elementPrefab = CreateElementPrefab();
        while (m_elements.Count < Slots) m_elements.Add(CreateElement(m_elements.Count));

        Inventory inventory = player.GetInventory();
        m_items.Clear();
        for (int i = 0; i < m_elements.Count; i++)
        {
            ElementData e = m_elements[i];
            ItemDrop.ItemData item = inventory.GetItemAt(i, 0);
            m_items.Add(item);
            e.m_used = item != null;
            e.m_icon.gameObject.SetActive(item != null);
            e.m_amount.gameObject.SetActive(item != null && item.m_shared.m_maxStackSize > 1);
            e.m_equiped.SetActive(item != null && item.m_equipped);
            // The queued marker is always hidden in this stub, unlike the game's HotkeyBar, which
            // shows it while an equip action for that slot's item is queued on the player.
            e.m_queued.SetActive(false);
            e.m_selection.SetActive(i == m_selected);
            bool damaged = item != null && item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability();
            e.m_durability.gameObject.SetActive(damaged);
            if (item == null) continue;
            e.m_icon.sprite = item.GetIcon();
            if (e.m_amount.gameObject.activeSelf) e.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
            if (damaged)
            {
                if (item.m_durability <= 0f)
                {
                    e.m_durability.SetValue(1f);
                    e.m_durability.SetColor(Color.red);
                }
                else
                {
                    e.m_durability.SetValue(item.GetDurabilityPercentage());
                    e.m_durability.ResetColor();
                }
            }
        }
    }

    private ElementData CreateElement(int index)
    {
        GameObject go = Instantiate(m_elementPrefab, transform);
        go.name = "Slot " + (index + 1);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(index * m_elementSpace, 0f);
        var e = new ElementData
        {
            m_go = go,
            m_icon = go.transform.Find("icon").GetComponent<Image>(),
            m_amount = go.transform.Find("amount").GetComponent<TMP_Text>(),
            m_bindingText = go.transform.Find("binding").GetComponent<TMP_Text>(),
            m_durability = go.transform.Find("durability").GetComponent<GuiBar>(),
            m_equiped = go.transform.Find("equiped").gameObject,
            m_queued = go.transform.Find("queued").gameObject,
            m_selection = go.transform.Find("selected").gameObject,
        };
        e.m_bindingText.text = (index + 1).ToString();
        return e;
    }

    /// <summary>The slot: a background with "selected", "equiped", "queued", "icon", "amount", "binding", "durability".</summary>
    private GameObject CreateElementPrefab()
    {
        float size = m_elementSpace - 6f;
        RectTransform root = GuiBuild.Rect("HotkeyElement", null);
        root.sizeDelta = new Vector2(size, size);
        root.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
        GuiBuild.Stretch(GuiBuild.Image("selected", root, new Color(1f, 0.8f, 0.3f, 0.5f)).rectTransform);
        GuiBuild.Stretch(GuiBuild.Image("equiped", root, new Color(0.3f, 0.5f, 1f, 0.6f)).rectTransform);
        GuiBuild.Stretch(GuiBuild.Image("queued", root, new Color(1f, 1f, 1f, 0.4f)).rectTransform);
        Image icon = GuiBuild.Image("icon", root, Color.white);
        GuiBuild.Stretch(icon.rectTransform);
        icon.rectTransform.offsetMin = new Vector2(4f, 4f);
        icon.rectTransform.offsetMax = new Vector2(-4f, -4f);
        TMP_Text amount = GuiBuild.Text("amount", root, "", 14f);
        GuiBuild.Place(amount.rectTransform, new Vector2(1f, 0f), new Vector2(-3f, 3f), new Vector2(size - 6f, 18f));
        TMP_Text binding = GuiBuild.Text("binding", root, "", 12f);
        GuiBuild.Place(binding.rectTransform, new Vector2(0f, 1f), new Vector2(3f, -3f), new Vector2(16f, 16f));
        RectTransform bar = GuiBuild.Rect("durability", root);
        GuiBuild.Place(bar, new Vector2(0f, 0f), new Vector2(4f, 3f), new Vector2(size - 8f, 4f));
        bar.gameObject.AddComponent<GuiBar>().SetWidth(size - 8f);
        return GuiBuild.AsPrefab(root.gameObject);
    }
}
