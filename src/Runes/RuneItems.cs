using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RunasDeYggdrasil.Items;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Runes as inventory items: one material item per rune and tier, with an
/// embedded or procedural icon, a loot beam in the rune's colour, and names
/// and descriptions registered in English and Brazilian Portuguese.
/// </summary>
internal static class RuneItems
{
    private const string BasePrefab = "Flint";

    public static void Register()
    {
        RegisterTexts();
        // Items are built only once vanilla prefabs exist, because each rune clones Flint.
        PrefabManager.OnVanillaPrefabsAvailable += AddItems;
    }

    private static void AddItems()
    {
        // Unsubscribing stops a later raise from registering every rune item twice.
        PrefabManager.OnVanillaPrefabsAvailable -= AddItems;

        foreach (RuneDefinition rune in RuneCatalog.All)
        {
            foreach (RuneTier tier in RuneCatalog.Tiers)
            {
                CustomItem item = new CustomItem(rune.PrefabName(tier), BasePrefab);
                ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
                // TryGetRune strips this leading "$" to find the token in ByToken.
                shared.m_name = "$" + rune.NameToken(tier);
                // Shared across the tiers.
                shared.m_description = "$" + rune.DescToken;
                // An embedded PNG icon if there is one, else the procedural icon.
                var icon = EmbeddedSprites.Load("RunasDeYggdrasil.icones.runas." + rune.Id + "_" + tier + ".png")
                    ?? RuneIcon.Create(rune, tier);
                shared.m_icons = new[] { icon };
                shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
                shared.m_maxStackSize = 50;
                shared.m_weight = 0.1f;
                shared.m_teleportable = true;

                // A loot beam in the rune's colour, taller for higher tiers.
                var beacon = item.ItemPrefab.AddComponent<LootBeam>();
                beacon.m_color = rune.Color;
                // BeamHeight, tierEn and tierPt are all indexed by (int)tier, so RuneTier values
                // must be 0, 1, 2 in the order Lesser, Common, Greater.
                beacon.m_height = BeamHeight[(int)tier];

                ItemManager.Instance.AddItem(item);
            }
        }
    }

    // Loot beam height per tier.
    private static readonly float[] BeamHeight = { 1.8f, 2.8f, 4.5f };

    /// <summary>
    /// Maps an item back to its rune and tier by its name token.
    /// </summary>
    private static readonly Dictionary<string, KeyValuePair<RuneDefinition, RuneTier>> ByToken =
        new Dictionary<string, KeyValuePair<RuneDefinition, RuneTier>>();

    public static bool TryGetRune(ItemDrop.ItemData item, out RuneDefinition rune, out RuneTier tier)
    {
        rune = null;
        // Tier is meaningful only when the method returns true.
        tier = RuneTier.Menor;
        string n = item?.m_shared?.m_name;
        // The name needs the "$" plus at least one character.
        if (n == null || n.Length < 2) return false;
        // ByToken is filled in RegisterTexts, which runs before the items are added.
        if (!ByToken.TryGetValue(n.Substring(1), out KeyValuePair<RuneDefinition, RuneTier> r)) return false;
        rune = r.Key;
        tier = r.Value;
        return true;
    }

    private static void RegisterTexts()
    {
        var en = new Dictionary<string, string>();
        var pt = new Dictionary<string, string>();
        string[] tierEn = { "Lesser", "Common", "Greater" };
        string[] tierPt = { "Menor", "Comum", "Superior" };

        foreach (RuneDefinition rune in RuneCatalog.All)
        {
            foreach (RuneTier tier in RuneCatalog.Tiers)
            {
                string t = rune.NameToken(tier);
                en[t] = tierEn[(int)tier] + " " + rune.DisplayName + " Rune";
                pt[t] = "Runa " + rune.DisplayName + " " + tierPt[(int)tier];
                ByToken[t] = new KeyValuePair<RuneDefinition, RuneTier>(rune, tier);
            }
            // English uses straight quotes, Portuguese uses typographic ones; both share the same
            // token key across languages.
            en[rune.DescToken] = "<i>\"" + rune.QuoteEn + "\"</i>\n— " + rune.SourceEn;
            pt[rune.DescToken] = "<i>“" + rune.QuotePt + "”</i>\n— " + rune.SourcePt;
            // Tooltip lines, per rune.
            en[rune.PropertyToken] = rune.PropertyEn;
            pt[rune.PropertyToken] = rune.PropertyPt;
            en[rune.TargetsToken] = rune.TargetsEn;
            pt[rune.TargetsToken] = rune.TargetsPt;
        }
        CustomLocalization loc = LocalizationManager.Instance.GetLocalization();
        // AddTranslation takes the language by ref, so it goes through a variable that is reused
        // for the second language.
        string k = "English"; loc.AddTranslation(ref k, en);
        k = "Portuguese_Brazilian"; loc.AddTranslation(ref k, pt);
    }
}
