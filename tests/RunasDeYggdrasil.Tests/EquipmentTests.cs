// The equipment jobs in the running world: slots, the equipment window, belt, alt hotbar, bag, passives, death.
using System;
using System.Linq;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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
            Player.GetSEMan().RemoveAllStatusEffects();
            Player.SetupEquipment();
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

        // ---- 1. slot band and routing ----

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

            // The grid's free cells ignore the nine items in the band: 32 cells, the helmet and the first ring.
            Assert.Equal(30, Inventory.GetEmptySlots());
            Give("Wood", 50 * 29);
            Assert.Equal(1, Inventory.GetEmptySlots());
            Assert.True(Inventory.HaveEmptySlot());
            Assert.True(Inventory.CanAddItem(ObjectDB.instance.GetItemPrefab("Stone").GetComponent<ItemDrop>().m_itemData, 50));
        }

        // ---- 2. equipment window ----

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

        // ---- 3. belt ----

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
    }
}
