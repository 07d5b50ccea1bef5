// The rules under carving: which group an item is of, how many sockets it can take, and the weighted roll.
using System.Linq;
using RunasDeYggdrasil.Sockets;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class SocketRulesTests : ItemsTestBase
    {
        public SocketRulesTests(WorldFixture fixture) : base(fixture)
        {
        }

        /// <summary>An item of a kind the vanilla data has none of.</summary>
        private static ItemDrop.ItemData Kind(ItemDrop.ItemData.ItemType type, Skills.SkillType skill) =>
            new ItemDrop.ItemData { m_shared = new ItemDrop.ItemData.SharedData { m_itemType = type, m_skillType = skill } };

        [Fact]
        public void ItemsAreClassifiedByTypeAndOptions()
        {
            try
            {
                SocketGroup Of(string prefab) => ItemClassifier.Classify(Make(prefab));
                Assert.Equal(SocketGroup.Pequeno, Of("SwordIron"));
                Assert.Equal(SocketGroup.Grande, Of("ArmorIronChest"));
                Assert.Equal(SocketGroup.Acessorio, Of("CapeLinen"));
                Assert.Equal(SocketGroup.Excluido, Of("Wood"));      // stackable
                Assert.Equal(SocketGroup.Excluido, Of("Wishbone"));  // in the excluded list
                Assert.Equal(SocketGroup.Excluido, Of("Hammer"));    // a tool that is no axe
                Assert.Equal(SocketGroup.Pequeno, ItemClassifier.Classify(Kind(ItemDrop.ItemData.ItemType.Tool, Skills.SkillType.Axes)));
                Assert.Equal(SocketGroup.Pequeno, ItemClassifier.Classify(Kind(ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Pickaxes)));
                Assert.Equal(SocketGroup.Excluido, ItemClassifier.Classify(Kind(ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Fishing)));

                // Forced groups come first, then the excluded list.
                Set(Plugin.Settings.GruposForcados, "Wood:Grande; wishbone:acessorio");
                Set(Plugin.Settings.ItensExcluidos, "Wishbone,SwordIron");
                Assert.Equal(SocketGroup.Grande, Of("Wood"));
                Assert.Equal(SocketGroup.Acessorio, Of("Wishbone"));
                Assert.Equal(SocketGroup.Excluido, Of("SwordIron"));
            }
            finally { Reset(); }
        }

        [Fact]
        public void MostSocketsFollowTheOptionsCappedByTheItemsBiome()
        {
            try
            {
                // An iron sword and chest are of the Swamp (2): small items take 1 + 2, large ones 2 + 2.
                Assert.Equal(3, ItemClassifier.MaxSockets(SocketGroup.Pequeno, Make("SwordIron")));
                Assert.Equal(4, ItemClassifier.MaxSockets(SocketGroup.Grande, Make("ArmorIronChest")));
                // A stone axe has no recipe: the Meadows.
                Assert.Equal(1, ItemClassifier.MaxSockets(SocketGroup.Pequeno, Make("AxeStone")));
                Assert.Equal(2, ItemClassifier.MaxSockets(SocketGroup.Grande, Make("AxeStone")));
                // Accessories take the option whatever their biome; the option caps the biome's figure.
                Set(Plugin.Settings.MaxAcessorio, 3);
                Set(Plugin.Settings.MaxPequeno, 2);
                Assert.Equal(3, ItemClassifier.MaxSockets(SocketGroup.Acessorio, Make("CapeLinen")));
                Assert.Equal(2, ItemClassifier.MaxSockets(SocketGroup.Pequeno, Make("SwordIron")));
                Assert.Equal(0, ItemClassifier.MaxSockets(SocketGroup.Excluido, Make("SwordIron")));
            }
            finally { Reset(); }
        }

        [Fact]
        public void RollsFollowTheWeightsFromTheMinimum()
        {
            try
            {
                int[] Rolls(SocketGroup group, int minimum, int max) =>
                    Enumerable.Range(0, 200).Select(_ => SocketRoller.Roll(group, minimum, max)).Distinct().OrderBy(n => n).ToArray();

                Set(Plugin.Settings.PesosPequeno, "0, 0; 1");
                Assert.Equal(new[] { 3 }, Rolls(SocketGroup.Pequeno, 1, 3));
                // Only the counts from the minimum up compete; with no weight among them, they are even.
                Set(Plugin.Settings.PesosPequeno, "1/0/0");
                Assert.Equal(new[] { 2, 3 }, Rolls(SocketGroup.Pequeno, 2, 3));
                Assert.Equal(new[] { 1 }, Rolls(SocketGroup.Pequeno, 1, 3));
                // No weights for accessories, nor a readable list: every count.
                Set(Plugin.Settings.PesosGrande, "x");
                Assert.Equal(new[] { 1, 2, 3 }, Rolls(SocketGroup.Grande, 1, 3));
                Assert.Equal(new[] { 1, 2 }, Rolls(SocketGroup.Acessorio, 1, 2));
                Assert.Equal(new[] { 0 }, Rolls(SocketGroup.Grande, 1, 0));

                Set(Plugin.Settings.PesosGrande, "1,1,2");
                Assert.Equal(new[] { 25.0, 25.0, 50.0 }, SocketRoller.Chances(SocketGroup.Grande, 3));
            }
            finally { Reset(); }
        }
    }
}
