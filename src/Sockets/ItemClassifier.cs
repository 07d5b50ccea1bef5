/*
 * Decides which socket group an item belongs to and how many sockets it may carry, and offers
 * parsing helpers for group names and name lists. Classify applies its checks in a fixed order:
 * missing data, per-prefab forced groups, the exclusion list, stackable items, fishing and farming
 * skills, pickaxes, and finally the item type. MaxSockets reads each group's limit from settings
 * and, for small and large items, lowers it by the item's biome value. PrefabName supplies the key
 * used by the forced-group and exclusion lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil.Sockets
{
    /// <summary>
    /// Tamanho de item → grupo de sockets + limites configuráveis.
    /// </summary>
    internal static class ItemClassifier
    {
        public static SocketGroup Classify(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null)
            {
                return SocketGroup.Excluido;
            }

            string prefab = PrefabName(item);
            ModConfig cfg = Plugin.Settings;

            // "Nome.Prefab=grupo" força o grupo de um item específico.
            if (cfg.ParseForcedGroups().TryGetValue(prefab, out SocketGroup forced))
            {
                // Forced groups are checked before the exclusion list, so a prefab listed in both
                // takes its forced group.
                return forced;
            }

            if (cfg.ParseExcludedItems().Contains(prefab))
            {
                return SocketGroup.Excluido;
            }

            ItemDrop.ItemData.SharedData s = item.m_shared;

            // Empilhável (materiais, consumíveis, pedregulhos, setas…) não é equipável: nunca entalhado.
            if (s.m_maxStackSize > 1)
            {
                return SocketGroup.Excluido;
            }

            // Varas de pesca e ferramentas de cultivo ficam sempre fora.
            if (s.m_skillType == Skills.SkillType.Fishing || s.m_skillType == Skills.SkillType.Farming)
            {
                return SocketGroup.Excluido;
            }

            // This check comes before the item type, so every pickaxe lands in the small group
            // whatever its type. As a result, only axes reach the small group through the Tool
            // case below.
            if (s.m_skillType == Skills.SkillType.Pickaxes)
            {
                return SocketGroup.Pequeno;   // picaretas entram no grupo pequeno
            }

            switch (s.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Hands:
                    return SocketGroup.Pequeno;

                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return SocketGroup.Grande;

                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.Trinket:
                    return SocketGroup.Acessorio;

                case ItemDrop.ItemData.ItemType.Tool:
                    // Ferramenta só engasta se for picareta ou machado; as demais ficam de fora.
                    return s.m_skillType == Skills.SkillType.Pickaxes || s.m_skillType == Skills.SkillType.Axes
                        ? SocketGroup.Pequeno
                        : SocketGroup.Excluido;

                default:
                    return SocketGroup.Excluido;
            }
        }

        /// <summary>
        /// Limite de sockets do item: a configuração, reduzida pelo bioma de origem
        /// (pequeno: 1 + bioma; grande: 2 + bioma).
        /// </summary>
        public static int MaxSockets(SocketGroup group, ItemDrop.ItemData item)
        {
            // Example: with MaxGrande at 4 and a biome value of 1, a large item gets min(4, 2 + 1)
            // = 3. Accessories and excluded items keep the plain configured limit.
            int baseMax = MaxSockets(group);
            if (item == null || (group != SocketGroup.Pequeno && group != SocketGroup.Grande))
            {
                return baseMax;
            }

            GameObject prefab = item.m_dropPrefab;
            // A missing drop prefab means null is passed to ItemBiome.Of.
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            int biome = Items.ItemBiome.Of(drop);
            int cap = group == SocketGroup.Pequeno ? 1 : 2;

            return Math.Min(baseMax, cap + biome);
        }

        public static int MaxSockets(SocketGroup group)
        {
            ModConfig c = Plugin.Settings;

            switch (group)
            {
                case SocketGroup.Pequeno:
                    // Negative settings are clamped to zero, and the excluded group or any other
                    // value gets zero.
                    return Math.Max(0, c.MaxPequeno.Value);
                case SocketGroup.Grande:
                    return Math.Max(0, c.MaxGrande.Value);
                case SocketGroup.Acessorio:
                    return Math.Max(0, c.MaxAcessorio.Value);
                default:
                    return 0;
            }
        }

        /// <summary>Nome do prefab (estável entre idiomas), usado em listas de exclusão.</summary>
        public static string PrefabName(ItemDrop.ItemData item)
        {
            // The drop prefab's name is preferred. Without one, the shared item name is used, and
            // an empty string if that is missing as well.
            if (item.m_dropPrefab != null)
            {
                return item.m_dropPrefab.name;
            }

            return item.m_shared?.m_name ?? string.Empty;
        }

        public static string GroupLabel(SocketGroup group)
        {
            switch (group)
            {
                case SocketGroup.Pequeno:
                    return "Pequeno";
                case SocketGroup.Grande:
                    return "Grande";
                case SocketGroup.Acessorio:
                    return "Acessório";
                default:
                    return "Excluído";
            }
        }

        /// <summary>Interpreta o texto do comando: "pequeno", "grande", "acessorio" ou "excluido".</summary>
        public static bool TryParseGroup(string text, out SocketGroup group)
        {
            // Trims and lowercases the text, then replaces ó and í with plain letters so accented
            // forms such as "Acessório" or "excluído" match the keys.
            string t = (text ?? string.Empty).Trim().ToLowerInvariant().Replace("ó", "o").Replace("í", "i");

            var map = new Dictionary<string, SocketGroup>
            {
                ["pequeno"] = SocketGroup.Pequeno,
                ["grande"] = SocketGroup.Grande,
                ["acessorio"] = SocketGroup.Acessorio,
                ["excluido"] = SocketGroup.Excluido,
            };

            return map.TryGetValue(t, out group);
        }

        /// <summary>Divide uma string separada por vírgula em conjunto de nomes (sem espaços).</summary>
        public static HashSet<string> SplitList(string text)
        {
            // Splits on commas and semicolons, trims each entry, drops blanks and compares names
            // ignoring case, so " Sword , sword;" yields a single entry.
            return new HashSet<string>(
                (text ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())
                    .Where(x => x.Length > 0),
                StringComparer.OrdinalIgnoreCase);
        }
    }
}
