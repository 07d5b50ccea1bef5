// Stands in for the game's DamageText: the numbers and words that pop up in the world where a hit lands.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class DamageText : MonoBehaviour
{
    public enum TextType
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Heal,
        TooHard,
        Blocked,
        Bonus
    }

    public class WorldTextInstance
    {
        public Vector3 m_worldPos;
        public GameObject m_gameObject;
        public TMP_Text m_textField;
        public TextType m_type;
        public string m_text;
        public float m_timer;
    }

    private static DamageText m_instance;

    public static DamageText instance => m_instance;

    public float m_textDuration = 1.5f;
    public float m_riseSpeed = 1f;
    public GameObject m_worldTextBase;

    /// <summary>The texts on screen now.</summary>
    public List<WorldTextInstance> m_worldTexts = new List<WorldTextInstance>();

    /// <summary>Every text shown since the host last cleared the list ("Type: text").</summary>
    public List<string> m_shownTexts = new List<string>();

    public void Awake()
    {
        m_instance = this;
        if (m_worldTextBase == null)
        {
            TMP_Text text = GuiBuild.Text("WorldText", null, "", 20f);
            text.rectTransform.sizeDelta = new Vector2(200f, 30f);
            m_worldTextBase = GuiBuild.AsPrefab(text.gameObject);
        }
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    /// <summary>A number: the damage (or healing) done.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText(TextType type, Vector3 pos, float dmg, bool player = false)
    {
        string text;
        switch (type)
        {
            case TextType.Immune:
                text = "$msg_immune";
                break;
            case TextType.TooHard:
                text = "$msg_toohard";
                break;
            case TextType.Blocked:
                text = "$msg_blocked: " + Mathf.CeilToInt(dmg).ToString(CultureInfo.InvariantCulture);
                break;
            case TextType.Heal:
                text = "+" + Mathf.CeilToInt(dmg).ToString(CultureInfo.InvariantCulture);
                break;
            default:
                text = Mathf.CeilToInt(dmg).ToString(CultureInfo.InvariantCulture);
                break;
        }
        AddInworldText(type, pos, Distance(pos), dmg, text, player);
    }

    /// <summary>A word or any text.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText(TextType type, Vector3 pos, string text, bool player = false)
    {
        AddInworldText(type, pos, Distance(pos), 0f, text, player);
    }

    private static float Distance(Vector3 pos) =>
        GameCamera.instance != null ? Vector3.Distance(GameCamera.instance.transform.position, pos) : 0f;

    /// <summary>Puts the text in the world at the point; it rises and goes after m_textDuration.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddInworldText(TextType type, Vector3 pos, float distance, float dmg, string text, bool mySelf)
    {
        var go = Instantiate(m_worldTextBase, transform);
        var instance = new WorldTextInstance
        {
            m_worldPos = pos,
            m_gameObject = go,
            m_textField = go.GetComponent<TMP_Text>(),
            m_type = type,
            m_text = Localization.instance.Localize(text),
            m_timer = 0f
        };
        instance.m_textField.text = instance.m_text;
        instance.m_textField.color = ColorOf(type, mySelf);
        go.transform.position = pos;
        m_worldTexts.Add(instance);
        m_shownTexts.Add(type + ": " + instance.m_text);
    }

    public static Color ColorOf(TextType type, bool mySelf)
    {
        switch (type)
        {
            case TextType.Heal: return new Color(0.5f, 1f, 0.5f);
            case TextType.Weak: return new Color(1f, 0.9f, 0.3f);
            case TextType.Resistant: return new Color(0.6f, 0.6f, 0.6f);
            case TextType.Immune:
            case TextType.TooHard:
            case TextType.Blocked: return new Color(0.8f, 0.8f, 0.8f);
            case TextType.Bonus: return new Color(1f, 0.6f, 0.2f);
            default: return mySelf ? new Color(1f, 0.3f, 0.3f) : Color.white;
        }
    }

    public void LateUpdate()
    {
        float dt = Time.deltaTime;
        for (int i = m_worldTexts.Count - 1; i >= 0; i--)
        {
            WorldTextInstance t = m_worldTexts[i];
            t.m_timer += dt;
            if (t.m_timer >= m_textDuration)
            {
                Destroy(t.m_gameObject);
                m_worldTexts.RemoveAt(i);
                continue;
            }
            t.m_worldPos += Vector3.up * (m_riseSpeed * dt);
            if (t.m_gameObject != null) t.m_gameObject.transform.position = t.m_worldPos;
        }
    }
}
