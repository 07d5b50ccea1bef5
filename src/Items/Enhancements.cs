/*
 * Aprimoramentos.
 *
 * O item deteriorado cai de monstros, chefes e baús e é restaurado no altar
 * rúnico com Eitr Volátil e um material de bioma: quanto mais avançado o
 * bioma, mais forte o restaurado. Restaurado, ele pode ser aplicado em
 * armas e armaduras, e o nível de cada tipo fica gravado no item.
 *
 * Cada tipo tem VÁRIOS níveis — cada aplicação custa eitr = nível × a etapa
 * do altar, até o máximo do item.
 */

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    internal static class Enhancements
    {
        public const string EitrPrefab = "RdY_EitrVolatil";
        public const string BiomeKey = "RdY.Bioma";   // bioma gravado no deteriorado
        /// <summary>
        /// LevelOf clamps each kind to this value, and TotalLevel caps the sum of all kinds to it
        /// too.
        /// </summary>
        public const int MaxLevel = 5;                // patamares por tipo
        /// <summary>
        /// Tiers run 0 to 6, seven in all. BiomeMaterial, BiomesEn and BiomesPt are indexed by
        /// tier, so they must keep seven entries.
        /// </summary>
        public const int MaxTier = 6;  // uma restauração por bioma: Flint ao Flametal
        public const string LevelKey = "RdY.Aprim.";  // nível de cada tipo no item
        /// <summary>
        /// Only trophy biomes reach 7. Item tiers and recorded biomes are clamped to MaxTier, so
        /// Deep North counts as Ashlands there.
        /// </summary>
        public const int DeepNorth = 7;
        private static HashSet<string> _droppedTrophies;
        private const string WornDescEn = "Worn by time; it can't be used like this. Restore it at the Rune Altar with Volatile Eitr and a biome material: the higher the biome, the stronger the restored item.";
        private const string WornDescPt = "Gasto pelo tempo; assim não pode ser usado. Restaure no Altar Rúnico com Eitr Volátil e um material de bioma: quanto mais avançado o bioma, mais forte o item restaurado.";
        /// <summary>
        /// These read the configuration on every access, so a changed setting applies at its next
        /// use.
        /// </summary>
        public static int RestoreEitr => Plugin.Settings.AltarRestauracaoEitr.Value;
        public static int RestoreMaterial => Plugin.Settings.AltarRestauracaoMaterial.Value;
        public static int ApplyEitrStep => Plugin.Settings.AltarAplicarEitrPorNivel.Value;
        public static int BossTrophyEitr => Plugin.Settings.AltarExtracaoChefe.Value;
        private static readonly Color Lime = new Color(0.72f, 1f, 0.22f);

        // O item deteriorado e o restaurado dos seis tipos. Cada tipo é uma
        // pintura de um modelo nativo: a pedra de afiar, a bigorna, a pena,
        // a lágrima, a asa e a casca.
        private sealed class Def
        {
            public EnhancementKind Kind;
            public string Id;          // prefixo dos prefabs e dos tokens
            public string BaseModel;
            public Color Tint;
            public string Prefab => "RdY_Aprim" + Id;
            public string TierPrefab(int tier)
                => tier > 0 ? Prefab + "_T" + tier : Prefab;
            public string WornPrefab => "RdY_Aprim" + Id + "Deteriorado";
            public string Token => "runas_enh_" + Id.ToLowerInvariant();
        }

        /// <summary>
        /// Each Id becomes part of prefab names, custom data keys and token prefixes. Items already
        /// saved under an old Id are no longer recognised after a rename.
        /// </summary>
        private static readonly List<Def> Defs = new List<Def>
        {
            new Def { Kind = EnhancementKind.Volund, Id = "Volund", BaseModel = "Stone", Tint = new Color(0.72f, 0.80f, 0.95f) },
            new Def { Kind = EnhancementKind.Brokkr, Id = "Brokkr", BaseModel = "Iron", Tint = new Color(1f, 0.62f, 0.35f) },
            new Def { Kind = EnhancementKind.Hraesvelgr, Id = "Hraesvelgr", BaseModel = "Feathers", Tint = new Color(1f, 1f, 1f) },
            new Def { Kind = EnhancementKind.Mimir, Id = "Mimir", BaseModel = "Crystal", Tint = new Color(0.45f, 0.75f, 1f) },
            new Def { Kind = EnhancementKind.Hugin, Id = "Hugin", BaseModel = "Feathers", Tint = new Color(0.3f, 0.3f, 0.38f) },
            new Def { Kind = EnhancementKind.Yggdrasil, Id = "Yggdrasil", BaseModel = "YggdrasilWood", Tint = new Color(0.65f, 0.95f, 0.45f) }
        };

        // Material de cada bioma para a restauração, um para cada bioma do
        // progresso.
        public static readonly string[] BiomeMaterial = { "Flint", "Bronze", "Iron", "Silver", "BlackMetal", "Eitr", "FlametalNew" };
        /// <summary>
        /// BossOrderList below holds the same names in unlock order.
        /// </summary>
        private static readonly HashSet<string> BossTrophies = new HashSet<string>
        {
            "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass",
            "TrophyDragonQueen", "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader"
        };
        // Do primeiro ao último bioma: Eikthyr, Elder, Bonemass, Yagluth,
        // Goblin King, Seeker Queen, Fader.
        private static readonly string[] BossOrderList =
        {
            "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass",
            "TrophyDragonQueen", "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader"
        };
        // Troféu de criatura → bioma (0 Prado ... 7 Deep North).
        private static readonly Dictionary<string, int> TrophyBiomes = new Dictionary<string, int>
        {
            // Prado
            ["TrophyBoar"] = 0, ["TrophyDeer"] = 0, ["TrophyNeck"] = 0, ["TrophyGreydwarf"] = 0, ["TrophyEikthyr"] = 0,
            // Floresta Negra
            ["TrophyGreydwarfBrute"] = 1, ["TrophyGreydwarfShaman"] = 1, ["TrophyFrostTroll"] = 1,
            ["TrophySkeleton"] = 1, ["TrophySkeletonPoison"] = 1, ["TrophyGhost"] = 1, ["TrophyBjorn"] = 1,
            ["TrophyTheElder"] = 1,
            // Pântano
            ["TrophyDraugr"] = 2, ["TrophyDraugrElite"] = 2, ["TrophyDraugrFem"] = 2, ["TrophyBlob"] = 2,
            ["TrophyLeech"] = 2, ["TrophySurtling"] = 2, ["TrophyWraith"] = 2, ["TrophyAbomination"] = 2,
            ["TrophyKvastur"] = 2, ["TrophyWrithan"] = 2, ["TrophyBonemass"] = 2,
            // Montanha
            ["TrophyWolf"] = 3, ["TrophyFenring"] = 3, ["TrophyCultist"] = 3, ["TrophyHatchling"] = 3,
            ["TrophySGolem"] = 3, ["TrophyUlv"] = 3, ["TrophyDragonQueen"] = 3,
            // Planícies
            ["TrophyDeathsquito"] = 4, ["TrophyGoblin"] = 4, ["TrophyGoblinBrute"] = 4,
            ["TrophyGoblinShaman"] = 4, ["TrophyLox"] = 4, ["TrophyGrowth"] = 4, ["TrophyBjornUndead"] = 4,
            ["TrophySerpent"] = 4, ["TrophyGoblinKing"] = 4,
            // Névoas
            ["TrophySeeker"] = 5, ["TrophySeekerBrute"] = 5, ["TrophyTick"] = 5, ["TrophyGjall"] = 5,
            ["TrophyDvergr"] = 5, ["TrophyHare"] = 5, ["TrophySeekerQueen"] = 5,
            // Ashlands
            ["TrophyCharredMelee"] = 6, ["TrophyCharredArcher"] = 6, ["TrophyCharredMage"] = 6,
            ["TrophyFallenValkyrie"] = 6, ["TrophyMorgen"] = 6, ["TrophyAsksvin"] = 6, ["TrophyVolture"] = 6,
            ["TrophyBonemawSerpent"] = 6, ["TrophyFader"] = 6, ["TrophyBlob_Lava"] = 6,
            ["TrophySkeletonHildir"] = 1, ["TrophyCultist_Hildir"] = 3,
            ["TrophyGoblinBruteBrosBrute"] = 4, ["TrophyGoblinBruteBrosShaman"] = 4,
            // Deep North
            ["TrophyJotunWarrior"] = 7, ["TrophyJotunWitch"] = 7, ["TrophyBlob_Frost"] = 7,
            ["TrophyBlob_Morkhalla"] = 7, ["TrophyMoose"] = 7, ["TrophySeal"] = 7, ["TrophyMole"] = 7,
            ["TrophyBarka"] = 7, ["TrophyElaking"] = 7
        };
        /// <summary>
        /// Indexed by tier 0 to 6, so it keeps seven entries in step with MaxTier.
        /// </summary>
        private static readonly string[] BiomesEn = { "Meadows", "Black Forest", "Swamp", "Mountain", "Plains", "Mistlands", "Ashlands" };
        private static readonly string[] BiomesPt = { "Prado", "Floresta Negra", "Pântano", "Montanha", "Planícies", "Névoas", "Ashlands" };

        private static readonly Dictionary<EnhancementKind, string> TargetEn = new Dictionary<EnhancementKind, string>
        {
            [EnhancementKind.Volund] = "Blade weapons (swords, knives, axes, atgeirs, spears).",
            [EnhancementKind.Brokkr] = "Blunt weapons (clubs and sledges).",
            [EnhancementKind.Hraesvelgr] = "Ranged weapons (bows and crossbows).",
            [EnhancementKind.Mimir] = "Magic weapons (elemental and blood staffs).",
            [EnhancementKind.Hugin] = "Weapons and pickaxes.",
            [EnhancementKind.Yggdrasil] = "Shields and armor."
        };
        private static readonly Dictionary<EnhancementKind, string> TargetPt = new Dictionary<EnhancementKind, string>
        {
            [EnhancementKind.Volund] = "Armas de lâmina (espadas, facas, machados, atgeirs, lanças).",
            [EnhancementKind.Brokkr] = "Armas de contusão (porretes e marretas).",
            [EnhancementKind.Hraesvelgr] = "Armas à distância (arcos e bestas).",
            [EnhancementKind.Mimir] = "Armas mágicas (cajados elementais e de sangue).",
            [EnhancementKind.Hugin] = "Armas e picaretas.",
            [EnhancementKind.Yggdrasil] = "Escudos e armaduras."
        };
        private static readonly Dictionary<EnhancementKind, string> ValueEn = new Dictionary<EnhancementKind, string>
        {
            [EnhancementKind.Volund] = "+{0}% physical damage per application",
            [EnhancementKind.Brokkr] = "+{0}% physical damage per application",
            [EnhancementKind.Hraesvelgr] = "+{0}% damage per application",
            [EnhancementKind.Mimir] = "+{0}% magic damage per application",
            [EnhancementKind.Hugin] = "+{0}% attack speed per application",
            [EnhancementKind.Yggdrasil] = "+{0}% block power (shields) or armor (armor) per application"
        };
        private static readonly Dictionary<EnhancementKind, string> ValuePt = new Dictionary<EnhancementKind, string>
        {
            [EnhancementKind.Volund] = "+{0}% de dano físico por aplicação",
            [EnhancementKind.Brokkr] = "+{0}% de dano físico por aplicação",
            [EnhancementKind.Hraesvelgr] = "+{0}% de dano por aplicação",
            [EnhancementKind.Mimir] = "+{0}% de dano mágico por aplicação",
            [EnhancementKind.Hugin] = "+{0}% de velocidade de ataque por aplicação",
            [EnhancementKind.Yggdrasil] = "+{0}% de poder de bloqueio (escudos) ou de armadura (armaduras) por aplicação"
        };
        /// <summary>
        /// Yggdrasil's sentence uses {0} twice, once for shields and once for armor.
        /// </summary>
        private static readonly Dictionary<EnhancementKind, string> SentenceEn = new Dictionary<EnhancementKind, string>
        {
            [EnhancementKind.Volund] = "Adds {0} physical damage to blade weapons (swords, knives, axes, atgeirs and spears).",
            [EnhancementKind.Brokkr] = "Adds {0} physical damage to blunt weapons (clubs and sledges).",
            [EnhancementKind.Hraesvelgr] = "Adds {0} damage to ranged weapons (bows and crossbows).",
            [EnhancementKind.Mimir] = "Adds {0} magic damage to magic weapons (elemental and blood staffs).",
            [EnhancementKind.Hugin] = "Adds {0} attack speed to weapons and pickaxes.",
            [EnhancementKind.Yggdrasil] = "Adds {0} block power to shields and {0} armor to armor."
        };
        private static readonly Dictionary<EnhancementKind, string> SentencePt = new Dictionary<EnhancementKind, string>
        {
            [EnhancementKind.Volund] = "Adiciona {0} de dano físico a armas de lâmina (espadas, facas, machados, atgeirs e lanças).",
            [EnhancementKind.Brokkr] = "Adiciona {0} de dano físico a armas de contusão (porretes e marretas).",
            [EnhancementKind.Hraesvelgr] = "Adiciona {0} de dano a armas à distância (arcos e bestas).",
            [EnhancementKind.Mimir] = "Adiciona {0} de dano mágico a armas mágicas (cajados elementais e de sangue).",
            [EnhancementKind.Hugin] = "Adiciona {0} de velocidade de ataque a armas e picaretas.",
            [EnhancementKind.Yggdrasil] = "Adiciona {0} de poder de bloqueio a escudos e {0} de armadura a armaduras."
        };

        // ------------------------------------------------------------------
        // Registro
        // ------------------------------------------------------------------

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
        }

        private static void AddItems()
        {
            // Unsubscribing first makes this run once, so the items are not registered twice if
            // the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddItems;

            AddItem(EitrPrefab, "Eitr", "runas_item_eitr_volatil", Lime, 200, 0.10f, 1.4f, false);
            // Each kind gets seven restored prefabs (tiers 0 to MaxTier) and one worn prefab: 42
            // restored, 6 worn and the eitr item in all. Tier t moves the tint t × 6% toward white
            // and raises the beam 0.2 above 2.6, so tier 6 is 36% lighter with a 3.8 beam.
            foreach (var d in Defs)
            {
                // Um por bioma: cada um com sua dificuldade e seu próprio feixe.
                for (int t = 0; t <= MaxTier; t++)
                    AddItem(d.TierPrefab(t), d.BaseModel, NameToken(d.Kind, t),
                        Color.Lerp(d.Tint, Color.white, t * 0.06f), 10, 0.5f, 2.6f + t * 0.2f, false);
                // With a stack size of 1 each worn item stays apart, so the biome written to its
                // custom data belongs to that one item.
                AddItem(d.WornPrefab, d.BaseModel, d.Token + "_worn", d.Tint, 1, 0.5f, 1.6f, true);
            }
        }

        private static void AddItem(string prefab, string baseModel, string token, Color tint, int stack, float weight, float beamHeight, bool worn)
        {
            var custom = new CustomItem(prefab, baseModel);
            var shared = custom.ItemDrop.m_itemData.m_shared;
            // The "$" prefix makes these localization tokens, filled from TextsEn, TextsPt and the
            // tier texts.
            shared.m_name = "$" + token;
            shared.m_description = "$" + token + "_desc";
            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
            shared.m_maxStackSize = stack;
            shared.m_weight = weight;
            shared.m_value = 0;
            shared.m_teleportable = true;
            // O deteriorado fica fosco e escuro — é o sinal de que ele precisa
            // do altar. O ícone é o do modelo nativo em cinza, pintado na cor.
            var sprite = worn
                ? Color.Lerp(tint, new Color(0.45f, 0.40f, 0.33f), 0.6f) * 0.8f
                : tint;
            // Multiplying a Color also scales alpha, so the worn colour (alpha 0.8 after the ×
            // 0.8) is made opaque again here. With a white tint the worn colour comes out about
            // (0.54, 0.51, 0.48): 60% of the way to the brown, then darkened by a fifth.
            sprite.a = 1f;
            // The icon is replaced only when the native model has one. The first icon is grayed
            // and then tinted, so every kind and tier derives from the same base picture.
            if (shared.m_icons != null && shared.m_icons.Length > 0)
                shared.m_icons = new[] { IconFactory.Tinted(IconFactory.Grayscale(shared.m_icons[0]), sprite) };
            // O modelo recebe a mesma cor do ícone.
            TintModel(custom.ItemPrefab, sprite);

            // A worn item's beam has a fixed dull colour whatever its kind; restored items glow in
            // their tint.
            var beam = custom.ItemPrefab.AddComponent<LootBeam>();
            beam.m_color = worn ? new Color(0.6f, 0.55f, 0.45f) : tint;
            beam.m_height = beamHeight;

            ItemManager.Instance.AddItem(custom);
        }

        // Pinta de cor todos os materiais da peça, cada um numa cópia própria.
        private static void TintModel(GameObject prefab, Color tint)
        {
            foreach (var r in prefab.GetComponentsInChildren<Renderer>(true))
            {
                // sharedMaterials hands back an array, so the edited array has to be assigned back
                // below or the renderer keeps its old materials.
                var mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    // Empty slots stay null so the array keeps its length and slot order.
                    if (mats[i] == null)
                        continue;
                    // Each material is copied before tinting. The shared material may also belong
                    // to the native model this item was built from, and to the other enhancements
                    // on the same model (two use Feathers). Tinting it in place would recolour all
                    // of them.
                    var material = new Material(mats[i]);
                    // material.color reads and writes _Color, so a shader without that property is
                    // left as it is.
                    if (material.HasProperty("_Color"))
                        material.color = material.color * tint;
                    mats[i] = material;
                }
                r.sharedMaterials = mats;
            }
        }

        // ------------------------------------------------------------------
        // Identificação e tipos
        // ------------------------------------------------------------------

        private static Def DefOf(ItemDrop.ItemData item, out bool worn) => DefOf(item, out worn, out _);

        // Def do objeto mais o patamar de dificuldade: 0 Prado (Flint) ...
        // 6 Ashlands (FlametalNew).
        private static Def DefOf(ItemDrop.ItemData item, out bool worn, out int tier)
        {
            worn = false;
            tier = 0;
            // An item without a drop prefab is never an enhancement. The prefix test rejects every
            // other item before the loop over prefab names.
            var prefab = item?.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            if (prefab == null || !prefab.StartsWith("RdY_Aprim"))
                return null;
            foreach (var d in Defs)
            {
                // Names are compared exactly, so the worn name, which starts with the tier-0 name,
                // is never taken for tier 0.
                if (prefab == d.WornPrefab)
                {
                    worn = true;
                    return d;
                }
                for (int t = 0; t <= MaxTier; t++)
                    if (prefab == d.TierPrefab(t))
                    {
                        tier = t;
                        return d;
                    }
            }
            return null;
        }

        // Patamar (0 Flint ... 6 FlametalNew): o restaurado leva o do seu
        // prefab; o deteriorado, o bioma gravado no item.
        public static int TierOf(ItemDrop.ItemData item)
        {
            bool worn;
            int tier;
            // Anything that is not an enhancement reports tier 0.
            if (DefOf(item, out worn, out tier) == null)
                return 0;
            // A worn item has no tier of its own. It takes the biome recorded on it, or 0 when
            // none was recorded.
            return worn ? BiomeOf(item) : tier;
        }

        public static bool IsWorn(ItemDrop.ItemData item) => DefOf(item, out var worn) != null && worn;
        public static bool IsRestored(ItemDrop.ItemData item) => DefOf(item, out var worn) != null && !worn;
        public static EnhancementKind? KindOf(ItemDrop.ItemData item) => DefOf(item, out _)?.Kind;

        public static bool IsEitr(ItemDrop.ItemData item)
            => item?.m_dropPrefab != null && item.m_dropPrefab.name == EitrPrefab;

        public static string PrefabOf(EnhancementKind kind, bool worn, int tier = 0)
        {
            // First throws when a kind has no entry in Defs, so every EnhancementKind passed in
            // must be listed there.
            var d = Defs.First(x => x.Kind == kind);
            return worn ? d.WornPrefab : d.TierPrefab(tier);
        }

        public static string NameToken(EnhancementKind kind, int tier = 0)
            => Defs.First(x => x.Kind == kind).Token + (tier > 0 ? "_t" + tier : "");
        // Aprimoramento de cada patamar: +4% na base (+3% para Hugin), +1% a
        // mais a cada patamar.
        public static float StepOf(EnhancementKind kind, int tier)
            => (kind == EnhancementKind.Hugin ? 3f : 4f) + Mathf.Clamp(tier, 0, MaxTier);

        // ------------------------------------------------------------------
        // Biomas — quem aprimora fica mais forte ao avançar o jogo.
        // O deteriorado guarda o bioma em que entrou no inventário.
        // ------------------------------------------------------------------

        public static int BiomeOf(ItemDrop.ItemData item)
            => item?.m_customData != null
                && item.m_customData.TryGetValue(BiomeKey, out var value)
                && int.TryParse(value, out var biome)
                ? Mathf.Clamp(biome, 0, MaxTier) : 0;

        // Quanta eitr cada troféu libera no altar: o de um chefe vale o
        // configurado; o de um monstro, o bioma dele + 1. Demais itens não
        // viram eitr.
        public static int ExtractValue(ItemDrop.ItemData item)
        {
            // Só os troféus viram eitr no altar.
            if (item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy
                || item.m_dropPrefab == null)
                return 0;
            var prefab = item.m_dropPrefab.name;
            // Boss trophies are checked before the biome table, where they also appear, so they
            // pay the configured value instead of biome + 1.
            if (BossTrophies.Contains(prefab))
                return BossTrophyEitr;
            // A Meadows trophy gives 1 eitr, a Plains trophy 5 and a Deep North trophy 8. Trophies
            // missing from the table take their biome from the prefab name.
            return TrophyBiome(prefab) + 1;   // eitr do bioma
        }

        // ------------------------------------------------------------------
        // Regras de negócio
        // ------------------------------------------------------------------

        // Volund aceita espada, faca, machado, atgeir e lança; Brokkr aceita
        // porretes e marretas.
        public static bool AppliesTo(EnhancementKind kind, ItemDrop.ItemData item)
        {
            if (item?.m_shared == null)
                return false;
            var type = item.m_shared.m_itemType;
            // Only these four item types are looked up as weapons. Everything else is
            // WeaponKind.None, which keeps shields, armor and tools out of Hugin's any-weapon
            // rule.
            bool melee = type == ItemDrop.ItemData.ItemType.OneHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || type == ItemDrop.ItemData.ItemType.Bow;
            var weapon = melee ? WeaponKinds.Of(item) : WeaponKind.None;
            switch (kind)
            {
                case EnhancementKind.Volund:
                    return weapon == WeaponKind.EspadaUmaMao || weapon == WeaponKind.EspadaDuasMaos
                        || weapon == WeaponKind.MachadoUmaMao || weapon == WeaponKind.MachadoDuasMaos
                        || weapon == WeaponKind.Faca || weapon == WeaponKind.Lanca
                        || weapon == WeaponKind.Atgeir;
                case EnhancementKind.Brokkr:
                    return weapon == WeaponKind.MacaUmaMao || weapon == WeaponKind.MacaDuasMaos;
                case EnhancementKind.Hraesvelgr:
                    return weapon == WeaponKind.Arco || weapon == WeaponKind.Besta;
                case EnhancementKind.Mimir:
                    return weapon == WeaponKind.CajadoElemental || weapon == WeaponKind.CajadoSangue;
                case EnhancementKind.Hugin:
                    // A pickaxe passes only when its item type is one of the four above.
                    return weapon != WeaponKind.None
                        // picaretas também
                        || (melee && item.m_shared.m_skillType == Skills.SkillType.Pickaxes);
                case EnhancementKind.Yggdrasil:
                    // Yggdrasil goes by item type, not weapon kind, so Shoulder items count here.
                    return type == ItemDrop.ItemData.ItemType.Shield
                        || type == ItemDrop.ItemData.ItemType.Helmet
                        || type == ItemDrop.ItemData.ItemType.Chest
                        || type == ItemDrop.ItemData.ItemType.Legs
                        || type == ItemDrop.ItemData.ItemType.Shoulder;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Kinds come out in Defs order.
        /// </summary>
        public static List<EnhancementKind> For(ItemDrop.ItemData item)
            => Defs.Select(d => d.Kind).Where(kind => AppliesTo(kind, item)).ToList();

        // Pedestal só aceita item que recebe o aprimoramento: o resto trava.
        public static bool CanEnhance(ItemDrop.ItemData item)
            => Defs.Any(d => AppliesTo(d.Kind, item));

        // ------------------------------------------------------------------
        // Níveis na arma — cada tipo guarda o seu nível no item; a soma de
        // todos os tipos não passa de MaxLevel.
        // ------------------------------------------------------------------

        // Chave do nível de um tipo no item: RdY.Aprim.<tipo>.
        public static string LevelKeyOf(EnhancementKind kind)
            => LevelKey + Defs.First(d => d.Kind == kind).Id;

        public static int LevelOf(ItemDrop.ItemData item, EnhancementKind kind)
        {
            var key = LevelKeyOf(kind);
            // A missing or unreadable level reads as 0, and a stored value outside 0 to MaxLevel
            // is clamped.
            return item?.m_customData != null
                && item.m_customData.TryGetValue(key, out var value)
                && int.TryParse(value, out var level)
                ? Mathf.Clamp(level, 0, MaxLevel) : 0;
        }

        /// <summary>
        /// Each kind is clamped on its own and the sum is capped again: levels 3 and 4 on two kinds
        /// report 5.
        /// </summary>
        public static int TotalLevel(ItemDrop.ItemData item)
            => item == null ? 0
                : Mathf.Min(MaxLevel, Defs.Sum(d => LevelOf(item, d.Kind)));

        // Ícone do próprio prefab (PrefabManager registrou ao criar).
        public static Sprite IconOf(EnhancementKind kind, bool worn = false, int tier = 0)
            => ObjectDB.instance?.GetItemPrefab(PrefabOf(kind, worn, tier))?.GetComponent<ItemDrop>()?.m_itemData?.GetIcon();

        // Filtro do restaurado daquele tipo e patamar.
        public static System.Func<ItemDrop.ItemData, bool> RestoredMatch(EnhancementKind kind, int tier)
            => i => KindOf(i) == kind && IsRestored(i) && TierOf(i) == tier;

        /// <summary>
        /// Unlike RestoredMatch, this ignores the tier, so a worn item from any biome matches.
        /// </summary>
        public static System.Func<ItemDrop.ItemData, bool> WornMatch(EnhancementKind kind)
            => i => KindOf(i) == kind && IsWorn(i);

        // Quantos restaurados daquele tipo e patamar.
        public static int CountRestored(Inventory inventory, EnhancementKind kind, int tier)
            => AltarStore.Count(RestoredMatch(kind, tier));

        // O que a arma já recebeu, na ordem em que foi aplicado: cada entrada é
        // o patamar do restaurado gasto. Vazia se nada foi aplicado.
        public static List<int> TiersOf(ItemDrop.ItemData item, EnhancementKind kind)
        {
            var tiers = new List<int>();
            if (item?.m_customData != null
                && item.m_customData.TryGetValue(TierKeyOf(kind), out var value)
                && !string.IsNullOrEmpty(value))
            {
                // A token that is not a number counts as tier 0 instead of being dropped, so the
                // list keeps one entry per application. A null or empty value gives an empty list.
                foreach (var token in value.Split(','))
                    tiers.Add(int.TryParse(token, out var tier) ? Mathf.Clamp(tier, 0, MaxTier) : 0);
            }
            return tiers;
        }

        // Chave onde a arma guarda os patamares (RdY.AprimV.<tipo>, CSV).
        public static string TierKeyOf(EnhancementKind kind)
            => "RdY.AprimV." + Defs.First(d => d.Kind == kind).Id;

        // Quantos do tipo: worn true conta os deteriorados; false (padrão),
        // os restaurados.
        public static int CountIn(Inventory inventory, EnhancementKind kind, bool worn = false)
            => AltarStore.Count(i => KindOf(i) == kind && IsWorn(i) == worn);

        // Eitr Volátil disponível.
        public static int EitrIn(Inventory inventory) => AltarStore.Count(IsEitr);

        // Troféu de chefe? (vale mais eitr que o de qualquer monstro).
        public static bool IsBossTrophy(string prefab) => prefab != null && BossTrophies.Contains(prefab);

        // Posição do chefe na ordem de liberação (0 Eikthyr ... 6 Fader); troféu
        // fora da lista de chefes vai para o fim.
        public static int BossOrder(string prefab)
        {
            // Any prefab outside the boss list gets 99, which sorts after all seven bosses.
            int order = System.Array.IndexOf(BossOrderList, prefab);
            return order >= 0 ? order : 99;
        }

        public static string MaterialTokenOf(int biome) => MaterialToken(biome);

        // Token do Material.m_name do bioma. null se o material não existir.
        private static string MaterialToken(int biome)
            => ObjectDB.instance
                ?.GetItemPrefab(BiomeMaterial[Mathf.Clamp(biome, 0, MaxTier)])
                ?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name;

        // Nome (localizado) do material do bioma. O nome do prefab só como
        // último caso (prefab ausente).
        public static string MaterialName(int biome)
        {
            // The raw prefab name is used only when the material is not in ObjectDB.
            var token = MaterialToken(biome);
            return token != null
                ? Localization.instance.Localize(token)
                : BiomeMaterial[Mathf.Clamp(biome, 0, MaxTier)];
        }

        public static Sprite MaterialIcon(int biome)
            => ObjectDB.instance
                ?.GetItemPrefab(BiomeMaterial[Mathf.Clamp(biome, 0, MaxTier)])
                ?.GetComponent<ItemDrop>()?.m_itemData?.GetIcon();

        public static int MaterialIn(Inventory inventory, int biome)
        {
            // The material is matched by its name token, so any item sharing that token counts.
            // Without a token the count is 0. The biome is clamped, so 7 reads as FlametalNew.
            var token = MaterialToken(biome);
            return token != null ? AltarStore.Count(i => i.m_shared.m_name == token) : 0;
        }

        public static void TakeEitr(Inventory inventory, int amount)
            => AltarStore.Take(IsEitr, amount);

        public static void Give(Player player, string prefabName, int amount)
        {
            var prefab = ObjectDB.instance?.GetItemPrefab(prefabName);
            var inventory = player?.GetInventory();
            if (prefab == null || inventory == null)
                return;
            // The amount is split into full stacks: 450 eitr at a stack of 200 goes out as 200,
            // 200 and 50. The floor of 1 keeps the loop finite when a prefab reports a stack size
            // of 0.
            int stack = Mathf.Max(1, prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize);
            while (amount > 0)
            {
                var piece = Mathf.Min(stack, amount);
                amount -= piece;
                var result = ModItems.Create(prefab, piece);
                // Whatever does not fit in the inventory drops 0.6 in front of the player and 1
                // above.
                if (!inventory.AddItem(result))
                    ItemDrop.DropItem(result, piece, player.transform.position + player.transform.forward * 0.6f + Vector3.up, Quaternion.identity);
            }
        }

        // Restaura um item do tipo pelo bioma (gasta 1 deteriorado + Eitr + material).
        public static bool Restore(Player player, EnhancementKind kind, int biome)
        {
            if (player == null)
                return false;
            // The restored tier equals the clamped biome, so a biome above 6 still yields a tier-6
            // item.
            biome = Mathf.Clamp(biome, 0, MaxTier);
            var material = MaterialToken(biome);
            // Every cost is checked before anything is taken, so a failed restore consumes
            // nothing. A null material token means the biome's material is not loaded, and the
            // restore fails.
            if (material == null || AltarStore.Count(WornMatch(kind)) < 1
                || EitrIn(null) < RestoreEitr || AltarStore.Count(i => i.m_shared.m_name == material) < RestoreMaterial)
                return false;
            // The worn item, the eitr and the material all come out of AltarStore, while the
            // result goes to the player.
            AltarStore.Take(WornMatch(kind), 1);
            TakeEitr(null, RestoreEitr);
            AltarStore.Take(i => i.m_shared.m_name == material, RestoreMaterial);
            Give(player, PrefabOf(kind, false, biome), 1);
            return true;
        }

        // Quantos do mesmo tipo e patamar juntar para o próximo patamar.
        public static int CombineCount => Plugin.Settings.AltarCombinarQuantidade.Value;

        // Junta CombineCount restaurados do mesmo tipo e patamar em 1 do
        // patamar seguinte.
        public static bool Combine(Player player, EnhancementKind kind, int tier)
        {
            // Tier MaxTier has no next tier, so it is never combined. With a combine count of 3,
            // three tier-2 items become one tier-3 item.
            if (player == null || tier >= MaxTier || AltarStore.Count(RestoredMatch(kind, tier)) < CombineCount)
                return false;
            AltarStore.Take(RestoredMatch(kind, tier), CombineCount);
            Give(player, PrefabOf(kind, false, tier + 1), 1);
            return true;
        }

        // Troféu que alguma criatura do jogo de fato solta? Enquanto a cena
        // não existe, aceita todos.
        public static bool IsDroppedTrophy(string prefab)
        {
            // The cache is filled only once ZNetScene exists, and until then every prefab is
            // accepted. It holds every creature drop, so any prefab a creature can drop passes,
            // trophy or not.
            if (_droppedTrophies == null && ZNetScene.instance != null)
            {
                _droppedTrophies = new HashSet<string>();
                foreach (var scenePrefab in ZNetScene.instance.m_prefabs)
                {
                    var drops = scenePrefab != null ? scenePrefab.GetComponent<CharacterDrop>() : null;
                    if (drops == null)
                        continue;
                    foreach (var drop in drops.m_drops)
                        if (drop?.m_prefab != null)
                            _droppedTrophies.Add(drop.m_prefab.name);
                }
            }
            return _droppedTrophies == null || _droppedTrophies.Contains(prefab);
        }

        // Bioma do troféu (0 Prado ... 7 Deep North); fora da tabela, pelo nome.
        public static int TrophyBiome(string prefab)
        {
            if (prefab != null && TrophyBiomes.TryGetValue(prefab, out var biome))
                return biome;
            // Names outside the table go through ItemBiome and are clamped to 0..DeepNorth.
            return Mathf.Clamp(ItemBiome.OfPrefabName(prefab), 0, DeepNorth);
        }

        // Eitr para aplicar o próximo nível: nível × a etapa do altar.
        public static int ApplyCost(int level)
            => Mathf.Max(1, level) * ApplyEitrStep;

        // ------------------------------------------------------------------
        // Geração no mundo
        // ------------------------------------------------------------------

        // Drop de criatura: o chefe solta alguns deteriorados; o monstro, um,
        // com a chance configurada.
        [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
        private static class CreaturePatch
        {
            private static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result)
            {
                var creature = __instance.m_character;
                // Tamed creatures and players add nothing.
                if (creature == null || __result == null || creature.IsTamed() || creature.IsPlayer())
                    return;
                var config = Plugin.Settings;
                // Bosses are handled before the faction check, so a boss always takes this branch.
                if (creature.IsBoss())
                {
                    // Chefe: entre o mínimo e o máximo configurados.
                    int copies = Random.Range(config.AprimChefeMin.Value, config.AprimChefeMax.Value + 1);
                    // Integer Random.Range excludes its upper bound, hence the +1 above: min 1 and
                    // max 3 give 1, 2 or 3 copies. Each copy rolls its kind separately.
                    for (int i = 0; i < copies; i++)
                        Add(__result, RandomWorn());
                    return;
                }
                // Creatures of the AnimalsVeg faction drop no enhancement.
                if (creature.m_faction == Character.Faction.AnimalsVeg)
                    return; // animal: não é monstro
                if (Random.value * 100f < config.AprimChanceMonstro.Value)
                    Add(__result, RandomWorn());
            }

            private static void Add(List<KeyValuePair<GameObject, int>> list, GameObject prefab)
            {
                // RandomWorn yields null without ObjectDB, and nothing is added then. Each entry
                // adds exactly one item.
                if (prefab != null)
                    list.Add(new KeyValuePair<GameObject, int>(prefab, 1));
            }
        }

        /// <summary>
        /// Any of the six kinds comes out with equal odds, because integer Random.Range excludes
        /// Defs.Count. Returns null while ObjectDB is absent.
        /// </summary>
        private static GameObject RandomWorn()
        {
            // Sorteia entre os SEIS — o bioma vem de onde o item entra no jogo, não do tipo.
            var def = Defs[Random.Range(0, Defs.Count)];
            return ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(def.WornPrefab) : null;
        }

        [HarmonyPatch(typeof(Container), "AddDefaultItems")]
        private static class ChestPatch
        {
            /// <summary>
            /// Chests built by players have no default drops, so they return here. A piece placed
            /// by a player is also skipped below.
            /// </summary>
            private static void Postfix(Container __instance)
            {
                // Só baú com o loot padrão do jogo, nunca os construídos por
                // jogador.
                if (__instance.m_defaultItems == null || __instance.m_defaultItems.m_drops == null
                    || __instance.m_defaultItems.m_drops.Count == 0)
                    return;
                var piece = __instance.GetComponent<Piece>();
                if (piece != null && piece.IsPlacedByPlayer())
                    return;
                // The setting is a percentage: 5 adds a worn item to about one chest in twenty.
                if (Random.value * 100f >= Plugin.Settings.AprimChanceBau.Value)
                    return;
                var prefab = RandomWorn();
                if (prefab == null)
                    return;
                var item = ModItems.Create(prefab, 1);
                // The biome is recorded at the chest before the item enters its inventory.
                // EnsureBiome never overwrites, so that biome stays when a player later takes the
                // item.
                Enhancements.EnsureBiome(item, __instance.transform.position);
                __instance.m_inventory.AddItem(item);
            }
        }

        // O bioma é gravado quando o item entra no inventário.
        // Pickup/AddItem são as duas portas.
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup))]
        private static class PickupPatch
        {
            /// <summary>
            /// Runs before the pickup, so the biome comes from where the item lay on the ground.
            /// </summary>
            private static void Prefix(GameObject go)
            {
                var drop = go != null ? go.GetComponent<ItemDrop>() : null;
                if (drop != null)
                    EnsureBiome(drop.m_itemData, go.transform.position);
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData) })]
        private static class AddItemPatch
        {
            // Covers worn items that reach an inventory without a pickup. It uses the local
            // player's position whatever inventory receives the item, and has no effect once a
            // biome is already recorded.
            private static void Prefix(ItemDrop.ItemData item)
            {
                var player = Player.m_localPlayer;
                if (item != null && player != null && IsWorn(item))
                    EnsureBiome(item, player.transform.position);
            }
        }

        // Grava no deteriorado o bioma da posição, se ainda não tiver um.
        public static void EnsureBiome(ItemDrop.ItemData item, Vector3 position)
        {
            if (item == null || !IsWorn(item))
                return;
            // An item may arrive with no custom data dictionary yet.
            if (item.m_customData == null)
                item.m_customData = new Dictionary<string, string>();
            // The first recorded biome wins; later pickups and moves never change it.
            if (!item.m_customData.ContainsKey(BiomeKey))
                item.m_customData[BiomeKey] = BiomeAt(position).ToString();
        }

        // Patamar do bioma da posição: Prado (e o desconhecido) = 0;
        // Ashlands e Deep North = 6.
        public static int BiomeAt(Vector3 position)
        {
            // Without a WorldGenerator the position counts as Meadows, tier 0.
            var biome = WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(position) : Heightmap.Biome.Meadows;
            switch (biome)
            {
                case Heightmap.Biome.BlackForest: return 1;
                case Heightmap.Biome.Swamp:
                // Ocean counts as Swamp, tier 2.
                case Heightmap.Biome.Ocean: return 2;
                case Heightmap.Biome.Mountain: return 3;
                case Heightmap.Biome.Plains: return 4;
                case Heightmap.Biome.Mistlands: return 5;
                case Heightmap.Biome.AshLands:
                // Deep North maps to 6 because tiers stop at MaxTier and BiomeMaterial has no
                // material past index 6.
                case Heightmap.Biome.DeepNorth: return 6;
                // Meadows and any biome not listed give 0.
                default: return 0;
            }
        }

        public static string TargetToken(EnhancementKind kind)
            => Defs.First(d => d.Kind == kind).Token + "_target";

        private static string SentenceToken(EnhancementKind kind)
            => Defs.First(d => d.Kind == kind).Token + "_sentence";

        // Frase com o valor na cor dada.
        public static string SentenceText(EnhancementKind kind, int tier, string valueColor = "#8FC8FF")
            => Texts.T(SentenceToken(kind), "<color=" + valueColor + ">+" + StepOf(kind, tier).ToString("0", CultureInfo.InvariantCulture) + "%</color>");

        private static string ValueToken(EnhancementKind kind)
            => Defs.First(d => d.Kind == kind).Token + "_value";

        /// <summary>
        /// The value is StepOf for the tier as a whole number: Volund at tier 3 gives "7", and
        /// Hugin at tier 0 gives "3".
        /// </summary>
        public static string ValueText(EnhancementKind kind, int tier)
            => Texts.T(ValueToken(kind), StepOf(kind, tier).ToString("0", CultureInfo.InvariantCulture));

        /// <summary>
        /// Keys must match the tokens built from Def.Token. Tier names and descriptions come from
        /// TierTextsEn and TierTextsPt.
        /// </summary>
        public static Dictionary<string, string> TextsEn() => new Dictionary<string, string>
        {
            ["runas_item_eitr_volatil"] = "Volatile Eitr",
            ["runas_item_eitr_volatil_desc"] = "Raw, unstable eitr drawn from the trophies of the fallen. Feeds the rune magic of the Rune Altar: restoring and applying enhancements, reforging sockets and restoring the Ark and the Vault.",
            ["runas_enh_volund"] = "Völund's Whetstone",
            ["runas_enh_brokkr"] = "Brokkr's Anvil",
            ["runas_enh_hraesvelgr"] = "Hræsvelgr's Feather",
            ["runas_enh_mimir"] = "Mímir's Tear",
            ["runas_enh_hugin"] = "Hugin's Wing",
            ["runas_enh_yggdrasil"] = "Yggdrasil's Bark",
            ["runas_enh_volund_worn"] = "Worn Völund's Whetstone",
            ["runas_enh_brokkr_worn"] = "Worn Brokkr's Anvil",
            ["runas_enh_hraesvelgr_worn"] = "Worn Hræsvelgr's Feather",
            ["runas_enh_mimir_worn"] = "Worn Mímir's Tear",
            ["runas_enh_hugin_worn"] = "Worn Hugin's Wing",
            ["runas_enh_yggdrasil_worn"] = "Worn Yggdrasil's Bark",
            ["runas_enh_volund_worn_desc"] = WornDescEn,
            ["runas_enh_brokkr_worn_desc"] = WornDescEn,
            ["runas_enh_hraesvelgr_worn_desc"] = WornDescEn,
            ["runas_enh_mimir_worn_desc"] = WornDescEn,
            ["runas_enh_hugin_worn_desc"] = WornDescEn,
            ["runas_enh_yggdrasil_worn_desc"] = WornDescEn,
            ["runas_enh_speed_line"] = "+{0}% attack speed",
            ["runas_enh_line_physical"] = "+{0}% physical damage (blunt, slash and pierce)",
            ["runas_enh_line_damage"] = "+{0}% damage",
            ["runas_enh_line_magic"] = "+{0}% magic damage (fire, frost, lightning, poison and spirit)",
            ["runas_enh_line_block"] = "+{0}% block power",
            ["runas_enh_line_armor"] = "+{0}% armor",
        };

        public static Dictionary<string, string> TextsPt() => new Dictionary<string, string>
        {
            ["runas_item_eitr_volatil"] = "Eitr Volátil",
            ["runas_item_eitr_volatil_desc"] = "Eitr bruto e instável, tirado dos troféus dos mortos. Alimenta a magia rúnica do Altar: restaurar e aplicar aprimoramentos, reforjar espaços e restaurar a Arca e o Cofre.",
            ["runas_enh_volund"] = "Pedra de Afiar de Völund",
            ["runas_enh_brokkr"] = "Bigorna de Brokkr",
            ["runas_enh_hraesvelgr"] = "Pena de Hræsvelgr",
            ["runas_enh_mimir"] = "Lágrima de Mímir",
            ["runas_enh_hugin"] = "Asa de Hugin",
            ["runas_enh_yggdrasil"] = "Casca de Yggdrasil",
            ["runas_enh_volund_worn"] = "Pedra de Afiar de Völund Desgastada",
            ["runas_enh_brokkr_worn"] = "Bigorna de Brokkr Desgastada",
            ["runas_enh_hraesvelgr_worn"] = "Pena de Hræsvelgr Desgastada",
            ["runas_enh_mimir_worn"] = "Lágrima de Mímir Desgastada",
            ["runas_enh_hugin_worn"] = "Asa de Hugin Desgastada",
            ["runas_enh_yggdrasil_worn"] = "Casca de Yggdrasil Desgastada",
            ["runas_enh_volund_worn_desc"] = WornDescPt,
            ["runas_enh_brokkr_worn_desc"] = WornDescPt,
            ["runas_enh_hraesvelgr_worn_desc"] = WornDescPt,
            ["runas_enh_mimir_worn_desc"] = WornDescPt,
            ["runas_enh_hugin_worn_desc"] = WornDescPt,
            ["runas_enh_yggdrasil_worn_desc"] = WornDescPt,
            ["runas_enh_speed_line"] = "+{0}% de velocidade de ataque",
            ["runas_enh_line_physical"] = "+{0}% de dano físico (contundente, cortante e perfurante)",
            ["runas_enh_line_damage"] = "+{0}% de dano",
            ["runas_enh_line_magic"] = "+{0}% de dano mágico (fogo, gelo, raio, veneno e espírito)",
            ["runas_enh_line_block"] = "+{0}% de poder de bloqueio",
            ["runas_enh_line_armor"] = "+{0}% de armadura",
        };

        // Mesmos itens (nomes e descrições), com o restaurado de cada bioma
        // nomeado pelo seu: "Pedra de Afiar de Völund (Ashlands)".
        public static Dictionary<string, string> TierTextsEn()
            => TierTexts(TextsEn(), BiomesEn, TargetEn, ValueEn, "Restored with a material from the {0}: the higher the biome, the stronger the enhancement (+1% per biome).");

        public static Dictionary<string, string> TierTextsPt()
            => TierTexts(TextsPt(), BiomesPt, TargetPt, ValuePt, "Restaurado com um material de {0}: quanto mais avançado o bioma, mais forte o aprimoramento (+1% por bioma).");

        private static Dictionary<string, string> TierTexts(Dictionary<string, string> names, string[] biomes,
            Dictionary<EnhancementKind, string> target, Dictionary<EnhancementKind, string> valueText, string origin)
        {
            // Each kind gets one target, sentence and value entry, plus a description per tier,
            // and a name for every tier above 0.
            var texts = new Dictionary<string, string>();
            foreach (var d in Defs)
            {
                texts[TargetToken(d.Kind)] = target[d.Kind];
                // The Portuguese sentences are chosen by comparing target with TargetPt by
                // reference, so TierTextsPt must pass TargetPt itself.
                texts[SentenceToken(d.Kind)] = (target == TargetPt ? SentencePt : SentenceEn)[d.Kind];
                texts[ValueToken(d.Kind)] = valueText[d.Kind];
                for (int t = 0; t <= MaxTier; t++)
                {
                    var token = NameToken(d.Kind, t);
                    // Formatted with "0" and InvariantCulture, so the step shows as a whole number
                    // in any locale.
                    var step = StepOf(d.Kind, t).ToString("0", CultureInfo.InvariantCulture);
                    // O de Flint (t 0) fica com o nome base; os outros recebem
                    // o nome do bioma de origem no nome e no fim da descrição.
                    if (t > 0)
                        texts[token] = names[d.Token] + " (" + biomes[t] + ")";
                    // Tier 0 keeps the base name from names and gets no origin sentence. Brokkr at
                    // tier 2 in English reads "Blunt weapons (clubs and sledges). +6% physical
                    // damage per application. Restored with a material from the Swamp: ...".
                    texts[token + "_desc"] = target[d.Kind] + " " + string.Format(valueText[d.Kind], step) + "."
                        + (t > 0 ? " " + string.Format(origin, biomes[t]) : "");
                }
            }
            return texts;
        }
    }
}
