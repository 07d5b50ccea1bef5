// Stands in for the game's StoreGui: the trader's shop window, shown or hidden.
using UnityEngine;

public partial class StoreGui : MonoBehaviour
{
    private static StoreGui m_instance;

    public GameObject m_rootPanel;

    public Trader m_trader;

    public void Awake()
    {
        m_instance = this;
        if (m_rootPanel == null)
        {
            m_rootPanel = GuiBuild.Rect("Store", transform).gameObject;
            m_rootPanel.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_rootPanel != null && m_instance.m_rootPanel.activeSelf;

    public void Show(Trader trader)
    {
        m_trader = trader;
        m_rootPanel.SetActive(true);
    }

    public void Hide()
    {
        m_trader = null;
        m_rootPanel.SetActive(false);
    }
}
