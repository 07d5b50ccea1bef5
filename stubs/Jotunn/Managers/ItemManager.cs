// Stand-in for Jotunn's ItemManager: mod items (with their recipes) and status effects, put into the game's ObjectDB.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class ItemManager
    {
        private static ItemManager s_instance;

        public static ItemManager Instance => s_instance ??= new ItemManager();

        internal readonly List<CustomItem> Items = new List<CustomItem>();
        internal readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();

        /// <summary>
        /// Adds the item: its prefab goes into ZNetScene and ObjectDB, and its recipe (when its config has
        /// ingredients) into ObjectDB, at the game's "prefabs ready" moment, or at once if that moment has passed.
        /// </summary>
        public bool AddItem(CustomItem customItem)
        {
            if (customItem == null || customItem.ItemPrefab == null || customItem.ItemDrop == null)
            {
                Logger.LogWarning("Item " + customItem + " has no prefab with an ItemDrop and was not added.");
                return false;
            }
            if (Items.Any(i => i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                Logger.LogWarning("Item " + customItem + " was already added.");
                return false;
            }
            Items.Add(customItem);
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            if (PrefabManager.Instance.GameReady) RegisterInObjectDB(ObjectDB.instance);
            return true;
        }

        /// <summary>Adds the status effect to ObjectDB's status effects, at the same moment as the items.</summary>
        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect == null || customStatusEffect.StatusEffect == null)
            {
                Logger.LogWarning("A custom status effect without a status effect was not added.");
                return false;
            }
            if (StatusEffects.Any(s => s.StatusEffect.name == customStatusEffect.StatusEffect.name))
            {
                Logger.LogWarning("Status effect " + customStatusEffect + " was already added.");
                return false;
            }
            StatusEffects.Add(customStatusEffect);
            if (PrefabManager.Instance.GameReady) RegisterInObjectDB(ObjectDB.instance);
            return true;
        }

        /// <summary>
        /// Host API (also run by PrefabManager.VanillaPrefabsAvailable): puts every added item, recipe and status effect
        /// into that ObjectDB, leaving alone those already there. A recipe whose station or ingredient cannot be found
        /// yet is left out with a warning and tried again at the next call.
        /// </summary>
        public void RegisterInObjectDB(ObjectDB objectDB)
        {
            if (objectDB == null) return;
            foreach (CustomItem item in Items)
            {
                if (!objectDB.m_items.Contains(item.ItemPrefab)) objectDB.m_items.Add(item.ItemPrefab);
            }
            foreach (CustomStatusEffect effect in StatusEffects)
            {
                if (!objectDB.m_StatusEffects.Contains(effect.StatusEffect)) objectDB.m_StatusEffects.Add(effect.StatusEffect);
            }
            objectDB.UpdateRegisters();
            foreach (CustomItem item in Items)
            {
                if (item.Recipe == null) item.Recipe = BuildRecipe(item);
                if (item.Recipe != null && !objectDB.m_recipes.Contains(item.Recipe)) objectDB.m_recipes.Add(item.Recipe);
            }
        }

        private static Recipe BuildRecipe(CustomItem item)
        {
            ItemConfig config = item.ItemConfig;
            if (config.Requirements == null || config.Requirements.Length == 0) return null;
            string name = item.ItemPrefab.name;
            CraftingStation station = null;
            if (!string.IsNullOrEmpty(config.CraftingStation))
            {
                station = FindStation(config.CraftingStation);
                if (station == null)
                {
                    Logger.LogWarning("Recipe of " + name + ": crafting station " + config.CraftingStation + " not found; recipe left out.");
                    return null;
                }
            }
            Piece.Requirement[] resources = BuildRequirements(config.Requirements, "Recipe of " + name);
            if (resources == null) return null;

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + name;
            recipe.m_item = item.ItemDrop;
            recipe.m_amount = config.Amount;
            recipe.m_enabled = true;
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = config.MinStationLevel;
            recipe.m_resources = resources;
            return recipe;
        }

        /// <summary>The crafting station on the prefab of that name, or null.</summary>
        internal static CraftingStation FindStation(string prefabName)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(prefabName);
            return prefab != null ? prefab.GetComponent<CraftingStation>() : null;
        }

        /// <summary>The game's requirements for these ingredients; null (with a warning) when one is not an item.</summary>
        internal static Piece.Requirement[] BuildRequirements(RequirementConfig[] configs, string what)
        {
            var list = new List<Piece.Requirement>();
            foreach (RequirementConfig config in configs ?? new RequirementConfig[0])
            {
                if (config == null) continue;
                GameObject prefab = PrefabManager.Instance.GetPrefab(config.Item);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null)
                {
                    Logger.LogWarning(what + ": ingredient " + config.Item + " not found; not registered until it exists.");
                    return null;
                }
                list.Add(new Piece.Requirement
                {
                    m_resItem = drop,
                    m_amount = config.Amount,
                    m_amountPerLevel = config.AmountPerLevel,
                    m_recover = config.Recover,
                });
            }
            return list.ToArray();
        }
    }
}
