// The shared set-up of the items tests: the player emptied, options and the world put back after each test.
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Text;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    public abstract class ItemsTestBase
    {
        protected readonly World _world;
        protected Player Player => _world.Player;
        protected Inventory Inventory => _world.Player.GetInventory();

        private readonly List<System.Action> _restore = new List<System.Action>();
        private readonly HashSet<ItemDrop> _dropsBefore;
        private readonly List<GameObject> _spawned = new List<GameObject>();

        protected ItemsTestBase(WorldFixture fixture)
        {
            _world = fixture.World;
            // The rolls (ring powers, drops) start from the same seed in every test, whatever ran before.
            UnityEngine.Random.InitState(1);
            Reset();
            _dropsBefore = new HashSet<ItemDrop>(ItemDrop.s_instances);
            _world.TakeOutput();
        }

        /// <summary>Sets a mod option for this test; Reset puts the old value back.</summary>
        protected void Set<T>(BepInEx.Configuration.ConfigEntry<T> option, T value)
        {
            T old = option.Value;
            _restore.Add(() => option.Value = old);
            option.Value = value;
        }

        /// <summary>
        /// The player at the origin with nothing carried, worn or eaten and the inventory window closed; the options
        /// as they were; what the test spawned or dropped gone; all of the world Meadows.
        /// </summary>
        protected void Reset()
        {
            foreach (System.Action restore in _restore) restore();
            _restore.Clear();
            foreach (GameObject go in _spawned) if (go != null) ZNetScene.instance.Destroy(go);
            _spawned.Clear();
            if (_dropsBefore != null)
                foreach (ItemDrop drop in ItemDrop.s_instances.ToArray())
                    if (drop != null && !_dropsBefore.Contains(drop)) ZNetScene.instance.Destroy(drop.gameObject);
            InventoryGui.instance.Hide();
            Player.UnequipAllItems();
            Inventory.RemoveAll();
            Player.SetupEquipment();
            Player.m_foods.Clear();
            Player.UpdateFood(0f, true);
            Player.SetMoveDir(Vector3.zero);
            Player.transform.position = Vector3.zero;
            WorldGenerator.instance.m_regions.Clear();
            EngineLoop.Frame();
        }

        /// <summary>A prefab put into the world (Reset takes it away).</summary>
        protected GameObject Spawn(string prefab, Vector3 at)
        {
            GameObject go = ZNetScene.instance.CreateObject(prefab, at, Quaternion.identity);
            _spawned.Add(go);
            return go;
        }

        /// <summary>A new item of the prefab, in no inventory.</summary>
        protected static ItemDrop.ItemData Make(string prefab, int amount = 1, int quality = 1)
        {
            GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
            ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = go;
            item.m_stack = amount;
            item.m_quality = quality;
            item.m_durability = item.GetMaxDurability();
            return item;
        }

        /// <summary>An item of the prefab put into the player's inventory, as the game adds one.</summary>
        protected ItemDrop.ItemData Give(string prefab, int amount = 1, int quality = 1)
        {
            ItemDrop.ItemData item = Make(prefab, amount, quality);
            Assert.True(Inventory.AddItem(item));
            return item;
        }

        /// <summary>A message of the mod in the middle of the screen, as the output shows it.</summary>
        protected static string Center(string token, params object[] args) => "Center: " + Texts.T(token, args);
    }
}
