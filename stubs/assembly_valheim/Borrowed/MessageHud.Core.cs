// Stand-in for the game's message display (MessageHud), only what Player.Message calls; the GUI owner's file replaces it.
using System.Collections.Generic;
using UnityEngine;

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud m_instance;

    public static MessageHud instance => m_instance;

    /// <summary>Every message shown, oldest first ("TopLeft: text").</summary>
    public List<string> m_shownTexts = new List<string>();

    public void Awake()
    {
        m_instance = this;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool silent = false)
    {
        if (text != null) m_shownTexts.Add(type + ": " + text + (amount > 0 ? " x" + amount : ""));
    }
}
