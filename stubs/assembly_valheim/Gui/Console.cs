// Stands in for the game's Console: the terminal the player opens with F5, where the mod's commands run and print.
using UnityEngine;

public partial class Console : Terminal
{
    private static Console m_instance;

    public static Console instance => m_instance;

    /// <summary>Whether the console window is open.</summary>
    public bool m_visible;

    public GameObject m_chatWindow;

    public void Awake()
    {
        m_instance = this;
        if (m_chatWindow == null)
        {
            m_chatWindow = new GameObject("ConsoleWindow", typeof(RectTransform));
            m_chatWindow.transform.SetParent(transform, false);
            m_chatWindow.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_visible;

    /// <summary>Appends a line to the console's output.</summary>
    public void Print(string text) => AddString(text);
}
