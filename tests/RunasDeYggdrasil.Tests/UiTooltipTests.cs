// The mod's item tooltip panel over an inventory slot: its lines, Shift's detail, and the game's text when it fails.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static RunasDeYggdrasil.Tests.UiSteps;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class UiTooltipTests
    {
        private readonly World _world;

        /// <summary>
        /// xUnit injects the collection's shared fixture, and its World is used below to read the
        /// log output.
        /// </summary>
        public UiTooltipTests(WorldFixture fixture) => _world = fixture.World;

        /// <summary>The pointer goes over the item's slot in the open inventory; the tooltip object on screen.</summary>
        private static Transform Hover(ItemDrop.ItemData item)
        {
            // The inventory has to be shown and given a frame to build its grid before the slot
            // element under the item can be entered.
            Gui.Show(null);
            EngineLoop.Frame();
            EventSystem.Enter(Gui.m_playerGrid.GetElement(item.m_gridPos).gameObject);
            // A second frame lets the tooltip appear after the pointer enters, and the shared
            // UITooltip.m_tooltip object is returned.
            EngineLoop.Frame();
            return UITooltip.m_tooltip.transform;
        }

        /// <summary>
        /// Removes rich-text tags, so for example "&lt;b&gt;Attack&lt;/b&gt;" becomes "Attack" and
        /// lines can be compared as plain text.
        /// </summary>
        private static string Plain(string text) => System.Text.RegularExpressions.Regex.Replace(text, "<[^<>]+>", "");

        [Fact]
        public void HoveringASlotShowsTheModsPanelWithShiftDetail()
        {
            Reset();
            try
            {
                ItemDrop.ItemData sword = Give(Local.GetInventory(), "SwordIron", 1, 2, 1);
                // A crafter is set so that the Shift detail view has a crafter line to show.
                sword.m_crafterName = "Bjorn";
                sword.m_crafterID = 7;
                Transform tooltip = Hover(sword);
                Transform panel = tooltip.Find("RdY_Tooltip");
                // Unity UI draws earlier siblings first, so index 0 keeps the panel behind the
                // tooltip's other children.
                Assert.Equal(0, panel.GetSiblingIndex());
                Assert.False(tooltip.Find("Bkg").gameObject.activeSelf); // the game's own text is hidden
                string[] lines = Texts(panel).Select(Plain).ToArray();
                Assert.Equal(new[] { "$item_sword_iron", "One-handed", "Attack", "$inventory_slash: 55", "$item_staminause: 20",
                    "$item_backstab: 4x", "$item_knockback: 30", "Defenses", "$item_parrybonus: 1.5x", "$item_quality: 1",
                    "$item_weight: 1.5", "$item_durability: 100% (200/200)", "Hold Shift for details" }, lines);

                // Shift held: the panel fills again in place with the details (sockets, crafter), without the hint.
                Input.Hold(KeyCode.LeftShift, true);
                EngineLoop.Frame();
                string[] detail = Texts(tooltip.Find("RdY_Tooltip")).Select(Plain).ToArray();
                // Take(9) ends at the parry bonus line, then the sockets line is inserted,
                // Skip(9).Take(3) adds quality, weight and durability, and the shift hint at index
                // 12 is left out before the crafter line.
                Assert.Equal(lines.Take(9).Append("No rune sockets (1 to 3 sockets with a chisel)").Concat(lines.Skip(9).Take(3))
                    .Append("$item_crafter: Bjorn"), detail);
            }
            finally
            {
                // Shift is released here so that later tests do not see it still held.
                Input.Hold(KeyCode.LeftShift, false);
                EventSystem.Exit();
                Reset();
            }
        }

        [Fact]
        public void WhenThePanelFailsTheGamesOwnTextComesBack()
        {
            Reset();
            try
            {
                // A weapon of another kind with no attack data: the panel cannot draw its attack lines.
                ItemDrop.ItemData odd = Make("SwordIron");
                odd.m_shared = new ItemDrop.ItemData.SharedData
                {
                    m_name = "$item_odd", m_description = "An odd blade", m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon, m_attack = null
                };
                Assert.True(Local.GetInventory().AddItem(odd, 1, 3, 1));
                // Hover uses the item's grid position, so the item is read back from slot (3, 1)
                // as the inventory holds it.
                odd = Local.GetInventory().GetItemAt(3, 1);
                // This drains the earlier log output, so the next TakeOutput holds only what the
                // hover wrote.
                _world.TakeOutput();
                Transform tooltip = Hover(odd);
                Assert.Null(tooltip.Find("RdY_Tooltip"));
                Assert.True(tooltip.Find("Bkg").gameObject.activeSelf);
                Assert.Equal("$item_odd", Texts(tooltip)[0]);
                var warnings = _world.TakeOutput();
                Assert.NotEmpty(warnings);
                // Every captured line must be that warning, which shows the failure is logged and
                // the game's own text is shown in its place.
                Assert.All(warnings, line => Assert.StartsWith("[Warning] Tooltip própria falhou: System.NullReferenceException", line));
            }
            finally
            {
                EventSystem.Exit();
                Reset();
            }
        }
    
        [Fact]
        public void WithTheOwnTooltipOptionOffTheGamesTooltipShows()
        {
            Reset();
            try
            {
                // Settings are global, so the option is switched back on in finally even when an
                // assertion fails.
                Plugin.Settings.TooltipPropria.Value = false;
                Transform tooltip = Hover(Give(Local.GetInventory(), "SwordIron", 1, 2, 1));
                Assert.Null(tooltip.Find("RdY_Tooltip"));
                Assert.True(tooltip.Find("Bkg").gameObject.activeSelf);
                Assert.Equal("$item_sword_iron", Texts(tooltip)[0]);
            }
            finally
            {
                Plugin.Settings.TooltipPropria.Value = true;
                EventSystem.Exit();
                Reset();
            }
        }
    }
}
