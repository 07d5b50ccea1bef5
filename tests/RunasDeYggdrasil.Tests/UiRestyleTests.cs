// The build menu's and the build HUD's restyle, and the skills dialog's bonus column.
using System.Linq;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RunasDeYggdrasil.Tests.UiSteps;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class UiRestyleTests
    {
        private readonly World _world;

        public UiRestyleTests(WorldFixture fixture) => _world = fixture.World;

        /// <summary>
        /// Each test both opens and ends with Reset, and the finally block also runs when an
        /// assertion fails, so the next test in the collection does not start from whatever this
        /// one left behind.
        /// </summary>
        [Fact]
        public void TheBuildMenuAndTheBuildHudWearTheModsLook()
        {
            Reset();
            try
            {
                // The hammer must be equipped before the key press, because that key opens the
                // build menu only with the hammer in hand.
                Assert.True(Local.EquipItem(Give(Local.GetInventory(), "Hammer", 1, 0, 0)));
                Key(KeyCode.Mouse1); // the build menu key, hammer in hand
                BuildUi menu = BuildUi.instance;
                Assert.True(BuildUi.IsVisible());
                Transform root = menu.m_root.transform;

                Image panel = root.Find("Background").GetComponent<Image>();
                // Assert.Same compares references, so RoundedSprite must hand back one shared
                // sprite instance for the build menu and the equipment panel alike.
                Assert.Same(EquipmentPanel.RoundedSprite(), panel.sprite);
                Assert.Equal(ItemTooltip.Background, panel.color);
                Assert.All(menu.m_tabs, tab => Assert.NotNull(tab.GetComponent<CraftTabs>()));
                // fontStyle is a flags value, so the mask tests only the UpperCase bit and lets
                // bold or other flags stay set.
                Assert.True((menu.m_tabs[0].GetComponentInChildren<TMP_Text>().fontStyle & FontStyles.UpperCase) != 0);
                Image border = root.Find("TabBorder").GetComponent<Image>();
                // The game's tab border image is switched off rather than removed, and the child
                // line object checked below draws in its place.
                Assert.False(border.enabled);
                Assert.NotNull(border.transform.Find("RdY_Linha"));
                Assert.NotNull(menu.m_searchField.transform.Find("RdY_Linha"));
                Assert.Equal(new Color(0.85f, 0.66f, 0.36f, 0.55f), menu.m_scrollbar.handleRect.GetComponent<Image>().color);
                Assert.All(menu.m_pieceButtons, b => Assert.NotNull(b.transform.Find("RdY_Borda")));
                // The tag filters' "on" face is dark gold, and a tab switch styles the new piece buttons too.
                Assert.All(menu.m_tagButtons, t => Assert.Equal(new Color(0.32f, 0.24f, 0.11f, 1f), t.m_toggledOnObject.GetComponent<Image>().color));
                // A tab switch rebuilds m_pieceButtons, so checking the borders again shows that
                // the restyle also runs on each rebuild and not only when the menu first opens.
                Click(menu.m_tabs.Last().gameObject);
                // Without this check, Assert.All on an empty button list would pass without
                // testing anything.
                Assert.NotEmpty(menu.m_pieceButtons);
                Assert.All(menu.m_pieceButtons, b => Assert.NotNull(b.transform.Find("RdY_Borda")));

                // Picking a piece: the HUD's build panel, its description smaller, requirement names sized to fit.
                Click(menu.m_pieceButtons[0].gameObject);
                // Picking a piece has to close the menu before the HUD's build panel is checked.
                Assert.False(BuildUi.IsVisible());
                Hud hud = Hud.instance;
                Assert.True(hud.m_buildHud.activeSelf);
                // 14 times 0.85 is 11.9, compared to 3 decimal places so float rounding does not
                // fail the test.
                Assert.Equal(14f * 0.85f, hud.m_pieceDescription.fontSize, 3);
                TMP_Text name = hud.m_requirementItems[0].transform.Find("res_name").GetComponent<TMP_Text>();
                Assert.True(name.enableAutoSizing);
                Assert.Equal(8f, name.fontSizeMin);
                Assert.Equal(10.5f, name.fontSizeMax);
            }
            finally
            {
                // If an assertion failed while the menu was open, it is closed here before Reset.
                if (BuildUi.IsVisible()) BuildUi.instance.CloseBuildMenu();
                Reset();
            }
        }

        [Fact]
        public void TheSkillsBonusIsTheLevelOverTheWholeBaseLevel()
        {
            Reset();
            Skills skills = Local.GetSkills();
            // The skill levels are copied first because the skills object belongs to the shared
            // world, and the finally block puts them back.
            var saved = skills.m_skillData.ToDictionary(p => p.Key, p => p.Value.m_level);
            var raise = ScriptableObject.CreateInstance<SE_Stats>();
            raise.name = raise.m_name = "SkillRaise";
            raise.m_skillLevel = Skills.SkillType.Swords;
            raise.m_skillLevelModifier = 5f;
            try
            {
                // The expected values follow from these numbers: Swords shows its whole level 20,
                // and 20.7 plus the +5 modifier is 25.7, which is 5.7 above 20 and is shown as
                // "+6".
                skills.GetSkill(Skills.SkillType.Swords).m_level = 20.7f;
                // Axes keeps a fractional level of 10.6 but gets no modifier, so its bonus column
                // must stay hidden even though its level is not a whole number.
                skills.GetSkill(Skills.SkillType.Axes).m_level = 10.6f;
                Local.GetSEMan().AddStatusEffect(raise);
                Gui.Show(null);
                // A frame has to pass so the opened inventory lays out its buttons before one of
                // them is clicked.
                EngineLoop.Frame();
                Click(ButtonLabelled(Gui.m_player, "$inventory_skills"));
                Transform list = Gui.m_skillsDialog.m_listRoot;
                Transform swords = list.Find("Skill Swords");
                Assert.Equal("20", swords.Find("leveltext").GetComponent<TMP_Text>().text);
                Assert.Equal("+6", swords.Find("bonustext").GetComponent<TMP_Text>().text); // 25.7 over 20
                Assert.False(list.Find("Skill Axes/bonustext").gameObject.activeSelf); // no bonus: the column stays empty
            }
            finally
            {
                Local.GetSEMan().RemoveStatusEffect(raise);
                // Iterating over a ToList copy allows entries to be removed from the dictionary
                // inside the loop, and any skill that is missing from the saved copy is dropped.
                foreach (Skills.SkillType type in skills.m_skillData.Keys.ToList())
                {
                    if (saved.TryGetValue(type, out float level)) skills.m_skillData[type].m_level = level;
                    else skills.m_skillData.Remove(type);
                }
                Gui.m_skillsDialog.OnClose();
                Reset();
                // The status effect object is destroyed only after it has been removed from the
                // player.
                Object.Destroy(raise);
            }
        }
    }
}
