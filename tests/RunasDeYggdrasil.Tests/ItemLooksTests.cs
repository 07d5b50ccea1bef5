// How the mod's items look in the running world: tooltips and items lying on the ground.
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using RunasDeYggdrasil.Text;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// Item tests sharing the running world; each test ends with Reset() in a finally block so the
    /// inventory and settings are as they were.
    /// </summary>
    [Collection("World")]
    public class ItemLooksTests : ItemsTestBase
    {
        public ItemLooksTests(WorldFixture fixture) : base(fixture)
        {
        }

        /// <summary>Strikes a rune of the mod into the item, as the altar does.</summary>
        private RunewordDefinition Strike(ItemDrop.ItemData item, string rune, RuneTier tier)
        {
            // The rune item is put into the inventory first, because Insert takes it from there.
            // completed is the runeword the rune finishes, or null when none.
            ItemDrop.ItemData runeItem = Give(RuneCatalog.Find(rune).PrefabName(tier));
            Assert.True(RuneInsertion.Insert(Inventory, item, runeItem, null, out RunewordDefinition completed));
            return completed;
        }

        /// <summary>The player drops the item; the drop after its first frame.</summary>
        private ItemDrop DropOnGround(ItemDrop.ItemData item)
        {
            // Drops one of the item; the newest ItemDrop instance is taken as its drop, and one
            // frame runs before the caller looks at it.
            Assert.True(Player.DropItem(Inventory, item, 1));
            ItemDrop drop = ItemDrop.s_instances.Last();
            EngineLoop.Frame();
            return drop;
        }

        [Fact]
        public void ItemsWithRunesShineAndAreNamedInColourOnTheGround()
        {
            try
            {
                // Two empty sockets alone give no beam and leave the ground name uncoloured.
                ItemDrop.ItemData plain = Give("SwordIron");
                SocketData.SetSocketCount(plain, 2);
                ItemDrop drop = DropOnGround(plain);
                Assert.Null(drop.GetComponent<LootBeam>());
                Assert.StartsWith("$item_sword_iron\n", drop.GetHoverText());

                ItemDrop.ItemData magic = Give("SwordIron");
                SocketData.SetSocketCount(magic, 2);
                // One rune finishes no runeword, so Strike returns null.
                Assert.Null(Strike(magic, "Tyr", RuneTier.Comum));
                drop = DropOnGround(magic);
                LootBeam beam = drop.GetComponent<LootBeam>();
                // A sword with one rune gets a beam in the rune's element colour (None for Tyr) at
                // height 2.4, and its name is tinted blue.
                Assert.Equal((RuneColors.Of(RuneElement.None), 2.4f), (beam.m_color, beam.m_height));
                Assert.StartsWith("<color=#5AA2FF>$item_sword_iron</color>\n", drop.GetHoverText());

                ItemDrop.ItemData word = Give("SwordIron");
                SocketData.SetSocketCount(word, 3);
                // Tyr then Val completes Skalmold while one of the three sockets is still empty.
                Strike(word, "Tyr", RuneTier.Comum);
                RunewordDefinition skalmold = Strike(word, "Val", RuneTier.Menor);
                Assert.Equal("Skalmold", skalmold.Id);
                drop = DropOnGround(word);
                beam = drop.GetComponent<LootBeam>();
                // A runeword gives the purple beam, taller at 3.5, and the ground name becomes the
                // runeword's own name in purple.
                Assert.Equal((GroundLooks.Purple, 3.5f), (beam.m_color, beam.m_height));
                Assert.StartsWith("<color=#B65CE8>" + Texts.T(skalmold.NameToken) + "</color>\n", drop.GetHoverText());
            }
            finally { Reset(); }
        }

        [Fact]
        public void InventoryCellsMarkRunewordsRunesRingsAndTheWornItem()
        {
            try
            {
                // Three iron swords: one with empty sockets, one with a rune, one with a runeword.
                ItemDrop.ItemData empty = Give("SwordIron"), runed = Give("SwordIron"), word = Give("SwordIron");
                SocketData.SetSocketCount(empty, 2);
                SocketData.SetSocketCount(runed, 2);
                SocketData.SetSocketCount(word, 2);
                Strike(runed, "Tyr", RuneTier.Comum);
                Strike(word, "Tyr", RuneTier.Comum);
                Strike(word, "Val", RuneTier.Menor);
                // A ring of biome 0 and type 0, and a club that is worn.
                ItemDrop.ItemData ring = Give(Rings.PrefabName(0, 0)), worn = Give("Club");
                Assert.True(Player.EquipItem(worn));
                _world.Execute("inventory");
                // The inventory is opened first, so the ui dump lists its cells as "slot " lines.
                List<string> slots = _world.Execute("ui").Where(l => l.StartsWith("slot ")).ToList();
                // Finds the cell by its "(x,y)" position and returns its bracketed mark, ending at
                // "] in ", or "" for an unmarked cell. For example "slot … (2,0) [equipped frame]
                // in …" gives " [equipped frame]".
                string Marks(ItemDrop.ItemData item)
                {
                    string line = slots.Single(l => l.Contains(" (" + item.m_gridPos.x + "," + item.m_gridPos.y + ")"));
                    return line.Contains(" [") ? line.Substring(line.IndexOf(" [")).Split("] in ")[0] + "]" : "";
                }
                // Empty sockets leave no mark; a runeword shows the bare marker; the worn club
                // shows the equipped frame.
                Assert.Equal(("", " [RdY_PalavraRunica]", " [equipped frame]"), (Marks(empty), Marks(word), Marks(worn)));
                // A cell holding a single rune takes the marker tinted with that rune's element
                // colour, written as HTML hex.
                Assert.Equal(" [RdY_PalavraRunica #" + ColorUtility.ToHtmlStringRGB(RuneColors.Of(RuneElement.None)) + "]", Marks(runed));
                // The ring gets the same marker in its own fixed colour.
                Assert.Equal(" [RdY_PalavraRunica #294CD9]", Marks(ring));
            }
            finally { Reset(); }
        }

        [Fact]
        public void GameTooltipShowsTheSocketsAndRunes()
        {
            try
            {
                // Not carved: how many sockets a chisel can give (an iron sword is of the Swamp: 1 + 2).
                ItemDrop.ItemData sword = Give("SwordIron");
                // Texts.T is called with an inner Texts.T as its argument, so the expected line
                // nests the range text inside the none text.
                Assert.EndsWith("\n\n<color=#9AA6B8>" + Texts.T("runas_tt_none", Texts.T("runas_tt_range", 3)) + "</color>", sword.GetTooltip());

                // Three sockets with one rune: the count line, then the rune's name, tier and
                // effect with its value in "0.##" form.
                SocketData.SetSocketCount(sword, 3);
                Strike(sword, "Tyr", RuneTier.Comum);
                string tip = sword.GetTooltip();
                RuneDefinition tyr = RuneCatalog.Find("Tyr");
                Assert.Contains(Texts.T("runas_tt_sockets", 3, 3), tip);
                Assert.Contains("◆ " + tyr.DisplayName + " (" + Texts.T("runas_tier_Comum") + ")</color> "
                    + Texts.T(tyr.PropertyToken, tyr.Value(RuneTier.Comum).ToString("0.##")), tip);
                // Splitting on n occurrences gives n + 1 parts, so this counts exactly two
                // empty-socket marks.
                Assert.Equal(2, tip.Split("◇").Length - 1);

                Strike(sword, "Val", RuneTier.Menor);
                tip = sword.GetTooltip();
                // After Val the tooltip names Skalmold and shows a sealed line marked with ×.
                Assert.Contains(Texts.T("runas_tt_word", Texts.T("runas_word_Skalmold")), tip);
                Assert.Contains("× " + Texts.T("runas_tt_sealed"), tip);

                // A loose rune: its element and tier, what it does and where it goes.
                tip = Make(tyr.PrefabName(RuneTier.Superior)).GetTooltip();
                Assert.Contains(Texts.T("runas_el_None") + " · " + Texts.T("runas_tier_Superior"), tip);
                Assert.Contains(Texts.T(tyr.PropertyToken, tyr.Value(RuneTier.Superior).ToString("0.##")), tip);
                Assert.Contains(Texts.T("runas_tt_targets", Texts.T(tyr.TargetsToken)), tip);

                // Excluded items get no socket lines.
                Assert.DoesNotContain("\n\n<color=", Make("Wood").GetTooltip());
            }
            finally { Reset(); }
        }
    
        /// <summary>The texts the player's tooltip verb shows on the mod's panel under the pointer.</summary>
        private List<string> Panel(string item)
        {
            // Keeps the hover lines whose object path runs through the mod's RdY_Tooltip panel,
            // and returns the text after the first ": " of each.
            return _world.Execute("tooltip " + item).Where(l => l.StartsWith("hover ") && l.Contains("/RdY_Tooltip/"))
                .Select(l => l.Substring(l.IndexOf(": ") + 2)).ToList();
        }

        [Fact]
        public void TooltipVerbShowsTheModsOwnTooltip()
        {
            try
            {
                ItemDrop.ItemData sword = Give("SwordIron");
                SocketData.SetSocketCount(sword, 3);
                Strike(sword, "Tyr", RuneTier.Comum);
                Strike(sword, "Val", RuneTier.Menor);
                RuneDefinition tyr = RuneCatalog.Find("Tyr");
                List<string> lines = _world.Execute("tooltip SwordIron");
                // The game's own text carries the socket lines too.
                Assert.Contains("tooltip: <color=#7EA9FF>" + Texts.T("runas_tt_sockets", 3, 3) + "</color>", lines);
                // The panel is read while LeftShift is held; the finally block lets go of it even
                // on failure, so no later test sees it held down.
                Input.Hold(KeyCode.LeftShift, true);
                List<string> panel;
                try { panel = Panel("SwordIron"); }
                finally { Input.Hold(KeyCode.LeftShift, false); }
                // The panel's first line is the runeword's name.
                Assert.Equal(Texts.T("runas_word_Skalmold"), panel[0]);
                Assert.Contains("<color=#F2F2F2>" + Texts.T("runas_tt_sockets_title", 3, 3) + "</color>", panel);
                Assert.Contains(panel, l => l.StartsWith("<color=#5AA2FF>Tyr (" + Texts.T("runas_tier_Comum") + ")</color> | ")
                                            && l.Contains(Texts.T(tyr.PropertyToken, tyr.Value(RuneTier.Comum).ToString("0.##"))));
                // The sealed text on the panel begins with a capital letter.
                Assert.Contains("<color=#8A8F98>" + Texts.T("runas_tt_sealed").Substring(0, 1).ToUpper() + Texts.T("runas_tt_sealed").Substring(1) + "</color>", panel);

                Give(tyr.PrefabName(RuneTier.Superior));
                // A loose Superior rune's panel shows its effect in grey.
                Assert.Contains("<color=#C9C9C9>" + Texts.T(tyr.PropertyToken, tyr.Value(RuneTier.Superior).ToString("0.##")) + "</color>", Panel(tyr.PrefabName(RuneTier.Superior)));

                // The chance of a second ring stat is set to 100, so the ring below always rolls
                // two.
                Set(Plugin.Settings.AnelChanceDoisStatus, 100f);
                ItemDrop.ItemData ring = Give(Rings.PrefabName(5, Rings.Magic));
                panel = Panel(ring.m_dropPrefab.name);
                // The damage line shows the ring's strength to one decimal, in orange.
                Assert.Contains("<color=#C9C9C9>" + Texts.T("runas_ring_tt_2", "<color=orange>+" + Rings.DamageOf(ring).ToString("0.0") + "%</color>") + "</color>", panel);
                // Every rolled affix ends its line with its tier in grey.
                foreach (Rings.Affix affix in Rings.Affixes(ring))
                    Assert.Contains(panel, l => l.EndsWith("<color=#8A8F98>(" + Texts.T("runas_ring_tt_tier", affix.Tier) + ")</color></color>"));

                Give(Belts.Lox);
                // The Lox belt's panel gives its slot counts.
                Assert.Contains("<color=#C9C9C9>" + Texts.T("runas_belt_tt_slots", 3, 3) + "</color>", Panel(Belts.Lox));
                // A quality-5 mountain bag: 48 slots, weight halved, and lines for its biome's
                // passives.
                Give("RdY_BolsaMontanha", quality: 5);
                panel = Panel("RdY_BolsaMontanha");
                Assert.Contains("<color=#C9C9C9>" + Texts.T("runas_bag_tt_slots", 48) + "</color>", panel);
                Assert.Contains("<color=#C9C9C9>" + Texts.T("runas_bag_tt_weight", "-50%") + "</color>", panel);
                Assert.Contains(panel, l => l.StartsWith("<color=#C9C9C9>" + Texts.T("runas_bag_passive_1") + " | ")); // its biome's passives
            }
            finally { Reset(); }
        }
    }
}
