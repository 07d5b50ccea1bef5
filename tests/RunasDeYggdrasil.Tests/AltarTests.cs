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
        private readonly int _logged;
        private readonly List<Action> _restore = new List<Action>();
        private Player Player => _world.Player;
        private Inventory Inventory => _world.Player.GetInventory();

        public AltarTests(WorldFixture fixture)
        {
            _world = fixture.World;
            Reset();
            _before = new HashSet<ZNetView>(ZNetScene.instance.m_instances.Values);
            _world.TakeOutput();
            _logged = _world.Log.Count;
        }

        /// <summary>
        /// The window closed, what the test made gone, the player empty-handed at the start, options back; nothing the
        /// test did may have thrown (the engine logs what a frame's scripts throw).
        /// </summary>
        public void Dispose()
        {
            List<string> thrown = _world.Log.Skip(_logged).Where(e => e.Type == LogType.Exception || e.Type == LogType.Error)
                .Select(e => e.Text + "\n" + e.StackTrace).ToList();
            if (RuneTable.IsOpen) RuneTable.Close();
            EngineLoop.Run(0.3f);
            foreach (ZNetView view in ZNetScene.instance.m_instances.Values.Where(v => v != null && !_before.Contains(v)).ToList())
                ZNetScene.instance.Destroy(view.gameObject);
            foreach (Action restore in _restore) restore();
            Reset();
            EngineLoop.Frame();
            _world.TakeOutput();
            Assert.True(thrown.Count == 0, string.Join("\n", thrown));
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

        /// <summary>The last shown text so written (without its rich-text tags).</summary>
        private static GameObject Shown(string text) => UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>()
            .Last(t => t.isActiveAndEnabled && System.Text.RegularExpressions.Regex.Replace(t.text, "<[^<>]+>", "") == text).gameObject;

        /// <summary>Where the last shown text so written is on screen, for a click at that point ("click x,y").</summary>
        private static string At(string text) => Point(Shown(text));

        /// <summary>A click in the middle of the item's preview (the model is centred there).</summary>
        private static string Preview() => "click " + Point(GameObject.Find("Previa").transform.Find("Imagem").gameObject);

        private static string Point(GameObject go)
        {
            Vector2 p = EventSystem.ScreenCentre(go);
            return p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        // ---- pieces ----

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

        // ---- the window ----

        [Fact]
        public void WindowOpensOnUseAndClosesByEscapeDistanceOrRemoval()
        {
            Carved("ArmorIronChest", 2);
            Run("spawn SwordIron", "spawn CapeLinen", "spawn Wood 5", "interact RdY_AltarRunico");
            Assert.True(RuneTable.IsOpen);
            Assert.False(InventoryGui.IsVisible());
            Assert.Contains("Rune Altar · Level 1", Window());
            // The list: what can take runes, each under its category from the top down (the wood is left out).
            float[] heights = new[] { "Utilities", "Capes", "$item_cape_linen", "Weapons", "$item_sword_iron", "Armor", "$item_chest_iron" }
                .Select(t => EventSystem.ScreenCentre(Shown(t)).y).ToArray();
            Assert.All(heights.Zip(heights.Skip(1)), pair => Assert.True(pair.First > pair.Second));
            Assert.DoesNotContain("$item_wood", Window());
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

        [Fact]
        public void WindowClosedWhileEngravingWorksAgainWhenReopened()
        {
            GameObject altar = Altar();
            Carved("ArmorIronChest", 1);
            Run("spawn RdY_Runa_Sur_Menor", "interact RdY_AltarRunico", "click $item_chest_iron", "click Sur Lesser");
            Run(Preview());
            Run("click Engrave Runes", "click Insert");
            // Carried away while the stone falls: the window closes and nothing is engraved.
            Player.transform.position = altar.transform.position + new Vector3(6f, 0f, 0f);
            Run("wait 0.3");
            Assert.False(RuneTable.IsOpen);
            Assert.Equal(1, Count("RdY_Runa_Sur_Menor"));

            // Reopened, it answers Escape again.
            Run("interact RdY_AltarRunico", "key Escape", "wait 0.3");
            Assert.False(RuneTable.IsOpen);
        }

        // ---- engraving ----

        [Fact]
        public void RuneIsEngravedWhereTheItemIsClickedOnThePreview()
        {
            Altar();
            ItemDrop.ItemData chest = Carved("ArmorIronChest", 2);
            Run("spawn RdY_Runa_Sur_Menor 2", "interact RdY_AltarRunico", "click $item_chest_iron", "click Sur Lesser");
            Assert.Contains(Texts.T("runas_mesa_pick_place"), Window());

            // A click on the item's model on the preview fixes the rune's place on its surface.
            Run(Preview());
            Assert.Contains(Texts.T("runas_mesa_ready_more"), Window());
            Run("click Engrave Runes");
            Assert.Contains("Insert Sur Lesser into socket 1 of $item_chest_iron? | Runes can never be removed.", Window());

            Assert.Contains("Center: Lesser Sur Rune inserted into $item_chest_iron.", Run("click Insert", "wait 3"));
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
            // Each rune is chosen and set on the sword's model; choosing the next queues the one before.
            Run("spawn RdY_Runa_Tyr_Menor", "interact RdY_AltarRunico", "click $item_sword_iron", "click Tyr Lesser");
            Run(Preview());
            Run("click Val Lesser");
            Run(Preview());
            Run("click Engrave Runes");
            Assert.Contains("Engrave Tyr Lesser, Val Lesser on $item_sword_iron? |  | Completes the runeword Skalmöld.", Window());

            Assert.Contains(Center("runas_msg_word", "Skalmöld"), Run("click Insert", "wait 3"));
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

        // ---- the chisel ----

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

        // ---- enhancement ----

        [Fact]
        public void EnhancementsRaiseTheItemUpToPlusFiveForVolatileEitr()
        {
            Altar();
            ItemDrop.ItemData sword = Carved("SwordIron", 1);
            Run("spawn RdY_AprimVolund 6", "spawn " + Enhancements.EitrPrefab + " 80", "interact RdY_AltarRunico", "click $item_sword_iron",
                "click Enhancement");
            for (int i = 0; i < 6; i++) Run("click Völund's Whetstone");
            // The sixth is refused: five levels at most, each costing its level times the step (5 + 10 + … + 25).
            Assert.Contains("Völund's Whetstone ×5 → +5. Cost: 75 Volatile Eitr (you have 80).", Window());

            Assert.Contains(Center("runas_mesa_enh_applied_many", "$item_sword_iron", 5, 5), Run("click Enhance", "wait 2"));
            Assert.Equal(5, Enhancements.TotalLevel(sword));
            Assert.Equal(5, Count(Enhancements.EitrPrefab));
            Assert.Equal(1, Count("RdY_AprimVolund"));
            Assert.Contains(Texts.T("runas_mesa_enh_max", 5), Window());
            Assert.Contains(Run("ui"), l => l.StartsWith("button \"Enhance\"") && l.EndsWith("(not interactable)"));
        }

        // ---- extraction ----

        [Fact]
        public void TrophiesAreExtractedIntoVolatileEitrByTheirValue()
        {
            Set(Plugin.Settings.AltarExtracaoChefe, 12);
            Altar();
            Run("spawn TrophyWolf 3", "spawn TrophyEikthyr", "interact RdY_AltarRunico", "click Extraction");
            Run("click " + At("$item_trophy_wolf"), "click " + At("$item_trophy_wolf"), "click " + At("$item_trophy_eikthyr"));
            // A Mountain trophy gives its biome plus one (4), a boss trophy the configured value.
            Assert.Contains("Total: 20", Window());

            Assert.Contains("Center: Extracted 20 Volatile Eitr from 3 trophies.", Run("click Extract", "wait 1"));
            Assert.Equal(20, Count(Enhancements.EitrPrefab));
            Assert.Equal(1, Count("TrophyWolf"));
            Assert.Equal(0, Count("TrophyEikthyr"));
        }

        // ---- restoration and combination ----

        [Fact]
        public void WornItemsAreRestoredAndThreeOfATierCombineIntoTheNext()
        {
            Altar();
            Run("spawn RdY_AprimVolundDeteriorado", "spawn " + Enhancements.EitrPrefab + " 5", "spawn Flint 5", "spawn RdY_AprimVolund 2",
                "spawn RdY_Runa_Sur_Menor 3", "interact RdY_AltarRunico", "click Restoration");
            // The worn item comes first and the Meadows material is the one at hand.
            Assert.Contains(Center("runas_res_done_one", "Völund's Whetstone"), Run("click Restore", "wait 1"));
            Assert.Equal(3, Count("RdY_AprimVolund"));
            Assert.Equal(0, Count("RdY_AprimVolundDeteriorado") + Count(Enhancements.EitrPrefab) + Count("Flint"));

            // Three restored of a tier become one of the next.
            Run("click " + At("Völund's Whetstone"));
            Assert.Contains(Center("runas_res_done_one", Texts.T(Enhancements.NameToken(EnhancementKind.Volund, 1))), Run("click Combine", "wait 1"));
            Assert.Equal(0, Count("RdY_AprimVolund"));
            Assert.Equal(1, Count(Enhancements.PrefabOf(EnhancementKind.Volund, false, 1)));

            // Three Lesser runes become a Common one.
            Run("click " + At("Sur Lesser"));
            Assert.Contains(Center("runas_res_done_one", "Sur Common"), Run("click Combine", "wait 1"));
            Assert.Equal(0, Count("RdY_Runa_Sur_Menor"));
            Assert.Equal(1, Count("RdY_Runa_Sur_Comum"));
        }

        // ---- reforge ----

        [Fact]
        public void ReforgeWithAnActiveArkRerollsSocketsForVolatileOrRefinedEitr()
        {
            // The roll always gives 2 sockets to a large item.
            Set(Plugin.Settings.PesosGrande, "0,1,0,0,0,0");
            GameObject altar = Altar();
            Extension(AltarExtensions.ArkPrefab, altar, 1.5f);
            ItemDrop.ItemData chest = Carved("ArmorIronChest", 1);
            int max = ItemClassifier.MaxSockets(ItemClassifier.Classify(chest), chest);
            int volatileCost = Plugin.Settings.ReforjaVolatilPequeno.Value, refinedCost = Plugin.Settings.ReforjaRefinadoPequeno.Value;
            Run("spawn " + Enhancements.EitrPrefab + " " + volatileCost, "spawn Eitr " + refinedCost, "interact RdY_AltarRunico", "click Reforge");
            Assert.Contains(Texts.T("runas_ref_current", 1, max), Window());

            Assert.Contains(Center("runas_ref_up", "$item_chest_iron", 1, 2), Run("click Reforja/Area/Botao"));
            Assert.Equal(2, SocketData.GetSocketCount(chest));
            Assert.Equal(0, Count(Enhancements.EitrPrefab));

            // Refined Eitr, chosen in the fuel list, pays for the next.
            Run("click Volatile Eitr", "click $item_eitr");
            Assert.Contains(Center("runas_ref_same", "$item_chest_iron", 2), Run("click Reforja/Area/Botao"));
            Assert.Equal(0, Count("Eitr"));
            // The fuel chosen is kept between openings: back to the first.
            Run("click $item_eitr", "click Volatile Eitr");
        }

        // ---- storage ----

        [Fact]
        public void VaultKeepsWhatIsStoredAcrossReopeningUpToItsCapacity()
        {
            Set(Plugin.Settings.ArmazemCapacidade, 100);
            GameObject altar = Altar();
            Extension(AltarExtensions.VaultPrefab, altar, 1.5f);
            Run("spawn TrophyWolf 102", "interact RdY_AltarRunico", "click Storage");
            Assert.Contains(Center("runas_sto_stored", 100), Run("click Store all"));
            Assert.Equal(2, Count("TrophyWolf"));
            Assert.Contains(Center("runas_sto_full", "100"), Run("click Store all"));

            Run("key Escape", "wait 0.3");
            Assert.False(RuneTable.IsOpen);
            Run("interact RdY_AltarRunico", "click Storage");
            Assert.Contains("×100", Window());
            // A click takes one out, a right click puts one in.
            Run("click " + At("$item_trophy_wolf"));
            Assert.Equal(3, Count("TrophyWolf"));
            Run("click " + At("$item_trophy_wolf") + " right");
            Assert.Equal(2, Count("TrophyWolf"));
            Assert.Equal(100, VaultStorage.Of(altar.GetComponent<CraftingStation>()).Get("TrophyWolf"));
        }

        // ---- the sealed vault ----

        [Fact]
        public void VaultWithContentsIsSealedCarriedRebuiltAndReactivated()
        {
            GameObject altar = Altar();
            GameObject vault = Extension(AltarExtensions.VaultPrefab, altar, 1.5f);
            CraftingStation station = altar.GetComponent<CraftingStation>();
            VaultStorage.Of(station).Add("TrophyWolf", 3);
            string id = vault.GetComponent<ZNetView>().GetZDO().GetString(SealedVaultGuard.ZdoIdKey, "");
            Assert.NotEqual("", id);

            // Taken down with the hammer, it leaves the sealed item with what it held.
            List<string> removed = Run("spawn Hammer", "equip Hammer", "interact " + AltarExtensions.VaultPrefab, "key Remove");
            Assert.Contains(Center("runas_cofre_sealed_move"), removed);
            Assert.Contains(removed, l => l.StartsWith("ground + RdY_CofreSeladoItem"));
            List<string> carried = Run("interact " + SealedVault.SealedItem);
            Assert.Contains(carried, l => l.StartsWith("inventory + RdY_CofreSeladoItem"));
            Assert.Equal(id, Item(SealedVault.SealedItem).m_customData[SealedVaultGuard.ItemIdKey]);

            List<string> placed = Run("place " + SealedVault.SealedPiece);
            Assert.Contains(placed, l => l.StartsWith("placed RdY_CofreRunicoSelado at"));
            Assert.Null(Item(SealedVault.SealedItem));

            // Held for its ten seconds, it comes back as a working vault with everything.
            List<string> held = Run("unequip Hammer", "interact " + SealedVault.SealedPiece + " 10.5", "wait 0.5");
            Assert.Contains("hover: Sealed Runic Vault | [<color=yellow><b>$KEY_Use</b></color>] Hold to reactivate (10 s)", held);
            Assert.Contains(Center("runas_cofre_reactivated"), held);
            VaultStorage back = VaultStorage.Of(station);
            Assert.NotNull(back);
            Assert.Equal(3, back.Get("TrophyWolf"));

            // A sealed item whose vault is still in the world is a copy: the guard takes it at the next spawn.
            ItemDrop.ItemData copy = ObjectDB.instance.GetItemPrefab(SealedVault.SealedItem).GetComponent<ItemDrop>().m_itemData.Clone();
            copy.m_dropPrefab = ObjectDB.instance.GetItemPrefab(SealedVault.SealedItem);
            copy.m_customData[SealedVaultGuard.ItemIdKey] = id;
            Assert.True(Inventory.AddItem(copy));
            Player.OnSpawned();
            EngineLoop.Frame();
            Assert.Null(Item(SealedVault.SealedItem));
        }

        // ---- help and texts ----

        [Fact]
        public void HelpExplainsTheViewInFrontAndTextsAreShownInBothLanguages()
        {
            GameObject altar = Altar();
            Extension(AltarExtensions.ArkPrefab, altar, 1.5f);
            Extension(AltarExtensions.VaultPrefab, altar, -1.5f);
            Carved("SwordIron", 0);
            Run("spawn " + ModItems.ChiselPrefab, "spawn TrophyWolf", "spawn RdY_AprimVolundDeteriorado");
            var seen = new List<string>();
            // Each step is a line typed, or the help button clicked (where it is when the step comes).
            void Look(params string[] steps)
            {
                foreach (string step in steps) Run(step == "?" ? Help() : step);
                seen.AddRange(Window());
            }

            Run("interact RdY_AltarRunico");
            Run(Help());
            Assert.Contains(Texts.T("runas_help_Items"), Window());
            Run("key Escape");
            Assert.DoesNotContain(Texts.T("runas_help_Items"), Window());
            foreach (string tab in new[] { "Extraction", "Restoration", "Reforge", "Storage" })
            {
                Run("click " + tab);
                Run(Help());
                Assert.Contains(Texts.T("runas_help_" + tab), Window());
                Run(Help());
            }

            // Every view of the window, in each language (the window is built anew in a new game session, as here).
            _restore.Add(() =>
            {
                Localization.instance.SetLanguage("English");
                UnityEngine.Object.Destroy(GameObject.Find("GUI/RdY_AltarRunico"));
            });
            foreach (string language in new[] { "Portuguese_Brazilian", "English" })
            {
                while (RuneTable.IsOpen) Run("key Escape", "wait 0.3");
                Localization.instance.SetLanguage(language);
                UnityEngine.Object.Destroy(GameObject.Find("GUI/RdY_AltarRunico"));
                EngineLoop.Frame();
                Look("interact RdY_AltarRunico", "?");
                Look("?", "click $item_sword_iron", "?");
                Look("?", "key Escape", "click " + TabName("runas_mesa_tab_enhance"), "?");
                foreach (string tab in new[] { "runas_mesa_tab_extract", "runas_mesa_tab_restore", "runas_mesa_tab_reforge", "runas_mesa_tab_storage" })
                    Look("?", "click " + TabName(tab), "?");
                Look("?", "click " + TabName("runas_sto_tab_materials"));
            }
            Assert.Contains("Altar Rúnico · Nível 3", seen);
            Assert.Contains("Como o altar funciona", seen);
            Assert.Contains("Rune Altar · Level 3", seen);
            Assert.Empty(seen.Where(t => t.Contains("runas_")).Distinct());
        }

        private static string TabName(string token) => Localization.instance.Localize("$" + token);

        /// <summary>A click on the window's help button (the "?" by its close button).</summary>
        private static string Help() => "click " + Point(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>()
            .Single(t => t.isActiveAndEnabled && t.text == "?" && t.transform.parent.parent.name == "RdY_Lugar").gameObject);

        // ---- sounds ----

        [Fact]
        public void AnAltarActionMakesItsSoundAtTheAltar()
        {
            GameObject altar = Altar();
            Run("spawn TrophyWolf", "interact RdY_AltarRunico", "click Extraction");
            Run("click " + At("$item_trophy_wolf"), "click Extract");
            // Extraction sounds as the mage table's crafting does, where the altar stands.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<ZSFX>(),
                s => s.name == "sfx_gui_craftitem_magetable(Clone)" && s.transform.position == altar.transform.position);
        }
    }
}
