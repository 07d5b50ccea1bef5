// Stand-in for Jotunn's CustomItem: a mod item made as a real copy of a game item prefab, with its config applied and its recipe built at registration.
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomItem
    {
        /// <summary>A copy of the prefab basePrefabName named name; ItemPrefab is null when the base does not exist.</summary>
        public CustomItem(string name, string basePrefabName) : this(name, basePrefabName, null)
        {
        }

        /// <summary>As above, with the config's name, description, weight and stack size applied and its recipe kept.</summary>
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            ItemConfig = itemConfig ?? new ItemConfig();
            if (ItemPrefab == null) return;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            if (ItemDrop == null)
            {
                Logger.LogWarning("Item " + name + ": the base prefab " + basePrefabName + " has no ItemDrop.");
                return;
            }
            // The copy's item data is its own; it drops as the copy, not as the base.
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            ApplyConfig();
        }

        public GameObject ItemPrefab { get; }

        public ItemDrop ItemDrop { get; }

        public ItemConfig ItemConfig { get; }

        /// <summary>The item's recipe, once registered in ObjectDB; null when it has none.</summary>
        public Recipe Recipe { get; internal set; }

        private void ApplyConfig()
        {
            ItemDrop.ItemData.SharedData shared = ItemDrop.m_itemData.m_shared;
            if (ItemConfig.Name != null) shared.m_name = ItemConfig.Name;
            if (ItemConfig.Description != null) shared.m_description = ItemConfig.Description;
            if (ItemConfig.Weight.HasValue) shared.m_weight = ItemConfig.Weight.Value;
            if (ItemConfig.StackSize.HasValue) shared.m_maxStackSize = ItemConfig.StackSize.Value;
        }

        public override string ToString() => ItemPrefab != null ? ItemPrefab.name : "(no prefab)";
    }
}
