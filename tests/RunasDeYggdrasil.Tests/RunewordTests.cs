// Runewords in play: completing one, their hit effects, kill rewards and secondary abilities, the ticker and the effect
// RPCs; attack speed; the player's looks and the weapon glyphs.
using System.Linq;
using RunasDeYggdrasil.Items;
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
