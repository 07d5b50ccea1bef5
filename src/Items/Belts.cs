/*
 * Adds seven craftable belts, each a clone of the Megingjord belt, once the vanilla prefabs are
 * available. A belt with any bonus (carry, health, Meadows speed or sneak) gets its own SE_RdYBelt
 * equip effect, registered with Jotunn and put in place of the inherited one; a belt with none
 * simply drops that effect. Each belt's model materials are tinted, and its icon is either the
 * embedded sprite or a tinted copy of the base icon. FoodSlots and PotionSlots report a belt's
 * points, and a Harmony postfix adds the equipped belt's health to the player's food total.
 */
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
    /// A belt's equip effect: the SE_Stats bonuses plus extra speed on the Meadows.
    /// </summary>
    internal class SE_RdYBelt : SE_Stats
    {
        /// <summary>
        /// Fraction of extra speed, e.g. 0.05 turns a speed of 10 into 10.5, applied only while a
        /// player stands in the Meadows.
        /// </summary>
        public float m_meadowsSpeed;

        // Max health while equipped, shown in the tooltip.
        public float m_maxHealthBonus;

        // Extra movement on the Meadows.
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // The inherited stat modifiers run first, so the Meadows factor scales speed that has
            // already been modified.
            base.ModifySpeed(baseSpeed, ref speed, character, dir);
            // Only players are checked, since the biome comes from Player.GetCurrentBiome; other
            // characters get just the base modifiers.
            if (m_meadowsSpeed > 0f && character is Player player && player.GetCurrentBiome() == Heightmap.Biome.Meadows)
            {
                speed *= 1f + m_meadowsSpeed;
            }
        }
        public override string GetTooltipString()
        {
            System.Text.StringBuilder tip = new System.Text.StringBuilder(base.GetTooltipString());
            // 0.05 prints as "+5%" and 50 health as "+50"; the "0" format rounds to whole numbers.
            if (m_meadowsSpeed > 0f)
            {
                tip.Append("\n")
                    .Append(Texts.T("runas_belt_tt_meadows", $"<color=orange>+{m_meadowsSpeed * 100f:0}%</color>"));
            }
            if (m_maxHealthBonus > 0f)
            {
                tip.Append("\n")
                    .Append(Texts.T("runas_belt_tt_health", $"<color=orange>+{m_maxHealthBonus:0}</color>"));
            }
            // Trimming removes the leading newline left when the base tooltip is empty.
            return tip.ToString().Trim('\n');
        }
    }

    internal static class Belts
    {
        /// <summary>
        /// Base prefab for every belt, so each one starts with Megingjord's model, icon and equip
        /// effect until AddItems changes them.
        /// </summary>
        public const string Megingjord = "BeltStrength";

        public const string Leather  = "RdY_CintoCouro";
        public const string Reinforced  = "RdY_CintoReforcado";
        public const string Lox = "RdY_CintoLox";
        public const string Swamp = "RdY_CintoPantano";
        public const string Mountain = "RdY_CintoMontanha";
        public const string Mistlands = "RdY_CintoNevoas";
        public const string Ashlands = "RdY_CintoAshlands";

        /// <summary>
        /// With these values only Leather, Reinforced and Lox carry a bonus; Swamp, Mountain,
        /// Mistlands and Ashlands take the plain-belt path in AddItems and differ only in food and
        /// potion points.
        /// </summary>
        private static readonly List<BeltDef> Defs = new List<BeltDef>
        {
            new BeltDef { Prefab = Leather, Token = "runas_belt_leather", Tint = new Color(0.78f, 0.58f, 0.40f),
                Food = 2, Potion = 0,
                MeadowsSpeed = 0.05f,
                Station = "piece_workbench", StationLevel = 1,
                Requirements = new[] { new RequirementConfig("DeerHide", 4, 0, true), new RequirementConfig("Resin", 2, 0, true) } },
            new BeltDef { Prefab = Reinforced,  Token = "runas_belt_reinforced",  Tint = new Color(0.55f, 0.62f, 0.72f),
                Food = 3, Potion = 0,
                Sneak = 15,
                Station = "piece_workbench", StationLevel = 2,
                Requirements = new[] { new RequirementConfig("TrollHide", 4, 0, true), new RequirementConfig("BronzeNails", 10, 0, true) } },
            new BeltDef { Prefab = Swamp, Token = "runas_belt_swamp", Tint = new Color(0.35f, 0.28f, 0.24f),
                Food = 3, Potion = 1,
                Station = "forge", StationLevel = 1,
                Requirements = new[] { new RequirementConfig("LeatherScraps", 6, 0, true), new RequirementConfig("Iron", 3, 0, true) } },
            new BeltDef { Prefab = Mountain, Token = "runas_belt_mountain", Tint = new Color(0.92f, 0.92f, 0.95f),
                Food = 3, Potion = 2,
                Station = "forge", StationLevel = 2,
                Requirements = new[] { new RequirementConfig("WolfPelt", 4, 0, true), new RequirementConfig("Silver", 3, 0, true) } },
            new BeltDef { Prefab = Lox, Token = "runas_belt_lox", Tint = new Color(0.62f, 0.50f, 0.78f),
                Food = 3, Potion = 3,
                Carry = 50, Health = 50,
                Station = "forge", StationLevel = 1,
                Requirements = new[] { new RequirementConfig("LoxPelt", 4, 0, true), new RequirementConfig("BlackMetal", 3, 0, true) } },
            new BeltDef { Prefab = Mistlands, Token = "runas_belt_mistlands", Tint = new Color(0.55f, 0.58f, 0.66f),
                Food = 3, Potion = 3,
                Station = "blackforge", StationLevel = 1,
                Requirements = new[] { new RequirementConfig("Carapace", 6, 0, true), new RequirementConfig("Eitr", 2, 0, true) } },
            new BeltDef { Prefab = Ashlands, Token = "runas_belt_ashlands", Tint = new Color(0.40f, 0.70f, 0.38f),
                Food = 3, Potion = 3,
                Station = "blackforge", StationLevel = 2,
                Requirements = new[] { new RequirementConfig("AskHide", 4, 0, true), new RequirementConfig("FlametalNew", 3, 0, true) } },
        };

        public static IEnumerable<string> Prefabs => Defs.Select(d => d.Prefab);

        public static void Register()
        {
            // Must be called before the vanilla prefabs load, or the belts are never added.
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
        }

        /// <summary>
        /// The embedded icon for the belt if there is one, otherwise the base icon tinted.
        /// </summary>
        private static void SetIcon(ItemDrop.ItemData.SharedData shared, BeltDef def)
        {
            Sprite icon = EmbeddedSprites.ItemIcon(def.Prefab);
            if (icon != null)
            {
                shared.m_icons = new[] { icon };
                return;
            }
            if (shared.m_icons != null && shared.m_icons.Length != 0)
            {
                shared.m_icons = new[] { IconFactory.Tinted(shared.m_icons[0], def.Tint) };
            }
        }

        private static void AddItems()
        {
            // Unsubscribing first means a later raise of the event does not add the belts a second
            // time.
            PrefabManager.OnVanillaPrefabsAvailable -= AddItems;
            foreach (BeltDef def in Defs)
            {
                ItemConfig config = new ItemConfig
                {
                    Name = "$" + def.Token,
                    Description = "$" + def.Token + "_desc",
                    CraftingStation = def.Station,
                    MinStationLevel = def.StationLevel,
                    Requirements = def.Requirements,
                };
                CustomItem belt = new CustomItem(def.Prefab, Megingjord, config);
                ItemDrop.ItemData.SharedData shared = belt.ItemDrop.m_itemData.m_shared;

                // Plain belts drop the Megingjord effect and carry no bonus of their own;
                // only the tint and icon change, to identify them in the hotbar.
                if (def.Carry <= 0f && def.Health <= 0f && def.MeadowsSpeed <= 0f && def.Sneak <= 0f)
                {
                    // Swamp, Mountain, Mistlands and Ashlands reach this branch with the current
                    // table.
                    Tint(belt.ItemPrefab, def.Tint);
                    SetIcon(shared, def);
                    shared.m_equipStatusEffect = null;
                    ItemManager.Instance.AddItem(belt);
                    continue;
                }

                // The equip effect is a ScriptableObject, registered with Jotunn as SE_<prefab>.
                SetIcon(shared, def);
                // SetIcon runs before the effect is built so that m_icon below reads the final
                // embedded or tinted icon.
                SE_RdYBelt effect = ScriptableObject.CreateInstance<SE_RdYBelt>();
                // Unique per belt, e.g. "SE_RdY_CintoLox", so the registered effects do not
                // collide.
                effect.name = "SE_" + def.Prefab;
                effect.m_name = "$" + def.Token + "_fx";
                effect.m_icon = shared.m_icons.FirstOrDefault();
                effect.m_addMaxCarryWeight = def.Carry;
                effect.m_meadowsSpeed = def.MeadowsSpeed;
                effect.m_maxHealthBonus = def.Health;
                // Sneak goes through the skill modifier; the Reinforced belt adds 15 to the Sneak
                // skill.
                if (def.Sneak > 0f)
                {
                    effect.m_skillLevel = Skills.SkillType.Sneak;
                    effect.m_skillLevelModifier = def.Sneak;
                }
                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
                // Replaces the inherited Megingjord effect, so a belt never also grants
                // Megingjord's own bonuses.
                shared.m_equipStatusEffect = effect;
                Tint(belt.ItemPrefab, def.Tint);
                ItemManager.Instance.AddItem(belt);
            }
        }

        /// <param name="prefab">The prefab root — its renderers may be in the root or in children.</param>
        private static void Tint(GameObject prefab, Color tint)
        {
            // Passing true includes inactive child renderers, so hidden parts of the model get the
            // tint too.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null)
                    {
                        continue;
                    }
                    // Working on a copy leaves the Megingjord prefab's shared materials, and every
                    // other item using them, unchanged.
                    Material copy = new Material(materials[i]);
                    if (copy.HasProperty("_Color"))
                    {
                        // Multiplication is per channel: a white base (1,1,1) becomes the tint
                        // itself, while darker bases get darker still.
                        copy.color *= tint;
                    }
                    materials[i] = copy;
                }
                // The sharedMaterials getter returns a copy of the array, so the edited array must
                // be assigned back for the copies to take effect.
                renderer.sharedMaterials = materials;
            }
        }

        private static BeltDef DefOf(ItemDrop.ItemData belt)
        {
            // Matches on the drop prefab's name; a null item, a missing prefab or a belt not
            // defined here, such as vanilla Megingjord, gives null.
            return belt?.m_dropPrefab == null
                ? null
                : Defs.FirstOrDefault(d => d.Prefab == belt.m_dropPrefab.name);
        }

        /// <summary>
        /// The food points a belt grants: zero with no belt, three for a belt not defined here.
        /// </summary>
        public static int FoodSlots(ItemDrop.ItemData belt)
        {
            // Null gives 0, the Swamp belt gives 3 from its entry, and vanilla Megingjord, which
            // has no entry, falls back to 3.
            return belt == null ? 0 : (DefOf(belt)?.Food ?? 3);
        }

        /// <summary>
        /// The potion points a belt grants: zero with no belt, three for a belt not defined here.
        /// </summary>
        public static int PotionSlots(ItemDrop.ItemData belt)
        {
            return belt == null ? 0 : (DefOf(belt)?.Potion ?? 3);
        }

        /// <summary>
        /// The health a belt grants, added to the food total the player's max health is figured from.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        private static class HealthPatch
        {
            /// <summary>
            /// hp is the health total GetTotalFoodValue produces; with the Lox belt equipped it
            /// rises by 50, while an empty belt slot or a belt without health leaves it as is.
            /// </summary>
            private static void Postfix(Player __instance, ref float hp)
            {
                BeltDef def = DefOf(EquipSlots.ItemIn(__instance.m_inventory, SlotKind.Belt));
                if (def != null && def.Health > 0f)
                {
                    hp += def.Health;
                }
            }
        }

        /// <summary>
        /// One row of the belt table: its identity, its bonuses and its recipe.
        /// </summary>
        private sealed class BeltDef
        {
            public string Prefab;
            public string Token;
            public Color Tint;

            /// <summary>
            /// Food points granted.
            /// </summary>
            public int Food;

            /// <summary>
            /// Potion points granted.
            /// </summary>
            public int Potion;

            /// <summary>
            /// Extra carry weight, kg.
            /// </summary>
            public float Carry;

            /// <summary>
            /// Extra max health while equipped.
            /// </summary>
            public float Health;

            /// <summary>
            /// Fraction added to movement speed on the Meadows.
            /// </summary>
            public float MeadowsSpeed;

            /// <summary>
            /// Sneak skill bonus while equipped.
            /// </summary>
            public float Sneak;
            /// <summary>
            /// Prefab name of the crafting station, e.g. "forge".
            /// </summary>
            public string Station;
            /// <summary>
            /// Minimum upgrade level of that station needed to craft the belt.
            /// </summary>
            public int StationLevel;
            public RequirementConfig[] Requirements;
        }
    }
}
