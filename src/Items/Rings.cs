/*
 * Builds 24 ring items, one for each pair of 8 biomes and 3 types. Each is cloned from a vanilla
 * necklace and gets its own equip status effect, a tinted model and a generated icon, all added
 * once the vanilla prefabs are available. Each ring item keeps two values in m_customData: a base
 * strength rolled once, and up to two rune affixes with tiers. EnsureAffixes fills these lazily
 * and is called from the chest, pickup and inventory-add patches. Chests not placed by players and
 * starred creatures drop rings, and the biome at that position picks the ring's metal. In combat,
 * SE_RdYRing scales damage for the matching weapon category, WeaponBonus totals affix values for
 * the wielded weapon, and an eitr patch adds the eitr of Mystic rings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    // =====================================================================
    // CATÁLOGO + STATUS EFFECTS + MODELO
    // =====================================================================
    /// <summary>
    /// 24 anéis: 8 biomas (cada um com a cor do seu metal) × 3 tipos
    /// (Guerreiro, Caçador, Místico). A cor é a identidade do anel; o tipo
    /// fica no efeito.
    /// </summary>
    internal static class Rings
    {
        /// <summary>
        /// Biomes and Types set the length of every per-biome and per-type array below, because
        /// indices come straight from Parse, BiomeAt and the registration loops.
        /// </summary>
        public const int Biomes = 8;
        public const int Types = 3;
        /// <summary>
        /// A type index doubles as the weapon category returned by CategoryOf, so a ring applies
        /// only when its type equals the weapon's category.
        /// </summary>
        public const int Melee = 0, Ranged = 1, Magic = 2;

        // CustomData[AffixKey] traz "id:valor:tier;id:valor:tier". RingTiers
        // sorteia a magnitude da runa pelo Tier; Tier<0 = item salvo antes da
        // escala de valor. O item por si só continua sendo só +% de dano.
        public const string AffixKey = "RdY.AnelStatus2";
        // StrengthKey: dano base do anel, sorteado ao nascer (bioma do
        // anel) — permanente.
        public const string StrengthKey = "RdY.AnelForca";

        /// <summary>
        /// These ids are written into prefab names and matched back by Parse with Array.IndexOf, so
        /// renaming one makes Parse reject items whose prefab carries the old name; they also must
        /// not contain '_', which Parse splits on.
        /// </summary>
        private static readonly string[] BiomeIds = { "Prado", "Floresta", "Pantano", "Montanha", "Planicies", "Nevoas", "Ashlands", "NorteProfundo" };
        private static readonly string[] TypeIds = { "Guerreiro", "Cacador", "Mistico" };

        // +% de dano por bioma: 3 no Prado até 17 no Norte Profundo
        private static readonly float[] DamagePercent = { 3, 5, 7, 9, 11, 13, 15, 17 };
        // +eitr máximo dos anéis do Mistico
        private static readonly float[] EitrBonus = { 5, 10, 15, 20, 25, 35, 45, 55 };
        // metal de cada bioma
        private static readonly Color[] Metal =
        {
            new Color(0.86f, 0.82f, 0.70f), // Prado — osso
            new Color(0.80f, 0.52f, 0.26f), // Floresta — bronze
            new Color(0.56f, 0.58f, 0.62f), // Pântano — ferro
            new Color(0.86f, 0.89f, 0.94f), // Montanha — prata
            new Color(0.24f, 0.26f, 0.30f), // Planícies — Metal Negro
            new Color(0.42f, 0.74f, 0.98f), // Névoas — Eitr
            new Color(0.96f, 0.46f, 0.20f), // Cinzas — Flametal
            new Color(0.78f, 0.92f, 1.00f), // Mar Profundo — Everfrost
        };
        // pedra de cada tipo no ícone
        private static readonly Color[] Gem =
        {
            new Color(0.86f, 0.22f, 0.20f), // Guerreiro
            new Color(0.32f, 0.78f, 0.36f), // Caçador
            new Color(0.52f, 0.44f, 1.00f), // Místico
        };
        /// <summary>
        /// Amber is blended into the gem colour for Prado rings only (see RingIcon).
        /// </summary>
        private static readonly Color Amber = new Color(0.98f, 0.66f, 0.16f);

        // =================================================================
        // RUNAS DO ANEL
        // =================================================================
        // Prefixos que cada tipo de anel pode rolar (Guerreiro, Caçador,
        // Místico); os sufixos são comuns aos três.
        private static readonly string[][] Prefixes =
        {
            new[] { "Bal", "Is", "Thrym", "Eit", "Jor", "Ond", "Tyr", "Gung", "Mjo", "Vig", "Nid", "Ragn", "Rok", "Hra" },
            new[] { "Bal", "Is", "Thrym", "Eit", "Ond", "Gung", "Vig", "Nid" },
            new[] { "Bal", "Is", "Thrym", "Eit", "Ond", "Vig" },
        };

        /// <summary>
        /// The suffix list is shared by every type; EnsureAffixes picks the type's prefix list or
        /// this list with equal odds for each affix slot.
        /// </summary>
        private static readonly string[] Suffixes =
        {
            "Sur","Hrim","Sky","Lyf","Berg","Sal","Lif","Heil"
        };

        // Tiers sorteáveis pelo BIOMA de origem do anel. 3 opções: ThreeChances;
        // 4 opções: FourChances.
        private static readonly int[][] BiomeTiers =
        {
            new[]{ 9, 8, 7 }, new[]{ 8, 7, 6 }, new[]{ 7, 6, 5 }, new[]{ 6, 5, 4 },
            new[]{ 5, 4, 3 }, new[]{ 5, 4, 3, 2 }, new[]{ 4, 3, 2, 1 }, new[]{ 3, 2, 1, 0 },
        };
        /// <summary>
        /// Weights for three-tier biomes, matched by position to BiomeTiers: Prado rolls tier 9 at
        /// 60%, 8 at 30% and 7 at 10%.
        /// </summary>
        private static readonly float[] ThreeChances = { 60f, 30f, 10f };
        /// <summary>
        /// Weights for the four-tier biomes from Nevoas onward: NorteProfundo rolls tiers 3/2/1/0
        /// at 50/30/15/5%.
        /// </summary>
        private static readonly float[] FourChances = { 50f, 30f, 15f, 5f };

        /// <summary>
        /// English metal names by biome index, used only to build display names in TextsEn.
        /// </summary>
        private static readonly string[] MetalEn = { "Bone", "Bronze", "Iron", "Silver", "Black Metal", "Eitr", "Flametal", "Everfrost" };
        private static readonly string[] MetalPt = { "Osso", "Bronze", "Ferro", "Prata", "Metal Negro", "Eitr", "Metal Flamejante", "Gelo Eterno" };
        private static readonly string[] TypeEn = { "Warrior", "Hunter", "Mystic" };
        private static readonly string[] TypePt = { "Guerreiro", "Caçador", "Místico" };

        /// <summary>
        /// One parsed entry of the AffixKey string.
        /// </summary>
        public struct Affix
        {
            public string Id;
            public float Value;
            /// <summary>
            /// -1 when the stored entry had no third field.
            /// </summary>
            public int Tier;
        }

        /// <summary>
        /// For example, biome 3 and type 1 give "RdY_Anel_Montanha_Cacador", which Parse turns back
        /// into (3, 1).
        /// </summary>
        public static string PrefabName(int biome, int type) => "RdY_Anel_" + BiomeIds[biome] + "_" + TypeIds[type];

        /// <summary>
        /// Uses numeric indices, e.g. "runas_ring_3_1"; the item name key is "$" plus this token
        /// and the description adds "_desc", the same keys TextsEn and TextsPt fill.
        /// </summary>
        private static string Token(int biome, int type) => string.Format("runas_ring_{0}_{1}", biome, type);

        /// <summary>
        /// Item creation waits for this event because each ring clones a vanilla prefab.
        /// </summary>
        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
        }

        private static void AddItems()
        {
            // Unsubscribes before adding, so the 24 rings are created only once even if the event
            // fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddItems;
            for (int biome = 0; biome < Biomes; biome++)
            {
                for (int type = 0; type < Types; type++)
                {
                    AddRing(biome, type);
                }
            }
        }

        private static void AddRing(int biome, int type)
        {
            // If the base prefab can't be cloned, ItemPrefab is null and this ring is skipped
            // entirely.
            var item = new CustomItem(PrefabName(biome, type), "SilverNecklace");
            if (item.ItemPrefab == null) return;

            var shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_name = "$" + Token(biome, type);
            shared.m_description = "$" + Token(biome, type) + "_desc";
            shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
            shared.m_maxStackSize = 1;
            shared.m_maxQuality = 1;
            shared.m_weight = 0.1f;
            shared.m_value = 0;
            shared.m_teleportable = true;
            shared.m_icons = new[] { RingIcon(biome, type) };

            // Each ring gets its own effect instance named "SE_" plus the prefab name;
            // SE_RdYRing.ModifyAttack matches on that name to count only rings carrying this
            // effect.
            var se = ScriptableObject.CreateInstance<SE_RdYRing>();
            se.name = "SE_" + PrefabName(biome, type);
            se.m_name = "$runas_ring_fx_" + type;
            se.m_icon = shared.m_icons[0];
            se.m_ringType = type;
            // These are the biome's nominal values, shown by the effect tooltip; the damage
            // actually applied comes from each item's rolled strength through DamageOf.
            se.m_damagePercent = DamagePercent[biome];
            // Only Mystic rings carry eitr on the effect; the others get 0, so their tooltip omits
            // the eitr line.
            se.m_eitr = type == Magic ? EitrBonus[biome] : 0f;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
            shared.m_equipStatusEffect = se;

            TintModel(item.ItemPrefab, Metal[biome]);
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// Every non-null material on every renderer, inactive ones included, is replaced by a
        /// tinted copy, so the base prefab's own material objects are not recoloured.
        /// </summary>
        private static void TintModel(GameObject prefab, Color tint)
        {
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null) continue;
                    var material = new Material(materials[i]);
                    if (material.HasProperty("_Color")) material.color = tint;
                    materials[i] = material;
                }
                // The array is assigned back because the edits above only change a local array.
                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Identifies a ring only by its drop prefab name; it returns false for a null item, a
        /// missing prefab, another name prefix, a name that doesn't split into exactly four parts,
        /// or an unknown biome or type id.
        /// </summary>
        private static bool Parse(ItemDrop.ItemData item, out int biome, out int type)
        {
            biome = type = -1;
            string name = item?.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            if (name == null || !name.StartsWith("RdY_Anel_")) return false;
            string[] parts = name.Split('_');
            if (parts.Length != 4) return false;
            biome = Array.IndexOf(BiomeIds, parts[2]);
            type = Array.IndexOf(TypeIds, parts[3]);
            return biome >= 0 && type >= 0;
        }

        public static bool IsRing(ItemDrop.ItemData item) => Parse(item, out _, out _);

        public static int TypeOf(ItemDrop.ItemData item) => Parse(item, out _, out int type) ? type : -1;

        /// <summary>
        /// Bows and crossbows count as Ranged, elemental and blood magic count as Magic, and every
        /// other skill counts as Melee.
        /// </summary>
        public static int CategoryOf(Skills.SkillType skill)
        {
            switch (skill)
            {
                case Skills.SkillType.Bows:
                case Skills.SkillType.Crossbows:
                    return Ranged;
                case Skills.SkillType.ElementalMagic:
                case Skills.SkillType.BloodMagic:
                    return Magic;
                default:
                    return Melee;
            }
        }

        /// <summary>
        /// True if any type's prefix list holds the id; the match is case-sensitive, unlike
        /// AffixValue.
        /// </summary>
        public static bool IsPrefix(string runeId) => Prefixes.Any(list => list.Contains(runeId));

        /// <summary>
        /// Parses the AffixKey string. For example "Bal:4.5:7;Sur:2" gives (Bal, 4.5, 7) and (Sur,
        /// 2, -1); entries with fewer than two fields or a non-numeric value are dropped, so an
        /// empty string gives an empty list.
        /// </summary>
        public static List<Affix> Affixes(ItemDrop.ItemData item)
        {
            var affixes = new List<Affix>();
            if (item?.m_customData == null || !item.m_customData.TryGetValue(AffixKey, out string raw) || string.IsNullOrEmpty(raw))
                return affixes;

            foreach (string entry in raw.Split(';'))
            {
                string[] parts = entry.Split(':');
                if (parts.Length >= 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    int tier = parts.Length > 2 && int.TryParse(parts[2], out int parsed) ? parsed : -1;
                    affixes.Add(new Affix { Id = parts[0], Value = value, Tier = tier });
                }
            }
            return affixes;
        }

        /// <summary>
        /// The stored strength wins when it parses; otherwise the biome maximum is used, e.g. 5 for
        /// a Floresta ring with no StrengthKey. Non-rings give 0.
        /// </summary>
        public static float DamageOf(ItemDrop.ItemData item)
        {
            if (!Parse(item, out int biome, out _)) return 0f;
            if (item.m_customData != null && item.m_customData.TryGetValue(StrengthKey, out string raw)
                && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float strength))
                return strength;
            return DamagePercent[biome];
        }

        /// <summary>
        /// Scales the biome's eitr by the ring's strength relative to the biome maximum: a Montanha
        /// Mystic ring with strength 7.5 gives 20 × 7.5 / 9 = 16.67, which rounds to 17.
        /// </summary>
        public static float EitrOf(ItemDrop.ItemData item)
        {
            if (!Parse(item, out int biome, out int type) || type != Magic) return 0f;
            return Mathf.Round(EitrBonus[biome] * DamageOf(item) / DamagePercent[biome]);
        }

        /// <summary>
        /// Rolls the strength once and keeps any existing value. The range runs from floor(two
        /// thirds of the biome maximum) to the maximum, at one decimal: NorteProfundo gives 11.0 to
        /// 17.0 and Prado gives 2.0 to 3.0. It expects m_customData to exist, which EnsureAffixes
        /// makes sure of first.
        /// </summary>
        private static void EnsureStrength(ItemDrop.ItemData item, int biome)
        {
            if (item.m_customData.ContainsKey(StrengthKey)) return;
            float max = DamagePercent[biome];
            float strength = (float)Math.Round(UnityEngine.Random.Range(Mathf.Floor(max * 2f / 3f), max), 1);
            item.m_customData[StrengthKey] = strength.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Item-specific tooltip text, showing this ring's own strength to one decimal and its
        /// scaled eitr, unlike the status effect's nominal whole-number values.
        /// </summary>
        public static string EffectText(ItemDrop.ItemData item)
        {
            int type = TypeOf(item);
            var sb = new StringBuilder(Texts.T("runas_ring_tt_" + type, string.Format("<color=orange>+{0:0.0}%</color>", DamageOf(item))));
            float eitr = EitrOf(item);
            if (eitr > 0f)
                sb.Append("\n").Append(Texts.T("runas_ring_tt_eitr", string.Format("<color=orange>+{0:0}</color>", eitr)));
            return sb.ToString();
        }

        /// <summary>
        /// Adds up every entry whose id matches, ignoring case; non-rings give 0. EnsureAffixes
        /// never repeats an id, so a freshly rolled ring has at most one match.
        /// </summary>
        public static float AffixValue(ItemDrop.ItemData item, string runeId)
        {
            if (!IsRing(item)) return 0f;
            float total = 0f;
            foreach (Affix affix in Affixes(item))
            {
                if (string.Equals(affix.Id, runeId, StringComparison.OrdinalIgnoreCase))
                    total += affix.Value;
            }
            return total;
        }

        /// <summary>
        /// Weighted pick: roll is scaled to the weight sum, and each weight is subtracted in turn
        /// until the roll goes negative. For Prado, a roll of 75 becomes 15 after 60, then -15
        /// after 30, giving tier 8. Out-of-range biomes are clamped, and if the roll never drops
        /// below zero, the first tier is returned.
        /// </summary>
        private static int RollTier(int sourceBiome)
        {
            int[] tiers = BiomeTiers[Mathf.Clamp(sourceBiome, 0, BiomeTiers.Length - 1)];
            float[] chances = tiers.Length == 4 ? FourChances : ThreeChances;
            float roll = UnityEngine.Random.value * chances.Sum();
            for (int i = 0; i < tiers.Length; i++)
            {
                roll -= chances[i];
                if (roll < 0f) return tiers[i];
            }
            return tiers[0];
        }

        /// <summary>
        /// Safe to call repeatedly. sourceBiome sets only the tier odds and defaults to the ring's
        /// own biome; chest and pickup callers pass the biome where the ring was found.
        /// </summary>
        public static void EnsureAffixes(ItemDrop.ItemData item, int sourceBiome = -1)
        {
            if (!Parse(item, out int biome, out int type)) return;
            if (sourceBiome < 0) sourceBiome = biome;
            if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();

            // Strength always follows the ring's own biome, never sourceBiome.
            EnsureStrength(item, biome);

            // entradas sem tier (formato antigo) são sorteadas de novo
            if (item.m_customData.TryGetValue(AffixKey, out string raw)
                && raw.Split(';').Any(p => p.Length > 0 && p.Split(':').Length < 3))
                item.m_customData.Remove(AffixKey);
            // An empty string from a zero-affix roll is kept too: its only entry has length 0, so
            // the removal above skips it and the ring is not rolled again.
            if (item.m_customData.ContainsKey(AffixKey)) return;

            ModConfig settings = Plugin.Settings;
            float roll = UnityEngine.Random.value * 100f;
            // The roll runs from 0 to 100 and is split by the two configured percentages. With 10
            // for two and 30 for one, a roll of 25 gives one affix and 45 gives none.
            int count = roll < settings.AnelChanceDoisStatus.Value ? 2
                      : roll < settings.AnelChanceDoisStatus.Value + settings.AnelChanceUmStatus.Value ? 1 : 0;

            var entries = new List<string>();
            var used = new HashSet<string>();
            for (int i = 0; i < count; i++)
            {
                // Each slot flips a coin between the type's prefixes and the suffixes. The pool
                // leaves out ids already used and runes not enabled in RuneCatalog, and an empty
                // pool skips the slot, so a ring can end up with fewer affixes than count.
                List<string> pool = (UnityEngine.Random.value < 0.5f ? Prefixes[type] : Suffixes)
                    .Where(runeId => !used.Contains(runeId) && RuneCatalog.All.Any(r => r.Id == runeId && r.Enabled))
                    .ToList();
                if (pool.Count == 0) continue;

                string id = pool[UnityEngine.Random.Range(0, pool.Count)];
                RuneDefinition rune = RuneCatalog.All.First(r => r.Id == id);
                int tier = RollTier(sourceBiome);
                // The magnitude comes from RingTiers for this tier and rune.
                float value = RingTiers.Roll(tier, rune);
                used.Add(id);
                // The value is written in invariant culture so Affixes can read it back with the
                // same culture; the tier is the third field, which marks the new format.
                entries.Add(id + ":" + value.ToString(CultureInfo.InvariantCulture) + ":" + tier);
            }
            // Written even when empty, which marks the ring as done.
            item.m_customData[AffixKey] = string.Join(";", entries);
        }

        /// <summary>
        /// Works only for the local player, and only for a weapon that is equipped and held in
        /// their inventory. It sums this rune's affix values over the two ring slots, counting only
        /// equipped rings whose type matches the weapon category: with a bow, a Hunter ring counts
        /// and a Warrior ring doesn't.
        /// </summary>
        public static float WeaponBonus(ItemDrop.ItemData weapon, string runeId)
        {
            Player player = Player.m_localPlayer;
            if (weapon == null || player == null || !weapon.m_equipped || !weapon.IsWeapon()) return 0f;
            if (!player.m_inventory.ContainsItem(weapon)) return 0f;

            int category = CategoryOf(weapon.m_shared.m_skillType);
            float total = 0f;
            foreach (SlotKind slot in new[] { SlotKind.Ring1, SlotKind.Ring2 })
            {
                ItemDrop.ItemData ring = EquipSlots.ItemIn(player.m_inventory, slot);
                if (ring != null && ring.m_equipped && TypeOf(ring) == category)
                    total += AffixValue(ring, runeId);
            }
            return total;
        }

        /// <summary>
        /// Maps the world biome at a position to a ring biome index. Ocean shares the Pantano
        /// index, and any other biome, or a missing world generator, falls back to Prado (0).
        /// </summary>
        private static int BiomeAt(Vector3 position)
        {
            Heightmap.Biome biome = WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(position) : Heightmap.Biome.Meadows;
            switch (biome)
            {
                case Heightmap.Biome.BlackForest: return 1;
                case Heightmap.Biome.Swamp:
                case Heightmap.Biome.Ocean: return 2;
                case Heightmap.Biome.Mountain: return 3;
                case Heightmap.Biome.Plains: return 4;
                case Heightmap.Biome.Mistlands: return 5;
                case Heightmap.Biome.AshLands: return 6;
                case Heightmap.Biome.DeepNorth: return 7;
                default: return 0;
            }
        }

        // Ícone gerado: aro elíptico no metal do bioma + pedra do tipo.
        private static Sprite RingIcon(int biome, int type)
        {
            // A 64×64 texture left transparent except for the band and the stone; Unity texture
            // rows grow upward, so the stone at y 44 sits above the band's centre at y 26.
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            Color metal = Metal[biome];
            Color gem = biome == 0 ? Color.Lerp(Amber, Gem[type], 0.35f) : Gem[type];
            var center = new Vector2(32f, 26f);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    // Elliptic distance with radii of 20 and 15 pixels, so r equals 1 on the
                    // ellipse.
                    var d = new Vector2((p.x - center.x) / 20f, (p.y - center.y) / 15f);
                    float r = d.magnitude;
                    // The band is fully opaque within about 0.09 of r = 0.86 and fades to nothing
                    // 0.15 away: r = 0.86 clamps to 1, and r = 1.0 gives (0.15 - 0.14) × 16 =
                    // 0.16.
                    float band = Mathf.Clamp01((0.15f - Mathf.Abs(r - 0.86f)) * 16f);
                    var c = new Color(0f, 0f, 0f, 0f);
                    if (band > 0f)
                    {
                        // Lighting comes from the direction towards the upper left, which scales
                        // the metal's brightness between 0.55 and 1.15.
                        float light = Mathf.Clamp01(0.55f + 0.45f * Vector2.Dot(d.normalized, new Vector2(-0.5f, 0.85f)));
                        c = metal * Mathf.Lerp(0.55f, 1.15f, light);
                        c.a = band;
                    }
                    Vector2 g = p - new Vector2(32f, 44f);
                    // Diamond-shaped distance with half-widths of 9 and 10 pixels around the stone
                    // centre.
                    float diamond = Mathf.Abs(g.x) / 9f + Mathf.Abs(g.y) / 10f;
                    if (diamond < 1.05f)
                    {
                        // Fades the stone's edge over the last 1/12 of its distance.
                        float cover = Mathf.Clamp01((1.05f - diamond) * 12f);
                        // The facet left of and above the centre is brightened, and the rest is
                        // darkened.
                        float shade = g.x < 0f && g.y > 0f ? 1.35f : 0.9f;
                        Color stone = gem * shade;
                        // The outer ring of the diamond, from 0.82 to 1.05, is drawn as a darker
                        // metal setting.
                        if (diamond > 0.82f) stone = metal * 0.8f;
                        stone.a = 1f;
                        c = Color.Lerp(c, stone, cover);
                        c.a = Mathf.Max(c.a, cover);
                    }
                    tex.SetPixel(x, y, c);
                }
            }
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply();
            // The pivot sits at the centre, with 100 pixels per unit.
            return Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// English strings for the "$" keys set on the items and effects. Ring names are built per
        /// biome and type, e.g. biome 3, type 1 gives "Silver Ring of the Hunter".
        /// </summary>
        internal static Dictionary<string, string> TextsEn()
        {
            var m = new Dictionary<string, string>
            {
                ["runas_ring_fx_0"] = "Warrior's Edge",
                ["runas_ring_fx_1"] = "Hunter's Eye",
                ["runas_ring_fx_2"] = "Mystic Focus",
                ["runas_ring_tt_0"] = "Melee damage: {0}",
                ["runas_ring_tt_1"] = "Ranged damage: {0}",
                ["runas_ring_tt_2"] = "Magic damage: {0}",
                ["runas_ring_tt_eitr"] = "Max eitr: {0}",
                ["runas_ring_tt_affixes"] = "Rune powers",
                ["runas_ring_tt_tier"] = "Tier {0}",
            };
            for (int biome = 0; biome < Biomes; biome++)
            {
                for (int type = 0; type < Types; type++)
                {
                    m[Token(biome, type)] = MetalEn[biome] + " Ring of the " + TypeEn[type];
                    m[Token(biome, type) + "_desc"] =
                        "A ring found in forgotten places. Equip it in a ring slot.\n\n<i>\"What the dead leave behind, the living wear.\"</i>";
                }
            }
            return m;
        }

        /// <summary>
        /// Portuguese strings with the same keys as TextsEn, e.g. biome 3, type 1 gives "Anel de
        /// Prata do Caçador".
        /// </summary>
        internal static Dictionary<string, string> TextsPt()
        {
            var m = new Dictionary<string, string>
            {
                ["runas_ring_fx_0"] = "Fio do Guerreiro",
                ["runas_ring_fx_1"] = "Olho do Caçador",
                ["runas_ring_fx_2"] = "Foco do Místico",
                ["runas_ring_tt_0"] = "Dano corpo a corpo: {0}",
                ["runas_ring_tt_1"] = "Dano à distância: {0}",
                ["runas_ring_tt_2"] = "Dano mágico: {0}",
                ["runas_ring_tt_eitr"] = "Eitr máximo: {0}",
                ["runas_ring_tt_affixes"] = "Poderes rúnicos",
                ["runas_ring_tt_tier"] = "Tier {0}",
            };
            for (int biome = 0; biome < Biomes; biome++)
            {
                for (int type = 0; type < Types; type++)
                {
                    m[Token(biome, type)] = "Anel de " + MetalPt[biome] + " do " + TypePt[type];
                    m[Token(biome, type) + "_desc"] =
                        "Um anel achado em lugares esquecidos. Equipe-o num espaço de anel.\n\n<i>\"O que os mortos deixam, os vivos usam.\"</i>";
                }
            }
            return m;
        }

        // =================================================================
        // DROPS
        // =================================================================
        [HarmonyPatch(typeof(Container), "AddDefaultItems")]
        private static class ChestPatch
        {
            /// <summary>
            /// Runs after a container's default loot is generated, and skips containers with no
            /// default drops and pieces placed by players. Each of the three types rolls the
            /// configured percentage on its own, so one chest can get up to three rings.
            /// </summary>
            private static void Postfix(Container __instance)
            {
                if (__instance.m_defaultItems == null || __instance.m_defaultItems.m_drops == null || __instance.m_defaultItems.m_drops.Count == 0) return;
                if (__instance.GetComponent<Piece>() != null && __instance.GetComponent<Piece>().IsPlacedByPlayer()) return;

                int biome = BiomeAt(__instance.transform.position);
                float chance = Plugin.Settings.AnelChanceBau.Value;
                for (int type = 0; type < Types; type++)
                {
                    if (UnityEngine.Random.value * 100f >= chance) continue;
                    GameObject prefab = ObjectDB.instance?.GetItemPrefab(PrefabName(biome, type));
                    if (prefab == null) continue;
                    // The drop prefab is set on the clone so that Parse can identify it as a ring.
                    ItemDrop.ItemData ring = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
                    ring.m_dropPrefab = prefab;
                    ring.m_stack = 1;
                    // Affixes are rolled here with the chest's biome; the inventory AddItem patch
                    // then finds them present and returns early.
                    EnsureAffixes(ring, biome);
                    __instance.m_inventory.AddItem(ring);
                }
            }
        }

        [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
        private static class CreaturePatch
        {
            /// <summary>
            /// Adds a ring only for wild, non-player creatures outside the AnimalsVeg faction that
            /// have at least one star.
            /// </summary>
            private static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result)
            {
                Character character = __instance.m_character;
                if (character == null || __result == null || character.IsTamed() || character.IsPlayer()) return;
                if (character.m_faction == Character.Faction.AnimalsVeg || character.m_faction == Character.Faction.Players) return;

                int stars = character.GetLevel() - 1;
                if (stars <= 0) return;
                // The chance is the configured percent per star; with a setting of 2, a two-star
                // creature (level 3) drops a ring 4% of the time.
                if (UnityEngine.Random.value * 100f >= stars * Plugin.Settings.AnelChancePorEstrela.Value) return;

                int biome = BiomeAt(character.transform.position);
                // The type is random, and no affixes are rolled here; the dropped ring gets them
                // when picked up, through PickupPatch, or when added to an inventory.
                GameObject prefab = ObjectDB.instance?.GetItemPrefab(PrefabName(biome, UnityEngine.Random.Range(0, Types)));
                if (prefab != null)
                    __result.Add(new KeyValuePair<GameObject, int>(prefab, 1));
            }
        }

        [HarmonyPatch(typeof(Inventory), "AddItem", new[] { typeof(ItemDrop.ItemData) })]
        private static class AddItemPatch
        {
            // Gives any ring added through this overload its strength and affixes, with tiers from
            // the ring's own biome, if it doesn't have them yet.
            private static void Prefix(ItemDrop.ItemData item)
            {
                if (item != null && IsRing(item))
                    EnsureAffixes(item);
            }
        }

        [HarmonyPatch(typeof(Humanoid), "Pickup")]
        private static class PickupPatch
        {
            /// <summary>
            /// Runs before the pickup adds the item, so tiers follow the biome where the ring lies,
            /// ahead of the AddItem patch's default.
            /// </summary>
            private static void Prefix(GameObject go)
            {
                ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
                if (drop != null && IsRing(drop.m_itemData))
                    EnsureAffixes(drop.m_itemData, BiomeAt(go.transform.position));
            }
        }

        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        private static class EitrPatch
        {
            /// <summary>
            /// Adds the eitr of each equipped ring in the two ring slots to the food eitr total;
            /// EitrOf gives 0 for rings that are not Mystic.
            /// </summary>
            private static void Postfix(Player __instance, ref float eitr)
            {
                foreach (SlotKind slot in new[] { SlotKind.Ring1, SlotKind.Ring2 })
                {
                    ItemDrop.ItemData ring = EquipSlots.ItemIn(__instance.m_inventory, slot);
                    if (ring != null && ring.m_equipped)
                        eitr += EitrOf(ring);
                }
            }
        }
    }

    // =====================================================================
    // STATUS EFFECT + TOOLTIP
    // =====================================================================
    /// <summary>Status de equipar do anel: +% de dano na categoria do anel; reescreve o texto do seu tooltip.</summary>
    internal class SE_RdYRing : SE_Stats
    {
        public int m_ringType;          // Melee/Ranged/Magic
        public float m_damagePercent;   // % exibido no tooltip
        public float m_eitr;            // eitr exibido no tooltip (só Místico)

        /// <summary>
        /// Applies only when the attack's skill category matches this ring type. It sums DamageOf
        /// over every active ring carrying this effect: two Montanha Warrior rings with strengths
        /// 8.0 and 9.0 give 17, and damage is multiplied by 1.17.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            base.ModifyAttack(skill, ref hitData);
            if (Rings.CategoryOf(skill) != m_ringType) return;

            float bonus = 0f;
            foreach (ItemDrop.ItemData ring in EquipSlots.ActiveRings(m_character as Humanoid))
            {
                // Each of the 24 rings registers its own effect, so only rings carrying this
                // effect add to its bonus. The running effect is the character's copy of it, so
                // the two are matched by name.
                if (ring.m_shared.m_equipStatusEffect != null && ring.m_shared.m_equipStatusEffect.name == name)
                    bonus += Rings.DamageOf(ring);
            }
            // Skipped when there is no bonus, so damage is left untouched.
            if (bonus > 0f)
                hitData.m_damage.Modify(1f + bonus / 100f);
        }

        /// <summary>
        /// Shows the nominal biome values as whole numbers; each item's own rolled figures come
        /// from Rings.EffectText.
        /// </summary>
        public override string GetTooltipString()
        {
            var sb = new StringBuilder();
            sb.Append(Texts.T("runas_ring_tt_" + m_ringType, string.Format("<color=orange>+{0:0}%</color>", m_damagePercent)));
            if (m_eitr > 0f)
                sb.Append("\n").Append(Texts.T("runas_ring_tt_eitr", string.Format("<color=orange>+{0:0}</color>", m_eitr)));
            return sb.ToString();
        }
    }
}
