/*
 * Maps an item to RuneTarget flags from its item type and weapon skill, and Allows tests a rune's
 * Targets against those flags. An item can carry several flags. Helmets and legs get their own
 * flag plus Armaduras, and the Spears or Polearms skill adds Lancas or Atgeirs on top of the type
 * flag.
 */
namespace RunasDeYggdrasil.Runes
{
    // Compatibilidades das runas com o mundo do jogo (categorias, não ItemType).
    internal static class RuneTargets
    {
        // Categoria de um item
        public static RuneTarget CategoryOf(ItemDrop.ItemData item)
        {
            var shared = item.m_shared;
            RuneTarget target = RuneTarget.None;

            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Tool:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    target |= RuneTarget.Armas;
                    break;
                case ItemDrop.ItemData.ItemType.Shield:
                    target |= RuneTarget.Escudos;
                    break;
                case ItemDrop.ItemData.ItemType.Helmet:
                    target |= RuneTarget.Armaduras | RuneTarget.Capacetes;
                    break;
                case ItemDrop.ItemData.ItemType.Legs:
                    target |= RuneTarget.Armaduras | RuneTarget.Calcas;
                    break;
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Hands:
                    target |= RuneTarget.Armaduras;
                    break;
                case ItemDrop.ItemData.ItemType.Shoulder:     // manto/costas
                case ItemDrop.ItemData.ItemType.Utility:      // cinto
                case ItemDrop.ItemData.ItemType.Trinket:
                    target |= RuneTarget.Acessorios;
                    break;
            }

            // Lança e atgeir específicos
            if (shared.m_skillType == Skills.SkillType.Spears)
                target |= RuneTarget.Lancas;
            if (shared.m_skillType == Skills.SkillType.Polearms)
                target |= RuneTarget.Atgeirs;

            // Unlisted types, and skills other than Spears and Polearms, add nothing; an item left
            // at None matches no rune.
            return target;
        }

        /// <summary>
        /// True if any flag is shared: a rune for Armaduras fits a helmet because the helmet also
        /// carries Armaduras.
        /// </summary>
        public static bool Allows(RuneDefinition rune, ItemDrop.ItemData item)
            => (rune.Targets & CategoryOf(item)) != 0;
    }
}
