// Stands in for the game's UITooltip: a GUI element's tooltip (topic and text), shown in one shared tooltip object.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>The tooltip object on screen now (one for all elements), or null.</summary>
    public static GameObject m_tooltip;

    /// <summary>The element whose tooltip is on screen.</summary>
    public static UITooltip m_current;

    /// <summary>The element under the pointer (its tooltip shows once it has something to say).</summary>
    public static UITooltip m_hovered;

    /// <summary>The tooltip object used when an element has no prefab of its own.</summary>
    public static GameObject m_defaultPrefab;

    public GameObject m_tooltipPrefab;
    public RectTransform m_anchor;
    public Vector2 m_fixedPosition;
    public string m_topic = "";
    public string m_text = "";

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 fixedPosition = default)
    {
        m_topic = topic ?? "";
        m_text = text ?? "";
        m_anchor = anchor;
        m_fixedPosition = fixedPosition;
        if (m_current == this && m_tooltip != null)
        {
            if (m_topic.Length == 0 && m_text.Length == 0) HideTooltip();
            else UpdateTextElements();
        }
        else if (m_hovered == this && m_current != this)
        {
            OnHoverStart(gameObject);
        }
    }

    /// <summary>The pointer comes over the element: its tooltip is shown (if it has anything to say).</summary>
    public void OnHoverStart(GameObject go)
    {
        if (!isActiveAndEnabled || (m_topic.Length == 0 && m_text.Length == 0)) return;
        HideTooltip();
        GameObject prefab = m_tooltipPrefab != null ? m_tooltipPrefab : DefaultPrefab();
        m_tooltip = Instantiate(prefab, transform.root);
        m_tooltip.name = prefab.name;
        m_current = this;
        var rt = (RectTransform)m_tooltip.transform;
        RectTransform anchor = m_anchor != null ? m_anchor : transform as RectTransform;
        if (m_fixedPosition != Vector2.zero) rt.position = new Vector3(m_fixedPosition.x, m_fixedPosition.y, 0f);
        else if (anchor != null) rt.position = anchor.position;
        UpdateTextElements();
    }

    /// <summary>The pointer leaves the element.</summary>
    public void OnHoverEnd(GameObject go)
    {
        if (m_current == this) HideTooltip();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_hovered = this;
        OnHoverStart(eventData.pointerEnter);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (m_hovered == this) m_hovered = null;
        OnHoverEnd(eventData.pointerEnter);
    }

    public void OnDisable()
    {
        if (m_hovered == this) m_hovered = null;
        if (m_current == this) HideTooltip();
    }

    public static void HideTooltip()
    {
        if (m_tooltip != null) Destroy(m_tooltip);
        m_tooltip = null;
        m_current = null;
    }

    /// <summary>Writes the topic and text (localized) into the shown tooltip object's "Topic" and "Text".</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTextElements()
    {
        if (m_tooltip == null) return;
        Transform topic = Find(m_tooltip.transform, "Topic");
        Transform text = Find(m_tooltip.transform, "Text");
        if (topic != null && topic.GetComponent<TMP_Text>() != null)
            topic.GetComponent<TMP_Text>().text = Localization.instance.Localize(m_topic);
        if (text != null && text.GetComponent<TMP_Text>() != null)
            text.GetComponent<TMP_Text>().text = Localization.instance.Localize(m_text);
    }

    private static Transform Find(Transform root, string name)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child.name == name) return child;
            Transform deeper = Find(child, name);
            if (deeper != null) return deeper;
        }
        return null;
    }

    /// <summary>The plain tooltip: a frame (child 0) holding the "Topic" line over the "Text".</summary>
    public static GameObject DefaultPrefab()
    {
        if (m_defaultPrefab != null) return m_defaultPrefab;
        RectTransform root = GuiBuild.Rect("InventoryTooltip", null);
        root.sizeDelta = new Vector2(300f, 200f);
        root.pivot = new Vector2(0f, 1f);
        Image frame = GuiBuild.Image("Bkg", root, new Color(0f, 0f, 0f, 0.85f));
        frame.raycastTarget = false;
        RectTransform bkg = frame.rectTransform;
        GuiBuild.Stretch(bkg);
        TMP_Text topic = GuiBuild.Text("Topic", bkg, "", 20f);
        topic.raycastTarget = false;
        GuiBuild.PlaceTopLeft(topic.rectTransform, 10f, 8f, 280f, 26f);
        TMP_Text text = GuiBuild.Text("Text", bkg, "", 14f);
        text.raycastTarget = false;
        GuiBuild.PlaceTopLeft(text.rectTransform, 10f, 38f, 280f, 150f);
        m_defaultPrefab = GuiBuild.AsPrefab(root.gameObject);
        return m_defaultPrefab;
    }
}
