// Stands in for the game's TextInput: the dialog that asks the player for a line of text (sign text, pin name).
using System;
using UnityEngine;

public partial class TextInput : MonoBehaviour
{
    private static TextInput m_instance;

    public GameObject m_panel;

    /// <summary>What to do with the text when the player accepts it.</summary>
    public Action<string> m_onAccept;

    public void Awake()
    {
        m_instance = this;
        if (m_panel == null)
        {
            m_panel = GuiBuild.Rect("TextInputPanel", transform).gameObject;
            m_panel.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_panel != null && m_instance.m_panel.activeSelf;

    public void Hide()
    {
        m_onAccept = null;
        m_panel.SetActive(false);
    }
}
