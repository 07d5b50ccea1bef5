// Runewords in play: completing one, their hit effects, kill rewards and secondary abilities, the ticker and the effect
// RPCs; attack speed; the player's looks and the weapon glyphs.
using System.Linq;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class RunewordTests : CombatTestBase
    {
        public RunewordTests(WorldFixture fixture) : base(fixture)
        {
        }

        /// <summary>How many objects of the world have a name starting so.</summary>
        private static int Objects(string prefix) => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith(prefix));

        [Fact]
        public void CompletingAWordWritesItAndSealsTheEmptySockets()
        {
            try
            {
                ItemDrop.ItemData sword = Runed("SwordIron", "Tyr");
                SocketData.SetSocketCount(sword, 4);
                InsertPreview preview = RuneInsertion.Preview(sword, RuneCatalog.Find("Odd"));
                Assert.Equal(new[] { "Hofud" }, preview.Paths.Select(w => w.Id));
                Assert.Null(preview.Completes);

                Run("spawn RdY_Runa_Val_Comum");
                ItemDrop.ItemData val = Player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "RdY_Runa_Val_Comum");
                Assert.True(RuneInsertion.Insert(Player.GetInventory(), sword, val, null, out RunewordDefinition done));
                Assert.Equal("Skalmold", done.Id);
                Assert.Equal("Skalmold", RuneInsertion.GetRuneword(sword));
                Assert.Equal(new[] { "Tyr:2", "Val:1", RuneInsertion.Sealed, RuneInsertion.Sealed }, SocketData.GetRunes(sword));
                Assert.False(Player.GetInventory().ContainsItem(val));
                // Sealed, the sword takes no more runes.
                Assert.False(RuneInsertion.Preview(sword, RuneCatalog.Find("Tyr")).CanInsert);
            }
            finally { Reset(); }
        }

        [Fact]
        public void DainsleifBleedsAndWoundsThroughTheTickerAndItsEffectsArrive()
        {
            try
            {
                ItemDrop.ItemData sword = Runed("SwordIron", "Vig", "Tyr", "Eit", "Ulf");
                Assert.Equal("Dainsleif", RuneInsertion.GetRuneword(sword));
                Run("equip SwordIron");
                Character skeleton = Spawn("Skeleton", 10);
                skeleton.GetComponent<BaseAI>().SetAlerted(true);
                int blood = Objects("RdY_Particulas");
                Run("hit Skeleton");
                Assert.True(skeleton.GetSEMan().HaveStatusEffect(SE_RdYWound.Hash));

                // 20% of the weapon's damage each second for 5 s, dealt by the per-frame ticker.
                float bleed = sword.GetDamage().GetTotalDamage() * 0.2f;
                Shown();
                float health = skeleton.GetHealth();
                Run("wait 5.1");
                Assert.Equal(health - 5f * bleed, skeleton.GetHealth(), 2);
                Assert.Equal(5, Shown().Count(t => t.StartsWith("Normal: <color=#E0281E>")));
                // The blood effect of each tick came back through its RPC and was drawn here.
                Assert.True(Objects("RdY_Particulas") > blood);
            }
            finally { Reset(); }
        }

        [Fact]
        public void BjarkisHitFellsAndItsKillRewardComesByTheKillFeed()
        {
            try
            {
                Runed("AxeBerzerkr", "Tyr", "Rok");
                Run("equip AxeBerzerkr");
                Character skeleton = Spawn("Skeleton", 3);
                skeleton.GetComponent<BaseAI>().SetAlerted(true);
                // Bjarki's 5% roll succeeds on this seed's first draw; the drop table's own 10% trophy roll fails.
                Random.InitState(14);
                Shown();
                var output = Run("hit Skeleton");
                Assert.Contains("Skeleton health 120 -> 0 (dead)", output);
                Assert.Contains("Bonus: Bjarki!", Shown());
                // The kill came back to the attacker, whose word dropped the creature's trophy by it.
                Assert.Contains(output, l => l.StartsWith("ground + TrophySkeleton") || l.StartsWith("inventory + TrophySkeleton"));
                Assert.Single(output.Where(l => l.Contains("+ TrophySkeleton")));
            }
            finally { Reset(); }
        }

        [Fact]
        public void MjollnirsSecondaryThrowsTheHammerWhichStrikesAndComesBack()
        {
            try
            {
                ItemDrop.ItemData club = Runed("Club", "Mjo", "Thrym", "Jor");
                Assert.Equal("Mjollnir", RuneInsertion.GetRuneword(club));
                Run("equip Club");
                Character skeleton = Spawn("Skeleton", 10);
                skeleton.GetComponent<BaseAI>().SetAlerted(true);
                float stamina = Player.GetStamina();
                // The secondary attack key, frame by frame, to see the hammer in flight.
                Input.Press(ZInput.GetButtonKey("SecondaryAttack"));
                Shown();
                bool flew = false;
                for (int i = 0; i < 50 && !flew; i++)
                {
                    EngineLoop.Frame();
                    flew = Objects("RdY_ArmaVoando") > 0;
                }
                // The hammer flew (drawn here by the flight's effect RPC); the ability cost its own 20 stamina, and
                // the club's secondary attack was back in place at once.
                Assert.True(flew);
                Assert.Equal(20f, stamina - Player.GetStamina(), 1);
                Assert.Equal("club_secondary", club.m_shared.m_secondaryAttack.m_attackAnimation);
                Run("wait 0.5");
                float total = club.GetDamage().GetTotalDamage();
                // It struck with the weapon's whole damage as lightning, and 30% more on its way back past the skeleton.
                Assert.Equal(new[] { "Normal: <color=#FFD84A>" + Mathf.RoundToInt(total) + "</color>", "Normal: <color=#FFD84A>6.3</color>" }, Shown());
                Assert.Equal(skeleton.GetMaxHealth() - total * 1.3f, skeleton.GetHealth(), 1);
                // Back in hand, it can be thrown again.
                Run("wait 0.5");
                Assert.Contains("attack with Club (secondary)", Run("hit Skeleton secondary"));
            }
            finally { Reset(); }
        }
    }
}
