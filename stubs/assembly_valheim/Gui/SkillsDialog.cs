// Stands in for the game's SkillsDialog: the window listing the player's skills, one row per skill.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class SkillsDialog : MonoBehaviour
{
    public RectTransform m_listRoot;
    public GameObject m_elementPrefab;
    public float m_spacing = 44f;
    public List<GameObject> m_elements = new List<GameObject>();

    public void Awake()
    {
        if (m_listRoot == null)
        {
            RectTransform panel = GuiBuild.Panel("SkillsFrame", transform, 500f, 600f);
            m_listRoot = GuiBuild.Rect("SkillElements", panel);
            GuiBuild.PlaceTopLeft(m_listRoot, 20f, 20f, 460f, 560f);
        }
        if (m_elementPrefab == null) m_elementPrefab = ElementPrefab();
    }

    /// <summary>A row: "icon", "name", "leveltext", "bonustext", "levelbar" (level out of 100), "currentlevel" (progress).</summary>
    private static GameObject ElementPrefab()
    {
        RectTransform root = GuiBuild.Rect("SkillElement", null);
        root.sizeDelta = new Vector2(460f, 40f);
        root.anchorMin = root.anchorMax = new Vector2(0f, 1f);
        root.pivot = new Vector2(0f, 1f);
        root.gameObject.AddComponent<UITooltip>();
        GuiBuild.PlaceTopLeft(GuiBuild.Image("icon", root, Color.white).rectTransform, 0f, 0f, 36f, 36f);
        GuiBuild.PlaceTopLeft(GuiBuild.Text("name", root, "", 16f).rectTransform, 44f, 0f, 250f, 20f);
        GuiBuild.PlaceTopLeft(GuiBuild.Text("leveltext", root, "", 16f).rectTransform, 300f, 0f, 60f, 20f);
        GuiBuild.PlaceTopLeft(GuiBuild.Text("bonustext", root, "", 16f).rectTransform, 364f, 0f, 60f, 20f);
        foreach (string bar in new[] { "levelbar", "currentlevel" })
        {
            RectTransform rt = GuiBuild.Rect(bar, root);
            GuiBuild.PlaceTopLeft(rt, 44f, bar == "levelbar" ? 24f : 32f, 380f, 6f);
            rt.gameObject.AddComponent<GuiBar>().SetWidth(380f);
        }
        return GuiBuild.AsPrefab(root.gameObject);
    }

    /// <summary>Opens the window with one row per skill of the player: its name, level, bonus and progress.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Player player)
    {
        gameObject.SetActive(true);
        foreach (GameObject e in m_elements) Destroy(e);
        m_elements.Clear();
        if (player == null) return;
        Skills skills = player.GetSkills();
        List<Skills.Skill> list = skills.GetSkillList();
        for (int i = 0; i < list.Count; i++)
        {
            Skills.Skill skill = list[i];
            GameObject element = Instantiate(m_elementPrefab, m_listRoot);
            element.name = "Skill " + skill.m_info.m_skill;
            ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, -i * m_spacing);
            string name = "$skill_" + skill.m_info.m_skill.ToString().ToLowerInvariant();
            element.transform.Find("icon").GetComponent<Image>().sprite = skill.m_info.m_icon;
            element.transform.Find("name").GetComponent<TMP_Text>().text = Localization.instance.Localize(name);
            float level = skill.m_level;
            element.transform.Find("leveltext").GetComponent<TMP_Text>().text = Mathf.FloorToInt(level).ToString();
            float bonus = skills.GetSkillLevel(skill.m_info.m_skill) - level;
            TMP_Text bonusText = element.transform.Find("bonustext").GetComponent<TMP_Text>();
            bool hasBonus = Mathf.Abs(bonus) >= 0.5f;
            bonusText.gameObject.SetActive(hasBonus);
            if (hasBonus) bonusText.text = bonus.ToString("+0;-0");
            element.transform.Find("levelbar").GetComponent<GuiBar>().SetValue(level / 100f);
            float next = skill.GetNextLevelRequirement();
            element.transform.Find("currentlevel").GetComponent<GuiBar>().SetValue(next > 0f ? skill.m_accumulator / next : 0f);
            element.GetComponent<UITooltip>().Set(name, "");
            m_elements.Add(element);
        }
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
