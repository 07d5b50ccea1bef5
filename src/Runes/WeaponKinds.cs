/*
 * Maps an item to a weapon kind by its shared data's skill type, splitting swords, axes and clubs
 * into one- and two-handed kinds by item type. It also gives each kind a localization key and
 * English and Portuguese display texts. Both text tables are keyed through Token, so their keys
 * match what Token returns for each kind. TryParse turns a kind's name, written as text, back into
 * the kind.
 */
using System;
using System.Collections.Generic;

namespace RunasDeYggdrasil.Runes
{
    // What an item is in combat: its weapon kind, from its skill and whether it
    // takes both hands.
    internal static class WeaponKinds
    {
        public static WeaponKind Of(ItemDrop.ItemData item)
        {
            // A null item, or one without shared data, yields None instead of throwing.
            var shared = item?.m_shared;
            if (shared == null)
            {
                return WeaponKind.None;
            }
            // Either of the two two-handed item types counts as two hands; every other item type
            // counts as one hand.
            bool twoHanded = shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
            switch (shared.m_skillType)
            {
                case Skills.SkillType.Swords:
                    return twoHanded ? WeaponKind.EspadaDuasMaos : WeaponKind.EspadaUmaMao;
                case Skills.SkillType.Axes:
                    return twoHanded ? WeaponKind.MachadoDuasMaos : WeaponKind.MachadoUmaMao;
                case Skills.SkillType.Clubs:
                    return twoHanded ? WeaponKind.MacaDuasMaos : WeaponKind.MacaUmaMao;
                // Knives, spears, polearms, bows, crossbows and both staff skills map to one kind
                // each, whatever the item type.
                case Skills.SkillType.Knives:
                    return WeaponKind.Faca;
                case Skills.SkillType.Spears:
                    return WeaponKind.Lanca;
                case Skills.SkillType.Polearms:
                    return WeaponKind.Atgeir;
                case Skills.SkillType.Bows:
                    return WeaponKind.Arco;
                case Skills.SkillType.Crossbows:
                    return WeaponKind.Besta;
                case Skills.SkillType.ElementalMagic:
                    return WeaponKind.CajadoElemental;
                case Skills.SkillType.BloodMagic:
                    return WeaponKind.CajadoSangue;
                // Any skill not listed above gives None.
                default:
                    return WeaponKind.None;
            }
        }

        // The localization key of a kind, built from the enum's name.
        public static string Token(WeaponKind kind)
        {
            // Concatenating the enum uses its member name, so Faca gives "runas_kind_Faca".
            return "runas_kind_" + kind;
        }

        public static bool TryParse(string text, out WeaponKind kind)
        {
            // Null text becomes empty and fails to parse. Matching ignores case and surrounding
            // whitespace. "None" parses but is still refused.
            return Enum.TryParse(text?.Trim() ?? "", true, out kind) && kind != WeaponKind.None;
        }

        /// <summary>
        /// Builds a new dictionary on each call. None has no entry, so only the thirteen real kinds
        /// have English texts.
        /// </summary>
        public static Dictionary<string, string> TextsEn()
        {
            return new Dictionary<string, string>
            {
                { Token(WeaponKind.EspadaUmaMao), "One-handed sword" },
                { Token(WeaponKind.EspadaDuasMaos), "Two-handed sword" },
                { Token(WeaponKind.MachadoUmaMao), "One-handed axe" },
                { Token(WeaponKind.MachadoDuasMaos), "Two-handed axe" },
                { Token(WeaponKind.MacaUmaMao), "One-handed mace" },
                { Token(WeaponKind.MacaDuasMaos), "Two-handed mace" },
                { Token(WeaponKind.Faca), "Knife" },
                { Token(WeaponKind.Lanca), "Spear" },
                { Token(WeaponKind.Atgeir), "Atgeir" },
                { Token(WeaponKind.Arco), "Bow" },
                { Token(WeaponKind.Besta), "Crossbow" },
                { Token(WeaponKind.CajadoElemental), "Elemental staff" },
                { Token(WeaponKind.CajadoSangue), "Blood staff" }
            };
        }

        /// <summary>
        /// Uses the same keys as TextsEn, with Portuguese texts. Atgeir keeps the same word in both
        /// languages.
        /// </summary>
        public static Dictionary<string, string> TextsPt()
        {
            return new Dictionary<string, string>
            {
                { Token(WeaponKind.EspadaUmaMao), "Espada de uma mão" },
                { Token(WeaponKind.EspadaDuasMaos), "Espada de duas mãos" },
                { Token(WeaponKind.MachadoUmaMao), "Machado de uma mão" },
                { Token(WeaponKind.MachadoDuasMaos), "Machado de duas mãos" },
                { Token(WeaponKind.MacaUmaMao), "Maça de uma mão" },
                { Token(WeaponKind.MacaDuasMaos), "Maça de duas mãos" },
                { Token(WeaponKind.Faca), "Faca" },
                { Token(WeaponKind.Lanca), "Lança" },
                { Token(WeaponKind.Atgeir), "Atgeir" },
                { Token(WeaponKind.Arco), "Arco" },
                { Token(WeaponKind.Besta), "Besta" },
                { Token(WeaponKind.CajadoElemental), "Cajado elemental" },
                { Token(WeaponKind.CajadoSangue), "Cajado de sangue" }
            };
        }
    }
}
