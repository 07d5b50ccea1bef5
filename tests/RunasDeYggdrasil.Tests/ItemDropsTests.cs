// Where the mod's items come from in the running world: creatures with stars, bosses and dungeon chests.
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Items;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class ItemDropsTests : ItemsTestBase
    {
        public ItemDropsTests(WorldFixture fixture) : base(fixture)
        {
        }

        /// <summary>Kills a creature of the prefab, spawned away from the player; what it dropped, by prefab name.</summary>
        private List<string> Kill(string prefab, Vector3 at, int level = 1, bool tamed = false)
        {
            var before = new HashSet<ItemDrop>(ItemDrop.s_instances);
            Character creature = Spawn(prefab, at).GetComponent<Character>();
            creature.SetLevel(level);
            creature.SetTamed(tamed);
            var hit = new HitData();
            hit.m_damage.m_damage = creature.GetMaxHealth() + 1f;
            hit.SetAttacker(Player);
            creature.Damage(hit);
            Assert.True(creature.IsDead());
            return ItemDrop.s_instances.Where(d => !before.Contains(d))
                .Select(d => d.m_itemData.m_dropPrefab.name).OrderBy(n => n).ToList();
        }

        /// <summary>The chances the options give, each certain or never; runes of one tier per biome row.</summary>
        private void CertainDrops()
        {
            ModConfig c = Plugin.Settings;
            Set(c.DropPrado, "40;0,0,100");
            Set(c.DropFlorestaNegra, "40;0,100,0");
            Set(c.MultUmaEstrela, 0f);
            Set(c.MultDuasEstrelas, 2.5f);
            Set(c.ChanceMonstroDuasEstrelas, 100f);
            Set(c.AnelChancePorEstrela, 50f);
            Set(c.AprimChanceMonstro, 100f);
            Set(c.RunasPorChefe, 2);
            Set(c.CinzeisPorChefe, 1);
            Set(c.ChanceDvalinChefe, 100f);
            Set(c.AprimChefeMin, 2);
            Set(c.AprimChefeMax, 2);
        }

        private static bool IsWorn(string prefab) => prefab.StartsWith("RdY_Aprim") && prefab.EndsWith("Deteriorado");

        [Fact]
        public void CreaturesWithStarsDropByBiomeAndStars()
        {
            try
            {
                CertainDrops();
                _world.Execute("biome BlackForest"); // the ground around the player, at the origin
                var forest = new Vector3(3f, 0f, 0f);

                // Two stars in the Black Forest: its row's rune (×2.5 makes it certain), a chisel, a ring of the
                // forest (2 × 50%), a worn enhancement.
                List<string> drops = Kill("Skeleton", forest, level: 3);
                Assert.Single(drops, n => n.StartsWith("RdY_Runa_") && n.EndsWith("_Comum"));
                Assert.Single(drops, n => n == ModItems.ChiselPrefab);
                Assert.Single(drops, n => n.StartsWith("RdY_Anel_Floresta_"));
                Assert.Single(drops, IsWorn);
                Assert.Equal(4, drops.Count(n => n.StartsWith("RdY_")));

                // One star in the Meadows: no rune (× 0), no chisel (two stars only), a ring (1 × 50%) at even odds.
                drops = Kill("Skeleton", new Vector3(-30f, 0f, 0f), level: 2);
                Assert.DoesNotContain(drops, n => n.StartsWith("RdY_Runa_") || n == ModItems.ChiselPrefab);
                Assert.Single(drops, IsWorn);

                // A tamed creature drops none of the mod's items.
                Assert.DoesNotContain(Kill("Skeleton", forest, level: 3, tamed: true), n => n.StartsWith("RdY_"));
            }
            finally { Reset(); }
        }

        [Fact]
        public void BossDropsRunesOfTheNextBiomeChiselsAndWornEnhancements()
        {
            try
            {
                CertainDrops();
                List<string> drops = Kill("Eikthyr", new Vector3(30f, 0f, 0f));
                // In the Meadows a boss rolls the Black Forest's row.
                Assert.Equal(2, drops.Count(n => n.StartsWith("RdY_Runa_") && n.EndsWith("_Comum")));
                Assert.Equal(new[] { ModItems.DvalinPrefab }, drops.Where(n => n.StartsWith("RdY_Cinzel")));
                Assert.Equal(2, drops.Count(IsWorn));
                Assert.DoesNotContain(drops, n => n.StartsWith("RdY_Anel_"));
                Assert.Contains("TrophyEikthyr", drops);
            }
            finally { Reset(); }
        }

        [Fact]
        public void DungeonChestHoldsChiselsRingsAndWornEnhancements()
        {
            try
            {
                ModConfig c = Plugin.Settings;
                Set(c.ChanceBauMasmorra, 100f);
                Set(c.AnelChanceBau, 100f);
                Set(c.AprimChanceBau, 100f);
                var crypt = new Vector3(0f, 0f, 30f);
                World.MakeBiome(crypt, Heightmap.Biome.Swamp);
                Inventory loot = Spawn("TreasureChest_sunkencrypt", crypt).GetComponent<Container>().GetInventory();
                List<ItemDrop.ItemData> items = loot.GetAllItems();
                Assert.Single(items, i => i.m_dropPrefab.name == ModItems.ChiselPrefab);
                Assert.Equal(new[] { "RdY_Anel_Pantano_Cacador", "RdY_Anel_Pantano_Guerreiro", "RdY_Anel_Pantano_Mistico" },
                    items.Select(i => i.m_dropPrefab.name).Where(n => n.StartsWith("RdY_Anel_")).OrderBy(n => n));
                Assert.All(items.Where(Rings.IsRing), ring => Assert.True(ring.m_customData.ContainsKey(Rings.StrengthKey)));
                ItemDrop.ItemData worn = Assert.Single(items, Enhancements.IsWorn);
                Assert.Equal(2, Enhancements.BiomeOf(worn));
                Assert.Contains(items, i => i.m_dropPrefab.name is "Coins" or "IronScrap"); // its own loot too

                // A chest of the player's has no loot and gets none of these.
                Assert.Empty(Spawn("piece_chest", crypt).GetComponent<Container>().GetInventory().GetAllItems());
            }
            finally { Reset(); }
        }
    }
}
