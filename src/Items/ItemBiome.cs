/*
 * Gives each item prefab a biome index from 0 to 6, using a name table filled in the static
 * constructor. Of checks Fixed first, then Resolve. Resolve returns the table value for a listed
 * name. Otherwise it finds the ObjectDB recipe that makes the prefab and takes the highest index
 * among its ingredients, recursing through their recipes. Results are memoized in Cache, including
 * −1 for prefabs it cannot place, and Of turns −1 into 0. Nothing here clears Cache, so the first
 * answer for a prefab is kept, even one computed before ObjectDB had recipes.
 */
using System.Collections.Generic;
using System.Linq;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Bioma que abre o item no jogo — pelo recurso mais avançado da receita,
    /// descendo pelas receitas dos ingredientes até achar recursos da tabela.
    /// </summary>
    internal static class ItemBiome
    {
        /// <summary>
        /// Matches the indices 0 to 6 used in the table.
        /// </summary>
        public const int Count = 7;

        /// <summary>
        /// Filled only through NameAll. A name listed here wins over any recipe.
        /// </summary>
        private static readonly Dictionary<string, int> Raw = new Dictionary<string, int>();
        /// <summary>
        /// Memoized Resolve results, −1 included. During a descent it also holds the −1 placeholder
        /// that stops cycles.
        /// </summary>
        private static readonly Dictionary<string, int> Cache = new Dictionary<string, int>();
        /// <summary>
        /// Overrides checked by Of before the table and recipes. Resolve does not check them, so a
        /// fixed item used as an ingredient is resolved normally.
        /// </summary>
        private static readonly Dictionary<string, int> Fixed = new Dictionary<string, int>
        {
            ["Club"] = 0,
        };

        /// <summary>
        /// NameAll overwrites, so a name listed under two indices keeps the later one: Fish4_cave
        /// ends at 3.
        /// </summary>
        static ItemBiome()
        {
            // Recursos por bioma, do Prado (0) ao último (6).
            NameAll(0, "Wood", "Stone", "Flint", "Resin", "LeatherScraps", "DeerHide", "Feathers", "RawMeat", "DeerMeat", "NeckTail", "Raspberry", "Honey", "Mushroom", "Dandelion", "HardAntler", "TrophyDeer", "TrophyBoar", "TrophyNeck", "TrophyEikthyr", "Acorn", "BeechSeeds", "QueenBee", "FishRaw", "Fish1", "BoarMeat");
            NameAll(1, "CopperOre", "Copper", "TinOre", "Tin", "RoundLog", "FineWood", "TrollHide", "GreydwarfEye", "BoneFragments", "SurtlingCore", "Coal", "Thistle", "Blueberries", "Carrot", "CarrotSeeds", "AncientSeed", "CryptKey", "YellowMushroom", "MushroomYellow", "TrophyGreydwarf", "TrophyTroll", "TrophyFrostTroll", "TrophyTheElder", "BjornHide", "BjornPaw", "BjornMeat", "PineCone", "FirCone", "BirchSeeds", "Fish2", "CopperScrap", "TrophySkeleton");
            NameAll(2, "IronScrap", "Iron", "IronOre", "Chain", "ElderBark", "Guck", "Root", "Ooze", "Entrails", "Bloodbag", "Turnip", "TurnipSeeds", "Wishbone", "WitheredBone", "SerpentScale", "SerpentMeat", "Chitin", "TrophyDraugr", "TrophyBlob", "TrophyLeech", "TrophySerpent", "TrophyBonemass", "TrophyAbomination", "Thunderstone", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish8", "Fish10");
            NameAll(3, "SilverOre", "Silver", "SilverNecklace", "WolfPelt", "WolfFang", "WolfClaw", "WolfMeat", "Obsidian", "Crystal", "FreezeGland", "DragonTear", "DragonEgg", "Onion", "OnionSeeds", "JuteRed", "FenrisHair", "FenrisClaw", "TrophyWolf", "TrophyHatchling", "TrophyDragonQueen", "TrophyFenring", "TrophySGolem", "TrophyUlv", "TrophyCultist", "Fish7", "Fish4_cave", "BoneMawSerpentScale");
            NameAll(4, "BlackMetalScrap", "BlackMetal", "Barley", "Flax", "LoxPelt", "LoxMeat", "Needle", "Tar", "Cloudberry", "GoblinTotem", "YagluthDrop", "TrophyGoblin", "TrophyGoblinShaman", "TrophyGoblinBrute", "TrophyLox", "TrophyDeathsquito", "TrophyGrowth", "TrophyGoblinKing", "BugMeat", "Fish9", "Fish11");
            NameAll(5, "Sap", "Softtissue", "BlackMarble", "BlackCore", "Carapace", "Mandible", "YggdrasilWood", "ScaleHide", "Bilebag", "RoyalJelly", "Wisp", "JuteBlue", "MushroomJotunPuffs", "MushroomMagecap", "GiantBloodSack", "DvergrNeedle", "DvergrKeyFragment", "QueenDrop", "HareMeat", "ChickenMeat", "ChickenEgg", "TrophySeeker", "TrophySeekerBrute", "TrophyTick", "TrophyGjall", "TrophyDvergr", "TrophyHare", "TrophySeekerQueen", "MechanicalSpring", "Fish12", "RoyalJelly");
            NameAll(6, "FlametalNew", "FlametalOreNew", "Flametal", "FlametalOre", "CharcoalResin", "CharredBone", "AskHide", "AskBladder", "MoltenCore", "Grausten", "Blackwood", "CelestialFeather", "MorgenHeart", "MorgenSinew", "BonemawSerpentTooth", "GemstoneBlue", "GemstoneGreen", "GemstoneRed", "Vineberry", "VineberrySeeds", "Fiddleheadfern", "SulfurStone", "ProustitePowder", "BellFragment", "VoltureEgg", "VoltureMeat", "AsksvinMeat", "BoneMawSerpentMeat", "FaderDrop", "CharredCogwheel", "PiquantPepper", "AsksvinEgg", "TrophyAsksvin", "TrophyCharredMelee", "TrophyCharredArcher", "TrophyCharredMage", "TrophyMorgen", "TrophyFallenValkyrie", "TrophyVolture", "TrophyBonemawSerpent", "TrophyFader", "Fish13");
        }

        /// <summary>Bioma do item; 0 quando não há como determinar.</summary>
        public static int Of(ItemDrop item)
        {
            if (item == null)
            {
                return 0;
            }
            // Keyed by the ItemDrop's object name, as are the table and recipe lookups.
            if (Fixed.TryGetValue(item.name, out int fixedBiome))
            {
                return fixedBiome;
            }
            // Unresolved items (−1) are reported as biome 0.
            return System.Math.Max(0, Resolve(item.name, 0));
        }

        public static int Of(Recipe recipe)
        {
            return recipe == null ? 0 : Of(recipe.m_item);
        }

        /// <summary>Bioma do prefab na tabela, sem recorrer à receita; -1 fora dela.</summary>
        public static int OfPrefabName(string prefab)
        {
            // Unlike Of, no recipe search and no clamping, so callers can tell "not in the table"
            // (−1) from biome 0.
            return prefab != null && Raw.TryGetValue(prefab, out int biome) ? biome : -1;
        }

        private static int Resolve(string prefab, int depth)
        {
            if (string.IsNullOrEmpty(prefab))
            {
                return -1;
            }
            // The table is checked before Cache, so a listed name never depends on recipes.
            if (Raw.TryGetValue(prefab, out int listed))
            {
                return listed;
            }
            if (Cache.TryGetValue(prefab, out int cached))
            {
                return cached;
            }
            // Past seven levels deep the answer is −1, and it is not cached.
            if (depth > 6)
            {
                return -1;   // anel de receita
            }
            // A recipe chain that leads back to this prefab reads −1 here instead of recursing
            // forever.
            Cache[prefab] = -1;   // guarda o ciclo antes de descer

            int best = -1;
            // Only the first recipe whose output matches is used. With no ObjectDB instance there
            // is no recipe, and the result is −1.
            Recipe recipe = ObjectDB.instance?.m_recipes.FirstOrDefault(
                r => r != null && r.m_item != null && r.m_item.name == prefab);
            var resources = recipe?.m_resources;
            if (resources != null)
            {
                foreach (Piece.Requirement req in resources)
                {
                    if (req?.m_resItem != null)
                    {
                        // The most advanced ingredient decides. For example, a recipe with Wood
                        // (0) and Iron (2) gives 2. Ingredients that resolve to −1 don't lower the
                        // result.
                        best = System.Math.Max(best,
                            Resolve(req.m_resItem.name, depth + 1));
                    }
                }
            }
            // Replaces the placeholder, so later lookups skip the search.
            Cache[prefab] = best;
            return best;
        }

        /// <summary>
        /// Also the way to add or move names after the static constructor. A later call for the
        /// same name replaces its biome.
        /// </summary>
        internal static void NameAll(int biome, params string[] names)
        {
            foreach (string name in names)
            {
                Raw[name] = biome;
            }
        }
    }
}
