// Stands in for the game's MessageHud: the messages shown to the player (top-left feed, centre line, biome banner).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public class MsgData
    {
        public MessageType m_type;
        public string m_text;
        public int m_amount;
        public Sprite m_icon;
        public float m_time;

        public override string ToString() =>
            m_type + ": " + m_text + (m_amount > 0 ? " x" + m_amount : "");
    }

    private static MessageHud m_instance;

    public static MessageHud instance => m_instance;

    /// <summary>Every message shown since the host last cleared the lists, oldest first: in full, and as text lines.</summary>
    public List<MsgData> m_shownMessages = new List<MsgData>();
    public List<string> m_shownTexts = new List<string>();

    /// <summary>The top-left feed as it is on screen now.</summary>
    public List<MsgData> m_msgQeue = new List<MsgData>();

    public MsgData m_centerMessage;

    public float m_messageTime = 4f;
    public float m_biomeFoundTime = 3f;
    public int m_maxLogMessages = 6;

    public TMP_Text m_messageText;
    public TMP_Text m_messageCenterText;
    public TMP_Text m_biomeFoundText;
    public RectTransform m_messageRoot;

    public void Awake()
    {
        m_instance = this;
        if (m_messageRoot == null) Build();
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    private void Build()
    {
        m_messageRoot = GuiBuild.Rect("MessageHud", transform);
        GuiBuild.Stretch(m_messageRoot);
        m_messageText = GuiBuild.Text("TopLeftMessages", m_messageRoot, "", 18f);
        GuiBuild.Place(m_messageText.rectTransform, new Vector2(0f, 1f), new Vector2(20f, -20f), new Vector2(500f, 200f));
        m_messageCenterText = GuiBuild.Text("CenterMessage", m_messageRoot, "", 24f);
        GuiBuild.Place(m_messageCenterText.rectTransform, new Vector2(0.5f, 0.6f), Vector2.zero, new Vector2(800f, 60f));
        m_biomeFoundText = GuiBuild.Text("BiomeFound", m_messageRoot, "", 40f);
        GuiBuild.Place(m_biomeFoundText.rectTransform, new Vector2(0.5f, 0.75f), Vector2.zero, new Vector2(800f, 80f));
        m_biomeFoundText.gameObject.SetActive(false);
        // The messages are shown over the windows but do not take the pointer.
        m_messageText.raycastTarget = m_messageCenterText.raycastTarget = m_biomeFoundText.raycastTarget = false;
    }

    /// <summary>Shows a message: the text is localized; it stays on screen a few seconds and is kept in m_shownMessages.</summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool silent = false, bool priority = false)
    {
        if (text == null) return;
        var msg = new MsgData
        {
            m_type = type,
            m_text = Localization.instance.Localize(text),
            m_amount = amount,
            m_icon = icon,
            m_time = Time.time
        };
        m_shownMessages.Add(msg);
        m_shownTexts.Add(msg.ToString());
        if (type == MessageType.Center)
        {
            m_centerMessage = msg;
        }
        else
        {
            // The same text again adds to the amount of the shown line instead of a new line.
            MsgData same = m_msgQeue.Find(m => m.m_text == msg.m_text && m.m_icon == icon);
            if (same != null && amount > 0)
            {
                same.m_amount += amount;
                same.m_time = msg.m_time;
            }
            else
            {
                m_msgQeue.Add(msg);
                while (m_msgQeue.Count > m_maxLogMessages) m_msgQeue.RemoveAt(0);
            }
        }
        UpdateTexts();
    }

    private float m_biomeShownAt = -100f;

    /// <summary>The texts of the messages shown since the last call, which empties the lists (for the host).</summary>
    public List<string> TakeShownMessages()
    {
        var lines = new List<string>(m_shownTexts);
        m_shownTexts.Clear();
        m_shownMessages.Clear();
        return lines;
    }

    public void Update()
    {
        float now = Time.time;
        bool changed = m_msgQeue.RemoveAll(m => now - m.m_time > m_messageTime) > 0;
        if (m_centerMessage != null && now - m_centerMessage.m_time > m_messageTime)
        {
            m_centerMessage = null;
            changed = true;
        }
        if (m_biomeFoundText != null && m_biomeFoundText.gameObject.activeSelf && now - m_biomeShownAt > m_biomeFoundTime)
            m_biomeFoundText.gameObject.SetActive(false);
        if (changed) UpdateTexts();
    }

    private void UpdateTexts()
    {
        if (m_messageCenterText != null) m_messageCenterText.text = m_centerMessage != null ? m_centerMessage.m_text : "";
        if (m_messageText != null)
        {
            var lines = new List<string>();
            foreach (MsgData m in m_msgQeue) lines.Add(m.m_amount > 0 ? m.m_text + " x" + m.m_amount : m.m_text);
            m_messageText.text = string.Join("\n", lines);
        }
    }
}
