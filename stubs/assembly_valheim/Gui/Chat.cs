// Stands in for the game's Chat: a terminal whose input field can have the keyboard focus.
using UnityEngine;

public partial class Chat : Terminal
{
    private static Chat m_instance;

    public static Chat instance => m_instance;

    public void Awake()
    {
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

}
