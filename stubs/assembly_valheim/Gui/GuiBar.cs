// Stands in for the game's GuiBar: a fill bar (health, durability) whose fill width follows its value.
using UnityEngine;
using UnityEngine.UI;

public partial class GuiBar : MonoBehaviour
{
    /// <summary>The fill, a child whose width is value × m_width.</summary>
    public RectTransform m_bar;

    public float m_width;
    public float m_value = 1f;
    public Color m_originalColor = Color.white;
    public bool m_colorSaved;

    public void Awake()
    {
        if (m_bar == null)
        {
            Image fill = GuiBuild.Image("bar", transform, Color.green);
            m_bar = fill.rectTransform;
            m_bar.anchorMin = new Vector2(0f, 0f);
            m_bar.anchorMax = new Vector2(0f, 1f);
            m_bar.pivot = new Vector2(0f, 0.5f);
        }
        if (m_width <= 0f)
        {
            var own = transform as RectTransform;
            m_width = own != null && own.rect.width > 0f ? own.rect.width : m_bar.sizeDelta.x;
        }
        SaveColor();
        Apply();
    }

    public void SetValue(float value)
    {
        m_value = Mathf.Clamp01(value);
        Apply();
    }

    public float GetValue() => m_value;

    public void SetWidth(float width)
    {
        m_width = width;
        Apply();
    }

    public void SetColor(Color color)
    {
        SaveColor();
        Image image = m_bar != null ? m_bar.GetComponent<Image>() : null;
        if (image != null) image.color = color;
    }

    public void ResetColor()
    {
        if (m_colorSaved) SetColor(m_originalColor);
    }

    private void SaveColor()
    {
        if (m_colorSaved || m_bar == null) return;
        Image image = m_bar.GetComponent<Image>();
        if (image == null) return;
        m_originalColor = image.color;
        m_colorSaved = true;
    }

    private void Apply()
    {
        if (m_bar == null) return;
        m_bar.sizeDelta = new Vector2(m_width * m_value, m_bar.sizeDelta.y);
    }
}
