// Stand-in for the game's loot: a creature's drops (CharacterDrop) and a chest's loot table (DropTable).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public partial class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;

        /// <summary>Whether a stronger creature (more stars) drops more of it.</summary>
        public bool m_levelMultiplier = true;

        /// <summary>Whether the amount stays as it is whatever the world's scaling.</summary>
        public bool m_dontScale;
    }

    public List<Drop> m_drops = new List<Drop>();
    public Vector3 m_spawnOffset = Vector3.up * 0.5f;

    [NonSerialized] public Character m_character;

    public void Awake()
    {
        m_character = GetComponent<Character>();
        if (m_character != null) m_character.m_onDeath += OnDeath;
    }

    /// <summary>Rolls each drop: its chance, then an amount between its min and max (times the level when it scales).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var list = new List<KeyValuePair<GameObject, int>>();
        int level = m_character != null ? m_character.GetLevel() : 1;
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null || UnityEngine.Random.value > drop.m_chance) continue;
            int amount = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
            if (drop.m_levelMultiplier) amount *= level;
            if (amount > 0) list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return list;
    }

    public void OnDeath()
    {
        DropItems(GenerateDropList(), transform.position + m_spawnOffset, 0.5f);
    }

    /// <summary>Puts the drops into the world around a point: items in stacks, other prefabs one by one.</summary>
    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea)
    {
        foreach (KeyValuePair<GameObject, int> pair in drops)
        {
            GameObject prefab = pair.Key;
            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            int left = pair.Value;
            while (left > 0)
            {
                Vector3 pos = centerPos + new Vector3(UnityEngine.Random.Range(-dropArea, dropArea), 0f, UnityEngine.Random.Range(-dropArea, dropArea));
                if (itemDrop != null)
                {
                    ItemDrop.ItemData item = itemDrop.m_itemData.Clone();
                    item.m_dropPrefab = prefab;
                    int amount = Mathf.Min(left, Mathf.Max(1, item.m_shared.m_maxStackSize));
                    ItemDrop.DropItem(item, amount, pos, Quaternion.identity);
                    left -= amount;
                }
                else
                {
                    bool saved = ZNetView.m_forceDisableInit;
                    ZNetView.m_forceDisableInit = false;
                    try { Instantiate(prefab, pos, Quaternion.identity); }
                    finally { ZNetView.m_forceDisableInit = saved; }
                    left--;
                }
            }
        }
    }
}

[Serializable]
public partial class DropTable
{
    [Serializable]
    public partial struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;

    /// <summary>Whether each entry can be picked once at most.</summary>
    public bool m_oneOfEach;

    /// <summary>
    /// Rolls the table: with its chance, between m_dropMin and m_dropMax picks by weight, each a stack between
    /// the entry's min and max.
    /// </summary>
    public List<ItemDrop.ItemData> GetDropListItems()
    {
        var items = new List<ItemDrop.ItemData>();
        if (m_drops.Count == 0 || UnityEngine.Random.value > m_dropChance) return items;
        var pool = new List<DropData>(m_drops);
        int picks = UnityEngine.Random.Range(m_dropMin, m_dropMax + 1);
        for (int i = 0; i < picks && pool.Count > 0; i++)
        {
            float total = 0f;
            foreach (DropData d in pool) total += Mathf.Max(0f, d.m_weight);
            float roll = UnityEngine.Random.Range(0f, total);
            int index = 0;
            for (; index < pool.Count - 1; index++)
            {
                roll -= Mathf.Max(0f, pool[index].m_weight);
                if (roll <= 0f) break;
            }
            DropData pick = pool[index];
            if (m_oneOfEach) pool.RemoveAt(index);
            ItemDrop drop = pick.m_item != null ? pick.m_item.GetComponent<ItemDrop>() : null;
            if (drop == null) continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = pick.m_item;
            item.m_stack = Mathf.Max(1, UnityEngine.Random.Range(Mathf.Max(1, pick.m_stackMin), Mathf.Max(1, pick.m_stackMax) + 1));
            item.m_durability = item.GetMaxDurability();
            items.Add(item);
        }
        return items;
    }
}
