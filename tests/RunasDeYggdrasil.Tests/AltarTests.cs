// The Rune Altar in the running world: its pieces, its window and each of the window's jobs, driven as a player would.
using System;
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using RunasDeYggdrasil.Text;
using RunasDeYggdrasil.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    [Collection("World")]
    public class AltarTests : IDisposable
    {
        private readonly World _world;
        private readonly HashSet<ZNetView> _before;
        private readonly List<Action> _restore = new List<Action>();
        private Player Player => _world.Player;
        private Inventory Inventory => _world.Player.GetInventory();

        public AltarTests(WorldFixture fixture)
        {
            _world = fixture.World;
            Reset();
            _before = new HashSet<ZNetView>(ZNetScene.instance.m_instances.Values);
            _world.TakeOutput();
        }

        /// <summary>The window closed, what the test made gone, the player empty-handed at the start, options back.</summary>
        public void Dispose()
        {
            if (RuneTable.IsOpen) RuneTable.Close();
            EngineLoop.Run(0.3f);
            foreach (ZNetView view in ZNetScene.instance.m_instances.Values.Where(v => v != null && !_before.Contains(v)).ToList())
                ZNetScene.instance.Destroy(view.gameObject);
            foreach (Action restore in _restore) restore();
            Reset();
            EngineLoop.Frame();
            _world.TakeOutput();
        }

        private void Reset()
        {
            InventoryGui.instance.Hide();
            Player.UnequipAllItems();
            Inventory.RemoveAll();
            Player.SetupEquipment();
            Player.m_noPlacementCost = false;
            Player.transform.position = Vector3.zero;
            Player.transform.rotation = Quaternion.identity;
        }

        /// <summary>Sets a mod option for this test; Dispose puts the old value back.</summary>
        private void Set<T>(BepInEx.Configuration.ConfigEntry<T> option, T value)
        {
            T old = option.Value;
            _restore.Add(() => option.Value = old);
            option.Value = value;
        }

        /// <summary>Runs the lines as typed at the game's prompt; what they printed.</summary>
        private List<string> Run(params string[] lines) => lines.SelectMany(_world.Execute).ToList();

        /// <summary>The altar's window texts on screen (as the verb ui lists them), without their rich-text tags.</summary>
        private List<string> Window() => Run("ui").Where(l => l.StartsWith("text GUI/RdY_AltarRunico/"))
            .Select(l => System.Text.RegularExpressions.Regex.Replace(l.Substring(l.IndexOf(": ", StringComparison.Ordinal) + 2), "<[^<>]+>", ""))
            .ToList();

        private static string Center(string token, params object[] args) => "Center: " + Texts.T(token, args);

        private ItemDrop.ItemData Item(string prefab) => Inventory.GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == prefab);

        private int Count(string prefab) => Inventory.GetAllItems().Where(i => i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);

        /// <summary>An item spawned into the inventory, carved with that many sockets.</summary>
        private ItemDrop.ItemData Carved(string prefab, int sockets)
        {
            Run("spawn " + prefab);
            ItemDrop.ItemData item = Item(prefab);
            SocketData.SetSocketCount(item, sockets);
            return item;
        }

        /// <summary>A piece built in the world (not by the player), at a place.</summary>
        private static GameObject Build(string prefab, Vector3 at) => ZNetScene.instance.CreateObject(prefab, at, Quaternion.identity);

        /// <summary>The altar, built at the place in front of the player (2 m ahead of the start).</summary>
        private static GameObject Altar() => Build(AltarPiece.Prefab, new Vector3(0f, 0f, 2f));

        /// <summary>An extension of the altar, built beside it and already activated.</summary>
        private static GameObject Extension(string prefab, GameObject altar, float side)
        {
            GameObject extension = Build(prefab, altar.transform.position + new Vector3(side, 0f, 0f));
            extension.GetComponent<ZNetView>().GetZDO().Set(AltarExtensions.ActiveKey, true);
            EngineLoop.Frame();
            return extension;
        }

        /// <summary>Where the last shown text so written is on screen, for a click at that point ("click x,y").</summary>
        private static string At(string text)
        {
            TMPro.TMP_Text shown = UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>()
                .Last(t => t.isActiveAndEnabled && System.Text.RegularExpressions.Regex.Replace(t.text, "<[^<>]+>", "") == text);
            return Point(shown.gameObject);
        }

        private static string Point(GameObject go)
        {
            Vector2 p = EventSystem.ScreenCentre(go);
            return p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        // ---- 1. pieces ----

        [Fact]
        public void AltarAndExtensionsAreBuiltAndCountOnceActivated()
        {
            PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            string Costs(string prefab)
            {
                Piece piece = hammer.m_pieces.Single(p => p.name == prefab).GetComponent<Piece>();
                return piece.m_craftingStation.name + ": " + string.Join(", ", piece.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount));
            }
            Assert.Equal("piece_workbench: Stone 10, Wood 5, Flint 3", Costs(AltarPiece.Prefab));
            Assert.Equal("RdY_AltarRunico: RdY_ArcaSindriItem 1", Costs(AltarExtensions.ArkPrefab));
            Assert.Equal("RdY_AltarRunico: RdY_CofreRunicoItem 1", Costs(AltarExtensions.VaultPrefab));

            List<string> built = Run("spawn Hammer", "spawn Wood 15", "spawn Stone 10", "spawn Flint 3", "place piece_workbench",
                "place RdY_AltarRunico", "spawn RdY_ArcaSindriItem", "place RdY_ArcaSindri");
            Assert.Contains(built, l => l.StartsWith("placed RdY_AltarRunico at"));
            Assert.Contains(built, l => l.StartsWith("placed RdY_ArcaSindri at"));
            Assert.Equal(new[] { "Hammer" }, Inventory.GetAllItems().Select(i => i.m_dropPrefab.name));

            CraftingStation altar = CraftingStation.m_allStations.Single(s => AltarPiece.IsAltar(s));
            EngineLoop.Frame();
            Assert.Equal(1, altar.GetLevel());
            List<string> activated = Run("unequip Hammer", "interact RdY_ArcaSindri");
            Assert.Contains("hover: Ark of Sindri | [<color=yellow><b>$KEY_Use</b></color>] Activate", activated);
            Assert.Contains(Center("runas_arca_activated"), activated);
            Assert.Equal(2, altar.GetLevel());
            // Active, it shows no activation line and a second use does nothing.
            Assert.Equal(new[] { "hover: Ark of Sindri" }, Run("interact RdY_ArcaSindri"));
        }

        [Fact]
        public void ArkIsPlacedOnTheAltarsShelfPoint()
        {
            // The mod's model gives the altar its shelf points and colliders and the ark its own point; the placeholder
            // pieces here have none, so the test gives them what the model would.
            GameObject arkPrefab = ZNetScene.instance.GetPrefab(AltarExtensions.ArkPrefab);
            var own = new GameObject("snappoint_Base");
            own.transform.SetParent(arkPrefab.transform, false);
            own.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            _restore.Add(() => UnityEngine.Object.DestroyImmediate(own));

            Vector3 ghost = Player.transform.position + Player.transform.forward * 2f;
            GameObject altar = Build(AltarPiece.Prefab, ghost + new Vector3(0f, 0f, 0.3f));
            altar.layer = LayerMask.NameToLayer("piece");
            altar.AddComponent<BoxCollider>();
            var shelf = new GameObject("snappoint_Arca");
            shelf.transform.SetParent(altar.transform, false);
            shelf.transform.localPosition = new Vector3(0.2f, 0.6f, -0.2f);
            EngineLoop.Frame();

            Assert.Contains("placed RdY_ArcaSindri at (0.2, 0.1, 2.1)", Run("spawn Hammer", "spawn RdY_ArcaSindriItem", "place RdY_ArcaSindri"));
        }

        // ---- 2. the window ----

        [Fact]
        public void WindowOpensOnUseAndClosesByEscapeDistanceOrRemoval()
        {
            Carved("ArmorIronChest", 2);
            Run("interact RdY_AltarRunico");
            Assert.True(RuneTable.IsOpen);
            Assert.False(InventoryGui.IsVisible());
            Assert.Contains("Rune Altar · Level 1", Window());
            Assert.False(Player.TakeInput());
            Assert.False(Player.GetComponent<PlayerController>().TakeInput());

            // Escape closes the innermost layer first: the help, then the item back to the list, then the window.
            Run("click ?");
            Assert.Contains("How the altar works", Window());
            Run("key Escape");
            Assert.DoesNotContain("How the altar works", Window());
            Run("click $item_chest_iron");
            Assert.Contains("<  All items", Window());
            Run("key Escape");
            Assert.Contains("Choose an item", Window());
            Run("key Escape", "wait 0.3");
            Assert.False(RuneTable.IsOpen);
            Assert.True(Player.TakeInput());

            // The player's keys do not move it while the window is open; carried away from the altar, it closes.
            GameObject altar = ZNetScene.instance.m_instances.Values.First(v => v.name.StartsWith(AltarPiece.Prefab)).gameObject;
            Run("interact RdY_AltarRunico");
            Player.transform.position = altar.transform.position + new Vector3(5f, 0f, 0f);
            Run("wait 0.3");
            Assert.True(RuneTable.IsOpen);
            Player.transform.position = altar.transform.position + new Vector3(6f, 0f, 0f);
            Run("wait 0.3");
            Assert.False(RuneTable.IsOpen);

            // So does the altar's removal.
            Run("interact RdY_AltarRunico");
            Assert.True(RuneTable.IsOpen);
            ZNetScene.instance.Destroy(altar);
            Run("wait 0.3");
            Assert.False(RuneTable.IsOpen);
        }

        // ---- 3. engraving ----

        [Fact]
        public void RuneIsEngravedWhereTheItemIsClickedOnThePreview()
        {
            Altar();
            ItemDrop.ItemData chest = Carved("ArmorIronChest", 2);
            Run("spawn RdY_Runa_Sur_Menor 2", "interact RdY_AltarRunico", "click $item_chest_iron", "click Sur Lesser");
            Assert.Contains(Texts.T("runas_mesa_pick_place"), Window());

            // A click on the item's model on the preview fixes the rune's place on its surface.
            Run("click " + Point(GameObject.Find("Previa").transform.Find("Imagem").gameObject));
            Assert.Contains(Texts.T("runas_mesa_ready_more"), Window());
            Run("click Engrave Runes");
            Assert.Contains("Insert Sur Lesser into socket 1 of $item_chest_iron? | Runes can never be removed.", Window());

            Assert.Contains("Center: Lesser Sur Rune inserted into $item_chest_iron.", Run("click Insert", "wait 1"));
            Assert.Equal(1, Count("RdY_Runa_Sur_Menor"));
            Assert.Equal(new[] { "Sur:0", "" }, SocketData.GetRunes(chest));
            Assert.True(RunePlacement.TryGet(chest, 0, out RunePlacement place));
            // On the placeholder box's face, half a metre from its centre.
            Assert.InRange(Mathf.Max(Mathf.Abs(place.Pos.x), Mathf.Abs(place.Pos.y), Mathf.Abs(place.Pos.z)), 0.45f, 0.55f);
        }

        [Fact]
        public void QueuedRunesFromInventoryAndVaultCompleteARuneword()
        {
            GameObject altar = Altar();
            GameObject vault = Extension(AltarExtensions.VaultPrefab, altar, 1.5f);
            VaultStorage storage = VaultStorage.Of(altar.GetComponent<CraftingStation>());
            storage.Add("RdY_Runa_Val_Menor", 1);
            ItemDrop.ItemData sword = Carved("SwordIron", 2);
            Run("spawn RdY_Runa_Tyr_Menor", "interact RdY_AltarRunico", "click $item_sword_iron", "click Tyr Lesser", "click Val Lesser",
                "click Engrave Runes");
            Assert.Contains("Engrave Tyr Lesser, Val Lesser on $item_sword_iron? |  | Completes the runeword Skalmöld.", Window());

            Assert.Contains(Center("runas_msg_word", "Skalmöld"), Run("click Insert", "wait 1"));
            Assert.Equal("Skalmold", RuneInsertion.GetRuneword(sword));
            Assert.Equal(0, Count("RdY_Runa_Tyr_Menor") + Count("RdY_Runa_Val_Menor") + storage.Get("RdY_Runa_Val_Menor"));
        }

        [Fact]
        public void EngravingRefusesAFullItemAForeignRuneAndNoRuneChosen()
        {
            Altar();
            ItemDrop.ItemData sword = Carved("SwordIron", 1);
            SocketData.SetRune(sword, 0, "Bal:0");
            Carved("ArmorIronChest", 2);
            Run("spawn RdY_Runa_Bal_Menor", "interact RdY_AltarRunico", "click $item_sword_iron");
            Assert.Contains(Texts.T("runas_mesa_full"), Window());
            Assert.Contains(Run("ui"), l => l.StartsWith("button \"Engrave Runes\"") && l.EndsWith("(not interactable)"));

            Run("click All items", "click $item_chest_iron");
            Assert.Contains("Doesn't fit this item: Weapons only.", Window());
            Assert.Contains(Run("ui"), l => l.StartsWith("button \"Bál Lesser\"") && l.EndsWith("(not interactable)"));
            Run("click Engrave Runes");
            Assert.Contains(Texts.T("runas_ui_choose_rune"), Window());
            Assert.DoesNotContain(Window(), t => t.Contains("Runes can never be removed."));
            Assert.Equal(1, Count("RdY_Runa_Bal_Menor"));
        }

        // ---- 4. the chisel ----

        [Fact]
        public void ChiselOverlayCarvesASocketlessItemAndSpendsTheChisel()
        {
            Altar();
            ItemDrop.ItemData sword = Carved("SwordIron", 0);
            Run("spawn " + ModItems.ChiselPrefab, "interact RdY_AltarRunico", "click $item_sword_iron");
            Assert.Contains("Carve sockets into $item_sword_iron", Window());

            List<string> carved = Run("click " + At("Carve Sockets"));
            int sockets = SocketData.GetSocketCount(sword);
            Assert.InRange(sockets, 1, ItemClassifier.MaxSockets(ItemClassifier.Classify(sword), sword));
            Assert.Contains(sockets == 1 ? Center("runas_msg_done_one", "$item_sword_iron") : Center("runas_msg_done", "$item_sword_iron", sockets), carved);
            Assert.Equal(0, Count(ModItems.ChiselPrefab));
            Run("wait 3");
            Assert.DoesNotContain("Carve sockets into $item_sword_iron", Window());
            Assert.Contains("Engrave Runes", Window());
        }
    }
}
