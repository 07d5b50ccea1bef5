// Runewords in play: completing one, their hit effects, kill rewards and secondary abilities, the ticker and the effect
// RPCs; movement, the spear and the summons; attack speed; the player's looks and the weapon glyphs.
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
                ItemDrop.ItemData axe = Runed("AxeBerzerkr", "Tyr", "Rok");
                Run("equip AxeBerzerkr");
                Character skeleton = Spawn("Skeleton", 3);
                // Bjarki's 5% roll succeeds on this seed's first draw; the drop table's own 10% trophy roll fails.
                Random.InitState(14);
                Shown();
                HitWith(skeleton, axe);
                Assert.True(skeleton.IsDead());
                Assert.Contains("Bonus: Bjarki!", Shown());
                // The kill came back to the attacker by the kill feed, and the word dropped the creature's trophy,
                // which the player picks up.
                Assert.Contains(Run("wait 1"), l => l.StartsWith("inventory + TrophySkeleton"));
                Assert.Equal(1, Player.GetInventory().CountItems("$item_trophy_skeleton"));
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

        /// <summary>The player's key of the game's button pressed (with full stamina), then that many seconds of frames.</summary>
        private static void Press(string button, float seconds)
        {
            Player.m_stamina = Player.GetMaxStamina();
            Input.Press(ZInput.GetButtonKey(button));
            EngineLoop.Run(seconds);
        }

        /// <summary>How far the player stands from the creature, on the ground's plane.</summary>
        private static float Apart(Character c) => Vector3.ProjectOnPlane(Player.transform.position - c.transform.position, Vector3.up).magnitude;

        [Fact]
        public void JotunbanisSwingInTheAirClingsToTheEnemyForThreeBlowsThenLeapsOff()
        {
            try
            {
                ItemDrop.ItemData club = Runed("Club", "Jor", "Mjo", "Rok", "Vig");
                Run("equip Club");
                Character skeleton = Spawn("Skeleton", 10, 2.5f);
                float blow = club.GetDamage().GetTotalDamage();
                // A jump, then the attack key in the air, 2.5 m short of the skeleton: the player clings to its side
                // (half its width and 0.35 m away) and stays there for three blows, the last of double damage.
                Press("Jump", 0.2f);
                Shown();
                Press("Attack", 0.7f);
                Assert.InRange(Apart(skeleton), 0.8f, 0.9f);
                Press("Attack", 0.7f);
                Press("Attack", 0.6f);
                Assert.InRange(Apart(skeleton), 0.8f, 0.9f);
                Assert.Equal(new[] { blow, blow, 2f * blow }.Select(d => "Normal: " + Mathf.CeilToInt(d)), Shown());
                // Then it springs off up and away, and lands clear of it.
                float top = 0f;
                for (int i = 0; i < 75; i++)
                {
                    EngineLoop.Frame();
                    top = Mathf.Max(top, Player.transform.position.y);
                }
                Assert.True(top > 1f && Player.IsOnGround());
                Assert.InRange(Apart(skeleton), 1.5f, 2f);
                // Once used, the word waits a minute from when it let go.
                Press("Jump", 0.2f);
                Press("Attack", 0f);
                Assert.Contains("TopLeft: Jötunbani: ready in 59 s", Run("wait 1"));
            }
            finally { Reset(); }
        }

        [Fact]
        public void LaevateinnsRealmLeapsBehindTheEnemyForAStabPerDaggerThenHopsBackToKneel()
        {
            try
            {
                RuneValue("Run", 0f);
                Random.InitState(1); // the daggers' critical hits
                Runed("KnifeSkollAndHati", "Nid", "Run", "Odd", "Hra");
                Run("equip KnifeSkollAndHati");
                Character skeleton = Spawn("Skeleton", 20);
                // The realm needs daggers; each attack that hits gathers one.
                Assert.Contains("TopLeft: " + Texts.T("runas_msg_no_daggers"), Run("hit Skeleton secondary"));
                Run("hit Skeleton", "hit Skeleton");
                Assert.Equal(2, Player.m_nview.GetZDO().GetInt(RunewordEffects.KeyDaggers, 0));
                Assert.Contains("TopLeft: " + Texts.T("runas_msg_realm_on"), Run("hit Skeleton secondary"));
                Assert.False(skeleton.GetComponent<BaseAI>().CanSeeTarget(Player));

                // A stab in the realm: the player flips over to the skeleton, clings to it and stabs once more per
                // dagger, spending them.
                Press("Attack", 0f);
                float top = 0f;
                for (int i = 0; i < 100 && Player.m_nview.GetZDO().GetInt(RunewordEffects.KeyDaggers, 0) > 0; i++)
                {
                    EngineLoop.Frame();
                    top = Mathf.Max(top, Player.transform.position.y);
                }
                Assert.True(top > 1.5f);
                Assert.True(Apart(skeleton) < 1.2f);
                // Then the realm ends, and the player hops 3 m back from the skeleton's edge to kneel a moment.
                Vector3 from = skeleton.transform.position;
                for (int i = 0; i < 100 && !Player.InEmote(); i++)
                {
                    if (Player.m_nview.GetZDO().GetBool(RunewordEffects.KeyShadow)) from = skeleton.transform.position;
                    EngineLoop.Frame();
                }
                Assert.Equal("kneel", Player.m_emote);
                Assert.InRange(Vector3.ProjectOnPlane(Player.transform.position - from, Vector3.up).magnitude, 3.3f, 3.7f);
                Assert.Contains("TopLeft: " + Texts.T("runas_msg_realm_off"), Run("wait 1.3"));
                Assert.False(Player.InEmote());
                Assert.True(skeleton.GetComponent<BaseAI>().CanSeeTarget(Player));
            }
            finally { Reset(); }
        }

        [Fact]
        public void GeirskogulsThrownSpearPiercesTheTwoBehindAndComesBackToHand()
        {
            try
            {
                ItemDrop.ItemData spear = Runed("SpearFlint", "Geir", "Gung");
                Run("equip SpearFlint");
                Character[] line = { Spawn("Skeleton", 10, 3f), Spawn("Skeleton", 10, 5f), Spawn("Skeleton", 10, 7f) };
                GameObject hand = Player.m_visEquipment.m_rightItemInstance;
                Shown();
                // The throw: the spear leaves the hand (it is kept, not spent) and strikes the first skeleton; the two
                // behind it on its line take the same.
                Press("SecondaryAttack", 0.5f);
                Assert.False(hand.activeSelf);
                Assert.True(Player.IsItemEquiped(spear));
                Run("wait 0.5");
                string strike = "Normal: " + Mathf.CeilToInt(spear.GetDamage().GetTotalDamage());
                Assert.Equal(new[] { strike, strike, strike }, Shown());
                // It flew back to the hand; none lies on the ground.
                Assert.True(hand.activeSelf);
                Assert.DoesNotContain(ItemDrop.s_instances, d => d != null && d.m_itemData.m_shared.m_name == spear.m_shared.m_name);
            }
            finally { Reset(); }
        }

        /// <summary>The live summons of the prefab.</summary>
        private static List<Character> Summoned(string prefab) =>
            Character.GetAllCharacters().Where(c => c != null && Utils.GetPrefabName(c.gameObject) == prefab).ToList();

        [Fact]
        public void UlfhedinnsWolfAndNiflhelsSkeletonsFightForThePlayerAndGoInTime()
        {
            try
            {
                // Úlfheðinn: the tenth hit in a row calls a spectral wolf at the player's back, on its side.
                ItemDrop.ItemData axe = Runed("AxeIron", "Ulf", "Heil", "Hra");
                Run("equip AxeIron");
                Character enemy = Spawn("Skeleton", 30);
                for (int i = 0; i < 10; i++)
                {
                    Assert.Empty(Summoned(Summons.Wolf));
                    Player.m_stamina = Player.GetMaxStamina();
                    Run("hit Skeleton");
                }
                Character wolf = Summoned(Summons.Wolf).Single();
                Assert.True(wolf.IsTamed());
                Assert.True(Vector3.Dot(wolf.transform.position - Player.transform.position, Player.transform.forward) < 0f);
                // It goes for the enemy, and its bite deals half the axe's damage.
                Run("wait 0.1");
                Assert.Same(enemy, wolf.GetComponent<MonsterAI>().m_targetCreature);
                var bite = new HitData { m_point = enemy.GetCenterPoint() };
                bite.m_damage.m_slash = 100f;
                bite.SetAttacker(wolf);
                float health = enemy.GetHealth();
                enemy.Damage(bite);
                Assert.Equal(axe.GetDamage().GetTotalDamage() * 0.5f, health - enemy.GetHealth(), 2);

                // Niflhel: the secondary raises three black skeletons around the player, on its side and following it;
                // they fight the enemy with what they carry (a club, 12 a blow) and drink the life they take.
                Runed("StaffSkeleton", "Ond", "Eit", "Ulf", "Seid", "Run", "Vig");
                Run("equip StaffSkeleton");
                Player.m_maxEitr = Player.m_eitr = 50f;
                Press("SecondaryAttack", 0.5f);
                List<Character> skeletons = Summoned(Summons.Skeleton);
                Assert.Equal(3, skeletons.Count);
                Assert.All(skeletons, s => Assert.True(s.IsTamed() && s.GetComponent<MonsterAI>().m_follow == Player.gameObject));
                skeletons[0].SetHealth(10f);
                health = enemy.GetHealth();
                Run("wait 2");
                Assert.True(enemy.GetHealth() < health);
                Assert.True(skeletons[0].GetHealth() > 10f + 12f);

                // The wolf is gone after its 10 s, the skeletons after their 30.
                Run("wait 8");
                Assert.Empty(Summoned(Summons.Wolf));
                Assert.Equal(3, Summoned(Summons.Skeleton).Count);
                Run("wait 20.5");
                Assert.Empty(Summoned(Summons.Skeleton));
            }
            finally { Reset(); }
        }

        /// <summary>The attack key pressed; the player's animator speed over the attack's frames, and the frames it took.</summary>
        private static (float Speed, int Frames) Attack()
        {
            Animator animator = Player.GetComponentInChildren<Animator>();
            Player.m_stamina = Player.GetMaxStamina();
            Input.Press(ZInput.GetButtonKey("Attack"));
            EngineLoop.Frame();
            Assert.True(Player.InAttack());
            float speed = 0f;
            int frames = 0;
            for (; Player.InAttack() && frames < 100; frames++)
            {
                EngineLoop.Frame();
                speed = Mathf.Max(speed, animator.speed);
            }
            Assert.Equal(1f, animator.speed);
            return (speed, frames);
        }

        [Fact]
        public void HraVargoldAndHuginSpeedUpTheAttack()
        {
            try
            {
                Run("spawn AxeIron", "equip AxeIron");
                (float plain, int frames) = Attack();
                Assert.Equal(1f, plain);
                Player.UnequipAllItems();
                Player.GetInventory().RemoveAll();

                // Hra 25 in a Vargold axe, and one Hugin level (+3%).
                ItemDrop.ItemData axe = Runed("AxeIron", "Vig", "Ragn", "Hra", "Ulf");
                axe.m_customData = EnhancementEffects.PreviewItem(axe, new[] { new EnhancementPick(EnhancementKind.Hugin, 0) }).m_customData;
                Run("equip AxeIron");
                (float speed, int faster) = Attack();
                Assert.Equal(1.28f, speed, 3);
                Assert.True(faster < frames);

                // Each Vargold hit adds 2 for the next attacks.
                Character skeleton = Spawn("Skeleton", 10);
                skeleton.GetComponent<BaseAI>().SetAlerted(true);
                foreach (int i in new[] { 1, 2 })
                {
                    Player.m_stamina = Player.GetMaxStamina();
                    Run("hit Skeleton");
                }
                Assert.Equal(1.32f, Attack().Speed, 3);
            }
            finally { Reset(); }
        }

        [Fact]
        public void RunewordFlagsChangeAPlayersLooks()
        {
            try
            {
                // Another player's body, whose look flags come over the network in its ZDO.
                var other = ZNetScene.instance.CreateObject("Player", new Vector3(5f, 0f, 0f), Quaternion.identity).GetComponent<Player>();
                other.EquipItem(AddSword(other));
                EngineLoop.Run(0.1f);
                VisEquipment vis = other.m_visEquipment;
                ZDO zdo = other.m_nview.GetZDO();
                Transform visual = vis.m_visual.transform;
                Renderer body = vis.m_bodyModel;

                // Ymir: the skin turns blue and the body grows a tenth over 1.5 s, and back.
                zdo.Set("RdY_Ymir", true);
                EngineLoop.Run(2f);
                Assert.Equal(1.1f, visual.localScale.x, 3);
                Color blue = body.materials[0].GetColor(VisEquipment.s_skinColorID);
                Assert.Equal((0.26f, 0.4f, 0.8f), (Mathf.Round(blue.r * 100f) / 100f, Mathf.Round(blue.g * 100f) / 100f, Mathf.Round(blue.b * 100f) / 100f));
                zdo.Set("RdY_Ymir", false);
                EngineLoop.Run(2f);
                Assert.Equal(1f, visual.localScale.x, 3);

                // Shadow: a dark material on the body and a smoke trail, undone when it ends.
                Material skin = body.sharedMaterial;
                zdo.Set("RdY_Sombra", true);
                EngineLoop.Run(0.1f);
                Assert.Equal("RdY_SombraJogador", body.sharedMaterial.name);
                Assert.NotNull(other.transform.Find("RdY_RastroSombra"));
                zdo.Set("RdY_Sombra", false);
                EngineLoop.Run(0.1f);
                Assert.Equal(skin, body.sharedMaterial);

                // Daggers: that many copies of the right hand's weapon orbit the player.
                zdo.Set("RdY_Adagas", 3);
                EngineLoop.Run(0.5f);
                Assert.Equal(3, other.GetComponentsInChildren<Transform>().Count(t => t.name == "RdY_Adaga"));
                zdo.Set("RdY_Adagas", 1);
                EngineLoop.Run(0.5f);
                Assert.Equal(1, other.GetComponentsInChildren<Transform>().Count(t => t.name == "RdY_Adaga"));
                ZNetScene.instance.Destroy(other.gameObject);
            }
            finally { Reset(); }
        }

        private static ItemDrop.ItemData AddSword(Humanoid who)
        {
            ItemDrop.ItemData sword = ObjectDB.instance.GetItemPrefab("SwordIron").GetComponent<ItemDrop>().m_itemData.Clone();
            sword.m_dropPrefab = ObjectDB.instance.GetItemPrefab("SwordIron");
            who.GetInventory().AddItem(sword);
            return sword;
        }

        [Fact]
        public void AnEquippedWeaponShowsItsRunesRedrawnAsTheyChangeAndNoneWithTheOptionOff()
        {
            try
            {
                ItemDrop.ItemData sword = Runed("SwordIron", "Tyr", "Bal");
                SocketData.SetSocketCount(sword, 3);
                Run("equip SwordIron");
                GameObject hand = Player.m_visEquipment.m_rightItemInstance;
                string[] Glyphs() => hand.transform.Cast<Transform>().Where(t => t.name.StartsWith("RdY_Runa_")).Select(t => t.name).ToArray();
                Assert.Equal(new[] { "RdY_Runa_Tyr", "RdY_Runa_Bal" }, Glyphs());
                Transform stone = hand.transform.Find("RdY_Runa_Tyr");
                Assert.NotNull(stone.Find("RdY_Runa_Simbolo").GetComponent<SpriteRenderer>().sprite);

                // A third rune struck in redraws them.
                Run("spawn RdY_Runa_Odd_Comum");
                ItemDrop.ItemData odd = Player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "RdY_Runa_Odd_Comum");
                var place = new RunePlacement { Pos = Vector3.up, Normal = Vector3.forward, Up = Vector3.up, Size = RunePlacement.DefaultSize };
                Assert.True(RuneInsertion.Insert(Player.GetInventory(), sword, odd, place, out _));
                Run("wait 0.1");
                Assert.Equal(new[] { "RdY_Runa_Tyr", "RdY_Runa_Bal", "RdY_Runa_Odd" }, Glyphs());

                // The option off takes them away; on, they come back.
                Set(Plugin.Settings.RunasNaArma, false);
                Run("wait 0.1");
                Assert.Empty(Glyphs());
                Plugin.Settings.RunasNaArma.Value = true;
                Run("wait 0.1");
                Assert.Equal(3, Glyphs().Length);
            }
            finally { Reset(); }
        }
    }
}
