// The inventory window's button columns: search, favourites, sort, quick stack, restock, trash, reserve, take all.
using System.Linq;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static RunasDeYggdrasil.Tests.UiSteps;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// Shares the World fixture's one local player, so every test calls Reset before it starts and
    /// in finally.
    /// </summary>
    [Collection("World")]
    public class UiInventoryTests
    {
        private readonly World _world;

        public UiInventoryTests(WorldFixture fixture) => _world = fixture.World;

        /// <summary>
        /// A slot without a CanvasGroup counts as fully opaque, so only slots that have been given
        /// a CanvasGroup can read below 1.
        /// </summary>
        private static float Alpha(InventoryGrid grid, int x, int y) =>
            grid.GetElement(new Vector2i(x, y)).GetComponent<CanvasGroup>()?.alpha ?? 1f;

        [Fact]
        public void SearchDimsTheSlotsThatDoNotMatchAndEscapeClosesSearchThenModes()
        {
            Reset();
            try
            {
                Inventory inventory = Local.GetInventory();
                // Give takes a count and then x and y. Wood goes to (0, 1) and stone to (1, 1), in
                // the row under the hotbar row 0.
                Give(inventory, "Wood", 10, 0, 1);
                Give(inventory, "Stone", 10, 1, 1);
                // Show(null) opens the window with no container beside the player grid.
                Gui.Show(null);
                EngineLoop.Frame();

                Transform search = Gui.m_player.Find("RdY_Busca");
                // The click on the search button focuses the field straight away, so text can be
                // set without another click.
                Click(search.GetComponentInChildren<UnityEngine.UI.Button>().gameObject);
                TMP_InputField field = search.GetComponentInChildren<TMP_InputField>();
                Assert.True(field.isFocused);
                // The padded query " wood " still matches the wood slot, which stays at alpha 1.
                // The stone slot drops to 0.22, and the empty slot at (5, 3) keeps 1.
                field.text = " wood ";
                EngineLoop.Frame();
                Assert.Equal(1f, Alpha(Gui.m_playerGrid, 0, 1));
                Assert.Equal(0.22f, Alpha(Gui.m_playerGrid, 1, 1));
                Assert.Equal(1f, Alpha(Gui.m_playerGrid, 5, 3)); // an empty slot is never dimmed

                // Escape: the search closes (the window stays), the slots come back.
                Key(KeyCode.Escape);
                // The first Escape only closes the search: the window stays open, the field is
                // emptied and the stone slot is opaque again.
                Assert.True(InventoryGui.IsVisible());
                Assert.Equal("", field.text);
                Assert.Equal(1f, Alpha(Gui.m_playerGrid, 1, 1));

                // With a mode on, Escape ends the mode, and only the next one closes the window.
                Click(ColumnButton(Gui.m_player, 1));
                Assert.True(InventoryButtons.FavoriteMode);
                Key(KeyCode.Escape);
                Assert.False(InventoryButtons.FavoriteMode);
                Assert.True(InventoryGui.IsVisible());
                Key(KeyCode.Escape);
                Assert.False(InventoryGui.IsVisible());
            }
            finally
            {
                Reset();
            }
        }

        /// <summary>What the grid holds below the hotbar, cell by cell, as "prefab×stack".</summary>
        private static string[] Order(Inventory inventory) => inventory.GetAllItems().Where(i => i.m_gridPos.y >= 1 && i.m_gridPos.y < inventory.GetHeight())
            .OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).Select(i => i.m_dropPrefab.name + "×" + i.m_stack).ToArray();

        [Fact]
        public void SortCyclesNameTypeWeightAndLeavesTheHotbar()
        {
            Reset();
            try
            {
                Inventory inventory = Local.GetInventory();
                // The stone axe sits in the hotbar at (3, 0). Every sort must leave row 0 alone,
                // as the final check of its position shows.
                ItemDrop.ItemData axe = Give(inventory, "AxeStone", 1, 3, 0);
                Give(inventory, "Resin", 20, 5, 2);
                Give(inventory, "SwordIron", 1, 2, 3);
                Give(inventory, "ArmorLeatherChest", 1, 7, 1);
                // The two flint stacks of 3 and 4 sit apart. Sorting merges them into one stack of
                // 7.
                Give(inventory, "Flint", 3, 0, 3);
                Give(inventory, "Flint", 4, 1, 2);
                Gui.Show(null);
                EngineLoop.Frame();
                // Button 2 of the player column sorts, and every click moves on to the next mode.
                GameObject sort = ColumnButton(Gui.m_player, 2);

                Click(sort); // the first click sorts by the mode shown (A-Z)
                // Sorting by name packs the items from (0, 1): ArmorLeatherChest first, then the
                // merged 7 flint, then Resin and SwordIron.
                Assert.Equal(new[] { "ArmorLeatherChest×1", "Flint×7", "Resin×20", "SwordIron×1" }, Order(inventory));
                Assert.Equal(new Vector2i(0, 1), inventory.GetAllItems().First(i => i.m_dropPrefab.name == "ArmorLeatherChest").m_gridPos);
                Click(sort);
                // The second click sorts by type, with the sword first and the armour next, ahead
                // of the flint and resin.
                Assert.Equal(new[] { "SwordIron×1", "ArmorLeatherChest×1", "Flint×7", "Resin×20" }, Order(inventory));
                Click(sort);
                // The third click sorts by weight, as the tooltip below confirms. The hotbar axe
                // is still at (3, 0).
                Assert.Equal(new[] { "Flint×7", "Resin×20", "ArmorLeatherChest×1", "SwordIron×1" }, Order(inventory));
                Assert.Equal(new Vector2i(3, 0), axe.m_gridPos);

                // Hovering the button tells the mode it sorted by.
                EventSystem.Enter(sort);
                // Hovering the sort button shows the RdY_Dica tooltip on the root canvas after a
                // frame. It names the mode of the last sort, not the next one.
                EngineLoop.Frame();
                Assert.Equal(new[] { "Sort: by weight" }, Texts(Gui.GetComponentInParent<Canvas>().rootCanvas.transform.Find("RdY_Dica")));
                // Leaving the button ends the hover, so the tooltip does not carry into later
                // tests.
                EventSystem.Exit();
            }
            finally
            {
                Reset();
            }
        }

        /// <summary>A chest the player built beside them, open in the inventory window.</summary>
        private static Container OpenNewChest()
        {
            Piece piece = ZNetScene.instance.GetPrefab("piece_chest").GetComponent<Piece>();
            bool free = Local.m_noPlacementCost;
            // Placement cost is waived only around PlacePiece and restored in finally, so the
            // player's flag is back even when the assert fails.
            Local.m_noPlacementCost = true;
            try { Assert.True(Local.PlacePiece(piece, Local.transform.position + Vector3.forward, Quaternion.identity, false)); }
            finally { Local.m_noPlacementCost = free; }
            Container chest = Object.FindObjectsOfType<Container>().Last();
            // Interact opens the chest in the inventory window, and a frame runs before its grid
            // is read.
            Assert.True(chest.Interact(Local, false, false));
            EngineLoop.Frame();
            return chest;
        }

        [Fact]
        public void ChestColumnReservesRestocksQuickStacksAndTakesAllIntoTheBag()
        {
            Reset();
            Container chest = null;
            try
            {
                Inventory inventory = Local.GetInventory();
                // The meadow bag at (7, 0) is equipped, so BagStorage.Current returns its
                // inventory, which then gets 2 stone.
                ItemDrop.ItemData bagItem = Give(inventory, "RdY_BolsaPrado", 1, 7, 0);
                Assert.True(Local.EquipItem(bagItem));
                Inventory bag = BagStorage.Current(Local);
                Give(bag, "Stone", 2, 0, 0);
                Give(inventory, "Wood", 20, 0, 1);
                // The player now has 20 wood at (0, 1) and 10 stone at (1, 1), and the chest gets
                // 5 wood at (0, 0).
                Give(inventory, "Stone", 10, 1, 1);
                chest = OpenNewChest();
                Inventory box = chest.GetInventory();
                Give(box, "Wood", 5, 0, 0);
                Assert.False(Gui.m_takeAllButton.gameObject.activeSelf); // the game's own buttons give way
                // Earlier messages are drained, so each step's assert sees only the messages of
                // that step.
                _world.TakeOutput();

                // Reserve: the flag's mode, then a click on the chest's wood.
                Click(ColumnButton(Gui.m_container, 0));
                // In reserve mode, clicking the chest's wood reserves cell (0, 0) for wood. Adding
                // flint to that cell then fails.
                ClickCell(Gui.m_containerGrid, 0, 0);
                Assert.Equal(new[] { "Center: Slot reserved for $item_wood" }, _world.TakeOutput());
                Assert.True(Overlay(Gui.m_containerGrid, 0, 0, "RdY_Reserva"));
                Assert.False(box.AddItem(Make("Flint"), 1, 0, 0)); // only wood goes there
                // Escape ends reserve mode here; the window stays open.
                Key(KeyCode.Escape);
                Assert.False(InventoryButtons.ReserveMode);

                // Restock fills the player's stacks from the chest and the bag.
                Click(ColumnButton(Gui.m_player, 4));
                // Restock brings in 7 items. The chest's 5 wood lift the player's wood from 20 to
                // 25, and the bag's 2 stone lift the stone from 10 to 12. The emptied reserved
                // cell keeps the wood icon at alpha 0.28.
                Assert.Equal(new[] { "Center: 7 item(s) restocked" }, _world.TakeOutput());
                Assert.Equal(25, inventory.GetItemAt(0, 1).m_stack);
                Assert.Equal(12, inventory.GetItemAt(1, 1).m_stack);
                Assert.Null(box.GetItemAt(0, 0));
                UnityEngine.UI.Image ghost = Gui.m_containerGrid.GetElement(new Vector2i(0, 0)).m_icon; // the reserved item's icon, faded
                Assert.True(ghost.enabled);
                Assert.Equal(0.28f, ghost.color.a, 3);

                // Quick stack: the wood goes to its reserved cell, the resin to the bag that holds resin; the stone stays
                // (neither the chest nor the bag holds stone).
                Give(bag, "Resin", 1, 0, 0);
                // The bag now holds 1 resin, and the player gets 5 resin at (2, 1).
                Give(inventory, "Resin", 5, 2, 1);
                _world.TakeOutput();
                // Quick stack (button 3) stores 30 items: 25 wood into the reserved cell and 5
                // resin into the bag, which reaches 1 + 5 = 6. The 12 stone stay with the player.
                Click(ColumnButton(Gui.m_player, 3));
                Assert.Equal(new[] { "Center: 30 item(s) stored" }, _world.TakeOutput());
                Assert.Equal(25, box.GetItemAt(0, 0).m_stack);
                Assert.Equal(6, bag.GetItemAt(0, 0).m_stack);
                Assert.Equal(12, inventory.GetItemAt(1, 1).m_stack);

                // Take all: what does not fit the player goes into the bag.
                Give(box, "Resin", 5, 1, 0);
                // Cells 8 to 30 map to x = cell % 8 and y = cell / 8, covering rows 1 to 3 except
                // (7, 3). Every empty one gets a sword, so (7, 3) is the only free cell left.
                foreach (int cell in Enumerable.Range(8, 23))
                    if (inventory.GetItemAt(cell % 8, cell / 8) == null) Give(inventory, "SwordIron", 1, cell % 8, cell / 8);
                // Take all (container button 1) puts the 25 wood in the free cell (7, 3). The 5
                // resin no longer fit the player, so they go to the bag: 6 + 5 = 11.
                Click(ColumnButton(Gui.m_container, 1));
                Assert.Empty(box.GetAllItems());
                Assert.Equal("$item_wood", inventory.GetItemAt(7, 3).m_shared.m_name);
                Assert.Equal(11, bag.CountItems("$item_resin"));
            }
            finally
            {
                Reset();
                if (chest != null) ZNetScene.instance.Destroy(chest.gameObject);
            }
        }

        [Fact]
        public void FavouriteHotbarAndEquippedItemsAreNeitherStoredSortedNorRestocked()
        {
            Reset();
            try
            {
                Inventory inventory = Local.GetInventory();
                // A plain 6 × 3 Inventory with no container holds one wood, one resin and one
                // sword. The actions are called directly, without the window.
                var chest = new Inventory("chest", null, 6, 3);
                Give(chest, "Wood", 1, 0, 0);
                Give(chest, "Resin", 1, 1, 0);
                Give(chest, "SwordIron", 1, 2, 0);
                ItemDrop.ItemData hotbar = Give(inventory, "Wood", 5, 4, 0);
                // Wood sits in the hotbar at (4, 0) and as a favourite at (6, 2), and the equipped
                // sword sits at (7, 3). Each has a matching item in the chest, so each would move
                // if it were not protected.
                ItemDrop.ItemData favourite = Give(inventory, "Wood", 7, 6, 2);
                InventoryActions.ToggleFavorite(favourite);
                ItemDrop.ItemData sword = Give(inventory, "SwordIron", 1, 7, 3);
                Assert.True(Local.EquipItem(sword));
                ItemDrop.ItemData resin = Give(inventory, "Resin", 4, 5, 3);

                // Quick stack moves only the 4 resin. Afterwards the inventory holds just the
                // hotbar wood, the favourite and the sword.
                Assert.Equal(4, InventoryActions.QuickStack(chest, inventory)); // only the resin
                Assert.Equal(new[] { hotbar, favourite, sword }, inventory.GetAllItems().Where(i => i.m_gridPos.y < 4));
                // Sorting by name leaves the favourite at (6, 2) and the equipped sword at (7, 3)
                // in their cells.
                InventoryActions.Sort(inventory, InventoryActions.SortMode.Name);
                Assert.Equal(new Vector2i(6, 2), favourite.m_gridPos);
                Assert.Equal(new Vector2i(7, 3), sword.m_gridPos);
                Assert.Equal(0, InventoryActions.Restock(new[] { inventory }, chest)); // the wood stacks are protected

                // The other way round: a favourite in the source is not taken, and the smallest stacks go first.
                InventoryActions.ToggleFavorite(favourite);
                // The favourite flag now moves from the player's 7 wood to the chest's single wood
                // at (0, 0). The chest also gets wood stacks of 50 and 40.
                InventoryActions.ToggleFavorite(chest.GetItemAt(0, 0));
                Give(chest, "Wood", 50, 3, 0);
                Give(chest, "Wood", 40, 4, 0);
                // The player's 7 wood gains 43 to reach 50. The chest's 40 stack is taken first
                // and emptied, then 3 come from the 50, leaving 47. The favourite single wood
                // stays untouched.
                Assert.Equal(43, InventoryActions.Restock(new[] { inventory }, chest));
                Assert.Equal(new[] { 1, 47 }, chest.GetAllItems().Where(i => i.m_shared.m_name == "$item_wood").Select(i => i.m_stack));
                Assert.Equal(50, favourite.m_stack);
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void AReservationClearsOnASecondClickAndChestsNotBuiltByThePlayerTakeNone()
        {
            Reset();
            Container chest = null;
            GameObject loot = null;
            try
            {
                chest = OpenNewChest();
                Give(chest.GetInventory(), "Wood", 5, 2, 1);
                Click(ColumnButton(Gui.m_container, 0));
                ClickCell(Gui.m_containerGrid, 2, 1);
                // The first click reserves the cell and the second click on the same cell clears
                // it. The click on the empty, unreserved cell adds no message, so only two are
                // logged.
                ClickCell(Gui.m_containerGrid, 2, 1);
                ClickCell(Gui.m_containerGrid, 3, 1); // an empty cell without a reservation: nothing
                Assert.Equal(new[] { "Center: Slot reserved for $item_wood", "Center: Reservation removed" }, _world.TakeOutput());
                Assert.False(Overlay(Gui.m_containerGrid, 2, 1, "RdY_Reserva"));
                // Reserve mode stays on through all three clicks, and it is still on when the
                // window is hidden.
                Assert.True(InventoryButtons.ReserveMode);
                Gui.Hide();
                // The window is hidden and the chest is released before the dungeon chest is
                // opened.
                chest.SetInUse(false);

                // A dungeon's chest: no reserve button.
                loot = ZNetScene.instance.CreateObject("TreasureChest_forestcrypt", Local.transform.position + Vector3.back, Quaternion.identity);
                // The crypt chest is spawned through the scene, not built by the player. Its
                // column shows take all (button 1) but hides reserve (button 0).
                Assert.True(loot.GetComponent<Container>().Interact(Local, false, false));
                EngineLoop.Frame();
                Assert.False(ColumnButton(Gui.m_container, 0).activeInHierarchy);
                Assert.True(ColumnButton(Gui.m_container, 1).activeInHierarchy);
            }
            finally
            {
                Reset();
                if (chest != null) ZNetScene.instance.Destroy(chest.gameObject);
                if (loot != null) ZNetScene.instance.Destroy(loot);
            }
        }

        /// <summary>
        /// An overlay counts as shown only if the named child exists and is itself active. A
        /// missing child reads false.
        /// </summary>
        private static bool Overlay(InventoryGrid grid, int x, int y, string name) =>
            grid.GetElement(new Vector2i(x, y)).transform.Find(name)?.gameObject.activeSelf ?? false;

        [Fact]
        public void FavouritesAreStarredAndTheTrashDeletesMarkedItemsAfterTheConfirmation()
        {
            Reset();
            try
            {
                Inventory inventory = Local.GetInventory();
                // The stone axe at (0, 0) is a hotbar item, which the trash refuses below.
                Give(inventory, "AxeStone", 1, 0, 0);
                ItemDrop.ItemData wood = Give(inventory, "Wood", 10, 0, 1);
                ItemDrop.ItemData stone = Give(inventory, "Stone", 10, 1, 1);
                Gui.Show(null);
                EngineLoop.Frame();
                InventoryGrid grid = Gui.m_playerGrid;

                Click(ColumnButton(Gui.m_player, 1)); // the star
                // In favourite mode a cell click marks the wood and shows its RdY_Fav star without
                // starting a drag.
                ClickCell(grid, 0, 1);
                Assert.True(InventoryActions.IsFavorite(wood));
                Assert.True(Overlay(grid, 0, 1, "RdY_Fav"));
                Assert.Null(Gui.m_dragGo); // the click did not pick the item up

                Click(ColumnButton(Gui.m_player, 5)); // the trash: marking mode
                // Turning on the trash's marking mode turns favourite mode off.
                Assert.False(InventoryButtons.FavoriteMode);
                _world.TakeOutput();
                ClickCell(grid, 0, 1); // a favourite
                ClickCell(grid, 0, 0); // the hotbar
                const string protectedText = "Center: Favorite, equipped and hotbar items can't be deleted here";
                // Both refused clicks give the same message, and neither cell gets an RdY_X mark.
                Assert.Equal(new[] { protectedText, protectedText }, _world.TakeOutput());
                ClickCell(grid, 1, 1);
                // Only the plain stone at (1, 1) takes the RdY_X mark.
                Assert.True(Overlay(grid, 1, 1, "RdY_X"));
                Assert.False(Overlay(grid, 0, 1, "RdY_X"));

                // The second click asks; Cancel ends the mode and keeps everything.
                Transform canvas = Gui.GetComponentInParent<Canvas>().rootCanvas.transform;
                // Pressing the trash again while marking opens the RdY_Confirmacao dialog on the
                // root canvas. Cancel ends the mode and deletes nothing.
                Click(ColumnButton(Gui.m_player, 5));
                Click(ButtonLabelled(canvas.Find("RdY_Confirmacao"), "Cancel"));
                Assert.False(InventoryButtons.TrashMode);
                Assert.True(inventory.ContainsItem(stone));

                Click(ColumnButton(Gui.m_player, 5));
                ClickCell(grid, 1, 1);
                // The mode starts again with no marks, so the stone is marked anew. The dialog
                // shows the title, the count of marked items and its two buttons.
                Click(ColumnButton(Gui.m_player, 5));
                Transform dialog = canvas.Find("RdY_Confirmacao");
                Assert.Equal(new[] { "Delete items", "Delete 1 item(s) forever?", "Delete", "Cancel" }, Texts(dialog));
                // Delete removes only the marked stone and keeps the favourite wood. It reports
                // one item, ends trash mode and clears the mark.
                Click(ButtonLabelled(dialog, "Delete"));
                Assert.False(inventory.ContainsItem(stone));
                Assert.True(inventory.ContainsItem(wood));
                Assert.Equal(new[] { "Center: 1 item(s) deleted" }, _world.TakeOutput());
                Assert.False(InventoryButtons.TrashMode);
                Assert.False(Overlay(grid, 1, 1, "RdY_X"));
            }
            finally
            {
                Reset();
            }
        }
    }
}
