/*
 * Spawns chests in front of the local player and fills them with one copy of each selected
 * wearable, after checking that a world is loaded, the player is an admin and the chest prefab
 * exists. The first argument picks the list. "todas" uses AllWearables. "bolsas" or "cintos"
 * resolve the mod's bag or belt prefab names (plus BeltStrength) through Lookup. Anything else
 * uses Curated. Lookup collects unresolved names in a shared list that is printed at the end.
 * Items are added one at a time, and when a chest refuses one, a new chest is spawned further
 * right and the same item is retried there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RunasDeYggdrasil.Commands;

// Console command "runas_bau_armaduras": cria baús em frente ao jogador com conjuntos de
// armadura e capas para testes. Com "todas", os baús recebem cada peitoral, calça e capa
// do jogo; com "bolsas" ou "cintos", as bolsas ou os cintos do mod.
internal class ArmorChestCommand : ConsoleCommand
{
    /// <summary>
    /// Resolved through ZNetScene in Run; if the prefab is not registered, the command stops before
    /// spawning anything.
    /// </summary>
    private const string ChestPrefab = "piece_chest";

    // Pares de peitoral e calça, seguidos das capas.
    private static readonly string[] Curated =
    {
        "ArmorPaddedCuirass", "ArmorPaddedGreaves",
        "ArmorCarapaceChest", "ArmorCarapaceLegs",
        "ArmorFlametalChest", "ArmorFlametalLegs",
        "ArmorAshlandsMediumChest", "ArmorAshlandsMediumlegs",
        "ArmorMageChest_Ashlands", "ArmorMageLegs_Ashlands",
        "ArmorMageChest", "ArmorMageLegs",
        "ArmorFenringChest", "ArmorFenringLegs",
        "ArmorWolfChest", "ArmorWolfLegs",
        "ArmorIronChest", "ArmorIronLegs",
        "ArmorRootChest", "ArmorRootLegs",
        "ArmorTrollLeatherChest", "ArmorTrollLeatherLegs", "CapeLinen", "CapeLox",
        "CapeWolf", "CapeFeather", "CapeAsksvin", "CapeTrollHide"
    };

    /// <summary>
    /// Maps prefab names to ItemDrop case-insensitively and returns matches in the order of names.
    /// For example, {"capelinen", "Nope"} yields CapeLinen's ItemDrop and appends "Nope" to
    /// missing.
    /// </summary>
    private static List<ItemDrop> Lookup(IEnumerable<string> names, List<string> missing)
    {
        Dictionary<string, ItemDrop> map = new Dictionary<string, ItemDrop>(StringComparer.OrdinalIgnoreCase);
        foreach (GameObject prefab in ObjectDB.instance.m_items)
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            // With duplicate prefab names, the first one in ObjectDB wins.
            if (drop != null && !map.ContainsKey(prefab.name)) map[prefab.name] = drop;
        }

        List<ItemDrop> found = new List<ItemDrop>();
        foreach (string name in names)
        {
            if (map.TryGetValue(name, out ItemDrop drop)) found.Add(drop);
            else missing.Add(name);
        }

        return found;
    }

    private static List<ItemDrop> AllWearables()
    {
        // The dictionary serves as both filter and sort key: only chest, legs and shoulder items
        // pass, with chests first, then legs, then capes, each group ordered alphabetically
        // ignoring case.
        Dictionary<ItemDrop.ItemData.ItemType, int> order = new Dictionary<ItemDrop.ItemData.ItemType, int>
        {
            [ItemDrop.ItemData.ItemType.Chest] = 0,
            [ItemDrop.ItemData.ItemType.Legs] = 1,
            [ItemDrop.ItemData.ItemType.Shoulder] = 2
        };

        return ObjectDB.instance.m_items
            .Select(go => go != null ? go.GetComponent<ItemDrop>() : null)
            .Where(d => d != null && order.ContainsKey(d.m_itemData.m_shared.m_itemType))
            .OrderBy(d => order[d.m_itemData.m_shared.m_itemType])
            .ThenBy(d => d.name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public override string Name => "runas_bau_armaduras";
    public override string Help => "Cria baús com conjuntos de armadura e capas para testes (\"todas\" para todos do jogo, \"bolsas\" para as bolsas do mod, \"cintos\" para os cintos e o Megingjord).";

    public override void Run(string[] args)
    {
        Player player = Player.m_localPlayer;
        if (player == null || ObjectDB.instance == null || ZNetScene.instance == null)
        {
            Console.instance.Print("Entre num mundo antes de usar este comando.");
            return;
        }

        if (!SynchronizationManager.Instance.PlayerIsAdmin)
        {
            Console.instance.Print("Só administradores podem usar este comando.");
            return;
        }

        GameObject chestPrefab = ZNetScene.instance.GetPrefab(ChestPrefab);
        if (chestPrefab == null)
        {
            Console.instance.Print($"Baú \"{ChestPrefab}\" não encontrado.");
            return;
        }

        // Only the first argument is read, ignoring case; no argument or an unknown word falls
        // through to Curated.
        bool all = args.Length > 0 && args[0].Equals("todas", StringComparison.OrdinalIgnoreCase);
        List<string> missing = new List<string>();
        bool bags = args.Length > 0 && args[0].Equals("bolsas", StringComparison.OrdinalIgnoreCase);
        bool belts = args.Length > 0 && args[0].Equals("cintos", StringComparison.OrdinalIgnoreCase);
        // Only the Lookup branches fill missing, so "todas" never reports missing items.
        List<ItemDrop> equipment = all ? AllWearables()
            : bags ? Lookup(Items.Bags.Prefabs, missing)
            : belts ? Lookup(Items.Belts.Prefabs.Concat(new[] { "BeltStrength" }), missing)
            : Lookup(Curated, missing);

        // Baús 2,5 m à frente do jogador, enfileirados à direita e voltados para ele.
        Vector3 forward = player.transform.forward;
        forward.y = 0f;
        // Removing the vertical part can leave an almost zero vector when the player looks
        // straight up or down. Below a squared length of 0.01, world forward is used instead of
        // normalizing it.
        forward = forward.sqrMagnitude > 0.01f ? forward.normalized : Vector3.forward;
        // Up crossed with a horizontal forward gives the horizontal direction to the player's
        // right in Unity's left-handed axes.
        Vector3 right = Vector3.Cross(Vector3.up, forward);
        Quaternion rotation = Quaternion.LookRotation(-forward);

        int chests = 0;
        int placed = 0;
        int index = 0;
        // A null inventory means the next item needs a fresh chest.
        Inventory inventory = null;
        while (index < equipment.Count)
        {
            if (inventory == null)
            {
                // Chest n sits 2.5 m ahead and n × 1.6 m to the right, so the third chest (chests
                // = 2) is 3.2 m right of the first.
                Vector3 position = player.transform.position + forward * 2.5f + right * (chests * 1.6f);
                Container container = UnityEngine.Object.Instantiate(chestPrefab, position, rotation).GetComponent<Container>();
                inventory = container?.GetInventory();
                chests++;

                // If the prefab has no Container or no inventory, the command stops here and the
                // chest just spawned stays in the world.
                if (inventory == null)
                {
                    Console.instance.Print("O baú não tem inventário.");
                    return;
                }
            }

            ItemDrop.ItemData clone = equipment[index].m_itemData.Clone();
            // Each copy points back to its source prefab and is forced to a stack of 1, quality 1
            // and the durability GetMaxDurability reports.
            clone.m_dropPrefab = equipment[index].gameObject;
            clone.m_stack = 1;
            clone.m_quality = 1;
            clone.m_durability = clone.GetMaxDurability();

            // Only a successful add advances index, so a refused item is retried in the next chest
            // rather than skipped.
            if (inventory.AddItem(clone))
            {
                placed++;
                index++;
            }
            else
            {
                inventory = null;   // baú cheio: abre o próximo
            }
        }

        Console.instance.Print($"{placed} itens em {chests} baú(s).");
        if (missing.Count > 0)
            Console.instance.Print("Não encontrados: " + string.Join(", ", missing));
    }
}
