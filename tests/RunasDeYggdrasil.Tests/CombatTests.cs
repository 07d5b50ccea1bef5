// Runes in combat: item stats, the local player's hit effects, resistances, coloured damage numbers, blindness.
using System.Linq;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class CombatTests : CombatTestBase
    {
        public CombatTests(WorldFixture fixture) : base(fixture)
        {
        }

        private static ItemDrop.ItemData Plain(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData;

        [Fact]
        public void SocketedRunesRaiseDamageArmourBlockWeightAndDurability()
        {
            try
            {
                // Four Tyr Superior (25 each): three count whole, the fourth at the reduction factor (0.5).
                ItemDrop.ItemData sword = Runed("SwordIron", "Tyr", "Tyr", "Tyr", "Tyr");
                Assert.Equal(55f * (1f + (25f * 3f + 12.5f) / 100f), sword.GetDamage().m_slash, 3);
                ItemDrop.ItemData chest = Runed("ArmorLeatherChest", "Ham", "Lett", "Smid");
                Assert.Equal(Plain("ArmorLeatherChest").GetArmor() * 1.25f, chest.GetArmor(), 3);
                Assert.Equal(5f * 0.75f, chest.GetWeight(), 3);
                Assert.Equal(400f * 3.5f, chest.GetMaxDurability(), 3);
                ItemDrop.ItemData shield = Runed("ShieldWood", "Skj", "Skj");
                Assert.Equal(10f * 1.5f, shield.GetBlockPower(0f), 3);
                Assert.Equal(10f * 1.5f, shield.GetBlockPowerTooltip(1), 3);

                // The weapon's damage is what a hit deals: a level-3 skeleton (120 health) that sees the player.
                Run("equip SwordIron");
                Character skeleton = Spawn("Skeleton", 3);
                skeleton.GetComponent<BaseAI>().SetAlerted(true);
                Assert.Contains("Skeleton health 120 -> 16.88", Run("hit Skeleton"));
            }
            finally { Reset(); }
        }

        [Fact]
        public void RepeatedRunesCountFromTheStrongestAndTheGlobalCapShrinksEquippedItems()
        {
            try
            {
                // Two full runes; Superior 25, Superior 25, Comum 10 at ×0.5 and Menor 5 at ×0.25.
                Set(Plugin.Settings.RunasComValorCheio, 2);
                ItemDrop.ItemData sword = Runed("SwordIron", "Tyr:Menor", "Tyr", "Tyr:Comum", "Tyr");
                Assert.Equal(25f + 25f + 5f + 1.25f, RuneEffects.LocalValue(sword, "Tyr"), 3);

                // With the global cap on, the equipped items share the rune's cap in proportion: Lett capped at 20
                // by its own entry, 25 + 25 worn.
                Set(Plugin.Settings.TetoGlobalAtivado, true);
                Set(Plugin.Settings.TetosPorRuna, "Lett:20");
                ItemDrop.ItemData chest = Runed("ArmorLeatherChest", "Lett");
                ItemDrop.ItemData legs = Runed("ArmorTrollLeatherLegs", "Lett");
                Assert.Equal(25f, RuneEffects.Value(chest, "Lett"), 3);
                Run("equip ArmorLeatherChest", "equip ArmorTrollLeatherLegs");
                Assert.Equal(10f, RuneEffects.Value(chest, "Lett"), 3);
                Assert.Equal(5f * 0.9f, chest.GetWeight(), 3);
                // A rune without an entry is capped at TetoEmSuperiores (4) Superior ones: 56.25 stays under 100.
                Run("equip SwordIron");
                Assert.Equal(56.25f, RuneEffects.Value(sword, "Tyr"), 3);
                Set(Plugin.Settings.TetoEmSuperiores, 1f);
                Assert.Equal(25f, RuneEffects.Value(sword, "Tyr"), 3);
            }
            finally { Reset(); }
        }

        [Fact]
        public void LocalPlayersHitsCritBlindLeechAndSlow()
        {
            try
            {
                // Odd and Run always fire at 100; Ulf heals 2.5% of the doubled hit.
                RuneValue("Odd", 100f);
                RuneValue("Run", 100f);
                Runed("SwordIron", "Odd", "Run", "Ulf");
                Run("equip SwordIron");
                Player.SetHealth(10f);
                Character skeleton = Spawn("Skeleton", 3);
                skeleton.GetComponent<BaseAI>().SetAlerted(true);
                Shown();
                var output = Run("hit Skeleton");
                Assert.Contains("Skeleton health 120 -> 10", output);
                Assert.Contains("health 10 -> 12.75 (max 25)", output);
                var shown = Shown();
                Assert.Contains("Bonus: " + Texts.T("runas_msg_critical"), shown);
                Assert.Contains("Bonus: " + Texts.T("runas_msg_blind"), shown);
                Assert.True(skeleton.GetSEMan().HaveStatusEffect(BlindEffect.Hash));

                // A spear with Geir slows what it hits by Geir's value.
                Runed("SpearFlint", "Geir");
                Run("equip SpearFlint", "hit Skeleton");
                var slow = Assert.IsType<SE_RdYSlow>(skeleton.GetSEMan().GetStatusEffect(SE_RdYSlow.Hash));
                float speed = 10f;
                slow.ModifySpeed(10f, ref speed, skeleton, Vector3.forward);
                Assert.Equal(10f * 0.75f, speed, 2);
            }
            finally { Reset(); }
        }

        [Fact]
        public void NidJorRagnAndRokRaiseBackstabStaggerAndPush()
        {
            try
            {
                ItemDrop.ItemData sword = Runed("SwordIron", "Nid", "Jor", "Ragn:Menor", "Rok");
                Run("equip SwordIron");
                HitData hit = HitWith(Spawn("Skeleton", 3), sword);
                Assert.Equal(4f * 1.25f, hit.m_backstabBonus, 3);
                Assert.Equal(1f + (25f + 5f) / 100f, hit.m_staggerMultiplier, 3);
                Assert.Equal(30f * 1.25f, hit.m_pushForce, 3);

                // Another's hit is left alone.
                Character other = Spawn("Skeleton");
                var foreign = new HitData { m_backstabBonus = 4f, m_staggerMultiplier = 1f, m_pushForce = 30f };
                foreign.SetAttacker(other);
                Spawn("Skeleton", 3).Damage(foreign);
                Assert.Equal((4f, 1f, 30f), (foreign.m_backstabBonus, foreign.m_staggerMultiplier, foreign.m_pushForce));
            }
            finally { Reset(); }
        }

        /// <summary>The health the player loses to a hit of the type, from full.</summary>
        private float Loss(string type, float amount)
        {
            Player.SetHealth(Player.GetMaxHealth());
            float before = Player.GetHealth();
            Run("hurt " + amount + " " + type);
            return before - Player.GetHealth();
        }

        [Fact]
        public void ResistRunesReduceDamageTakenOfTheirTypeCappedOnceWithTheGlobalCap()
        {
            try
            {
                Run("spawn ArmorLeatherChest", "spawn ArmorTrollLeatherLegs", "equip ArmorLeatherChest", "equip ArmorTrollLeatherLegs");
                float fire = Loss("fire", 10f);
                float blunt = Loss("blunt", 10f);
                Player.UnequipAllItems();
                Player.GetInventory().RemoveAll();

                // Sur 3 × 5 on each piece: each piece takes 15% off, one after the other; blunt is Berg's.
                Runed("ArmorLeatherChest", "Sur", "Sur", "Sur");
                Runed("ArmorTrollLeatherLegs", "Sur", "Sur", "Sur");
                Run("equip ArmorLeatherChest", "equip ArmorTrollLeatherLegs");
                Assert.Equal(fire * 0.85f * 0.85f, Loss("fire", 10f), 3);
                Assert.Equal(blunt, Loss("blunt", 10f), 3);

                // With the global cap on, the 30 worn is summed and capped once, at Sur's 20.
                Set(Plugin.Settings.TetoGlobalAtivado, true);
                Set(Plugin.Settings.TetosPorRuna, "Sur:20");
                Assert.Equal(fire * 0.8f, Loss("fire", 10f), 3);
            }
            finally { Reset(); }
        }

        [Fact]
        public void DamageNumbersAreSplitPerDamageTypeInColours()
        {
            try
            {
                Runed("SwordIron", "Bal");
                Run("equip SwordIron");
                Spawn("Skeleton", 3).GetComponent<BaseAI>().SetAlerted(true);
                Shown();
                Run("hit Skeleton");
                Assert.Equal(new[] { "Normal: 55 <color=#FF6A3D>14</color>" }, Shown());
                // An all-physical hit keeps the game's own number.
                Run("hurt 3 slash");
                Assert.Equal(new[] { "Normal: 3" }, Shown());
                var text = DamageText.instance.m_worldTexts.Last().m_textField;
                Assert.True(text.richText);
            }
            finally { Reset(); }
        }
    }
}
