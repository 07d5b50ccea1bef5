using RunasDeYggdrasil.Altar;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Os cinzéis: clones do Flint com modelo, ícone, cor e feixe próprios.
    /// Os tokens de nome e descrição seguem o padrão "$runas_item_" + nome da peça.
    /// </summary>
    internal static class ModItems
    {
        public const string ChiselPrefab = "RdY_CinzelEntalhador";
        public const string DvalinPrefab = "RdY_CinzelDvalin";

        private const string BasePrefab = "Flint";

        // Cor própria da peça no ícone e no feixe que ela chama de longe.
        private static readonly Color ChiselBlue = new Color(0.36f, 0.64f, 1.00f, 1f);
        private static readonly Color DvalinOrange  = new Color(1.00f, 0.55f, 0.16f, 1f);

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
        }

        private static void AddItems()
        {
            // Unsubscribing first means the items are added only once, even if the event fires
            // again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddItems;

            AddChisel(ChiselPrefab, "$runas_item_cinzel", "$runas_item_cinzel_desc", ChiselBlue,  3.2f);
            AddChisel(DvalinPrefab, "$runas_item_dvalin", "$runas_item_dvalin_desc", DvalinOrange,   4f);
        }

        private static void AddChisel(string prefab, string nameToken, string descToken, Color outline, float beamHeight)
        {
            // Clone do Flint; o modelo da peça é trocado pelo do cinzel.
            CustomItem item = new CustomItem(prefab, BasePrefab);
            // Any prefab other than ChiselPrefab gets the Dvalin model.
            ModModels.SwapItemModel(item.ItemPrefab, prefab == ChiselPrefab ? "RdY_Modelo_Cinzel" : "RdY_Modelo_CinzelDvalin");

            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            // KindOf identifies chisels by these tokens, so renaming them here also requires
            // changing it.
            shared.m_name = nameToken;
            shared.m_description = descToken;
            Sprite sprite = EmbeddedSprites.ItemIcon(prefab);   // desenho próprio do cinzel, se existir; senão o ícone gerado em código
            shared.m_icons = new[] { sprite != null ? IconFactory.OnGradient(sprite, outline, 0.8f) : IconFactory.Chisel(outline) };
            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
            shared.m_maxStackSize = 20;
            shared.m_weight = 0.5f;
            shared.m_teleportable = true;

            // O feixe na cor da peça ajuda a achar o cinzel caído no mundo.
            LootBeam beam = item.ItemPrefab.AddComponent<LootBeam>();
            beam.m_color = outline;
            beam.m_height = beamHeight;
            ItemManager.Instance.AddItem(item);
        }

        public static ChiselKind KindOf(ItemDrop.ItemData item)
        {
            // A null item or null shared data gives Nenhum.
            switch (item?.m_shared?.m_name)
            {
                case "$runas_item_cinzel": return ChiselKind.Entalhador;
                case "$runas_item_dvalin": return ChiselKind.Dvalin;
                default:                   return ChiselKind.Nenhum;
            }
        }

        public static bool IsChisel(ItemDrop.ItemData item) => KindOf(item) != ChiselKind.Nenhum;

        // Cria um ItemData novo a partir do prefab, com a pilha limitada ao máximo e durabilidade cheia.
        public static ItemDrop.ItemData Create(GameObject prefab, int amount = 1)
        {
            // The prefab must have an ItemDrop. Cloning keeps the prefab's own item data
            // untouched.
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            // Amount 0 or less becomes 1, and 50 becomes 20 for these chisels.
            item.m_stack = Mathf.Clamp(amount, 1, item.m_shared.m_maxStackSize);
            item.m_durability = item.GetMaxDurability();
            return item;
        }
    }
}
