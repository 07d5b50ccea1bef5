// The equipment jobs in the running world: slots, the equipment window, belt, alt hotbar, bag, passives, death.
using System;
using System.Linq;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using UnityEngine;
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
    }
}
