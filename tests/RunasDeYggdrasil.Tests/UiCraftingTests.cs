// The crafting panel: the mod's description of the selected recipe (with the upgrade comparison), and the recipe
// list grouped by biome with its category column.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static RunasDeYggdrasil.Tests.UiSteps;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// Shares the World fixture and its single local player, so each test resets the UI at the
    /// start and again in finally.
    /// </summary>
    [Collection("World")]
    public class UiCraftingTests
    {
        private readonly World _world;

        public UiCraftingTests(WorldFixture fixture) => _world = fixture.World;

        /// <summary>
        /// Removes every span from "&lt;" to the next "&gt;" that holds neither bracket. For
        /// example, "&lt;color=#6FDC5A&gt;61&lt;/color&gt;" becomes "61".
        /// </summary>
        private static string Plain(string text) => System.Text.RegularExpressions.Regex.Replace(text, "<[^<>]+>", "");

        /// <summary>A station of the prefab beside the player, used: the inventory opens on its crafting panel.</summary>
        private static GameObject UseStation(string prefab)
        {
            // The station is spawned one unit to the player's right, within reach. A frame runs
            // before Interact so the station's components have started, and a frame runs after it
            // so the inventory window opens on the crafting panel.
            GameObject station = ZNetScene.instance.CreateObject(prefab, Local.transform.position + Vector3.right, Quaternion.identity);
            EngineLoop.Frame();
            Assert.True(station.GetComponent<CraftingStation>().Interact(Local, false, false));
            EngineLoop.Frame();
            return station;
        }

        /// <summary>
        /// The capture group holds the text inside one tag of this green colour, so the matches of
        /// a line are just the values it marks.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex Green = new System.Text.RegularExpressions.Regex("<color=#6FDC5A>([^<]*)</color>");

        /// <summary>The texts of the mod's description that replaces the recipe's (with their colour tags, or without).</summary>
        private static string[] Description(bool tags) =>
            Texts(Gui.m_recipeDecription.transform.parent.Find("RdY_Descricao")).Select(t => tags ? t : Plain(t)).ToArray();

        [Fact]
        public void TheDescriptionIsTheModsTooltipAndAnUpgradeComparesWithTheCurrentItem()
        {
            // The world is shared, so the UI is reset before the test and again in finally.
            Reset();
            GameObject forge = null;
            try
            {
                forge = UseStation("forge");
                Assert.True(Gui.SelectRecipe("SwordIron"));
                EngineLoop.Frame();
                // While a recipe is selected, the game's own description and name texts are
                // disabled. The mod's RdY_Descricao, found under the same parent, shows in their
                // place.
                Assert.False(Gui.m_recipeDecription.enabled);
                Assert.False(Gui.m_recipeName.enabled);
                // Lines are read in panel order with tags stripped. For a new quality-1 iron
                // sword, durability reads 100% (200/200).
                Assert.Equal(new[] { "$item_sword_iron", "One-handed", "Attack", "$inventory_slash: 55", "$item_staminause: 20",
                    "$item_backstab: 4x", "$item_knockback: 30", "Defenses", "$item_parrybonus: 1.5x", "Up to 3 rune sockets",
                    "$item_quality: 1", "$item_weight: 1.5", "$item_durability: 100% (200/200)" }, Description(false));

                // Upgrading the player's sword: the next quality, its gains in green against the current one.
                Give(Local.GetInventory(), "SwordIron", 1, 0, 1);
                // The sword given at cell (0, 1) is what the upgrade tab offers. The recipe is
                // selected again after the tab switch, and a frame runs before the panel is read.
                Click(Gui.m_tabUpgrade.gameObject);
                Assert.True(Gui.SelectRecipe("SwordIron"));
                EngineLoop.Frame();
                string[] upgrade = Description(true);
                // Only the green values are compared: slash 61, quality 2 and durability 250/250.
                // The current sword has 55, 1 and 200/200.
                Assert.Equal(new[] { "61", "2", "(250/250)" }, upgrade.SelectMany(l => Green.Matches(l).Select(m => m.Groups[1].Value)));
                Assert.Equal("Hold Shift to see the current item", Plain(upgrade.Last()));

                // Shift held: the current item as it is.
                Input.Hold(KeyCode.LeftShift, true);
                // The frame after Shift is held redraws the panel for the current item. It shows
                // no green gains, its quality is still 1, and the hint line changes.
                EngineLoop.Frame();
                string[] current = Description(true);
                Assert.DoesNotContain(current, l => Green.IsMatch(l));
                Assert.Contains("$item_quality: 1", current.Select(Plain));
                Assert.Equal("Current item (release Shift to see the upgrade)", Plain(current.Last()));
            }
            finally
            {
                // Shift is released and the upgrade tab turned off even when an assert failed.
                // Otherwise later tests would start in the current-item view or on the upgrade
                // list.
                Input.Hold(KeyCode.LeftShift, false);
                Gui.SetUpgradeTab(false);
                Reset();
                // The forge is destroyed only if UseStation got as far as returning it.
                if (forge != null) ZNetScene.instance.Destroy(forge);
            }
        }

        /// <summary>The recipe list as shown, top down: biome headers as "# name", recipes by their names.</summary>
        private static string[] List() => Gui.m_recipeListRoot.Cast<Transform>().Where(r => r.gameObject.activeSelf)
            .OrderByDescending(r => ((RectTransform)r).anchoredPosition.y)
            .Select(r => (r.name == "RdY_Bioma" ? "# " : "") + Texts(r).First()).ToArray();

        /// <summary>
        /// Takes the first header row whose first text equals the biome name. First throws if no
        /// such header is shown.
        /// </summary>
        private static GameObject Header(string biome) =>
            Gui.m_recipeListRoot.Cast<Transform>().First(r => r.name == "RdY_Bioma" && Texts(r).First() == biome).gameObject;

        /// <summary>The category column's button at a place (0 is All).</summary>
        private static GameObject Category(int index) =>
            Gui.m_crafting.parent.Find("RdY_Categorias").GetChild(index).GetComponentInChildren<UnityEngine.UI.Button>().gameObject;

        /// <summary>
        /// The column is shown or hidden through its CanvasGroup alpha. The workbench case below
        /// reads 0 for a station with a single category.
        /// </summary>
        private static float ColumnAlpha => Gui.m_crafting.parent.Find("RdY_Categorias").GetComponent<CanvasGroup>().alpha;

        [Fact]
        public void RecipesAreGroupedUnderBiomeHeadersThatFoldAndTheCategoryColumnFiltersPerStation()
        {
            Reset();
            GameObject forge = null, bench = null;
            try
            {
                forge = UseStation("forge");
                // This is the full forge list ordered top-down by anchored y, each biome header
                // followed by its recipes. List() skips inactive rows, so folded recipes drop out
                // of it.
                string[] all = { "# Black Forest", "Runic Vault", "# Swamp", "$item_sword_iron", "$item_chest_iron", "$item_sledge_iron",
                    "Darkened Leather Belt", "Ark of Sindri", "# Mountain", "Wolf Pelt Belt", "# Plains", "Lox Belt" };
                Assert.Equal(all, List());

                // A header click folds away only that biome's recipes and keeps its header. Its
                // Seta child then turns to 90 degrees on z (compared to 3 decimals), and a second
                // click unfolds the group.
                Click(Header("Swamp"));
                Assert.Equal(new[] { "# Black Forest", "Runic Vault", "# Swamp", "# Mountain", "Wolf Pelt Belt", "# Plains", "Lox Belt" }, List());
                Assert.Equal(90f, Header("Swamp").transform.Find("Seta").localEulerAngles.z, 3);
                Click(Header("Swamp"));
                Assert.Equal(all, List());

                // Weapons, Armor, Accessories and Materials here: the column shows All and them; Weapons filters.
                Assert.Equal(1f, ColumnAlpha);
                // Index 1 is the first category after All. Weapons keeps only the sword and the
                // sledge, and biomes left with no recipe lose their header too.
                Click(Category(1));
                Assert.Equal(new[] { "# Swamp", "$item_sword_iron", "$item_sledge_iron" }, List());

                // The workbench keeps its own filter, and with its one category (the bags) no column shows.
                Gui.Hide();
                // The forge's panel is hidden first so that the workbench opens its own list,
                // which has a Meadows header.
                bench = UseStation("piece_workbench");
                Assert.Contains("# Meadows", List());
                // An extra frame runs before the alpha is read, because the single-category
                // workbench hides the column only then.
                EngineLoop.Frame();
                Assert.Equal(0f, ColumnAlpha);
                Gui.Hide();
                // Reopening the forge shows its Weapons filter still applied, so the workbench did
                // not reset it. Index 0, All, brings back the full list.
                Assert.True(forge.GetComponent<CraftingStation>().Interact(Local, false, false));
                EngineLoop.Frame();
                Assert.Equal(new[] { "# Swamp", "$item_sword_iron", "$item_sledge_iron" }, List());
                Click(Category(0));
                Assert.Equal(all, List());
            }
            finally
            {
                Reset();
                if (forge != null) ZNetScene.instance.Destroy(forge);
                if (bench != null) ZNetScene.instance.Destroy(bench);
            }
        }
    
        /// <summary>
        /// Each row fills a bare ItemDrop and expects CategoryOf to return the category. 60 health
        /// over 30 stamina gives Health, 40/30 gives Balanced, stamina alone gives Stamina, any
        /// eitr gives Eitr, a consumable giving nothing gives Consumables, and a trophy gives
        /// Materials.
        /// </summary>
        [Theory]
        [InlineData(60f, 30f, 0f, "Consumable", "Health")]
        [InlineData(40f, 30f, 0f, "Consumable", "Balanced")]
        [InlineData(0f, 20f, 0f, "Consumable", "Stamina")]
        [InlineData(40f, 20f, 20f, "Consumable", "Eitr")]
        [InlineData(0f, 0f, 0f, "Consumable", "Consumables")]
        [InlineData(0f, 0f, 0f, "Trophy", "Materials")]
        public void ARecipesCategoryComesFromWhatItsItemGives(float health, float stamina, float eitr, string type, string category)
        {
            // The GameObject and the Recipe live outside any scene, so finally destroys both
            // immediately and no case leaves them behind for the next.
            var go = new GameObject("RecipeItem");
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            try
            {
                ItemDrop item = go.AddComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
                shared.m_food = health;
                shared.m_foodStamina = stamina;
                shared.m_foodEitr = eitr;
                // The type text is parsed into the game's ItemType enum, and a name that is not in
                // the enum throws.
                shared.m_itemType = System.Enum.Parse<ItemDrop.ItemData.ItemType>(type);
                recipe.m_item = item;
                Assert.Equal(category, RunasDeYggdrasil.UI.CraftingList.CategoryOf(recipe).ToString());
            }
            finally
            {
                Object.DestroyImmediate(go);
                Object.DestroyImmediate(recipe);
            }
        }
    }
}
