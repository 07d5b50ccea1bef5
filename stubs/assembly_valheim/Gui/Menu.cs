// Stands in for the game's Menu: the in-game pause menu, shown or hidden.
using UnityEngine;

public partial class Menu : MonoBehaviour
{
    private static Menu m_instance;

    public GameObject m_root;

    public void Awake()
    {
        m_instance = this;
        if (m_root == null)
        {
            m_root = GuiBuild.Rect("MenuRoot", transform).gameObject;
            m_root.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_root != null && m_instance.m_root.activeSelf;

    public void Show() => m_root.SetActive(true);

    public void Hide() => m_root.SetActive(false);
}
