/*
 * Adds every player-facing string of the mod to Jotunn's localization in English and Brazilian
 * Portuguese, and reads those strings back at runtime. Register first adds the two tables held in
 * this class. It then asks each feature class for its own English and Portuguese tables and adds
 * those as well, one pair at a time, through RegisterSource. T finds a text only after Register
 * has added it: it looks the token up through the game's Localization, adds the $ prefix the game
 * expects, and fills {0}-style placeholders with string.Format. The two tables here share their
 * keys, so a token added to only one of them leaves the other language with no entry for it.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Base;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.UI;

namespace RunasDeYggdrasil.Text
{
    /// <summary>Registers the mod's texts in English and Portuguese and reads them back through Localization.</summary>
    internal static class Texts
    {
        /// <summary>
        /// Gets the mod's CustomLocalization from Jotunn's LocalizationManager and adds tables to
        /// it language by language. Each AddTranslation call pairs a language name with a
        /// dictionary that maps a token to its text. Two calls cover this class's own tables, and
        /// nineteen RegisterSource calls follow with two calls each, so one run makes forty
        /// AddTranslation calls in all. Calling it again repeats all forty with the same tables.
        /// </summary>
        public static void Register()
        {
            // The mod's own tokens (prefix runas_).
            Jotunn.Entities.CustomLocalization loc = LocalizationManager.Instance.GetLocalization();
            // The language names are held in locals because AddTranslation takes them by ref, and
            // a string literal can't be passed by ref. The names must match the game's own
            // language names exactly. Otherwise the texts are filed under a language name the game
            // doesn't use.
            string en = "English";
            // Adds the English table defined at the bottom of this class. The Portuguese call
            // below follows the same pattern with the second local.
            loc.AddTranslation(ref en, English);
            // Portuguese_Brazilian gets its own local for the same ref reason. Texts are added for
            // these two languages only, so no other language the game offers gets an entry from
            // this class.
            string pt = "Portuguese_Brazilian";
            loc.AddTranslation(ref pt, Portuguese);
            // From here on, each feature class hands over a pair of tables: its En method's result
            // goes to English and its Pt method's result to Portuguese. Both methods are called
            // right here, once per Register call. RunewordEffects supplies three pairs: summon
            // texts, movement texts, and a general set on the third line.
            RegisterSource(loc, en, pt, RunewordEffects.SummonTextsEn(), RunewordEffects.SummonTextsPt());
            RegisterSource(loc, en, pt, RunewordEffects.MovementTextsEn(), RunewordEffects.MovementTextsPt());
            RegisterSource(loc, en, pt, RunewordEffects.TextsEn(), RunewordEffects.TextsPt());
            // WeaponKinds supplies one pair. Like every source here, its En and Pt methods must be
            // passed in that order, because RegisterSource files the first dictionary under en and
            // the second under pt.
            RegisterSource(loc, en, pt, WeaponKinds.TextsEn(), WeaponKinds.TextsPt());
            // Enhancements supplies two pairs, its general texts here and its tier texts on the
            // next line. The tier texts are a separate source from the runas_tier_ keys in this
            // class's own tables.
            RegisterSource(loc, en, pt, Enhancements.TextsEn(), Enhancements.TextsPt());
            RegisterSource(loc, en, pt, Enhancements.TierTextsEn(), Enhancements.TierTextsPt());
            // Rings adds a single pair, registered after the enhancement texts.
            RegisterSource(loc, en, pt, Rings.TextsEn(), Rings.TextsPt());
            // RuneTable supplies eight pairs in two groups: general, category, storage and reforge
            // texts here, then workshop, help, tab and list texts after the altar-side sources.
            RegisterSource(loc, en, pt, RuneTable.TextsEn(), RuneTable.TextsPt());
            RegisterSource(loc, en, pt, RuneTable.CategoryTextsEn(), RuneTable.CategoryTextsPt());
            RegisterSource(loc, en, pt, RuneTable.StorageTextsEn(), RuneTable.StorageTextsPt());
            RegisterSource(loc, en, pt, RuneTable.ReforgeTextsEn(), RuneTable.ReforgeTextsPt());
            // SealedVault, AreaRepair and AltarExtensions each add one pair, placed between the
            // two RuneTable groups.
            RegisterSource(loc, en, pt, SealedVault.TextsEn(), SealedVault.TextsPt());
            RegisterSource(loc, en, pt, AreaRepair.TextsEn(), AreaRepair.TextsPt());
            RegisterSource(loc, en, pt, AltarExtensions.TextsEn(), AltarExtensions.TextsPt());
            // Second RuneTable group: workshop, help, tab and list texts, each passed as its own
            // English and Portuguese pair.
            RegisterSource(loc, en, pt, RuneTable.WorkshopTextsEn(), RuneTable.WorkshopTextsPt());
            RegisterSource(loc, en, pt, RuneTable.HelpTextsEn(), RuneTable.HelpTextsPt());
            RegisterSource(loc, en, pt, RuneTable.TabTextsEn(), RuneTable.TabTextsPt());
            RegisterSource(loc, en, pt, RuneTable.ListTextsEn(), RuneTable.ListTextsPt());
            // RunewordCatalog's pair comes last. A new feature's tables need a line like these to
            // be added through this method.
            RegisterSource(loc, en, pt, RunewordCatalog.TextsEn(), RunewordCatalog.TextsPt());
        }

        /// <summary>
        /// Adds one source's English and Portuguese tables under the language names it is given. en
        /// and pt arrive by value, so the ref passing inside touches only these copies and never
        /// the locals in Register. The dictionaries are passed straight through without any copying
        /// or checking here.
        /// </summary>
        private static void RegisterSource(Jotunn.Entities.CustomLocalization loc, string en, string pt,
            Dictionary<string, string> english, Dictionary<string, string> portuguese)
        {
            // English first, then Portuguese, matching the argument order every caller uses.
            // Swapping the two dictionaries at a call site would file each text under the other
            // language.
            loc.AddTranslation(ref en, english);
            loc.AddTranslation(ref pt, portuguese);
        }

        /// <summary>Reads a text by token at runtime. The token is given without the $ prefix.</summary>
        public static string T(string token, params object[] args)
        {
            // Valheim's Localize only replaces words marked with a leading $, so the bare token
            // gets the prefix here; the tables store their keys without it. When
            // Localization.instance is not yet set, the bare token itself comes back. For example,
            // T("runas_tt_empty") then gives "runas_tt_empty" instead of "Empty".
            string text = Localization.instance != null ? Localization.instance.Localize("$" + token) : token;
            // Placeholders are only processed when arguments are passed. With none, the text is
            // returned as it is, and any braces in it are left alone. With arguments,
            // string.Format fills {0}, {1} and so on, and throws a FormatException if the text
            // names an index past the last argument. Example: T("runas_msg_done", "Axe", 3) in
            // English gives "Axe received 3 rune sockets!", while passing only "Axe" would throw
            // because {1} has no value. If Localization was missing, the token itself is
            // formatted; it has no braces, so it comes back unchanged.
            return args.Length > 0 ? string.Format(text, args) : text;
        }

        /// <summary>
        /// English table of the mod's own tokens, keyed without the $ prefix that T adds. As a
        /// static readonly initializer, it is built before Register first reads it. readonly stops
        /// the field from being reassigned, but the dictionary itself stays mutable. Values use {0}
        /// and {1} for the arguments T passes to string.Format, and some carry Unity rich-text tags
        /// such as &lt;color=orange&gt;, &lt;i&gt; and &lt;b&gt;, as well as \n line breaks. Tags
        /// and placeholder numbers must survive a translation intact, because string.Format and the
        /// UI text both read them. The runas_biome_ keys run from 0 to 7.
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            ["runas_item_cinzel"] = "Carver's Chisel",
            ["runas_item_cinzel_desc"] = "Right-click it, then choose an item to carve rune sockets into it. Works only once per item.\n\n<i>\"The stone does not know what it will become. The carver does.\"</i>",
            ["runas_item_dvalin"] = "Dvalin's Chisel",
            ["runas_item_dvalin_desc"] = "Right-click it, then choose an item to carve rune sockets into it. Always carves at least half of the item's maximum. Works only once per item.\n\n<i>\"Dvalin carved runes for the dwarves before the gods learned to read.\" (Hávamál, adapted)</i>",

            ["runas_tt_none"] = "No rune sockets ({0} with a chisel)",
            ["runas_tt_max_runes"] = "Up to {0} rune sockets",
            ["runas_tt_upgrade_hold"] = "Hold Shift to see the current item",
            ["runas_tt_upgrade_release"] = "Current item (release Shift to see the upgrade)",
            ["runas_tt_one"] = "1 socket",
            ["runas_tt_range"] = "1 to {0} sockets",
            ["runas_tt_sockets"] = "Rune sockets ({0}/{1})",

            ["runas_msg_choose"] = "Choose the item to carve. Right-click to cancel.",
            ["runas_msg_cancel"] = "Carving cancelled.",
            ["runas_msg_excluded"] = "This item cannot receive rune sockets.",
            ["runas_msg_carved"] = "This item has already been carved.",
            ["runas_msg_done"] = "{0} received {1} rune sockets!",
            ["runas_msg_done_one"] = "{0} received 1 rune socket!",

            // Tiers.
            ["runas_tier_Menor"] = "Lesser",
            ["runas_tier_Comum"] = "Common",
            ["runas_tier_Superior"] = "Greater",
            // Element names.
            ["runas_el_None"] = "Rune",
            ["runas_el_Fire"] = "Fire rune",
            ["runas_el_Frost"] = "Frost rune",
            ["runas_el_Lightning"] = "Lightning rune",
            ["runas_el_Poison"] = "Poison rune",
            ["runas_el_Earth"] = "Earth rune",
            ["runas_el_Spirit"] = "Spirit rune",
            ["runas_tt_targets"] = "Can be socketed into: {0}",
            ["runas_tt_sealed"] = "sealed",
            ["runas_tt_reduced"] = "reduced: repeated rune",

            ["runas_msg_critical"] = "Critical!",
            ["runas_msg_blind"] = "Blinded!",
            ["runas_se_blind"] = "Blinded",
            ["runas_se_slow"] = "Slowed",
            // Runeword name on the item tooltip.
            ["runas_tt_word"] = "Runeword: {0}",

            ["runas_altar"] = "Rune Altar",
            ["runas_altar_desc"] = "Engrave runes and enhancements into your gear, extract Volatile Eitr from trophies and restore worn items. Extensions built next to it add more tabs.",

            ["runas_ui_level"] = "Level {0}",
            ["runas_ui_noitems"] = "No item with free sockets in your inventory. Use a chisel first.",
            ["runas_ui_noruns"] = "You have no runes in your inventory.",
            ["runas_ui_choose_rune"] = "Choose a rune on the right.",
            ["runas_ui_word_path"] = "Runeword path: {0} ({1}/{2})",
            ["runas_ui_word_complete"] = "Completes the runeword {0}! Remaining sockets sealed: {1}.",
            ["runas_ui_full"] = "This item has no free sockets.",
            ["runas_ui_disabled"] = "This rune is disabled on this server.",
            ["runas_ui_notallowed"] = "Doesn't fit this item: {0} only.",
            ["runas_ui_confirm"] = "Insert {0} into socket {1} of {2}?\nRunes can never be removed.",
            ["runas_ui_yes"] = "Insert",
            ["runas_ui_no"] = "Cancel",
            ["runas_msg_inserted"] = "{0} inserted into {1}.",
            ["runas_msg_word"] = "Runeword created: {0}!",

            // Rune result, item panel and sockets, shown in the item tooltip.
            ["runas_tt_attack"] = "Attack",
            ["runas_tt_defense"] = "Defenses",
            ["runas_tt_effects"] = "Effects",
            ["runas_tt_enchant"] = "Enchantment: {0}",
            ["runas_tt_carry"] = "Increases your max carry weight",
            ["runas_tt_sockets_title"] = "Sockets ({0}/{1})",
            ["runas_tt_empty"] = "Empty",

            // Quick login (main menu).
            ["runas_ql_title"] = "Quick Login",
            ["runas_ql_offline"] = "Server offline",
            ["runas_ql_add"] = "Click to add your server",
            ["runas_ql_address"] = "Server address (IP:port)",
            ["runas_ql_password"] = "Password",
            ["runas_ql_password_hint"] = "Leave empty to type it when joining",
            ["runas_ql_ok"] = "OK",
            ["runas_ql_cancel"] = "Cancel",
            ["runas_ql_need_address"] = "Type the server address.",

            // Belts and bags.
            ["runas_belt_leather"] = "Leather Belt",
            ["runas_belt_leather_desc"] = "A simple belt to keep your tunic in place.",
            ["runas_belt_leather_fx"] = "Meadow Runner",
            ["runas_belt_reinforced"] = "Reinforced Belt",
            ["runas_belt_reinforced_desc"] = "Reinforced with the hide of a stubborn troll.",
            ["runas_belt_reinforced_fx"] = "Hide and Sneak",
            ["runas_belt_swamp"] = "Darkened Leather Belt",
            ["runas_belt_swamp_desc"] = "Tanned in bog water until it stopped smelling like a troll. Now it smells like the bog.",
            ["runas_belt_mountain"] = "Wolf Pelt Belt",
            ["runas_belt_mountain_desc"] = "Silver keeps the cold out. The wolf did not agree.",
            ["runas_belt_mistlands"] = "Carapace Belt",
            ["runas_belt_mistlands_desc"] = "Seeker scales that shimmer like oil on water.",
            ["runas_belt_ashlands"] = "Asksvin Belt",
            ["runas_belt_ashlands_desc"] = "Flametal buckles that never quite cool down.",
            ["runas_belt_lox"] = "Lox Belt",
            ["runas_belt_lox_desc"] = "Strong as a lox, just less smelly.",
            ["runas_belt_lox_fx"] = "Black Metal Health",
            ["runas_belt_tt_slots"] = "Belt slots: <color=orange>{0}x</color> food, <color=orange>{1}x</color> potion",
            ["runas_belt_tt_slots_food"] = "Belt slots: <color=orange>{0}x</color> food",
            ["runas_belt_tt_meadows"] = "Movement speed in the Meadows: {0}",
            ["runas_belt_tt_health"] = "Max health: {0}",
            ["runas_bag_meadows"] = "Deer Hide Bag",
            ["runas_bag_meadows_desc"] = "Smells like the meadow after rain.",
            ["runas_bag_blackforest"] = "Troll Hide Bag",
            ["runas_bag_blackforest_desc"] = "The troll did not want to share. Now it has no choice.",
            ["runas_bag_swamp"] = "Reinforced Bag",
            ["runas_bag_swamp_desc"] = "Iron-bound, so the swamp cannot take what is inside.",
            ["runas_bag_mountain"] = "Wolf Pelt Bag",
            ["runas_bag_mountain_desc"] = "Warm enough to keep even the mead from freezing.",
            ["runas_bag_plains"] = "Lox Hide Bag",
            ["runas_bag_plains_desc"] = "Big enough for a lox. Not recommended.",
            ["runas_bag_mistlands"] = "Carapace Bag",
            ["runas_bag_mistlands_desc"] = "Light as the mist, hard as a seeker's shell.",
            ["runas_bag_ashlands"] = "Asksvin Hide Bag",
            ["runas_bag_ashlands_desc"] = "It survived the fire. Your loot will too.",
            ["runas_bag_tt_slots"] = "Bag slots: <color=orange>{0}</color>",
            ["runas_bag_tt_weight"] = "Stored items weight: <color=orange>{0}</color>",
            ["runas_bag_tt_level"] = "Level {0}:",
            ["runas_bag_tt_upgrade"] = "Bag slots: {0}; stored items weight: {1}",
            ["runas_bag_passive_1"] = "Immune to cold",
            ["runas_bag_passive_2"] = "Rain does not make you wet (only deep water); you dry twice as fast",
            ["runas_bag_passive_3"] = "Immune to freezing; -10% fall damage",
            ["runas_bag_passive_4"] = "Food 10% more effective",
            ["runas_bag_passive_5"] = "Slow fall; +10% explored map area",
            ["runas_bag_passive_6"] = "+20 armor",
            ["runas_bag_comfort"] = "{0} comfort when resting near a heat source",
            // Biome names, by number.
            ["runas_biome_0"] = "Meadows",
            ["runas_biome_1"] = "Black Forest",
            ["runas_biome_2"] = "Swamp",
            ["runas_biome_3"] = "Mountain",
            ["runas_biome_4"] = "Plains",
            ["runas_biome_5"] = "Mistlands",
            ["runas_biome_6"] = "Ashlands",
            ["runas_biome_7"] = "Deep North",

            // Inventory buttons, trash, quick stack and base storage.
            ["runas_btn_favorite"] = "Favorite",
            ["runas_btn_takeall"] = "Take all",
            ["runas_btn_sort_0"] = "Sort: A-Z",
            ["runas_btn_sort_1"] = "Sort: by type",
            ["runas_btn_sort_2"] = "Sort: by weight",
            ["runas_btn_quickstack"] = "Quick stack",
            ["runas_btn_restock"] = "Restock",
            ["runas_btn_trash"] = "Trash",
            ["runas_btn_reserve"] = "Reserve slot",
            ["runas_reserve_set"] = "Slot reserved for {0}",
            ["runas_reserve_clear"] = "Reservation removed",
            ["runas_btn_search"] = "Search",
            ["runas_search_placeholder"] = "Search...",
            ["runas_trash_title"] = "Delete items",
            ["runas_trash_confirm"] = "Delete {0} item(s) forever?",
            ["runas_trash_yes"] = "Delete",
            ["runas_trash_no"] = "Cancel",
            ["runas_trash_done"] = "{0} item(s) deleted",
            ["runas_trash_protected"] = "Favorite, equipped and hotbar items can't be deleted here",
            ["runas_qs_done"] = "{0} item(s) stored",
            ["runas_base_none"] = "You are not in a base (near a workbench)",
            ["runas_auto_on"] = "[<color=yellow><b>Shift+U</b></color>] Automatic: <color=#6FDC5A>on</color>\n(chests within {0} m)",
            ["runas_auto_off"] = "[<color=yellow><b>Shift+U</b></color>] Automatic: off",
            ["runas_auto_on_msg"] = "{0}: automatic production on (chests within {1} m)",
            ["runas_auto_off_msg"] = "{0}: automatic production off",
            ["runas_base_nochests"] = "This base has no chests",
            ["runas_base_stored"] = "{0} item(s) stored in the base ({1} chests)",
            ["runas_base_restocked"] = "{0} item(s) restocked from the base ({1} chests)",
            ["runas_qs_none"] = "Nothing to store",
            ["runas_restock_done"] = "{0} item(s) restocked",
            ["runas_restock_none"] = "Nothing to restock",

            // Item categories.
            ["runas_cat_all"] = "All",
            ["runas_cat_tools"] = "Tools",
            ["runas_cat_weapons"] = "Weapons",
            ["runas_cat_armor"] = "Armor",
            ["runas_cat_accessories"] = "Accessories",
            ["runas_cat_consumables"] = "Consumables",
            ["runas_cat_materials"] = "Materials",
            ["runas_cat_health"] = "Health",
            ["runas_cat_stamina"] = "Stamina",
            ["runas_cat_eitr"] = "Eitr",
            ["runas_cat_balanced"] = "Balanced",

            // Equipment panel and its slots.
            ["runas_eq_bag_inside"] = "Take the bag out of the bag first.",
            ["runas_eq_title"] = "Equipment",
            ["runas_eq_slot_Food1"] = "Food",
            ["runas_eq_slot_Food2"] = "Food",
            ["runas_eq_slot_Food3"] = "Food",
            ["runas_eq_slot_Potion1"] = "Potion",
            ["runas_eq_slot_Potion2"] = "Potion",
            ["runas_eq_slot_Potion3"] = "Potion",
            ["runas_eq_foods"] = "Foods",
            ["runas_eq_potions"] = "Potions",
            ["runas_eq_belt_full"] = "No room for the belt's food and potions. Free some space first.",
            ["runas_eq_slot_Helmet"] = "Helmet",
            ["runas_eq_slot_Cape"] = "Cape",
            ["runas_eq_slot_Bag"] = "Bag",
            ["runas_eq_slot_Chest"] = "Chest",
            ["runas_eq_slot_Ring1"] = "Ring",
            ["runas_eq_slot_Ring2"] = "Ring",
            ["runas_eq_slot_Legs"] = "Legs",
            ["runas_eq_slot_Belt"] = "Belt",
            ["runas_eq_slot_Extra1"] = "Accessory",
            ["runas_eq_slot_Extra2"] = "Accessory",
            ["runas_eq_slot_Extra3"] = "Accessory",
            ["runas_eq_wrong"] = "This item does not go in that slot.",
            ["runas_eq_one_trinket"] = "Only one trinket can be equipped.",
            ["runas_eq_broken"] = "This item is broken.",
            ["runas_eq_no_room"] = "No free space in the inventory.",
            ["runas_eq_no_room_chest"] = "No free space in the chest.",
            ["runas_eq_extras_full"] = "The 3 accessory slots are full.",

            // Item tooltips: item types.
            ["runas_tt_food"] = "Food",
            ["runas_tt_type_ammo"] = "Ammo",
            ["runas_tt_type_trophy"] = "Trophy",
            ["runas_tt_type_fish"] = "Fish",
            ["runas_tt_type_food"] = "Food",
            ["runas_tt_type_consumable"] = "Consumable",
            ["runas_tt_type_material"] = "Material",
            ["runas_tt_shift"] = "Hold Shift for details",
            ["runas_tt_runeword"] = "Runeword",
            ["runas_tt_type_onehand"] = "One-handed",
            ["runas_tt_type_twohand"] = "Two-handed",
            ["runas_tt_type_bow"] = "Bow",
            ["runas_tt_type_shield"] = "Shield",
            ["runas_tt_type_helmet"] = "Helmet",
            ["runas_tt_type_chest"] = "Chest",
            ["runas_tt_type_legs"] = "Legs",
            ["runas_tt_type_cape"] = "Cape",
            ["runas_tt_type_utility"] = "Utility",
            ["runas_tt_type_trinket"] = "Trinket",
            ["runas_tt_type_tool"] = "Tool",
            ["runas_tt_type_torch"] = "Torch",
        };

        /// <summary>
        /// Brazilian Portuguese table, with the same keys in the same order as the English one, so
        /// each token has a text in both languages. Placeholder numbers match the English strings.
        /// This matters because callers pass one set of arguments to T whatever the language:
        /// runas_ui_confirm, for instance, takes three in both, for rune, socket number and item.
        /// The Ashlands and Deep North biome names and Trinket are left in English. The quotation
        /// marks here are typographic, where the English uses escaped straight quotes.
        /// </summary>
        private static readonly Dictionary<string, string> Portuguese = new Dictionary<string, string>
        {
            ["runas_item_cinzel"] = "Cinzel do Entalhador",
            ["runas_item_cinzel_desc"] = "Clique com o botão direito e escolha um item para entalhar espaços rúnicos nele. Funciona uma única vez por item.\n\n<i>“A pedra não sabe o que vai virar. O entalhador sabe.”</i>",
            ["runas_item_dvalin"] = "Cinzel de Dvalin",
            ["runas_item_dvalin_desc"] = "Clique com o botão direito e escolha um item para entalhar espaços rúnicos nele. Entalha sempre pelo menos metade do máximo do item. Funciona uma única vez por item.\n\n<i>“Dvalin entalhou runas para os anões antes de os deuses aprenderem a ler.” (Hávamál, adaptado)</i>",

            ["runas_tt_none"] = "Sem espaços rúnicos ({0} com o cinzel)",
            ["runas_tt_max_runes"] = "Até {0} espaços rúnicos",
            ["runas_tt_upgrade_hold"] = "Segure Shift para ver o item atual",
            ["runas_tt_upgrade_release"] = "Item atual (solte Shift para ver a melhoria)",
            ["runas_tt_one"] = "1 espaço",
            ["runas_tt_range"] = "1 a {0} espaços",
            ["runas_tt_sockets"] = "Espaços rúnicos ({0}/{1})",

            ["runas_msg_choose"] = "Escolha o item que vai ser entalhado. Botão direito cancela.",
            ["runas_msg_cancel"] = "Entalhe cancelado.",
            ["runas_msg_excluded"] = "Este item não pode receber espaços rúnicos.",
            ["runas_msg_carved"] = "Este item já foi entalhado.",
            ["runas_msg_done"] = "{0} recebeu {1} espaços rúnicos!",
            ["runas_msg_done_one"] = "{0} recebeu 1 espaço rúnico!",

            // Tiers.
            ["runas_tier_Menor"] = "Menor",
            ["runas_tier_Comum"] = "Comum",
            ["runas_tier_Superior"] = "Superior",
            // Element names.
            ["runas_el_None"] = "Runa",
            ["runas_el_Fire"] = "Runa de fogo",
            ["runas_el_Frost"] = "Runa de gelo",
            ["runas_el_Lightning"] = "Runa de raio",
            ["runas_el_Poison"] = "Runa de veneno",
            ["runas_el_Earth"] = "Runa de terra",
            ["runas_el_Spirit"] = "Runa espiritual",
            ["runas_tt_targets"] = "Pode ser inserida em: {0}",
            ["runas_tt_sealed"] = "selado",
            ["runas_tt_reduced"] = "reduzida: runa repetida",

            ["runas_msg_critical"] = "Crítico!",
            ["runas_msg_blind"] = "Cego!",
            ["runas_se_blind"] = "Cego",
            ["runas_se_slow"] = "Lento",
            // Nome da palavra rúnica, no tooltip do item.
            ["runas_tt_word"] = "Palavra rúnica: {0}",

            ["runas_altar"] = "Altar Rúnico",
            ["runas_altar_desc"] = "Grave runas e aprimoramentos nos seus equipamentos, extraia Eitr Volátil de troféus e restaure itens desgastados. Extensões construídas ao lado acrescentam mais abas.",

            ["runas_ui_level"] = "Nível {0}",
            ["runas_ui_noitems"] = "Nenhum item com espaços livres no inventário. Use um cinzel antes.",
            ["runas_ui_noruns"] = "Você não tem runas no inventário.",
            ["runas_ui_choose_rune"] = "Escolha uma runa à direita.",
            ["runas_ui_word_path"] = "Caminho de palavra rúnica: {0} ({1}/{2})",
            ["runas_ui_word_complete"] = "Completa a palavra rúnica {0}! Espaços restantes selados: {1}.",
            ["runas_ui_full"] = "Este item não tem espaços livres.",
            ["runas_ui_disabled"] = "Esta runa está desativada neste servidor.",
            ["runas_ui_notallowed"] = "Não serve neste item: só {0}.",
            ["runas_ui_confirm"] = "Inserir {0} no espaço {1} de {2}?\nRunas nunca podem ser removidas.",
            ["runas_ui_yes"] = "Inserir",
            ["runas_ui_no"] = "Cancelar",
            ["runas_msg_inserted"] = "{0} inserida em {1}.",
            ["runas_msg_word"] = "Palavra rúnica criada: {0}!",

            // Resultado da runa, painel do item e espaços, mostrados no tooltip.
            ["runas_tt_attack"] = "Ataque",
            ["runas_tt_defense"] = "Defesas",
            ["runas_tt_effects"] = "Efeitos",
            ["runas_tt_enchant"] = "Encantamento: {0}",
            ["runas_tt_carry"] = "Aumenta sua carga máxima",
            ["runas_tt_sockets_title"] = "Espaços ({0}/{1})",
            ["runas_tt_empty"] = "Vazio",

            // Login rápido (tela inicial).
            ["runas_ql_title"] = "Login Rápido",
            ["runas_ql_offline"] = "Servidor offline",
            ["runas_ql_add"] = "Clique para adicionar seu servidor",
            ["runas_ql_address"] = "Endereço do servidor (IP:porta)",
            ["runas_ql_password"] = "Senha",
            ["runas_ql_password_hint"] = "Vazia: o jogo pede ao entrar",
            ["runas_ql_ok"] = "OK",
            ["runas_ql_cancel"] = "Cancelar",
            ["runas_ql_need_address"] = "Digite o endereço do servidor.",

            // Cintos e bolsas.
            ["runas_belt_leather"] = "Cinto de Couro",
            ["runas_belt_leather_desc"] = "Um cinto simples, para manter a túnica no lugar.",
            ["runas_belt_leather_fx"] = "Corredor do Prado",
            ["runas_belt_reinforced"] = "Cinto Reforçado",
            ["runas_belt_reinforced_desc"] = "Reforçado com o couro de um troll teimoso.",
            ["runas_belt_reinforced_fx"] = "Emboscador do Bosque",
            ["runas_belt_swamp"] = "Cinto de Couro Escurecido",
            ["runas_belt_swamp_desc"] = "Curtido na água do pântano até parar de cheirar a troll. Agora cheira a pântano.",
            ["runas_belt_mountain"] = "Cinto de Pele de Lobo",
            ["runas_belt_mountain_desc"] = "A prata segura o frio do lado de fora. O lobo não concordou.",
            ["runas_belt_mistlands"] = "Cinto de Carapaça",
            ["runas_belt_mistlands_desc"] = "Escamas de buscador que brilham como óleo na água.",
            ["runas_belt_ashlands"] = "Cinto de Asksvin",
            ["runas_belt_ashlands_desc"] = "Fivelas de flametal que nunca esfriam de verdade.",
            ["runas_belt_lox"] = "Cinto de Lox",
            ["runas_belt_lox_desc"] = "Forte como um lox, só que menos fedido.",
            ["runas_belt_lox_fx"] = "Saúde de Metal Negro",
            ["runas_belt_tt_slots"] = "Espaços do cinto: <color=orange>{0}x</color> comida, <color=orange>{1}x</color> poção",
            ["runas_belt_tt_slots_food"] = "Espaços do cinto: <color=orange>{0}x</color> comida",
            ["runas_belt_tt_meadows"] = "Velocidade de movimento no Prado: {0}",
            ["runas_belt_tt_health"] = "Vida máxima: {0}",
            ["runas_bag_meadows"] = "Bolsa de Couro de Cervo",
            ["runas_bag_meadows_desc"] = "Cheira ao prado depois da chuva.",
            ["runas_bag_blackforest"] = "Bolsa de Couro de Troll",
            ["runas_bag_blackforest_desc"] = "O troll não queria dividir. Agora não tem escolha.",
            ["runas_bag_swamp"] = "Bolsa Reforçada",
            ["runas_bag_swamp_desc"] = "Presa com ferro, para o pântano não levar o que está dentro.",
            ["runas_bag_mountain"] = "Bolsa de Pele de Lobo",
            ["runas_bag_mountain_desc"] = "Quente o bastante para nem o hidromel congelar.",
            ["runas_bag_plains"] = "Bolsa de Couro de Lox",
            ["runas_bag_plains_desc"] = "Cabe um lox inteiro. Não recomendado.",
            ["runas_bag_mistlands"] = "Bolsa de Carapaça",
            ["runas_bag_mistlands_desc"] = "Leve como a névoa, dura como a casca de um buscador.",
            ["runas_bag_ashlands"] = "Bolsa de Couro de Asksvin",
            ["runas_bag_ashlands_desc"] = "Sobreviveu ao fogo. Seu espólio também vai.",
            ["runas_bag_tt_slots"] = "Espaços da bolsa: <color=orange>{0}</color>",
            ["runas_bag_tt_weight"] = "Peso dos itens guardados: <color=orange>{0}</color>",
            ["runas_bag_tt_level"] = "Nível {0}:",
            ["runas_bag_tt_upgrade"] = "Espaços da bolsa: {0}; peso dos itens guardados: {1}",
            ["runas_bag_passive_1"] = "Imunidade ao frio",
            ["runas_bag_passive_2"] = "A chuva não molha (só água funda); seca na metade do tempo",
            ["runas_bag_passive_3"] = "Imunidade a congelamento; -10% de dano de queda",
            ["runas_bag_passive_4"] = "Comida 10% mais eficaz",
            ["runas_bag_passive_5"] = "Queda lenta; +10% de área explorada no mapa",
            ["runas_bag_passive_6"] = "+20 de armadura",
            ["runas_bag_comfort"] = "{0} de conforto ao descansar perto de uma fonte de calor",
            ["runas_biome_0"] = "Prado",
            ["runas_biome_1"] = "Floresta Negra",
            ["runas_biome_2"] = "Pântano",
            ["runas_biome_3"] = "Montanha",
            ["runas_biome_4"] = "Planícies",
            ["runas_biome_5"] = "Névoas",
            ["runas_biome_6"] = "Ashlands",
            ["runas_biome_7"] = "Deep North",

            // Botões do inventário, lixeira, guardar rápido e baús da base.
            ["runas_btn_favorite"] = "Favoritar",
            ["runas_btn_takeall"] = "Pegar tudo",
            ["runas_btn_sort_0"] = "Organizar: A-Z",
            ["runas_btn_sort_1"] = "Organizar: por tipo",
            ["runas_btn_sort_2"] = "Organizar: por peso",
            ["runas_btn_quickstack"] = "Guardar rápido",
            ["runas_btn_restock"] = "Reabastecer",
            ["runas_btn_trash"] = "Lixeira",
            ["runas_btn_reserve"] = "Reservar espaço",
            ["runas_reserve_set"] = "Espaço reservado para {0}",
            ["runas_reserve_clear"] = "Reserva removida",
            ["runas_btn_search"] = "Buscar",
            ["runas_search_placeholder"] = "Buscar...",
            ["runas_trash_title"] = "Apagar itens",
            ["runas_trash_confirm"] = "Apagar {0} item(ns) para sempre?",
            ["runas_trash_yes"] = "Apagar",
            ["runas_trash_no"] = "Cancelar",
            ["runas_trash_done"] = "{0} item(ns) apagado(s)",
            ["runas_trash_protected"] = "Itens favoritos, equipados e da barra de atalhos não podem ser apagados aqui",
            ["runas_qs_done"] = "{0} item(ns) guardado(s)",
            ["runas_base_none"] = "Você não está numa base (perto de uma bancada)",
            ["runas_auto_on"] = "[<color=yellow><b>Shift+U</b></color>] Automático: <color=#6FDC5A>ligado</color>\n(baús a até {0} m)",
            ["runas_auto_off"] = "[<color=yellow><b>Shift+U</b></color>] Automático: desligado",
            ["runas_auto_on_msg"] = "{0}: produção automática ligada (baús a até {1} m)",
            ["runas_auto_off_msg"] = "{0}: produção automática desligada",
            ["runas_base_nochests"] = "Esta base não tem baús",
            ["runas_base_stored"] = "{0} item(ns) guardado(s) na base ({1} baús)",
            ["runas_base_restocked"] = "{0} item(ns) reabastecido(s) da base ({1} baús)",
            ["runas_qs_none"] = "Nada para guardar",
            ["runas_restock_done"] = "{0} item(ns) reabastecido(s)",
            ["runas_restock_none"] = "Nada para reabastecer",

            // Categorias de itens.
            ["runas_cat_all"] = "Todos",
            ["runas_cat_tools"] = "Ferramentas",
            ["runas_cat_weapons"] = "Armas",
            ["runas_cat_armor"] = "Armaduras",
            ["runas_cat_accessories"] = "Acessórios",
            ["runas_cat_consumables"] = "Consumíveis",
            ["runas_cat_materials"] = "Materiais",
            ["runas_cat_health"] = "Vida",
            ["runas_cat_stamina"] = "Vigor",
            ["runas_cat_eitr"] = "Eitr",
            ["runas_cat_balanced"] = "Balanceado",

            // Painel de equipamentos e seus espaços.
            ["runas_eq_bag_inside"] = "Tire a bolsa de dentro da bolsa antes.",
            ["runas_eq_title"] = "Equipamentos",
            ["runas_eq_slot_Food1"] = "Comida",
            ["runas_eq_slot_Food2"] = "Comida",
            ["runas_eq_slot_Food3"] = "Comida",
            ["runas_eq_slot_Potion1"] = "Poção",
            ["runas_eq_slot_Potion2"] = "Poção",
            ["runas_eq_slot_Potion3"] = "Poção",
            ["runas_eq_foods"] = "Comidas",
            ["runas_eq_potions"] = "Poções",
            ["runas_eq_belt_full"] = "Sem lugar para a comida e as poções do cinto. Libere espaço antes.",
            ["runas_eq_slot_Helmet"] = "Elmo",
            ["runas_eq_slot_Cape"] = "Capa",
            ["runas_eq_slot_Bag"] = "Bolsa",
            ["runas_eq_slot_Chest"] = "Armadura",
            ["runas_eq_slot_Ring1"] = "Anel",
            ["runas_eq_slot_Ring2"] = "Anel",
            ["runas_eq_slot_Legs"] = "Calças",
            ["runas_eq_slot_Belt"] = "Cinto",
            ["runas_eq_slot_Extra1"] = "Acessório",
            ["runas_eq_slot_Extra2"] = "Acessório",
            ["runas_eq_slot_Extra3"] = "Acessório",
            ["runas_eq_wrong"] = "Este item não vai nesse espaço.",
            ["runas_eq_one_trinket"] = "Só um Trinket pode ser equipado.",
            ["runas_eq_broken"] = "Este item está quebrado.",
            ["runas_eq_no_room"] = "Sem espaço livre no inventário.",
            ["runas_eq_no_room_chest"] = "Sem espaço livre no baú.",
            ["runas_eq_extras_full"] = "Os 3 espaços de acessório estão ocupados.",

            // Tooltips de item: tipos de item.
            ["runas_tt_food"] = "Comida",
            ["runas_tt_type_ammo"] = "Munição",
            ["runas_tt_type_trophy"] = "Troféu",
            ["runas_tt_type_fish"] = "Peixe",
            ["runas_tt_type_food"] = "Comida",
            ["runas_tt_type_consumable"] = "Consumível",
            ["runas_tt_type_material"] = "Material",
            ["runas_tt_shift"] = "Segure Shift para mais detalhes",
            ["runas_tt_runeword"] = "Palavra Rúnica",
            ["runas_tt_type_onehand"] = "Uma mão",
            ["runas_tt_type_twohand"] = "Duas mãos",
            ["runas_tt_type_bow"] = "Arco",
            ["runas_tt_type_shield"] = "Escudo",
            ["runas_tt_type_helmet"] = "Elmo",
            ["runas_tt_type_chest"] = "Peitoral",
            ["runas_tt_type_legs"] = "Calças",
            ["runas_tt_type_cape"] = "Capa",
            ["runas_tt_type_utility"] = "Utilitário",
            ["runas_tt_type_trinket"] = "Trinket",
            ["runas_tt_type_tool"] = "Ferramenta",
            ["runas_tt_type_torch"] = "Tocha",
        };
    }
}
