// Stand-in for the game's item database (ObjectDB): item prefabs, recipes and status effects by name and hash.
using System.Collections.Generic;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    [System.NonSerialized]
    public Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    /// <summary>The game's start: indexes the items.</summary>
    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Indexes every item prefab by its name hash and tells each item which prefab it drops as.</summary>
    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item == null) continue;
            m_itemByHash[item.name.GetStableHashCode()] = item;
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop != null) drop.m_itemData.m_dropPrefab = item;
        }
    }

    public GameObject GetItemPrefab(string name) => string.IsNullOrEmpty(name) ? null : GetItemPrefab(name.GetStableHashCode());

    /// <summary>The item prefab whose name hashes to <paramref name="hash"/>, also among items added since the last index.</summary>
    public GameObject GetItemPrefab(int hash)
    {
        if (m_itemByHash.TryGetValue(hash, out GameObject item) && item != null) return item;
        foreach (GameObject candidate in m_items)
        {
            if (candidate == null || candidate.name.GetStableHashCode() != hash) continue;
            m_itemByHash[hash] = candidate;
            return candidate;
        }
        return null;
    }

    /// <summary>The recipe that makes this item (by the item's name), or null.</summary>
    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        foreach (Recipe recipe in m_recipes)
            if (recipe != null && recipe.m_item != null && recipe.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name)
                return recipe;
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
            if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }
}
