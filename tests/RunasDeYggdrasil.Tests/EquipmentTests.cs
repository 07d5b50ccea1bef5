// The equipment jobs in the running world: slots, the equipment window, belt, alt hotbar, bag, passives, death.
using System;
using System.Linq;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class EquipmentTests : IDisposable
    {
        private readonly World _world;

        public EquipmentTests(WorldFixture fixture)
        {
            _world = fixture.World;
            Reset();
        }

        public void Dispose() => Reset();

        private Player Player => _world.Player;
        private Inventory Inventory => _world.Player.GetInventory();

        /// <summary>The player as a test starts: nothing carried, worn or in effect, no window open, fair weather.</summary>
        private void Reset()
        {
            InventoryGui.instance.Hide();
            Player.UnequipAllItems();
            foreach (ItemDrop.ItemData item in Inventory.GetAllItems()) item.m_equipped = false;
            Inventory.RemoveAll();
            Player.m_foods.Clear();
            Player.UpdateFood(0f, true);
            Player.GetSEMan().RemoveAllStatusEffects();
            Player.SetupEquipment();
            Player.transform.position = Vector3.zero;
            Player.SetHealth(Player.GetMaxHealth());
            EnvMan.instance.m_cold = EnvMan.instance.m_freezing = EnvMan.instance.m_wet = false;
            _world.TakeOutput();
        }

        /// <summary>A new stack of the item put into the player's inventory.</summary>
        private ItemDrop.ItemData Give(string prefab, int amount = 1, int quality = 1)
        {
            GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
            ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = go;
            item.m_stack = amount;
            item.m_quality = quality;
            item.m_durability = item.GetMaxDurability(quality);
            Assert.True(Inventory.AddItem(item), prefab);
            return item;
        }

        /// <summary>The right click on an item of the inventory: the player uses (wears, takes off) it.</summary>
        private void Use(ItemDrop.ItemData item) => Player.UseItem(Inventory, item, true);

        private bool HasEffect(string name) => Player.GetSEMan().HaveStatusEffect(name.GetStableHashCode());

        // ---- slot band and routing ----

        [Fact]
        public void EquippingRoutesEachItemToItsSlot()
        {
            string ringA = Rings.PrefabName(0, 0), ringB = Rings.PrefabName(1, 1), ringC = Rings.PrefabName(2, 2);
            var worn = new (string Prefab, SlotKind Slot)[]
            {
                ("HelmetTrollLeather", SlotKind.Helmet), ("CapeTrollHide", SlotKind.Cape), ("ArmorTrollLeatherChest", SlotKind.Chest),
                ("ArmorTrollLeatherLegs", SlotKind.Legs), (Belts.Leather, SlotKind.Belt), ("RdY_BolsaPrado", SlotKind.Bag),
                (ringA, SlotKind.Ring1), (ringB, SlotKind.Ring2), ("Wishbone", SlotKind.Extra1)
            };
            var items = worn.Select(w => Give(w.Prefab)).ToList();
            foreach (ItemDrop.ItemData item in items) Use(item);
            for (int i = 0; i < worn.Length; i++)
            {
                Assert.Same(items[i], EquipSlots.ItemIn(Inventory, worn[i].Slot));
                Assert.True(items[i].m_equipped, worn[i].Prefab);
            }
            // The set of four troll pieces and both rings give their effects.
            Assert.True(HasEffect("SetEffect_TrollArmor"));
            Assert.True(HasEffect("SE_" + ringA) && HasEffect("SE_" + ringB));

            // A third ring takes the first ring's slot; the first goes where the third was.
            ItemDrop.ItemData third = Give(ringC);
            Vector2i cell = third.m_gridPos;
            Use(third);
            Assert.Same(third, EquipSlots.ItemIn(Inventory, SlotKind.Ring1));
            Assert.Equal(cell, items[6].m_gridPos);
            Assert.False(items[6].m_equipped);
            Assert.False(HasEffect("SE_" + ringA));
            Assert.True(HasEffect("SE_" + ringC));

            // Taken off, the helmet goes to a free cell of the grid and the set is broken.
            Use(items[0]);
            Assert.Null(EquipSlots.ItemIn(Inventory, SlotKind.Helmet));
            Assert.True(items[0].m_gridPos.y < Inventory.GetHeight());
            Assert.False(items[0].m_equipped);
            Assert.False(HasEffect("SetEffect_TrollArmor"));

            // The grid's free cells ignore the eight items in the band: of 32 cells, the helmet and the first ring take two.
            Assert.Equal(30, Inventory.GetEmptySlots());
            Give("Wood", 50 * 29);
            Assert.Equal(1, Inventory.GetEmptySlots());
            Assert.True(Inventory.HaveEmptySlot());
            Assert.True(Inventory.CanAddItem(ObjectDB.instance.GetItemPrefab("Stone").GetComponent<ItemDrop>().m_itemData, 50));
        }

        /// <summary>A trinket: an item of that type (the game's data has none), dropped as a wishbone.</summary>
        private ItemDrop.ItemData GiveTrinket(string name)
        {
            ItemDrop.ItemData item = Give("Wishbone");
            item.m_shared = new ItemDrop.ItemData.SharedData { m_name = name, m_itemType = ItemDrop.ItemData.ItemType.Trinket, m_maxStackSize = 1 };
            return item;
        }

        [Fact]
        public void ANewTrinketTakesTheWornTrinketsExtraSlot()
        {
            ItemDrop.ItemData first = GiveTrinket("first"), second = GiveTrinket("second");
            Use(Give("Wishbone"));
            Use(first);
            Assert.Same(first, EquipSlots.ItemIn(Inventory, SlotKind.Extra2));
            Assert.Same(first, Player.m_trinketItem);
            Vector2i cell = second.m_gridPos;
            Use(second);
            Assert.Same(second, EquipSlots.ItemIn(Inventory, SlotKind.Extra2));
            Assert.Same(second, Player.m_trinketItem);
            Assert.Equal(cell, first.m_gridPos);
            Assert.False(first.m_equipped);
        }

        // ---- equipment window ----

        /// <summary>The equipment window's object at the path (under the player's inventory window).</summary>
        private static Transform Panel(string path = null)
        {
            Transform panel = InventoryGui.instance.m_player.Find("RdY_Equipamentos");
            return path == null ? panel : panel.Find(path);
        }

        /// <summary>The equipment window's slot element (named by its layout cell).</summary>
        private static GameObject SlotElement(int x, int y) => Panel("Element (" + x + "," + y + ")").gameObject;

        /// <summary>The cell of the player's grid that shows the item.</summary>
        private GameObject GridCell(ItemDrop.ItemData item) => InventoryGui.instance.m_playerGrid.m_elements
            .First(e => e.Position.x == item.m_gridPos.x && e.Position.y == item.m_gridPos.y).gameObject;

        [Fact]
        public void EquipmentWindowOpensWithTheInventoryAndTakesClicks()
        {
            ItemDrop.ItemData helmet = Give("HelmetTrollLeather");
            Use(Give(Belts.Lox));
            var options = Plugin.Settings;
            try
            {
                InventoryGui.instance.Show(null);
                EngineLoop.Frame();
                Assert.True(Panel().gameObject.activeInHierarchy);
                Assert.Equal("0", InventoryGui.instance.m_armor.text);
                Assert.True(InventoryGui.instance.m_armor.transform.IsChildOf(Panel("RdY_Armadura")));
                Assert.Equal(new[] { "3", "350" }, Panel("RdY_Peso/Fracao").GetComponentsInChildren<TMP_Text>().Select(t => t.text));

                // The helmet picked up from the grid and dropped on the helmet slot is worn; a right click takes it off.
                EventSystem.Click(GridCell(helmet));
                EventSystem.Click(SlotElement(1, 0));
                EngineLoop.Frame();
                Assert.Same(helmet, EquipSlots.ItemIn(Inventory, SlotKind.Helmet));
                Assert.Same(helmet, Player.m_helmetItem);
                Assert.Equal("6", InventoryGui.instance.m_armor.text);
                EventSystem.Click(SlotElement(1, 0), PointerEventData.InputButton.Right);
                Assert.Null(Player.m_helmetItem);
                Assert.True(helmet.m_gridPos.y < Inventory.GetHeight());

                // The Foods button folds the food wing (its slots go once it has slid shut) and opens it again.
                GameObject food = SlotElement(-1, 1);
                Assert.True(food.activeSelf);
                EventSystem.Click(Panel("RdY_runas_eq_foods").gameObject);
                Assert.False(options.MostrarComidas.Value);
                EngineLoop.Run(0.5f);
                Assert.False(food.activeSelf);
                Assert.True(SlotElement(3, 1).activeSelf);
                EventSystem.Click(Panel("RdY_runas_eq_potions").gameObject);
                EngineLoop.Run(0.5f);
                Assert.False(SlotElement(3, 1).activeSelf);
                EventSystem.Click(Panel("RdY_runas_eq_foods").gameObject);
                EngineLoop.Run(0.5f);
                Assert.True(food.activeSelf);
            }
            finally
            {
                options.MostrarComidas.Value = true;
                options.MostrarPocoes.Value = true;
            }
        }

        // ---- belt ----

        /// <summary>The belt's bar on the game screen.</summary>
        private static Transform BeltBar() => Hud.instance.m_healthPanel.Find("RdY_BarraCinto");

        [Fact]
        public void BeltHoldsFoodAndPotionsForItsShortcuts()
        {
            ItemDrop.ItemData belt = Give(Belts.Lox);
            ItemDrop.ItemData berries = Give("Raspberry", 10);
            ItemDrop.ItemData mead = Give("MeadHealthMinor", 3);
            EngineLoop.Frame();
            Assert.False(BeltBar().gameObject.activeSelf);
            Use(belt);
            InventoryGui.instance.Show(null);
            EngineLoop.Frame();

            // Dragged onto the belt's first food and potion slots, the stacks go there.
            EventSystem.Click(GridCell(berries));
            EventSystem.Click(SlotElement(-1, 1));
            EventSystem.Click(GridCell(mead));
            EventSystem.Click(SlotElement(3, 1));
            InventoryGui.instance.Hide();
            ItemDrop.ItemData food = EquipSlots.ItemIn(Inventory, SlotKind.Food1);
            ItemDrop.ItemData potion = EquipSlots.ItemIn(Inventory, SlotKind.Potion1);
            Assert.Equal(("$item_raspberries", 10), (food.m_shared.m_name, food.m_stack));
            Assert.Equal(("$item_mead_hp_minor", 3), (potion.m_shared.m_name, potion.m_stack));
            Assert.DoesNotContain(Inventory.GetAllItems(), i => i.m_gridPos.y < Inventory.GetHeight());

            // The bar shows them; Alt+1 eats a berry, Alt+4 drinks a mead.
            EngineLoop.Frame();
            Assert.True(BeltBar().gameObject.activeSelf);
            Assert.Equal(2, BeltBar().GetComponentsInChildren<InventoryElement>().Count(e => e.m_icon.enabled));
            Input.Press(KeyCode.LeftAlt, KeyCode.Alpha1);
            EngineLoop.Frame();
            Input.Press(KeyCode.LeftAlt, KeyCode.Alpha4);
            EngineLoop.Frame();
            Assert.Equal(9, food.m_stack);
            Assert.Equal(2, potion.m_stack);
            Assert.Contains(Player.GetFoods(), f => f.m_name == "Raspberry");
            Assert.True(HasEffect("Potion_health_minor"));

            // With the grid full the belt's contents have nowhere to go: it can be neither taken off nor dropped.
            Give("Wood", 50 * 32);
            _world.TakeOutput();
            InventoryGui.instance.Show(null);
            EngineLoop.Frame();
            EventSystem.Click(SlotElement(1, 3), PointerEventData.InputButton.Right);
            Assert.False(Player.DropItem(Inventory, belt, 1));
            Assert.Same(belt, EquipSlots.ItemIn(Inventory, SlotKind.Belt));
            Assert.Equal(Enumerable.Repeat("Center: No room for the belt's food and potions. Free some space first.", 2), _world.TakeOutput());
        }

        [Fact]
        public void ASmallerBeltSendsWhatItCannotHoldToTheGrid()
        {
            Use(Give(Belts.Lox));
            ItemDrop.ItemData berries = Give("Raspberry", 5), honey = Give("Honey", 5), mead = Give("MeadHealthMinor", 2);
            Assert.True(BeltStorage.StoreIntoSlot(Player, berries, Inventory, 5, SlotKind.Food1));
            Assert.True(BeltStorage.StoreIntoSlot(Player, honey, Inventory, 5, SlotKind.Food3));
            Assert.True(BeltStorage.StoreIntoSlot(Player, mead, Inventory, 2, SlotKind.Potion1));

            // The leather belt has two food slots and no potion slot: the honey and the mead go to the grid.
            Use(Give(Belts.Leather));
            Assert.Equal(Belts.Leather, BeltStorage.Belt(Player).m_dropPrefab.name);
            Assert.Equal("$item_raspberries", EquipSlots.ItemIn(Inventory, SlotKind.Food1).m_shared.m_name);
            Assert.Null(EquipSlots.ItemIn(Inventory, SlotKind.Food3));
            Assert.Null(EquipSlots.ItemIn(Inventory, SlotKind.Potion1));
            Assert.Equal(new[] { "$item_honey", "$item_mead_hp_minor" }, Inventory.GetAllItems()
                .Where(i => i.m_gridPos.y < Inventory.GetHeight() && i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
                .Select(i => i.m_shared.m_name).OrderBy(n => n));
            Assert.False(BeltStorage.StoreIntoSlot(Player, Inventory.GetAllItems().First(i => i.m_shared.m_name == "$item_honey"), Inventory, 5, SlotKind.Food3));
        }

        // ---- bag window ----

        /// <summary>A click on the cell of the grid showing the item, with a key held.</summary>
        private static void ClickWith(KeyCode key, InventoryGrid grid, ItemDrop.ItemData item)
        {
            Input.Hold(key, true);
            EngineLoop.Frame();
            try { EventSystem.Click(grid.GetElement(item.m_gridPos).gameObject); }
            finally { Input.Hold(key, false); }
            EngineLoop.Frame();
        }

        [Fact]
        public void BagWindowMovesItemsBetweenChestBagAndPlayer()
        {
            InventoryGui gui = InventoryGui.instance;
            ItemDrop.ItemData wood = Give("Wood", 20);
            Use(Give("RdY_BolsaFloresta"));
            GameObject chestObject = ZNetScene.instance.CreateObject("piece_chest", new Vector3(0f, 0f, 2f), Quaternion.identity);
            try
            {
                // With the inventory open the bag's grid shows: Shift-click sends the wood from the player into it.
                gui.Show(null);
                EngineLoop.Frame();
                Transform window = gui.m_inventoryRoot.Find("RdY_JanelaBolsa");
                var bagGrid = window.Find("RdY_GradeBolsa").GetComponent<InventoryGrid>();
                Inventory bag = BagStorage.Current(Player);
                Assert.True(window.gameObject.activeInHierarchy);
                Assert.Same(bag, bagGrid.m_inventory);
                ClickWith(KeyCode.LeftShift, gui.m_playerGrid, wood);
                Assert.Equal(20, bag.CountItems("$item_wood"));
                Assert.Equal(0, Inventory.CountItems("$item_wood"));

                // With a chest open there are the two tabs and the chest shows; Alt-click sends its stone to the bag.
                gui.Hide();
                Inventory chest = chestObject.GetComponent<Container>().GetInventory();
                ItemDrop stonePrefab = ObjectDB.instance.GetItemPrefab("Stone").GetComponent<ItemDrop>();
                ItemDrop.ItemData stone = stonePrefab.m_itemData.Clone();
                stone.m_dropPrefab = stonePrefab.gameObject;
                stone.m_stack = 5;
                chest.AddItem(stone);
                gui.Show(chestObject.GetComponent<Container>());
                EngineLoop.Frame();
                Transform tabs = gui.m_inventoryRoot.Find("RdY_AbasBauBolsa");
                Assert.True(tabs.gameObject.activeSelf);
                Assert.False(window.gameObject.activeSelf);
                ClickWith(KeyCode.LeftAlt, gui.m_containerGrid, stone);
                Assert.Equal(5, bag.CountItems("$item_stone"));

                // On the bag's tab, Alt-click sends the wood to the chest and Shift-click the stone to the player.
                EventSystem.Click(tabs.GetChild(1).gameObject);
                EngineLoop.Frame();
                Assert.True(window.gameObject.activeSelf);
                ClickWith(KeyCode.LeftAlt, bagGrid, bag.GetAllItems().First(i => i.m_shared.m_name == "$item_wood"));
                ClickWith(KeyCode.LeftShift, bagGrid, bag.GetAllItems().First(i => i.m_shared.m_name == "$item_stone"));
                Assert.Empty(bag.GetAllItems());
                Assert.Equal(20, chest.CountItems("$item_wood"));
                Assert.Equal(5, Inventory.CountItems("$item_stone"));

                // With the bag full, Shift-click on the worn sword moves nothing and leaves it worn.
                gui.Hide();
                ItemDrop.ItemData sword = Give("SwordIron");
                Use(sword);
                while (bag.CanAddItem(sword, 1))
                {
                    ItemDrop.ItemData full = stone.Clone();
                    full.m_stack = stone.m_shared.m_maxStackSize;
                    bag.AddItem(full);
                }
                gui.Show(null);
                EngineLoop.Frame();
                ClickWith(KeyCode.LeftShift, gui.m_playerGrid, sword);
                Assert.True(Inventory.ContainsItem(sword));
                Assert.True(Player.IsItemEquiped(sword));
            }
            finally
            {
                ZNetScene.instance.Destroy(chestObject);
            }
        }

        // ---- bag passives ----

        [Fact]
        public void AshlandsBagGivesEveryPassive()
        {
            // Without a bag, the weather makes the player cold and wet, then freezing.
            EnvMan.instance.m_cold = EnvMan.instance.m_wet = true;
            EngineLoop.Frame();
            Assert.True(HasEffect("Cold") && HasEffect("Wet"));
            EnvMan.instance.m_freezing = true;
            EngineLoop.Frame();
            Assert.True(HasEffect("Freezing"));
            Player.GetSEMan().RemoveAllStatusEffects();

            // A level 5 Ashlands bag: none of the three, whatever the weather.
            Use(Give("RdY_BolsaAshlands", 1, 5));
            EngineLoop.Run(0.5f);
            Assert.False(HasEffect("Cold") || HasEffect("Wet") || HasEffect("Freezing"));

            // Wet wears off twice as fast; a fall of 6 m does no harm; berries give 10% more; four more comfort;
            // 20 more armour; the map opens 10% farther (110 m instead of 100).
            EnvMan.instance.m_cold = EnvMan.instance.m_wet = EnvMan.instance.m_freezing = false;
            StatusEffect wet = Player.GetSEMan().AddStatusEffect("Wet".GetStableHashCode());
            EngineLoop.Run(1f);
            Assert.InRange(wet.m_time, 1.9f, 2.1f);
            float health = Player.GetHealth();
            Player.transform.position = new Vector3(12727f, 6f, 32f);
            EngineLoop.Run(3f);
            Assert.True(Player.IsOnGround());
            Assert.Equal(health, Player.GetHealth());
            Assert.True(Minimap.instance.IsExplored(new Vector3(12832f, 0f, 32f)));
            Use(Give("Raspberry"));
            Assert.Equal(25f + 7f * 1.1f, Player.GetMaxHealth(), 3);
            Assert.Equal(5, Player.GetComfortLevel());
            Assert.Equal(20f, Player.GetBodyArmor());
        }

        [Fact]
        public void BagPassiveLevelFallsWithTheBiomesBack()
        {
            ItemDrop.ItemData ashlands = Give("RdY_BolsaAshlands");
            Assert.Equal(new[] { 1, 1, 1, 2, 3, 4, 5 }, Enumerable.Range(0, 7).Select(b => Bags.PassiveLevel(ashlands, b)));
            Assert.Equal(0, Bags.PassiveLevel(Give("RdY_BolsaPrado"), BagPassives.BlackForest));
        }

        // ---- bag and belt models ----

        [Fact]
        public void BagAndBeltModelsFallBackWithoutTheBundle()
        {
            int key = "rdy_bolsa_visual".GetStableHashCode();
            ZDO zdo = Player.GetComponent<ZNetView>().GetZDO();
            ItemDrop.ItemData bag = Give("RdY_BolsaPantano");
            Use(bag);
            Use(Give(Belts.Swamp));
            EngineLoop.Frame();

            // The bag's model name is published; with no model bundle neither model is put on the body, the
            // game's belt stays shown, and nothing is logged as a fault.
            Assert.Equal("Bolsa_Pantano", zdo.GetString(key, ""));
            VisEquipment vis = Player.m_visEquipment;
            Assert.Null(vis.transform.Find("RdY_BolsaVisual"));
            Assert.Null(vis.transform.Find("RdY_CintoVisual"));
            Assert.NotEmpty(vis.m_utilityItemInstances);
            Assert.All(vis.m_utilityItemInstances.SelectMany(i => i.GetComponentsInChildren<Renderer>(true)), r => Assert.True(r.enabled));
            Assert.Empty(_world.TakeOutput());

            // Without a strap bag on the body there are no strap points to edit.
            Assert.Equal(new[] { "Sem bolsa com alça equipada." }, _world.Execute("runas_pontos"));
            Assert.Equal(new[] { "Janela dos pontos fechada." }, _world.Execute("runas_pontos"));

            Use(bag);
            EngineLoop.Frame();
            Assert.Equal("", zdo.GetString(key, ""));
        }

        // ---- alt hotbar ----

        [Fact]
        public void ShiftAndHotbarKeySwapsWithTheAltSlot()
        {
            ItemDrop.ItemData sword = Give("SwordIron");
            ItemDrop.ItemData axe = Give("AxeIron");
            Use(sword);
            InventoryGui.instance.Show(null);
            EngineLoop.Frame();

            // Dropped on the first mini above the inventory's hotbar row, the axe goes to the first alt slot.
            Transform mini = InventoryGui.instance.m_player.Find("RdY_Reservas/RdY_Reserva1");
            EventSystem.Click(GridCell(axe));
            EventSystem.Click(mini.gameObject);
            Assert.Same(axe, EquipSlots.ItemIn(Inventory, SlotKind.Alt1));
            InventoryGui.instance.Hide();

            // Shift+1 swaps them, the axe coming into the hand the sword held; the minis above both bars show the sword.
            Input.Press(KeyCode.LeftShift, KeyCode.Alpha1);
            EngineLoop.Frame();
            Assert.Equal(new Vector2i(0, 0), axe.m_gridPos);
            Assert.Same(sword, EquipSlots.ItemIn(Inventory, SlotKind.Alt1));
            Assert.Same(axe, Player.m_rightItem);
            Assert.False(sword.m_equipped);
            Transform hud = Hud.instance.m_hotkeyBar.transform;
            Assert.True(hud.Find("Slot 1/RdY_Reserva1/Icone").GetComponent<Image>().isActiveAndEnabled);
            Assert.False(hud.Find("Slot 2/RdY_Reserva2").gameObject.activeSelf);
            InventoryGui.instance.Show(null);
            EngineLoop.Frame();
            Assert.True(mini.Find("Icone").GetComponent<Image>().enabled);
            Assert.False(mini.parent.Find("RdY_Reserva2/Icone").GetComponent<Image>().enabled);
            InventoryGui.instance.Hide();

            // Without Shift, 1 uses the axe (it is worn, so it is taken off).
            Input.Press(KeyCode.Alpha1);
            EngineLoop.Frame();
            Assert.Null(Player.m_rightItem);
            Assert.Same(sword, EquipSlots.ItemIn(Inventory, SlotKind.Alt1));

            // Swapped while nothing is worn, the sword comes back to the bar unworn.
            EngineLoop.Frame();
            Input.Press(KeyCode.LeftShift, KeyCode.Alpha1);
            EngineLoop.Frame();
            Assert.Equal(new Vector2i(0, 0), sword.m_gridPos);
            Assert.False(sword.m_equipped);
            Assert.Null(Player.m_rightItem);
        }

        // ---- death recovery ----

        [Fact]
        public void GraveKeepsSlotItemsApartAndTakingAllPutsThemBack()
        {
            Use(Give("HelmetTrollLeather"));
            Use(Give(Belts.Lox));
            Give("SwordIron");
            ItemDrop.ItemData berries = Give("Raspberry", 10);
            InventoryGui.instance.Show(null);
            EngineLoop.Frame();
            EventSystem.Click(GridCell(berries));
            EventSystem.Click(SlotElement(-1, 1));
            InventoryGui.instance.Hide();

            // The grave (3 × 2) keeps the untagged sword in its grid and the slot items, tagged, in a row of their own.
            var died = _world.Execute("die");
            Assert.Equal(new[]
            {
                "grave + SwordIron \"$item_sword_iron\" x1 q1 (2,0)",
                "grave + HelmetTrollLeather \"$item_helmet_trollleather\" x1 q1 (0,2) {RdY.EspacoMorte=Helmet}",
                "grave + RdY_CintoLox \"Lox Belt\" x1 q1 (1,2) {RdY.EspacoMorte=Belt}",
                "grave + Raspberry \"$item_raspberries\" x10 q1 (2,2) {RdY.EspacoMorte=Food1}"
            }, died.Where(l => l.StartsWith("grave +")));

            // Back at the grave, the respawned player takes all, though one cell is free: each tagged item goes back
            // to its slot, worn, and only the sword needs the cell.
            Give("Feathers", 50 * 31);
            Assert.Equal(new[]
            {
                "Center: $piece_tombstone_recovered",
                "inventory + HelmetTrollLeather \"$item_helmet_trollleather\" x1 q1 (0,10) equipped",
                "inventory + RdY_CintoLox \"Lox Belt\" x1 q1 (7,10) equipped",
                "inventory + Raspberry \"$item_raspberries\" x10 q1 (0,12)",
                "inventory + SwordIron \"$item_sword_iron\" x1 q1 (7,0)"
            }, _world.Execute("interact Player_tombstone").Where(l => !l.StartsWith("hover")));
            Assert.NotNull(Player.m_helmetItem);
            Assert.NotNull(Player.m_utilityItem);
        }

        [Fact]
        public void ATaggedItemWhoseSlotIsTakenOrUnusableStaysInTheGraveUntagged()
        {
            Use(Give("HelmetTrollLeather"));
            var grave = new Inventory("grave", null, 4, 2);
            ItemDrop.ItemData helmet = Give("HelmetTrollLeather"), berries = Give("Raspberry", 3);
            foreach (var (item, slot) in new[] { (helmet, "Helmet"), (berries, "Food1") })
            {
                Inventory.RemoveItem(item);
                item.m_customData[DeathRecovery.Tag] = slot;
                grave.AddItem(item);
            }

            // The helmet slot is taken and there is no belt for the berries.
            DeathRecovery.RestoreTagged(Player, grave);
            Assert.Equal(new[] { helmet, berries }, grave.GetAllItems());
            Assert.All(grave.GetAllItems(), i => Assert.False(DeathRecovery.TryGetTag(i, out _)));
        }

        // ---- upgrade keeps slot and data ----

        [Fact]
        public void UpgradingTheWornBagKeepsItsSlotAndContents()
        {
            ItemDrop.ItemData bag = Give("RdY_BolsaPrado");
            Use(bag);
            bag.m_customData["RdY.Espacos"] = "1";
            Give("DeerHide", 3);
            Give("Resin", 2);
            var before = new System.Collections.Generic.HashSet<ZNetView>(ZNetScene.instance.m_instances.Values);
            try
            {
                foreach (string line in new[] { "spawn Stone 5", "inventory", "click Stone", "click RdY_GradeBolsa/Root/Element (0,0)",
                             "inventory", "interact piece_workbench", "spawn piece_workbench_ext1" })
                    _world.Execute(line);
                Assert.Contains("TopLeft: $msg_crafted Deer Hide Bag x1", _world.Execute("craft RdY_BolsaPrado upgrade"));

                // The new bag, of quality 2, is worn in the bag slot with the old one's sockets and the stone inside.
                ItemDrop.ItemData upgraded = EquipSlots.ItemIn(Inventory, SlotKind.Bag);
                Assert.NotSame(bag, upgraded);
                Assert.False(Inventory.ContainsItem(bag));
                Assert.Equal(2, upgraded.m_quality);
                Assert.True(upgraded.m_equipped);
                Assert.Equal("1", upgraded.m_customData["RdY.Espacos"]);
                Assert.Equal(5, BagStorage.Current(Player).CountItems("$item_stone"));
            }
            finally
            {
                foreach (ZNetView view in ZNetScene.instance.m_instances.Values.Where(v => v != null && !before.Contains(v)).ToList())
                    ZNetScene.instance.Destroy(view.gameObject);
            }
        }

        // ---- runas_liberar_espacos ----

        [Fact]
        public void ReleasingSlotsSaysHowManyStayedForWantOfRoom()
        {
            var worn = new[] { "HelmetTrollLeather", "CapeTrollHide", "RdY_BolsaPrado", "ArmorTrollLeatherChest", "ArmorTrollLeatherLegs" }
                .Select(p => Give(p)).ToList();
            worn.ForEach(Use);
            Give("Feathers", 50 * 29);

            // Three cells are free: the helmet, cape and bag (the first slots) leave, taken off; chest and legs stay worn.
            Assert.Equal(new[]
            {
                "3 itens levados para o inventário.",
                "2 itens ficaram nos espaços por falta de lugar no inventário. Libere espaço e use o comando de novo."
            }, _world.Execute("runas_liberar_espacos"));
            Assert.All(worn.Take(3), i => Assert.True(i.m_gridPos.y < Inventory.GetHeight() && !i.m_equipped));
            Assert.Same(worn[3], EquipSlots.ItemIn(Inventory, SlotKind.Chest));
            Assert.Same(worn[4], Player.m_legItem);
        }
    }
}
