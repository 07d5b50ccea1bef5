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

        /// <summary>How far the player walks forward in a second.</summary>
        private static float WalkOneSecond()
        {
            Vector3 start = Player.transform.position;
            Player.SetMoveDir(Vector3.forward);
            EngineLoop.Run(1f);
            Player.SetMoveDir(Vector3.zero);
            return Vector3.Distance(start, Player.transform.position);
        }

        /// <summary>The health the player heals in the seconds, from 10.</summary>
        private static float HealIn(float seconds)
        {
            Player.SetHealth(10f);
            EngineLoop.Run(seconds);
            return Player.GetHealth() - 10f;
        }

        [Fact]
        public void PlayerRunesScaleFoodSpeedCarryStaminaHealingAndFoodTime()
        {
            try
            {
                // The food's 1 health per 10 s comes little by little (after 6 s without damage); off, in one step.
                float walk = WalkOneSecond();
                Run("spawn Raspberry", "use Raspberry", "wait 6");
                Assert.InRange(HealIn(4f), 0.4f * 3.75f / 4f, 0.4f * 4.25f / 4f);
                Set(Plugin.Settings.CuraContinuaDaComida, false);
                Assert.Equal(0f, HealIn(4f));
                Player.m_foodRegenTimer = 9f;
                Assert.Equal(1f, HealIn(2f), 3);
                Plugin.Settings.CuraContinuaDaComida.Value = true;

                Runed("ArmorLeatherChest", "Lif", "Heil", "Bur");
                Runed("ArmorTrollLeatherLegs", "Far", "Sle");
                Runed("CapeLox", "Mun", "And");
                Run("equip ArmorLeatherChest", "equip ArmorTrollLeatherLegs", "equip CapeLox", "wait 1");

                // Lif 12.5 and And 25 scale what the food gives with the base; Bur 25 the carry weight; Far 5 the speed.
                Player.Food food = Player.GetFoods()[0];
                Assert.Equal((25f + food.m_health) * 1.125f, Player.GetMaxHealth(), 3);
                Assert.Equal((50f + food.m_stamina) * 1.25f, Player.GetMaxStamina(), 3);
                Assert.Equal(300f * 1.25f, Player.GetMaxCarryWeight(), 3);
                Assert.Equal(walk * 1.05f, WalkOneSecond(), 2);

                // Sle 12.5 takes its share off running and jumping.
                float stamina = Player.GetStamina();
                Player.Jump();
                Assert.Equal(10f * 0.875f, stamina - Player.GetStamina(), 3);
                float drain = 10f;
                Player.GetSEMan().ModifyRunStaminaDrain(10f, ref drain, Vector3.forward);
                Assert.Equal(10f * 0.875f, drain, 3);

                // Heil heals 1 a second on top of the food, in 0.25 s pulses (a 4 s window takes 3.75 to 4.25 s of it).
                Assert.InRange(HealIn(4f), 1.1f * 3.75f, 1.1f * 4.25f);

                // Mun 25 makes the food last 1.25 times as long, and the HUD shows the longer time.
                float left = food.m_time;
                EngineLoop.Run(10f);
                Assert.InRange(left - food.m_time, 9f / 1.25f, 11f / 1.25f);
                Hud.instance.UpdateFood(Player);
                Assert.Equal(Mathf.CeilToInt(food.m_time * 1.25f / 60f) + "m", Hud.instance.m_foodTime[0].text);
            }
            finally { Reset(); }
        }

        [Fact]
        public void SeidScalesFoodEitrAndEitrRegen()
        {
            try
            {
                Runed("CapeLox", "Seid");
                Run("equip CapeLox");
                Player.m_foods.Add(new Player.Food { m_item = Plain("Raspberry").Clone(), m_eitr = 20f, m_time = 100f });
                Player.GetTotalFoodValue(out _, out _, out float eitr);
                Assert.Equal(20f * 1.125f, eitr, 3);
                float regen = 1f;
                Player.GetSEMan().ModifyEitrRegen(ref regen);
                Assert.Equal(1.125f, regen, 3);
            }
            finally { Reset(); }
        }

        [Fact]
        public void BlindedCreatureLosesItsTargetAttacksAtRandomAndShowsTheIcon()
        {
            try
            {
                RuneValue("Run", 100f);
                Random.InitState(1); // the blind creature's swings are random
                Runed("SwordIron", "Run");
                Run("equip SwordIron");
                var skeleton = (Humanoid)Spawn("Skeleton", 5);
                var ai = skeleton.GetComponent<MonsterAI>();
                Run("wait 0.5");
                Assert.Equal(Player, ai.m_targetCreature);

                Run("hit Skeleton");
                Assert.True(skeleton.GetSEMan().HaveStatusEffect(BlindEffect.Hash));
                // Blind, it swings what it carries in any direction (the player steps out of its reach).
                skeleton.GetInventory().AddItem(Plain("Club").Clone());
                Player.transform.position -= Player.transform.forward * 4f;
                float start = Time.time;
                int attacks = 0, aimed = 0;
                Attack last = null;
                Transform icon = null;
                while (Time.time - start < BlindEffect.Duration - 0.5f)
                {
                    EngineLoop.Frame();
                    Assert.Null(ai.m_targetCreature);
                    if (skeleton.InAttack() && skeleton.m_currentAttack != last)
                    {
                        last = skeleton.m_currentAttack;
                        attacks++;
                        if (Vector3.Angle(skeleton.transform.forward, Player.transform.position - skeleton.transform.position) < 5f) aimed++;
                    }
                    icon = EnemyHud.instance.m_huds[skeleton].m_healthSlow.transform.Find("RdY_BlindIcon");
                    Assert.True(icon != null && icon.gameObject.activeSelf);
                    Assert.False(EnemyHud.instance.m_huds[skeleton].m_alerted.gameObject.activeSelf);
                }
                Assert.InRange(attacks, 4, 8);
                Assert.True(aimed < attacks);

                // When it wears off, the creature finds the player again and the icon goes.
                Run("wait 1");
                Assert.False(skeleton.GetSEMan().HaveStatusEffect(BlindEffect.Hash));
                Assert.Equal(Player, ai.m_targetCreature);
                Assert.False(icon.gameObject.activeSelf);
            }
            finally { Reset(); }
        }

        /// <summary>How far the creature walks forward in a second.</summary>
        private static float Walk(Character creature)
        {
            creature.GetComponent<BaseAI>().enabled = false;
            Vector3 start = creature.transform.position;
            creature.SetMoveDir(Vector3.forward);
            EngineLoop.Run(1f);
            creature.SetMoveDir(Vector3.zero);
            return Vector3.Distance(start, creature.transform.position);
        }

        [Fact]
        public void StunFreezeWoundAndSlowAreRegisteredAndAct()
        {
            try
            {
                foreach (int hash in new[] { SE_RdYHold.StunHash, SE_RdYHold.FreezeHash, SE_RdYWound.Hash, SE_RdYSlow.Hash, BlindEffect.Hash })
                    Assert.NotNull(ObjectDB.instance.GetStatusEffect(hash));

                var skeleton = (Humanoid)Spawn("Skeleton", 3, 10f);
                float walk = Walk(skeleton);
                SE_RdYSlow.Apply(skeleton, 40f);
                Assert.InRange(Walk(skeleton), walk * 0.6f, walk * 0.65f);
                // A weaker slow does not lighten it; it fades over its 10 s.
                SE_RdYSlow.Apply(skeleton, 10f);
                Run("wait 5");
                Assert.InRange(Walk(skeleton), walk * 0.78f, walk * 0.88f);
                Run("wait 5");
                Assert.False(skeleton.GetSEMan().HaveStatusEffect(SE_RdYSlow.Hash));

                // Stunned: it neither walks nor attacks, for the seconds given.
                var club = Plain("Club").Clone();
                skeleton.GetInventory().AddItem(club);
                skeleton.EquipItem(club);
                SE_RdYHold.Apply(skeleton, false, 2f);
                Assert.Equal(0f, Walk(skeleton));
                Assert.False(skeleton.StartAttack(null, false));
                Run("wait 1.1");
                Assert.True(skeleton.StartAttack(null, false));

                // Frozen: the same, and its animation stands still until it thaws.
                var animator = skeleton.GetComponentInChildren<Animator>();
                animator.speed = 1.5f;
                SE_RdYHold.Apply(skeleton, true, 1f);
                Run("wait 0.5");
                Assert.Equal(0f, animator.speed);
                Assert.True(SE_RdYHold.IsFrozen(skeleton));
                Run("wait 1");
                Assert.Equal(1.5f, animator.speed);

                // Wounded: no health comes back for its 5 s, then it heals again.
                skeleton.SetHealth(50f);
                SE_RdYWound.Apply(skeleton);
                Run("wait 4.5");
                Assert.Equal(50f, skeleton.GetHealth());
                Run("wait 2");
                Assert.True(skeleton.GetHealth() > 50f);
            }
            finally { Reset(); }
        }
    }
}
