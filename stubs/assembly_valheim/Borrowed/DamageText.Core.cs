// Stand-in for the game's damage numbers (DamageText), only what the character classes call; the GUI owner's file replaces it.
using System.Collections.Generic;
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

    public static DamageText m_instance;

    public static DamageText instance => m_instance;

    /// <summary>Every text shown ("Normal: 12").</summary>
    public List<string> m_shownTexts = new List<string>();

    public void Awake()
    {
        m_instance = this;
    }

    public void ShowText(TextType type, Vector3 pos, float dmg, bool player = false)
    {
        m_shownTexts.Add(type + ": " + Mathf.CeilToInt(dmg));
    }
}
