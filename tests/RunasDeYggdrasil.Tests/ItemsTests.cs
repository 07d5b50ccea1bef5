// The mod's items in the running world: registration, carving with a chisel, belts, bags, rings, enhancements, the eitr orb.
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
    public class ItemsTests : ItemsTestBase
    {
        public ItemsTests(WorldFixture fixture) : base(fixture)
        {
        }

        /// <summary>How far the player walks forward in a second.</summary>
        private float WalkOneSecond()
        {
            // Distance covered in one second of engine time walking straight forward; the move
            // direction is cleared afterwards so the player stops.
            Vector3 start = Player.transform.position;
            Player.SetMoveDir(Vector3.forward);
            EngineLoop.Run(1f);
            Player.SetMoveDir(Vector3.zero);
            return Vector3.Distance(start, Player.transform.position);
        }

        /// <summary>
        /// The shared data of a prefab's item, where type, stack size, weight and name live.
        /// </summary>
        private static ItemDrop.ItemData.SharedData Shared(string prefab) =>
            ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;

        [Fact]
        public void ItemsAreRegisteredWithTheirTypesStacksWeightsAndRecipes()
        {
            // The tuple comparison fails with a message listing the actual values; every prefab
            // must also be known to ZNetScene.
            void Check(string prefab, ItemDrop.ItemData.ItemType type, int stack, float weight)
            {
                ItemDrop.ItemData.SharedData shared = Shared(prefab);
                Assert.True((type, stack, weight) == (shared.m_itemType, shared.m_maxStackSize, shared.m_weight),
                    prefab + ": " + shared.m_itemType + ", " + shared.m_maxStackSize + ", " + shared.m_weight);
                Assert.NotNull(ZNetScene.instance.GetPrefab(prefab));
            }
            const ItemDrop.ItemData.ItemType material = ItemDrop.ItemData.ItemType.Material;
            const ItemDrop.ItemData.ItemType utility = ItemDrop.ItemData.ItemType.Utility;
            // Both chisels stack to 20 and weigh 0.5.
            Check(ModItems.ChiselPrefab, material, 20, 0.5f);
            Check(ModItems.DvalinPrefab, material, 20, 0.5f);
            foreach (string belt in Belts.Prefabs) Check(belt, utility, 1, 1f);
            foreach (string bag in Bags.Prefabs) Check(bag, utility, 1, 1f);
            // Every biome and type of ring has its own prefab.
            for (int biome = 0; biome < Rings.Biomes; biome++)
                for (int type = 0; type < Rings.Types; type++)
                    Check(Rings.PrefabName(biome, type), utility, 1, 0.1f);
            Check(Enhancements.EitrPrefab, material, 200, 0.1f);
            foreach (EnhancementKind kind in System.Enum.GetValues<EnhancementKind>())
            {
                // Each enhancement kind has one prefab for every tier from 0 to MaxTier, stacking
                // to 10, plus one worn prefab that does not stack.
                for (int tier = 0; tier <= Enhancements.MaxTier; tier++) Check(Enhancements.PrefabOf(kind, false, tier), material, 10, 0.5f);
                Check(Enhancements.PrefabOf(kind, true), material, 1, 0.5f);
            }
            foreach (RuneDefinition rune in RuneCatalog.All)
                foreach (RuneTier tier in RuneCatalog.Tiers)
                    Check(rune.PrefabName(tier), material, 50, 0.1f);
            // The eitr orb weighs nothing.
            Check(EitrOrb.PrefabName, material, 1, 0f);
            // The orb is not picked up by the game's auto pickup.
            Assert.False(ObjectDB.instance.GetItemPrefab(EitrOrb.PrefabName).GetComponent<ItemDrop>().m_autoPickup);

            // The names the code sets.
            Assert.Equal("$runas_item_dvalin", Shared(ModItems.DvalinPrefab).m_name);
            Assert.Equal("$runas_belt_lox", Shared(Belts.Lox).m_name);
            Assert.Equal("$runas_ring_3_2", Shared(Rings.PrefabName(3, 2)).m_name);
            Assert.Equal("$runas_enh_hugin_t6", Shared(Enhancements.PrefabOf(EnhancementKind.Hugin, false, 6)).m_name);
            Assert.Equal("$runas_enh_hugin_worn", Shared(Enhancements.PrefabOf(EnhancementKind.Hugin, true)).m_name);
            Assert.Equal("$runas_rune_Tyr_Superior", Shared(RuneCatalog.Find("Tyr").PrefabName(RuneTier.Superior)).m_name);
            Assert.Equal("$runas_summon_wolf", ZNetScene.instance.GetPrefab(Summons.Wolf).GetComponent<Character>().m_name);
            Assert.Null(ZNetScene.instance.GetPrefab(Summons.Skeleton).GetComponent<CharacterDrop>());

            // Belts and bags are made at their stations.
            Recipe RecipeOf(string prefab) => ObjectDB.instance.m_recipes.Single(r => r.m_item != null && r.m_item.name == prefab);
            Assert.Equal(("piece_workbench", 1), (RecipeOf(Belts.Leather).m_craftingStation.name, RecipeOf(Belts.Leather).m_minStationLevel));
            foreach (string bag in Bags.Prefabs) Assert.Equal("piece_workbench", RecipeOf(bag).m_craftingStation.name);
            Piece.Requirement hide = RecipeOf("RdY_BolsaPrado").m_resources.Single(r => r.m_resItem.name == "DeerHide");
            // The meadow bag needs 6 deer hides, plus 3 for each further level.
            Assert.Equal((6, 3), (hide.m_amount, hide.m_amountPerLevel));

            // The player's spawn puts one of each kind into the inventory.
            try
            {
                foreach (string prefab in new[] { ModItems.DvalinPrefab, Belts.Lox, "RdY_BolsaPrado", Rings.PrefabName(0, 0), Enhancements.EitrPrefab,
                             Enhancements.PrefabOf(EnhancementKind.Mimir, false, 3), Enhancements.PrefabOf(EnhancementKind.Mimir, true),
                             RuneCatalog.Find("Tyr").PrefabName(RuneTier.Menor), EitrOrb.PrefabName })
                {
                    // Each spawn prints one inventory line for the prefab, and exactly one item of
                    // it ends up in the inventory.
                    Assert.Contains(_world.Execute("spawn " + prefab), l => l.StartsWith("inventory + " + prefab + " \""));
                    Assert.Equal(1, Inventory.GetAllItems().Count(i => i.m_dropPrefab.name == prefab));
                }
            }
            finally { Reset(); }
        }

        [Fact]
        public void ChiselCarvesASwordInTheOpenInventory()
        {
            try
            {
                // Two chisels, so one is still there after the first carving.
                _world.Execute("spawn RdY_CinzelEntalhador 2");
                _world.Execute("spawn SwordIron");
                _world.Execute("inventory");
                // Right-clicking the chisel arms it and asks for a target; the left click on the
                // sword then carves it.
                Assert.Contains(Center("runas_msg_choose"), _world.Execute("click RdY_CinzelEntalhador right"));
                List<string> lines = _world.Execute("click SwordIron");
                ItemDrop.ItemData sword = Inventory.GetAllItems().Single(i => i.m_dropPrefab.name == "SwordIron");
                int sockets = SocketData.GetSocketCount(sword);
                // The number of sockets is rolled between 1 and the most the sword can take.
                Assert.InRange(sockets, 1, ItemClassifier.MaxSockets(SocketGroup.Pequeno, sword));
                // One socket gets the singular message; any other number gets the plural one with
                // the count.
                Assert.Contains(sockets == 1 ? Center("runas_msg_done_one", "$item_sword_iron") : Center("runas_msg_done", "$item_sword_iron", sockets), lines);
                // Only one chisel is used up, leaving 1 of 2.
                Assert.Equal(1, Inventory.CountItems("$runas_item_cinzel"));

                // Carved once, the sword refuses the next chisel, which is kept.
                _world.Execute("click RdY_CinzelEntalhador right");
                Assert.Contains(Center("runas_msg_carved"), _world.Execute("click SwordIron"));
                // The refused carving changes neither the sockets nor the chisel count.
                Assert.Equal((sockets, 1), (SocketData.GetSocketCount(sword), Inventory.CountItems("$runas_item_cinzel")));
            }
            finally { Reset(); }
        }

        [Fact]
        public void ChiselRefusesWhatCannotBeCarvedAndARightClickCancels()
        {
            try
            {
                // Three Dvalin chisels, some wood and a sword.
                ItemDrop.ItemData dvalin = Give(ModItems.DvalinPrefab, 3);
                Give("Wood", 10);
                ItemDrop.ItemData sword = Give("SwordIron");
                _world.Execute("inventory");

                _world.Execute("click RdY_CinzelDvalin right");
                // Wood is excluded, so the armed chisel refuses it.
                Assert.Contains(Center("runas_msg_excluded"), _world.Execute("click Wood"));

                // A right click while armed cancels: the next left click picks the sword up, as the game does.
                _world.Execute("click RdY_CinzelDvalin right");
                Assert.Contains(Center("runas_msg_cancel"), _world.Execute("click SwordIron right"));
                _world.Execute("click SwordIron");
                // After the cancel, a left click drags the sword as a normal click would; the
                // click after it puts the sword down.
                Assert.Same(sword, InventoryGui.instance.m_dragItem);
                _world.Execute("click SwordIron");
                // Neither the cancel nor the plain clicks carve the sword or use a chisel.
                Assert.Equal((0, 3), (SocketData.GetSocketCount(sword), dvalin.m_stack));

                // Dvalin's chisel gives at least half the most the sword can take (3: an iron sword is of the Swamp).
                _world.Execute("click RdY_CinzelDvalin right");
                _world.Execute("click SwordIron");
                Assert.InRange(SocketData.GetSocketCount(sword), 2, 3);
                Assert.Equal(2, dvalin.m_stack);
                // Dvalin's minimum is half the maximum, 2 of 4; the Entalhador chisel's minimum
                // stays 1.
                Assert.Equal(2, ChiselUse.MinimumFor(ChiselKind.Dvalin, 4));
                Assert.Equal(1, ChiselUse.MinimumFor(ChiselKind.Entalhador, 4));
            }
            finally { Reset(); }
        }

        [Fact]
        public void EquippedBeltsGiveTheirEffects()
        {
            try
            {
                float walk = WalkOneSecond();
                ItemDrop.ItemData leather = Give(Belts.Leather);
                Assert.True(Player.EquipItem(leather));
                // The leather belt adds 5% to walking speed: a base distance of 4.0 becomes 4.2.
                Assert.Equal(walk * 1.05f, WalkOneSecond(), 3);
                _world.Execute("biome BlackForest");
                // In BlackForest the bonus is gone, so it depends on the biome the player stands
                // in.
                Assert.Equal(walk, WalkOneSecond(), 3);

                float sneak = Player.GetSkillLevel(Skills.SkillType.Sneak);
                Assert.True(Player.EquipItem(Give(Belts.Reinforced)));
                // The reinforced belt adds 15 to the sneak skill.
                Assert.Equal(sneak + 15f, Player.GetSkillLevel(Skills.SkillType.Sneak));

                float carry = Player.GetMaxCarryWeight();
                float health = Player.GetMaxHealth();
                Assert.True(Player.EquipItem(Give(Belts.Lox)));
                // The carry and health bonuses are read after 1.1 s of engine time.
                EngineLoop.Run(1.1f);
                Assert.Equal(carry + 50f, Player.GetMaxCarryWeight());
                Assert.Equal(health + 50f, Player.GetMaxHealth());
                // Sneak is back at its base, so the reinforced belt's bonus is gone once the Lox
                // is put on.
                Assert.Equal(sneak, Player.GetSkillLevel(Skills.SkillType.Sneak));
            }
            finally { Reset(); }
        }

        [Fact]
        public void EachBeltHasItsFoodAndPotionSlots()
        {
            try
            {
                (int, int) Slots() => (Equipment.BeltStorage.FoodCapacity(Player), Equipment.BeltStorage.PotionCapacity(Player));
                // With no belt there are no food or potion slots.
                Assert.Equal((0, 0), Slots());
                foreach (var (belt, slots) in new[] { (Belts.Leather, (2, 0)), (Belts.Megingjord, (3, 3)) })
                {
                    Assert.True(Player.EquipItem(Give(belt)));
                    // Leather gives 2 food and 0 potion slots; Megingjord gives 3 of each.
                    Assert.True(slots == Slots(), belt + ": " + Slots());
                }
            }
            finally { Reset(); }
        }

        [Fact]
        public void BagHoldsWhatTheFullInventoryCannotAndWeighsLess()
        {
            try
            {
                ItemDrop.ItemData bag = Give("RdY_BolsaPrado", quality: 2);
                Assert.True(Player.EquipItem(bag));
                // The bag at quality 2 opens with 6 empty cells.
                Inventory storage = Equipment.BagStorage.Current(Player);
                Assert.Equal(6, storage.GetEmptySlots());

                // A full inventory: what is picked up next goes into the bag.
                while (Inventory.GetEmptySlots() > 0) Give("Flint", 50);
                Vector3 at = Player.transform.position + Vector3.forward;
                // A stack of 50 stone dropped one step ahead of the player.
                ItemDrop stones = ItemDrop.DropItem(Make("Stone", 50), 50, at, Quaternion.identity);
                Assert.True(Player.Pickup(stones.gameObject));
                Assert.Equal(50, storage.CountItems("$item_stone"));
                // The bag weighs its own 1 plus 80% of what it holds: contents worth 100 count as
                // 80, so 81 in all.
                Assert.Equal(1f + 100f * 0.8f, bag.GetWeight(), 3);

                // Another bag does not go into the bag.
                ItemDrop.ItemData other = Make("RdY_BolsaFloresta");
                // A bag refuses another bag and stays without it.
                Assert.False(storage.AddItem(other));
                Assert.False(storage.ContainsItem(other));
            }
            finally { Reset(); }
        }
    
        [Fact]
        public void RingRollsItsPowersOnceAndRaisesItsCategory()
        {
            try
            {
                Set(Plugin.Settings.AnelChanceDoisStatus, 100f);
                ItemDrop.ItemData warrior = Give(Rings.PrefabName(2, Rings.Melee));
                float strength = Rings.DamageOf(warrior);
                // A melee ring from biome 2 rolls its damage strength between 4 and 7.
                Assert.InRange(strength, 4f, 7f);
                string affixes = warrior.m_customData[Rings.AffixKey];
                Assert.Equal(2, Rings.Affixes(warrior).Count);
                // Taking the ring out and adding it back must not roll again: strength (one
                // decimal, invariant culture) and affixes stay in its custom data unchanged.
                Inventory.RemoveItem(warrior);
                Assert.True(Inventory.AddItem(warrior));
                Assert.Equal(strength.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), warrior.m_customData[Rings.StrengthKey]);
                Assert.Equal(affixes, warrior.m_customData[Rings.AffixKey]);

                // A hit of 100 slash with the given skill, passed through the player's status
                // effects, as an attack would be.
                HitData Hit(Skills.SkillType skill)
                {
                    var hit = new HitData { m_skill = skill };
                    hit.m_damage.m_slash = 100f;
                    Player.GetSEMan().ModifyAttack(skill, ref hit);
                    return hit;
                }
                Assert.True(Player.EquipItem(warrior));
                // The melee ring raises sword hits by its strength as a percentage (strength 5.5
                // gives 105.5) and leaves bow hits at 100.
                Assert.Equal(100f * (1f + strength / 100f), Hit(Skills.SkillType.Swords).m_damage.m_slash, 3);
                Assert.Equal(100f, Hit(Skills.SkillType.Bows).m_damage.m_slash);

                ItemDrop.ItemData hunter = Give(Rings.PrefabName(0, Rings.Ranged));
                Assert.True(Player.EquipItem(hunter));
                // The ranged ring raises crossbow hits the same way.
                Assert.Equal(100f * (1f + Rings.DamageOf(hunter) / 100f), Hit(Skills.SkillType.Crossbows).m_damage.m_slash, 3);

                Player.UnequipItem(warrior);
                ItemDrop.ItemData mystic = Give(Rings.PrefabName(5, Rings.Magic));
                Assert.True(Player.EquipItem(mystic));
                // Recomputes the food values at once, so the ring's eitr shows in the maximum.
                Player.UpdateFood(0f, true);
                Assert.Equal(Rings.EitrOf(mystic), Player.GetMaxEitr());
                // A mystic ring gives all of the player's maximum eitr, between 22 and 35.
                Assert.InRange(Player.GetMaxEitr(), 22f, 35f);
                Assert.Equal(100f * (1f + Rings.DamageOf(mystic) / 100f), Hit(Skills.SkillType.BloodMagic).m_damage.m_slash, 3);
                // The melee ring was taken off, so sword hits are back at 100 while blood magic
                // hits are raised.
                Assert.Equal(100f, Hit(Skills.SkillType.Swords).m_damage.m_slash);
            }
            finally { Reset(); }
        }
    
        [Fact]
        public void EnhancementLevelsRaiseDamageArmourAndBlockPower()
        {
            try
            {
                ItemDrop.ItemData sword = Give("SwordIron");
                ItemDrop.ItemData chest = Give("ArmorIronChest");
                ItemDrop.ItemData shield = Give("ShieldWood");
                float slash = sword.GetDamage().m_slash, armor = chest.GetArmor(), block = shield.GetBaseBlockPower();
                // Eitr and enhancement items enough for three applications.
                Give(Enhancements.EitrPrefab, 50);
                Give(Enhancements.PrefabOf(EnhancementKind.Volund, false, 2));
                Give(Enhancements.PrefabOf(EnhancementKind.Yggdrasil, false, 0), 2);

                // Put on as the altar does: one restored item and the eitr of the level each.
                Assert.Null(EnhancementEffects.Apply(Inventory, sword, new EnhancementPick(EnhancementKind.Volund, 2)));
                Assert.Null(EnhancementEffects.Apply(Inventory, chest, new EnhancementPick(EnhancementKind.Yggdrasil, 0)));
                Assert.Null(EnhancementEffects.Apply(Inventory, shield, new EnhancementPick(EnhancementKind.Yggdrasil, 0)));
                // Three applications, each taking the eitr per level set in the options.
                Assert.Equal(50 - 3 * Plugin.Settings.AltarAplicarEitrPorNivel.Value, Inventory.CountItems("$runas_item_eitr_volatil"));

                // Völund tier 2 raises slash by 6%, Yggdrasil tier 0 raises armour and block power
                // by 4%.
                Assert.Equal(slash * 1.06f, sword.GetDamage().m_slash, 3);
                Assert.Equal(armor * 1.04f, chest.GetArmor(), 3);
                // The tooltip shows the raised armour, 14.6, with the added 0.6 in blue.
                Assert.Contains(_world.Execute("tooltip ArmorIronChest"), l => l.EndsWith("$item_armor: <color=orange>14.6</color><color=#5AA2FF>+0.6</color></color>"));
                Assert.Equal(block * 1.04f, shield.GetBaseBlockPower(), 3);
                // At factor 1 the shield's block power is the raised base times 1.5.
                Assert.Equal(block * 1.04f * 1.5f, shield.GetBlockPower(1f), 3);
            }
            finally { Reset(); }
        }

        [Fact]
        public void EnhancementKindsAddUpOnTheirOwnDamageTypes()
        {
            ItemDrop.ItemData sword = Make("SwordIron");
            // A shield-type shared data with 100 slash, 100 fire and 100 armour, so each kind's
            // effect can be read from round numbers.
            sword.m_shared = new ItemDrop.ItemData.SharedData { m_itemType = ItemDrop.ItemData.ItemType.Shield };
            sword.m_shared.m_damages.m_slash = 100f;
            sword.m_shared.m_damages.m_fire = 100f;
            sword.m_shared.m_armor = 100f;
            void Levels(EnhancementKind kind, string tiers)
            {
                // The level is the number of tiers listed: "0,3" gives level 2.
                sword.m_customData[Enhancements.LevelKeyOf(kind)] = tiers.Split(',').Length.ToString();
                sword.m_customData[Enhancements.TierKeyOf(kind)] = tiers;
            }
            // Völund and Brokkr add their steps (4% and 1% a tier: 4 + 7 + 5) on physical damage only.
            Levels(EnhancementKind.Volund, "0,3");
            Levels(EnhancementKind.Brokkr, "1");
            // Fire stays at 100 since the physical kinds leave elemental damage alone.
            Assert.Equal((116f, 100f), (sword.GetDamage().m_slash, sword.GetDamage().m_fire));
            // Mímir on the elements; Hræsvelgr on everything, after the others.
            Levels(EnhancementKind.Mimir, "0");
            Levels(EnhancementKind.Hraesvelgr, "0");
            Assert.Equal(116f * 1.04f, sword.GetDamage().m_slash, 3);
            // Mímir tier 0 lifts fire by 4 to 104, then Hræsvelgr multiplies both by 1.04.
            Assert.Equal(104f * 1.04f, sword.GetDamage().m_fire, 3);
            // Yggdrasil raises a shield's block power, not its armour.
            Levels(EnhancementKind.Yggdrasil, "6");
            sword.m_shared.m_blockPower = 100f;
            // Tier 6 gives 10% against tier 0's 4%, one point more a tier.
            Assert.Equal((100f, 110f), (sword.GetArmor(), sword.GetBaseBlockPower()));
        }
    
        [Fact]
        public void EitrOrbBesideThePlayerIsAbsorbed()
        {
            try
            {
                // With eitr of their own (a mystic ring's), the orb gives 15 of it.
                Assert.True(Player.EquipItem(Give(Rings.PrefabName(7, Rings.Magic))));
                Player.UpdateFood(0f, true);
                float max = Player.GetMaxEitr();
                GameObject orb = Spawn(EitrOrb.PrefabName, Player.transform.position + Vector3.right);
                EngineLoop.Run(0.1f);
                // A destroyed Unity object compares as false, so within 0.1 s the orb has been
                // absorbed.
                Assert.False(orb);
                Assert.InRange(Player.GetEitr(), 15f, 15.5f); // with what came back meanwhile
                // The orb fills eitr but leaves the maximum as it was.
                Assert.Equal(max, Player.GetMaxEitr());

                // With none, it gives an overstock of 15 (up to 50) that lasts while it is not spent.
                Reset();
                Assert.Equal(0f, Player.GetMaxEitr());
                // Four orbs of 15 would make 60, but the overstock stops at 50.
                for (int i = 0; i < 4; i++)
                {
                    Spawn(EitrOrb.PrefabName, Player.transform.position + Vector3.right);
                    EngineLoop.Run(1.1f);
                }
                Assert.Equal((50f, 50f), (Player.GetEitr(), Player.GetMaxEitr()));
                GameObject fifth = Spawn(EitrOrb.PrefabName, Player.transform.position + Vector3.right);
                EngineLoop.Run(0.1f);
                // The fifth orb is not absorbed while the overstock is full and is destroyed by
                // hand.
                Assert.True(fifth);
                ZNetScene.instance.Destroy(fifth);
                Player.UseEitr(50f);
                EngineLoop.Run(1.1f);
                // Once the 50 are spent, the overstock ends and the maximum drops to 0.
                Assert.Equal(0f, Player.GetMaxEitr());
            }
            finally { Reset(); }
        }
    }
}
