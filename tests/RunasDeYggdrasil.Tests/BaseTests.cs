// The base jobs: area repair, automatic production, crafting from the base, storing in the base, chests picking
// up, cell reservations, common wood in fires and the production radius shown by runas_areas.
using System;
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Base;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// The "World" collection shares one WorldFixture, so these tests run one at a time against the
    /// same world and the same player. Each test builds at its own x coordinate (1000, 1050, …
    /// 1650) so its pieces stay outside the ranges another test uses, and Dispose undoes what the
    /// test left.
    /// </summary>
    [Collection("World")]
    public class BaseTests : IDisposable
    {
        /// <summary>
        /// The world's message queue is read with TakeOutput. The tests compare whole lists from
        /// it, so every call must return only what was shown since the previous call.
        /// </summary>
        private readonly World _world;
        private readonly Player _player;
        /// <summary>
        /// Holds every object a test creates through Place or Build, or adds by hand. Dispose
        /// destroys only these, so an object left out of the list stays in the shared world and can
        /// join the base of a later test.
        /// </summary>
        private readonly List<GameObject> _placed = new List<GameObject>();

        /// <summary>
        /// xUnit makes a new instance for every test, so Reset runs before each one as well as in
        /// Dispose.
        /// </summary>
        public BaseTests(WorldFixture fixture)
        {
            _world = fixture.World;
            _player = _world.Player;
            Reset();
        }

        public void Dispose()
        {
            // Pieces are removed before the player is reset. One frame then runs and its output is
            // thrown away, so messages raised by the removals never reach the next test's
            // assertions.
            foreach (GameObject go in _placed) ZNetScene.instance.Destroy(go);
            Reset();
            EngineLoop.Frame();
            _world.TakeOutput();
        }

        /// <summary>The player empty-handed at the origin, rested, looking at nothing; no key held.</summary>
        private void Reset()
        {
            _player.UnequipAllItems();
            _player.GetInventory().RemoveAll();
            _player.m_hovering = null;
            _player.SetCraftingStation(null);
            // Tests that open a chest or a bench leave the inventory screen shown; hiding it here
            // starts each test from closed panels.
            InventoryGui.instance.Hide();
            // The origin is far from every test base, which all sit at x ≥ 1000, so a reset player
            // stands in no base.
            _player.transform.position = Vector3.zero;
            _player.m_stamina = _player.m_maxStamina;
            // Shift is released last because ShiftKey holds it; a test failing between Hold(true)
            // and Hold(false) would otherwise leave it down for the next test.
            Input.Hold(KeyCode.LeftShift, false);
        }

        /// <summary>A piece of the prefab at a place, built by the player unless told otherwise; it goes at the end.</summary>
        private GameObject Place(string prefab, Vector3 at, bool byPlayer = true)
        {
            // With byPlayer the piece records the player's id as its creator; pass false for a
            // piece nobody built.
            GameObject go = ZNetScene.instance.CreateObject(prefab, at, Quaternion.identity);
            if (byPlayer) go.GetComponent<Piece>().SetCreator(_player.GetPlayerID());
            // Tracked so Dispose destroys it, even when the test fails after this point.
            _placed.Add(go);
            return go;
        }

        private static ItemDrop.ItemData Item(string prefab, int amount = 1)
        {
            GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
            // The prefab's item data is cloned, so setting the stack changes only this copy.
            // m_dropPrefab is set because the tests tell items apart by i.m_dropPrefab.name.
            ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = go;
            item.m_stack = amount;
            return item;
        }

        /// <summary>
        /// Inventories count by the shared display token, such as "$item_wood", not by prefab name,
        /// so Count converts the prefab name first.
        /// </summary>
        private static string Name(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;

        private static int Count(Inventory inventory, string prefab) => inventory.CountItems(Name(prefab));

        /// <summary>A chest built by the player at a place, holding the items.</summary>
        private Container Chest(Vector3 at, params (string prefab, int amount)[] items)
        {
            Container chest = Place("piece_chest", at).GetComponent<Container>();
            // The result of AddItem is asserted, so a chest that refuses an item fails during
            // setup instead of in a later count.
            foreach (var (prefab, amount) in items) Assert.True(chest.GetInventory().AddItem(Item(prefab, amount)));
            return chest;
        }

        private ItemDrop.ItemData EquipHammer()
        {
            ItemDrop.ItemData hammer = Item("Hammer");
            _player.GetInventory().AddItem(hammer);
            _player.EquipItem(hammer);
            // A test that goes on to repair or build stops here if equipping the hammer did not
            // switch the player into place mode.
            Assert.True(_player.InPlaceMode());
            return hammer;
        }

        /// <summary>Shift and a key held together for one frame.</summary>
        private List<string> ShiftKey(KeyCode key)
        {
            // Shift is held before the press and released after the frame, so the key is seen with
            // shift down during exactly one frame. The messages of that frame are returned.
            Input.Hold(KeyCode.LeftShift, true);
            Input.Press(key);
            EngineLoop.Frame();
            Input.Hold(KeyCode.LeftShift, false);
            return _world.TakeOutput();
        }

        private static WearNTear Damaged(GameObject piece)
        {
            WearNTear wnt = piece.GetComponent<WearNTear>();
            // The damage is measured from m_health, the maximum. Whole compares against the same
            // maximum, so a piece counts as whole only when fully repaired.
            wnt.SetHealth(wnt.m_health / 2f);
            return wnt;
        }

        private static bool Whole(WearNTear wnt) => wnt.GetHealth() >= wnt.m_health;

        // ---- area repair ----

        [Fact]
        public void RepairingAPieceRepairsTheDamagedOnesAround()
        {
            // The walls stand 2, 3, 6 and 8 m from the bench, which is 0, 1, 4 and 6 m from the
            // target. The area's edge must fall between the last two, since only the wall at 8 m
            // stays damaged.
            var at = new Vector3(1000f, 0f, 0f);
            Place("piece_workbench", at);
            WearNTear target = Damaged(Place("woodwall", at + new Vector3(2f, 0f, 0f)));
            WearNTear near = Damaged(Place("woodwall", at + new Vector3(3f, 0f, 0f)));
            WearNTear farther = Damaged(Place("woodwall", at + new Vector3(6f, 0f, 0f)));
            WearNTear outside = Damaged(Place("woodwall", at + new Vector3(8f, 0f, 0f)));
            _player.transform.position = at;
            ItemDrop.ItemData hammer = EquipHammer();
            Attack tool = hammer.m_shared.m_attack;
            // The attack is part of the hammer's shared data, so the eitr cost is restored in
            // finally; otherwise the change would outlive this test.
            float eitrCost = tool.m_attackEitr;
            try
            {
                tool.m_attackEitr = 4f;
                _player.m_stamina = 100f;
                _player.m_eitr = 10f;
                float durability = hammer.m_durability;
                _player.m_hovering = target.gameObject;
                // The target is the hovered piece; the other damaged walls are reached through the
                // area around it.
                _player.Repair(hammer, null);

                Assert.Equal(new[] { "TopLeft: 3 pieces repaired" }, _world.TakeOutput());
                Assert.True(Whole(target) && Whole(near) && Whole(farther));
                Assert.False(Whole(outside));
                // Three repairs: three times the build stamina; the eitr and the hammer's wear once.
                Assert.Equal(100f - 3f * _player.GetBuildStamina(), _player.m_stamina);
                // A single charge: 10 − 4 = 6.
                Assert.Equal(6f, _player.m_eitr);
                // The hammer loses one use's drain, scaled by the game's durability rate, no
                // matter how many pieces were repaired.
                Assert.Equal(durability - hammer.m_shared.m_useDurabilityDrain * Game.m_durabilityRate, hammer.m_durability);
            }
            finally { tool.m_attackEitr = eitrCost; }
        }

        [Fact]
        public void AreaRepairStopsAtStaminaAndSkipsPiecesWithoutTheirStation()
        {
            var at = new Vector3(1050f, 0f, 0f);
            Place("piece_workbench", at);
            WearNTear target = Damaged(Place("woodwall", at + new Vector3(2f, 0f, 0f)));
            // The grate stands between the target and the near wall. Leaving it damaged shows that
            // skipping a piece does not stop the walls beyond it from being repaired.
            WearNTear grate = Damaged(Place("iron_grate", at + new Vector3(2.5f, 0f, 0f)));
            WearNTear near = Damaged(Place("woodwall", at + new Vector3(3f, 0f, 0f)));
            WearNTear farther = Damaged(Place("woodwall", at + new Vector3(4f, 0f, 0f)));
            _player.transform.position = at;
            ItemDrop.ItemData hammer = EquipHammer();
            float cost = _player.GetBuildStamina();
            _player.m_hovering = target.gameObject;

            // The first repair is always made; each further one needs more stamina than it costs.
            _player.m_stamina = cost * 1.5f;
            // Starting from 1.5 × cost, the stamina covers one repair beyond the first but not
            // two. The farther wall is therefore left, and the stamina ends at exactly 0.
            _player.Repair(hammer, null);
            Assert.Equal(new[] { "TopLeft: 2 pieces repaired" }, _world.TakeOutput());
            Assert.True(Whole(target) && Whole(near));
            Assert.False(Whole(farther));
            // The grate needs a forge in range: it is left as it is.
            Assert.False(Whole(grate));
            Assert.Equal(0f, _player.m_stamina);

            // With the stamina refilled, the same hovered target is now whole, but the area repair
            // still reaches the farther wall.
            _player.m_stamina = 100f;
            _player.Repair(hammer, null);
            Assert.True(Whole(farther));
            // When only one piece is repaired, the game's own message is shown instead of the
            // piece count.
            Assert.Equal(new[] { "TopLeft: $msg_repaired" }, _world.TakeOutput());
            _player.Repair(hammer, null);
            // Only the grate is still damaged, and it is skipped, so nothing is repaired and the
            // hovered wall reports that it needs no repair.
            Assert.Equal(new[] { "TopLeft: $piece_woodwall $msg_doesnotneedrepair" }, _world.TakeOutput());
        }

        // ---- automatic production ----

        [Fact]
        public void ShiftUTogglesAutomaticProductionFedFromChests()
        {
            var at = new Vector3(1100f, 0f, 0f);
            Smelter smelter = Place("smelter", at).GetComponent<Smelter>();
            Container chest = Chest(at + new Vector3(3f, 0f, 0f), ("CopperOre", 5), ("Coal", 5));
            // This chest is 20 m away, outside the 15 m named in the message, so its ore must stay
            // untouched.
            Container far = Chest(at + new Vector3(20f, 0f, 0f), ("CopperOre", 5));
            _player.transform.position = at + new Vector3(2f, 0f, 0f);
            // The smelter is hovered through its ore switch; the hover text ends with the toggle
            // line in its off state.
            _player.m_hovering = smelter.m_addOreSwitch.gameObject;
            Assert.EndsWith("\n[<color=yellow><b>Shift+U</b></color>] Automatic: off", smelter.m_addOreSwitch.GetHoverText());

            // U alone (held for a frame, then let go) does nothing.
            Input.Press(KeyCode.U);
            // 0.04 s covers the press frame and the release, with shift never down.
            EngineLoop.Run(0.04f);
            Assert.False(AutoProduction.IsOn(smelter));

            Assert.Equal(new[] { "Center: $piece_smelter: automatic production on (chests within 15 m)" }, ShiftKey(KeyCode.U));
            // The wood switch also shows the on state, so the setting belongs to the smelter, not
            // to the switch that was hovered.
            Assert.Contains("Automatic: <color=#6FDC5A>on</color>\n(chests within 15 m)", smelter.m_addWoodSwitch.GetHoverText());
            // One ore and one coal a second, from the chest in range only.
            EngineLoop.Run(3f);
            Assert.Empty(_world.TakeOutput());
            int ore = Count(chest.GetInventory(), "CopperOre");
            // Two or three ore are taken in 3 s, depending on the frame in which the first
            // transfer falls.
            Assert.InRange(ore, 2, 3);
            // Every ore taken is still in the smelter's queue: 5 − ore.
            Assert.Equal(5 - ore, smelter.GetQueueSize());
            // The fuel equals the coal taken, 5 − the coal left in the chest.
            Assert.Equal(5 - Count(chest.GetInventory(), "Coal"), (int)smelter.GetFuel());
            Assert.Equal(5, Count(far.GetInventory(), "CopperOre"));

            Assert.Equal(new[] { "Center: $piece_smelter: automatic production off" }, ShiftKey(KeyCode.U));
            EngineLoop.Run(2f);
            // Once automatic production is off, two more seconds take no more ore from the chest.
            Assert.Equal(ore, Count(chest.GetInventory(), "CopperOre"));
        }

        [Fact]
        public void AFireOnAutomaticTakesWood()
        {
            var at = new Vector3(1150f, 0f, 0f);
            Fireplace fire = Place("fire_pit", at).GetComponent<Fireplace>();
            Container chest = Chest(at + new Vector3(3f, 0f, 0f), ("Wood", 10));
            _player.m_hovering = fire.gameObject;
            Assert.Equal(new[] { "Center: $piece_firepit: automatic production on (chests within 15 m)" }, ShiftKey(KeyCode.U));
            Assert.EndsWith("\n[<color=yellow><b>Shift+U</b></color>] Automatic: <color=#6FDC5A>on</color>\n(chests within 15 m)", fire.GetHoverText());
            // Wood goes in one piece at a time while a whole piece fits.
            float fuel = fire.GetFuel();
            // 4.1 s gives room for one to three pieces of wood, depending on frame timing; the
            // fuel must rise above its starting value.
            EngineLoop.Run(4.1f);
            Assert.Empty(_world.TakeOutput());
            int taken = 10 - Count(chest.GetInventory(), "Wood");
            Assert.InRange(taken, 1, 3);
            Assert.True(fire.GetFuel() > fuel);
        }

        [Fact]
        public void AFireOfAnotherFuelIsFilledByOneUnitOnlyWhenOut()
        {
            var at = new Vector3(1170f, 0f, 0f);
            Fireplace fire = Place("fire_pit", at).GetComponent<Fireplace>();
            // The fuel item is changed on this fire only, so it burns coal instead of its usual
            // fuel.
            fire.m_fuelItem = ObjectDB.instance.GetItemPrefab("Coal").GetComponent<ItemDrop>();
            Container chest = Chest(at + new Vector3(3f, 0f, 0f), ("Coal", 10));
            _player.m_hovering = fire.gameObject;
            ShiftKey(KeyCode.U);
            // The new fire is not out, so in 4 s no coal is taken.
            EngineLoop.Run(4.1f);
            Assert.Equal(10, Count(chest.GetInventory(), "Coal"));

            // The fuel is written straight into the ZDO to leave the fire at half a unit.
            fire.m_nview.GetZDO().Set(ZDOVars.s_fuel, 0.5f);
            EngineLoop.Run(2.1f);
            // Exactly one coal is taken, and it lifts the fuel to within one unit of m_maxFuel.
            Assert.Equal(9, Count(chest.GetInventory(), "Coal"));
            Assert.True(fire.GetFuel() > fire.m_maxFuel - 1f);
        }

        // ---- building and crafting from the bag and the base ----

        /// <summary>The text of the build panel's requirement line <paramref name="index"/>.</summary>
        private static string RequirementLine(int index) =>
            Hud.instance.m_requirementItems[index].transform.Find("res_amount").GetComponent<TMPro.TMP_Text>().text;

        /// <summary>Places the selected piece where its ghost is; the piece placed goes at the end.</summary>
        private bool Build(Piece piece)
        {
            // TryPlacePiece returns no object, so the new piece is taken as the last entry of
            // Piece.s_allPieces, and only when the count grew.
            int before = Piece.s_allPieces.Count;
            bool placed = _player.TryPlacePiece(piece);
            if (Piece.s_allPieces.Count > before) _placed.Add(Piece.s_allPieces.Last().gameObject);
            return placed;
        }

        [Fact]
        public void BuildingAndCraftingTakeWhatTheInventoryLacksFromTheBaseChests()
        {
            var at = new Vector3(1300f, 0f, 0f);
            CraftingStation bench = Place("piece_workbench", at).GetComponent<CraftingStation>();
            // The chest stands 4 m from the bench, inside its range. The player's own inventory
            // holds no wood.
            Container chest = Chest(at + new Vector3(4f, 0f, 0f), ("Wood", 10), ("DeerHide", 6));
            _player.transform.position = at + new Vector3(2f, 0f, 0f);
            _player.GetInventory().AddItem(Item("Resin", 4));

            EquipHammer();
            Piece wall = ZNetScene.instance.GetPrefab("woodwall").GetComponent<Piece>();
            _player.SetSelectedPiece(wall);
            // The base's chests are looked up anew every half second.
            EngineLoop.Run(0.6f);
            // "2/10": the wall needs 2 wood, and all 10 in the base chest count as available.
            Assert.Equal("2/10", RequirementLine(0));
            Assert.True(Build(wall));
            // 10 − 2 = 8: the chest paid for the wall, because the inventory had no wood.
            Assert.Equal(8, Count(chest.GetInventory(), "Wood"));

            // Interacting with the bench opens crafting with it as the station, so the recipe's
            // requirements can be met there.
            Assert.True(bench.Interact(_player, false, false));
            Assert.True(InventoryGui.instance.SelectRecipe("RdY_BolsaPrado"));
            InventoryGui.instance.OnCraftPressed();
            // Two seconds let the craft finish before the inventories are counted.
            EngineLoop.Run(2f);
            Assert.Equal(1, Count(_player.GetInventory(), "RdY_BolsaPrado"));
            // The hide came wholly from the chest and the resin wholly from the player's
            // inventory, so each requirement is drawn from wherever it is held.
            Assert.Equal(0, Count(chest.GetInventory(), "DeerHide"));
            Assert.Equal(0, Count(_player.GetInventory(), "Resin"));
        }

        [Fact]
        public void TheCostComesFromTheInventoryThenTheBagThenTheBaseChestsOnly()
        {
            var at = new Vector3(1350f, 0f, 0f);
            Place("piece_workbench", at);
            Container chest = Chest(at + new Vector3(4f, 0f, 0f), ("FineWood", 5), ("Iron", 2));
            // This chest stands 30 m from the bench, out of the base, and holds enough to pay the
            // whole cost by itself.
            Container outside = Chest(at + new Vector3(30f, 0f, 0f), ("FineWood", 20), ("Iron", 20));
            _player.transform.position = at + new Vector3(2f, 0f, 0f);
            Inventory inventory = _player.GetInventory();
            ItemDrop.ItemData bagItem = Item("RdY_BolsaPrado");
            inventory.AddItem(bagItem);
            // The bag item is put into the Bag slot; BagStorage.Current then gives the bag's own
            // inventory.
            Assert.True(RunasDeYggdrasil.Equipment.EquipLogic.PlaceIntoSlot(_player, bagItem, inventory, RunasDeYggdrasil.Equipment.SlotKind.Bag));
            Inventory bag = RunasDeYggdrasil.Equipment.BagStorage.Current(_player);
            inventory.AddItem(Item("FineWood", 4));
            bag.AddItem(Item("FineWood", 3));

            EquipHammer();
            Piece piece = ZNetScene.instance.GetPrefab("piece_chest").GetComponent<Piece>();
            _player.SetSelectedPiece(piece);
            EngineLoop.Run(0.6f);
            // FineWood available: 4 in the inventory + 3 in the bag + 5 in the chest = 12, against
            // 10 needed. Iron: 2 available from the chest, 2 needed.
            Assert.Equal(new[] { "10/12", "2/2" }, new[] { RequirementLine(0), RequirementLine(1) });
            Assert.True(Build(piece));
            // Worked through: the inventory gives 4 and the bag 3, and the chest gives the
            // remaining 3, leaving 5 − 3 = 2. The chest's 2 iron pay for the iron.
            Assert.Equal(new[] { 0, 0, 2, 0 }, new[] { Count(inventory, "FineWood"), Count(bag, "FineWood"),
                Count(chest.GetInventory(), "FineWood"), Count(chest.GetInventory(), "Iron") });
            Assert.Equal(20, Count(outside.GetInventory(), "FineWood"));

            // Only 2 FineWood remain in the base, and the outside chest does not count, so a
            // second chest cannot be paid for.
            Assert.False(Build(piece));
            Assert.Equal(new[] { "Center: $msg_missingrequirement" }, _world.TakeOutput());
        }

        // ---- store in the base ----

        [Fact]
        public void YStoresIntoTheChestsOfTheBaseThatHoldTheItems()
        {
            var at = new Vector3(1400f, 0f, 0f);
            Place("piece_workbench", at);
            // A second bench whose range meets the first one's: the same base.
            Place("piece_workbench", at + new Vector3(35f, 0f, 0f));
            // The wood chest is 3 m from the first bench. The stone chest is 50 m out, 15 m from
            // the second bench, so it belongs to the base only through that bench.
            Container wood = Chest(at + new Vector3(3f, 0f, 0f), ("Wood", 1));
            Container stone = Chest(at + new Vector3(50f, 0f, 0f), ("Stone", 1));
            _player.transform.position = at + new Vector3(2f, 0f, 0f);
            Inventory inventory = _player.GetInventory();
            // 20 wood, 10 stone and 5 flint; no chest in the base holds flint.
            foreach (var (prefab, amount) in new[] { ("Wood", 20), ("Stone", 10), ("Flint", 5) }) inventory.AddItem(Item(prefab, amount));

            Input.Press(KeyCode.Y);
            EngineLoop.Run(1f);
            // 30 = 20 wood + 10 stone; each went to the one chest already holding that item.
            Assert.Equal(new[] { "Center: 30 item(s) stored in the base (2 chests)" }, _world.TakeOutput());
            // 1 + 20 = 21 wood and 1 + 10 = 11 stone.
            Assert.Equal(new[] { 21, 11 }, new[] { Count(wood.GetInventory(), "Wood"), Count(stone.GetInventory(), "Stone") });
            Assert.Equal(new[] { "Flint" }, inventory.GetAllItems().Select(i => i.m_dropPrefab.name));
        }

        [Fact]
        public void PlaceStacksUsesTheQuickStackWithTheBagAndYTellsWhyNothingMoved()
        {
            var at = new Vector3(1450f, 0f, 0f);
            Container chest = Chest(at + new Vector3(3f, 0f, 0f), ("Wood", 1));
            _player.transform.position = at;
            Inventory inventory = _player.GetInventory();
            ItemDrop.ItemData bagItem = Item("RdY_BolsaPrado");
            inventory.AddItem(bagItem);
            Assert.True(RunasDeYggdrasil.Equipment.EquipLogic.PlaceIntoSlot(_player, bagItem, inventory, RunasDeYggdrasil.Equipment.SlotKind.Bag));
            inventory.AddItem(Item("Wood", 5));
            RunasDeYggdrasil.Equipment.BagStorage.Current(_player).AddItem(Item("Wood", 3));
            // A store made in the last 3 s would take this one into its summary.
            EngineLoop.Run(3f);

            Assert.True(chest.Interact(_player, false, false));
            // Stacking into the open chest takes from both the inventory and the bag: 5 + 3 = 8,
            // and the chest goes from 1 to 9.
            InventoryGui.instance.OnStackAll();
            Assert.Equal(new[] { "Center: 8 item(s) stored" }, _world.TakeOutput());
            Assert.Equal(9, Count(chest.GetInventory(), "Wood"));
            InventoryGui.instance.Hide();

            // Presses Y, runs a second, and expects exactly one message; Single throws on none or
            // several.
            string PressY()
            {
                Input.Press(KeyCode.Y);
                EngineLoop.Run(1f);
                return _world.TakeOutput().Single();
            }
            Assert.Equal("Center: You are not in a base (near a workbench)", PressY());
            // A bench whose range covers the player but not the chest.
            Place("piece_workbench", at - new Vector3(18f, 0f, 0f));
            Assert.Equal("Center: This base has no chests", PressY());
            // A bench at the player's spot also covers the chest. Nothing that chest holds is left
            // to move, so the message explains why nothing was stored.
            Place("piece_workbench", at);
            Assert.Equal("Center: Nothing to store", PressY());
        }

        // ---- chests pick up from the ground ----

        [Fact]
        public void ChestsPickUpFromTheGroundWhatTheyHoldMostOf()
        {
            var at = new Vector3(1500f, 0f, 0f);
            Container few = Chest(at, ("Wood", 1));
            Container most = Chest(at + new Vector3(2f, 0f, 0f), ("Wood", 5));
            // The stone chest sits between the two wood chests. It is nearer the drop than the
            // wood chest with 1, but it holds no wood.
            Chest(at + new Vector3(1f, 0f, 0f), ("Stone", 1));
            // The player stands 10 m off.
            _player.transform.position = at + new Vector3(10f, 0f, 0f);
            // The wood drop lies 4 m from the chest with 1 wood and 2 m from the chest with 5. The
            // chest holding the most wood must take it, ending at 5 + 3 = 8.
            ItemDrop wood = ItemDrop.DropItem(Item("Wood"), 3, at + new Vector3(4f, 0f, 0f), Quaternion.identity);
            ItemDrop flint = ItemDrop.DropItem(Item("Flint"), 2, at + new Vector3(4f, 0f, 0f), Quaternion.identity);
            // Only the flint is tracked for Dispose; the wood is expected to vanish into a chest.
            _placed.Add(flint.gameObject);

            // Something on the ground lies 3 s before a chest takes it.
            EngineLoop.Run(2f);
            // Unity's == null is true once the object is destroyed, so these checks follow the
            // drop's removal.
            Assert.True(wood != null);
            EngineLoop.Run(2.5f);
            Assert.Empty(_world.TakeOutput());
            Assert.True(wood == null);
            Assert.Equal(new[] { 1, 8 }, new[] { Count(few.GetInventory(), "Wood"), Count(most.GetInventory(), "Wood") });
            // No chest holds flint: it stays.
            Assert.True(flint != null);
        }

        [Fact]
        public void AnEmptyChestWithACellReservedTakesTheItemAndRadiusZeroTurnsPickingUpOff()
        {
            var at = new Vector3(1550f, 0f, 0f);
            // An empty chest without reservations, nearer the drop than the reserved one, which
            // must still win.
            Chest(at);
            Container reserved = Chest(at + new Vector3(2f, 0f, 0f));
            // Reserves cell (2,1) of the empty chest for flint.
            ChestReservations.Toggle(reserved, new Vector2i(2, 1), Item("Flint"));
            _player.transform.position = at + new Vector3(10f, 0f, 0f);
            ItemDrop flint = ItemDrop.DropItem(Item("Flint"), 2, at + new Vector3(4f, 0f, 0f), Quaternion.identity);
            EngineLoop.Run(4.5f);
            Assert.True(flint == null);
            // The picked-up flint lands in the reserved cell, not in the first free one.
            Assert.Equal(new Vector2i(2, 1), reserved.GetInventory().GetAllItems().Single().m_gridPos);

            // The setting is shared by the whole world, so it is restored in finally. With it at
            // 0, a drop lies 4.5 s without being taken.
            float radius = Plugin.Settings.RaioColeta.Value;
            try
            {
                Plugin.Settings.RaioColeta.Value = 0f;
                flint = ItemDrop.DropItem(Item("Flint"), 2, at + new Vector3(4f, 0f, 0f), Quaternion.identity);
                _placed.Add(flint.gameObject);
                EngineLoop.Run(4.5f);
                Assert.True(flint != null);
            }
            finally { Plugin.Settings.RaioColeta.Value = radius; }
        }

        // ---- chest cell reservations ----

        [Fact]
        public void AReservedCellTakesOnlyItsItemAndIsFilledFirst()
        {
            var at = new Vector3(1600f, 0f, 0f);
            Container chest = Chest(at, ("Wood", 5));
            _player.transform.position = at + new Vector3(1f, 0f, 0f);
            Inventory inventory = _player.GetInventory();
            inventory.AddItem(Item("Stone", 4));
            InventoryGui gui = InventoryGui.instance;
            Assert.True(chest.Interact(_player, false, false));
            try
            {
                // ReserveMode is a static flag, so it is cleared in finally and never leaks into
                // other tests.
                RunasDeYggdrasil.UI.InventoryButtons.ReserveMode = true;
                ItemDrop.ItemData wood = chest.GetInventory().GetAllItems().Single();
                // With reserve mode on, selecting the wood reserves the cell it sits in.
                gui.OnSelectedItem(gui.m_containerGrid, wood, wood.m_gridPos, InventoryGrid.Modifier.Select);
                Assert.Equal(new[] { "Center: Slot reserved for $item_wood" }, _world.TakeOutput());
            }
            finally { RunasDeYggdrasil.UI.InventoryButtons.ReserveMode = false; }
            Vector2i cell = chest.GetInventory().GetAllItems().Single().m_gridPos;

            // The wood taken out, the cell stays for it: stone moved in goes elsewhere, and cannot be put on it.
            gui.OnSelectedItem(gui.m_containerGrid, chest.GetInventory().GetAllItems().Single(), cell, InventoryGrid.Modifier.Move);
            ItemDrop.ItemData stone = inventory.GetAllItems().First(i => i.m_dropPrefab.name == "Stone");
            // Split on the stone starts dragging it; the following Select tries to drop it on the
            // reserved cell, and it is refused.
            gui.OnSelectedItem(gui.m_playerGrid, stone, stone.m_gridPos, InventoryGrid.Modifier.Split);
            gui.OnSelectedItem(gui.m_containerGrid, null, cell, InventoryGrid.Modifier.Select);
            Assert.Null(chest.GetInventory().GetItemAt(cell.x, cell.y));
            // Clearing the drag item so the next Move works on the stone itself.
            gui.SetupDragItem(null, null, 1);
            // Moving the stone puts it in the chest, but in some other cell.
            gui.OnSelectedItem(gui.m_playerGrid, stone, stone.m_gridPos, InventoryGrid.Modifier.Move);
            Assert.NotEqual(cell, chest.GetInventory().GetAllItems().Single().m_gridPos);

            // The wood moved back goes to its cell, not the first free one.
            ItemDrop.ItemData back = inventory.GetAllItems().First(i => i.m_dropPrefab.name == "Wood");
            // Moving the wood back fills its reserved cell.
            gui.OnSelectedItem(gui.m_playerGrid, back, back.m_gridPos, InventoryGrid.Modifier.Move);
            Assert.Equal("Wood", chest.GetInventory().GetItemAt(cell.x, cell.y)?.m_dropPrefab.name);
            gui.Hide();
        }

        [Fact]
        public void AFullChestStillTakesTheItemOfItsReservedEmptyCell()
        {
            // A private chest, placed with the player as creator.
            Container chest = Place("piece_chest_private", new Vector3(1650f, 0f, 0f)).GetComponent<Container>();
            Inventory inventory = chest.GetInventory();
            ChestReservations.Toggle(chest, new Vector2i(0, 0), Item("Wood"));
            // The free cells are found around the reserved one.
            for (int i = 0; i < 5; i++) Assert.True(inventory.AddItem(Item("SwordIron")));
            Assert.Null(inventory.GetItemAt(0, 0));
            // With the reserved cell excluded, no slot counts as free, so (-1,-1) is returned and
            // flint is refused.
            Assert.Equal(new Vector2i(-1, -1), inventory.FindEmptySlot(true));
            Assert.False(inventory.AddItem(Item("Flint")));
            Assert.True(inventory.CanAddItem(Item("Wood", 3)));
            // Wood still fits, and all three go into the reserved cell (0,0).
            Assert.True(inventory.AddItem(Item("Wood", 3)));
            Assert.Equal(3, inventory.GetItemAt(0, 0).m_stack);
        }

        // ---- common wood only in fires ----

        [Fact]
        public void KilnsTakeNoNobleWoodAfterThePrefabsLoad()
        {
            // The prefab as it stands after ZNetScene has loaded, so the change made at load is
            // already applied.
            Smelter kiln = ZNetScene.instance.GetPrefab("charcoal_kiln").GetComponent<Smelter>();
            Assert.Equal(new[] { "Wood" }, kiln.m_conversion.Select(c => c.m_from.name));
            // The load writes one log line naming the kiln and the two wood inputs it lost.
            Assert.Contains(_world.Log, e => e.Text == "Madeira só comum no fogo: charcoal_kiln (2 madeiras nobres fora).");
        }

        [Fact]
        public void OnlyCoalMakersWithCommonWoodLoseNobleWoodAndNobleFiresBurnWood()
        {
            ItemDrop Drop(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();
            Smelter Oven(string name, params string[] from)
            {
                // The object is made inactive before AddComponent, so Unity does not run the
                // Smelter's Awake on a bare object.
                var go = new GameObject(name);
                go.SetActive(false);
                Smelter oven = go.AddComponent<Smelter>();
                oven.m_conversion = from.Select(f => new Smelter.ItemConversion { m_from = Drop(f), m_to = Drop("Coal") }).ToList();
                return oven;
            }
            // A coal maker that takes wood: four of its six inputs are expected to go, leaving
            // Wood and Resin.
            Smelter withWood = Oven("test_kiln", "Wood", "FineWood", "Blackwood", "YggdrasilWood", "RoundLog", "Resin");
            // Makes coal, but has no Wood among its inputs, so both entries stay.
            Smelter noWood = Oven("test_noblekiln", "FineWood", "RoundLog");
            // Takes wood but makes copper, not coal, so both entries stay.
            Smelter noCoal = Oven("test_smelter", "Wood", "FineWood");
            noCoal.m_conversion.ForEach(c => c.m_to = Drop("Copper"));
            // A fire burning FineWood is expected to be switched to Wood; the coal brazier keeps
            // its coal.
            Fireplace noble = new GameObject("test_fire").AddComponent<Fireplace>();
            noble.m_fuelItem = Drop("FineWood");
            Fireplace coal = new GameObject("test_brazier").AddComponent<Fireplace>();
            coal.m_fuelItem = Drop("Coal");
            var prefabs = new[] { withWood.gameObject, noWood.gameObject, noCoal.gameObject, noble.gameObject, coal.gameObject };
            ZNetScene.instance.m_prefabs.AddRange(prefabs);
            try
            {
                // Awake runs again over m_prefabs, now including the five new objects, so the
                // load-time change is applied to them.
                ZNetScene.instance.Awake();
                Assert.Equal(new[] { "Wood", "Resin" }, withWood.m_conversion.Select(c => c.m_from.name));
                Assert.Equal(2, noWood.m_conversion.Count);
                Assert.Equal(2, noCoal.m_conversion.Count);
                Assert.Equal("Wood", noble.m_fuelItem.name);
                Assert.Equal("Coal", coal.m_fuelItem.name);
                Assert.Contains(_world.Log, e => e.Text == "Madeira só comum no fogo: test_kiln (4 madeiras nobres fora), test_fire (combustível FineWood → Wood).");
            }
            finally
            {
                // The objects are removed from m_prefabs and destroyed even when an assertion
                // fails, so later loads never see them.
                foreach (GameObject go in prefabs)
                {
                    ZNetScene.instance.m_prefabs.Remove(go);
                    UnityEngine.Object.Destroy(go);
                }
            }
        }

        // ---- runas_areas and the production radius ----

        [Fact]
        public void RunasAreasShowsTheRadiusOfASmelterOnAutomatic()
        {
            var at = new Vector3(1200f, 0f, 0f);
            Smelter smelter = Place("smelter", at).GetComponent<Smelter>();
            // A second smelter that is never put on automatic, so it must get no ring.
            Smelter idle = Place("smelter", at + new Vector3(5f, 0f, 0f)).GetComponent<Smelter>();
            _player.m_hovering = smelter.gameObject;
            ShiftKey(KeyCode.U);
            // The ring is only made when the areas are shown, not when automatic production is
            // turned on.
            Assert.Null(smelter.transform.Find("RdY_RaioProducao"));
            // The command toggles a shared state, so the starting state is saved. If the areas are
            // already shown, one call hides them first, so the asserted call shows them.
            bool wasShown = WorkbenchAreas.Visible;
            try
            {
                if (wasShown) _world.Execute("runas_areas");
                Assert.Equal(new[] { "Áreas das bancadas: à mostra." }, _world.Execute("runas_areas"));
                Transform ring = smelter.transform.Find("RdY_RaioProducao");
                Assert.True(ring.gameObject.activeSelf);
                // The radius matches the 15 m named when automatic production was turned on.
                Assert.Equal(15f, ring.GetComponent<CircleProjector>().m_radius);
                Assert.Null(idle.transform.Find("RdY_RaioProducao"));
                Assert.Equal(new[] { "Áreas das bancadas: escondidas." }, _world.Execute("runas_areas"));
                // Hiding the areas deactivates the ring instead of removing it.
                Assert.False(ring.gameObject.activeSelf);
            }
            finally
            {
                // One more toggle, only if needed, puts the areas back as they were before the
                // test.
                if (WorkbenchAreas.Visible != wasShown) _world.Execute("runas_areas");
            }
        }
    }
}
