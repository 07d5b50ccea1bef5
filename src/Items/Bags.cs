using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Seven bags, one per biome. A bag's slots and weight reduction grow with its quality;
    /// its passive holds in its own biome and the ones before it, stronger the closer they are.
    /// </summary>
    internal static class Bags
    {
        /// <summary>
        /// Every bag is cloned from this prefab, so its food and effects are cleared below.
        /// </summary>
        private const string BaseModel = "BarleyFlour";
        public const int MaxQuality = 5;
        public const int BiomeCount = 7;
        public const int UpgradeUnlocks = 3;

        /// <summary>
        /// Biome runs 0 to 6 in progression order; PassiveLevel compares these indices, so
        /// reordering them changes which biomes a bag covers.
        /// </summary>
        private static readonly List<BagDef> Defs = new List<BagDef>
        {
            new BagDef { Prefab = "RdY_BolsaPrado", Token = "runas_bag_meadows", Tint = new Color(0.80f, 0.62f, 0.44f),
                BaseSlots = 4, PerLevel = 2, Biome = 0,
                Requirements = new[] { Req("DeerHide", 6), Req("Resin", 4) } },
            new BagDef { Prefab = "RdY_BolsaFloresta", Token = "runas_bag_blackforest", Tint = new Color(0.50f, 0.62f, 0.55f),
                BaseSlots = 8, PerLevel = 4, Biome = 1,
                Requirements = new[] { Req("TrollHide", 5), Req("Bronze", 3) } },
            new BagDef { Prefab = "RdY_BolsaPantano", Token = "runas_bag_swamp", Tint = new Color(0.48f, 0.52f, 0.40f),
                BaseSlots = 12, PerLevel = 6, Biome = 2,
                Requirements = new[] { Req("TrollHide", 4), Req("Iron", 4), Req("Entrails", 4) } },
            new BagDef { Prefab = "RdY_BolsaMontanha", Token = "runas_bag_mountain", Tint = new Color(0.85f, 0.88f, 0.95f),
                BaseSlots = 16, PerLevel = 8, Biome = 3,
                Requirements = new[] { Req("WolfPelt", 6), Req("Silver", 4) } },
            new BagDef { Prefab = "RdY_BolsaPlanicies", Token = "runas_bag_plains", Tint = new Color(0.62f, 0.50f, 0.78f),
                BaseSlots = 20, PerLevel = 12, Biome = 4,
                Requirements = new[] { Req("LoxPelt", 4), Req("BlackMetal", 4), Req("LinenThread", 6) } },
            new BagDef { Prefab = "RdY_BolsaNevoas", Token = "runas_bag_mistlands", Tint = new Color(0.45f, 0.58f, 0.85f),
                BaseSlots = 24, PerLevel = 16, Biome = 5,
                Requirements = new[] { Req("Carapace", 6), Req("LinenThread", 6), Req("Eitr", 2) } },
            new BagDef { Prefab = "RdY_BolsaAshlands", Token = "runas_bag_ashlands", Tint = new Color(0.85f, 0.45f, 0.35f),
                BaseSlots = 28, PerLevel = 20, Biome = 6,
                Requirements = new[] { Req("AskHide", 6), Req("FlametalNew", 4) } },
        };

        /// <summary>
        /// A requirement whose upgrade cost is half the craft cost, rounded up.
        /// </summary>
        private static RequirementConfig Req(string item, int amount)
        {
            // Integer halving rounds up: 6 gives 3, 5 gives 3, 4 gives 2.
            return new RequirementConfig(item, amount, (amount + 1) / 2, true);
        }

        public static IEnumerable<string> Prefabs => Defs.Select(d => d.Prefab);

        public static void Register()
        {
            // The bags clone a vanilla prefab, so they can be built only once vanilla prefabs
            // exist.
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
        }

        private static void AddItems()
        {
            // Unsubscribing first keeps the bags from being added a second time if the event fires
            // again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddItems;
            foreach (BagDef def in Defs)
            {
                ItemConfig config = new ItemConfig
                {
                    Name = "$" + def.Token,
                    Description = "$" + def.Token + "_desc",
                    CraftingStation = "piece_workbench",
                    MinStationLevel = 1,
                    Requirements = def.Requirements,
                };
                CustomItem bag = new CustomItem(def.Prefab, BaseModel, config);
                ItemDrop.ItemData.SharedData shared = bag.ItemDrop.m_itemData.m_shared;

                // An unstackable utility item with no food or effect left over from the base model.
                shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
                // One per stack, because each bag keeps its own quality and so its own capacity.
                shared.m_maxStackSize = 1;
                shared.m_maxQuality = MaxQuality;
                shared.m_weight = 1f;
                shared.m_useDurability = false;
                shared.m_equipStatusEffect = null;
                shared.m_consumeStatusEffect = null;
                shared.m_food = shared.m_foodStamina = shared.m_foodEitr = 0f;
                shared.m_value = 0;
                shared.m_teleportable = true;

                Tint(bag.ItemPrefab, def.Tint);
                Sprite icon = EmbeddedSprites.ItemIcon(def.Prefab);
                if (icon != null)
                {
                    shared.m_icons = new[] { icon };
                }
                else if (shared.m_icons != null && shared.m_icons.Length != 0)
                {
                    // With no embedded icon, the base model's first icon is tinted.
                    shared.m_icons = new[] { IconFactory.Tinted(shared.m_icons[0], def.Tint) };
                }
                ItemManager.Instance.AddItem(bag);
            }
        }

        /// <param name="prefab">The prefab root — its renderers may be in the root or in children.</param>
        private static void Tint(GameObject prefab, Color tint)
        {
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null)
                    {
                        continue;
                    }
                    // The shared materials belong to the base model too; tinting a per-prefab copy
                    // keeps the base item unchanged. Materials with no _Color are copied but left
                    // untinted.
                    Material copy = new Material(materials[i]);
                    if (copy.HasProperty("_Color"))
                    {
                        copy.color *= tint;
                    }
                    materials[i] = copy;
                }
                // Unity's sharedMaterials getter returns a copy of the array, so the edited array
                // has to be assigned back.
                renderer.sharedMaterials = materials;
            }
        }

        private static BagDef DefOf(ItemDrop.ItemData item)
        {
            // A bag is known by its drop prefab name; an item with no drop prefab is never a bag.
            return item?.m_dropPrefab == null
                ? null
                : Defs.FirstOrDefault(d => d.Prefab == item.m_dropPrefab.name);
        }

        public static bool IsBag(ItemDrop.ItemData item)
        {
            return DefOf(item) != null;
        }

        /// <summary>
        /// The slots a bag holds at its current level, zero for anything that is not one.
        /// </summary>
        public static int Capacity(ItemDrop.ItemData bag)
        {
            return Capacity(bag, Level(bag));
        }

        public static int Capacity(ItemDrop.ItemData bag, int level)
        {
            BagDef def = DefOf(bag);
            // The level here is not clamped. Swamp at level 3 holds 12 + 6 × 2 = 24 slots;
            // Ashlands at 5 holds 28 + 20 × 4 = 108.
            return def != null ? def.BaseSlots + def.PerLevel * (level - 1) : 0;
        }

        /// <summary>
        /// The bag's quality, kept between 1 and <see cref="MaxQuality"/>.
        /// </summary>
        public static int Level(ItemDrop.ItemData bag)
        {
            // A null bag counts as level 1.
            return Mathf.Clamp(bag != null ? bag.m_quality : 1, 1, MaxQuality);
        }

        public static float WeightReduction(ItemDrop.ItemData bag)
        {
            return IsBag(bag) ? WeightReduction(Level(bag)) : 0f;
        }

        /// <summary>
        /// A tenth per level, capped at half.
        /// </summary>
        public static float WeightReduction(int level)
        {
            // Level 3 gives 0.3, and the half cap is reached at level 5.
            return Mathf.Min(0.5f, 0.1f * level);
        }

        /// <summary>
        /// The biome index of the bag, -1 for anything that is not one.
        /// </summary>
        public static int Biome(ItemDrop.ItemData bag)
        {
            return DefOf(bag)?.Biome ?? -1;
        }

        /// <summary>
        /// The level a bag needs for its passive in <paramref name="biome"/>: 5 in its own biome, one less
        /// per biome back down to 2, then 1; zero in biomes past its own.
        /// </summary>
        public static int PassiveLevel(ItemDrop.ItemData bag, int biome)
        {
            int own = Biome(bag);
            if (own < 0 || biome < 0 || biome > own)
            {
                return 0;
            }
            int gap = own - biome;
            // A Mountain bag (3) needs level 5 in Mountain and level 2 in Meadows (gap 3). An
            // Ashlands bag (6) needs level 1 in Meadows (gap 6).
            return gap <= 3 ? 5 - gap : 1;
        }

        public static bool HasPassive(ItemDrop.ItemData bag, int biome)
        {
            int needed = PassiveLevel(bag, biome);
            // Biomes past the bag's own return 0, which means no passive at any level.
            return needed > 0 && Level(bag) >= needed;
        }

        private sealed class BagDef
        {
            public string Prefab;
            public string Token;
            public Color Tint;

            /// <summary>
            /// Slots at level 1.
            /// </summary>
            public int BaseSlots;

            /// <summary>
            /// Slots added per level past the first.
            /// </summary>
            public int PerLevel;
            public int Biome;
            public RequirementConfig[] Requirements;
        }
    }
}
