// Stands in for the game's EnemyHud: the name and health bar over each creature near the player.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public BaseAI m_ai;
        public GameObject m_gui;
        public RectTransform m_healthRoot;
        public GuiBar m_healthFast;
        public GuiBar m_healthSlow;
        public TMP_Text m_name;
        public TMP_Text m_level;
        public RectTransform m_alerted;
        public RectTransform m_aware;
        public float m_hoverTimer;
    }

    private static EnemyHud m_instance;

    public static EnemyHud instance => m_instance;

    public GameObject m_baseHud;
    public RectTransform m_hudRoot;
    public float m_maxShowDistance = 30f;

    public Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    public void Awake()
    {
        m_instance = this;
        if (m_hudRoot == null)
        {
            m_hudRoot = GuiBuild.Rect("huds", transform);
            GuiBuild.Stretch(m_hudRoot);
        }
        if (m_baseHud == null) m_baseHud = BaseHud();
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    /// <summary>One hud: "Name", "Level", "Health" (with "health_fast" and "health_slow" bars), "Alerted", "Aware".</summary>
    private static GameObject BaseHud()
    {
        RectTransform root = GuiBuild.Rect("EnemyHud", null);
        root.sizeDelta = new Vector2(160f, 40f);
        TMP_Text name = GuiBuild.Text("Name", root, "", 14f);
        GuiBuild.PlaceTopLeft(name.rectTransform, 0f, 0f, 160f, 18f);
        TMP_Text level = GuiBuild.Text("Level", root, "", 12f);
        GuiBuild.PlaceTopLeft(level.rectTransform, 0f, 34f, 160f, 14f);
        RectTransform health = GuiBuild.Rect("Health", root);
        GuiBuild.PlaceTopLeft(health, 0f, 20f, 160f, 10f);
        foreach (string bar in new[] { "health_slow", "health_fast" })
        {
            RectTransform rt = GuiBuild.Rect(bar, health);
            GuiBuild.Stretch(rt);
            GuiBar gb = rt.gameObject.AddComponent<GuiBar>();
            gb.m_bar.GetComponent<Image>().color = bar == "health_fast" ? new Color(0.8f, 0.1f, 0.1f) : new Color(1f, 0.9f, 0.6f);
            gb.SetWidth(160f);
        }
        GuiBuild.PlaceTopLeft(GuiBuild.Image("Alerted", root, Color.red).rectTransform, 164f, 0f, 12f, 18f);
        GuiBuild.PlaceTopLeft(GuiBuild.Image("Aware", root, Color.yellow).rectTransform, 164f, 0f, 12f, 18f);
        return GuiBuild.AsPrefab(root.gameObject);
    }

    /// <summary>Makes sure the creature has a hud (kept while it is near and alive).</summary>
    public void ShowHud(Character c, bool isMount = false)
    {
        if (c == null) return;
        if (m_huds.TryGetValue(c, out HudData existing))
        {
            existing.m_hoverTimer = 0f;
            return;
        }
        GameObject gui = Instantiate(m_baseHud, m_hudRoot);
        gui.name = "EnemyHud " + c.name;
        Transform health = gui.transform.Find("Health");
        var hud = new HudData
        {
            m_character = c,
            m_ai = c.GetComponent<BaseAI>(),
            m_gui = gui,
            m_healthRoot = (RectTransform)health,
            m_healthFast = health.Find("health_fast").GetComponent<GuiBar>(),
            m_healthSlow = health.Find("health_slow").GetComponent<GuiBar>(),
            m_name = gui.transform.Find("Name").GetComponent<TMP_Text>(),
            m_level = gui.transform.Find("Level").GetComponent<TMP_Text>(),
            m_alerted = (RectTransform)gui.transform.Find("Alerted"),
            m_aware = (RectTransform)gui.transform.Find("Aware"),
        };
        m_huds[c] = hud;
    }

    public void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c == null || c == player || c.IsDead()) continue;
                if (Vector3.Distance(c.transform.position, player.transform.position) <= m_maxShowDistance) ShowHud(c);
            }
        }
        UpdateHuds(player, Time.deltaTime);
    }

    /// <summary>Fills every hud from its creature; drops those whose creature died, went away or is gone.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHuds(Player player, float dt)
    {
        var gone = new List<Character>();
        foreach (KeyValuePair<Character, HudData> pair in m_huds)
        {
            Character c = pair.Key;
            HudData hud = pair.Value;
            if (c == null || c.IsDead() || player == null
                || Vector3.Distance(c.transform.position, player.transform.position) > m_maxShowDistance)
            {
                gone.Add(c);
                continue;
            }
            hud.m_hoverTimer += dt;
            hud.m_name.text = Localization.instance.Localize(c.m_name);
            int stars = c.GetLevel() - 1;
            hud.m_level.text = stars > 0 ? new string('*', stars) : "";
            float health = c.GetHealthPercentage();
            hud.m_healthFast.SetValue(health);
            hud.m_healthSlow.SetValue(Mathf.Max(health, hud.m_healthSlow.GetValue() - dt * 0.5f));
            bool alerted = hud.m_ai != null && hud.m_ai.IsAlerted();
            bool aware = !alerted && hud.m_ai is MonsterAI monster && monster.m_targetCreature != null;
            hud.m_alerted.gameObject.SetActive(alerted);
            hud.m_aware.gameObject.SetActive(aware);
            hud.m_gui.transform.position = c.transform.position + Vector3.up * 2f;
        }
        foreach (Character c in gone)
        {
            if (m_huds.TryGetValue(c, out HudData hud) && hud.m_gui != null) Destroy(hud.m_gui);
            m_huds.Remove(c);
        }
    }
}
