// The mod's console commands, typed into the game's console of the running world.
using System.IO;
using System.Linq;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// Shares the running world with the other "World" tests; each test leaves the player, the
    /// admin role and the objects it creates as it found them.
    /// </summary>
    [Collection("World")]
    public class ConsoleCommandTests
    {
        private readonly WorldFixture _fixture;
        /// <summary>
        /// The same World as the fixture's, kept so console lines can be run without going through
        /// the fixture.
        /// </summary>
        private readonly World _world;

        public ConsoleCommandTests(WorldFixture fixture)
        {
            _fixture = fixture;
            _world = fixture.World;
        }

        /// <summary>
        /// Path of an entry under BepInEx inside the fixture's folder.
        /// </summary>
        private string Bep(string name) => Path.Combine(_fixture.Folder, "BepInEx", name);

        /// <summary>Runs the line with the local player gone (the command is typed outside a world).</summary>
        private System.Collections.Generic.List<string> WithoutPlayer(string line)
        {
            // The finally block gives the world's player back even when Execute throws, so later
            // tests still have one.
            Player.m_localPlayer = null;
            try { return _world.Execute(line); }
            finally { Player.m_localPlayer = _world.Player; }
        }

        /// <summary>Runs the line while the local player is not an admin (this process is not the server).</summary>
        private System.Collections.Generic.List<string> AsNonAdmin(string line)
        {
            // Admin status is tested by turning off the server role; it is switched back on in the
            // finally block.
            ZNet.instance.m_isServer = false;
            try { return _world.Execute(line); }
            finally { ZNet.instance.m_isServer = true; }
        }

        [Fact]
        public void Runas()
        {
            // With default settings the command prints four lines: version, source and admin
            // status, the three strengths, the repeat rule, and the global cap.
            var output = _world.Execute("runas");
            Assert.Equal(new[]
            {
                "Runas de Yggdrasil 0.1.1 | configuração: local | admin: sim",
                "Forças: Menor +5% | Comum +10% | Superior +25%",
                "Repetição: 3 com valor cheio, depois ×0.5 a cada runa",
                "Teto global: desligado (4 Superiores por runa)"
            }, output);
            // An extra word after the command changes nothing, and outside the server role only
            // the admin part of the first line differs.
            Assert.StartsWith("Runas de Yggdrasil 0.1.1 | configuração: local | admin: não", AsNonAdmin("runas x").First());
        }

        [Fact]
        public void RunasPontos()
        {
            // Without a player the command stops at the world check.
            Assert.Equal(new[] { "Entre num mundo antes de usar este comando." }, WithoutPlayer("runas_pontos"));
            // The same command gets two different answers, so the second call depends on what the
            // first one left behind.
            Assert.Equal(new[] { "Sem bolsa com alça equipada." }, _world.Execute("runas_pontos"));
            Assert.Equal(new[] { "Janela dos pontos fechada." }, _world.Execute("runas_pontos"));
        }

        [Fact]
        public void RunasBauArmaduras()
        {
            // Outside the server role the chest command is refused before anything is spawned.
            Assert.Equal(new[] { "Só administradores podem usar este comando." }, AsNonAdmin("runas_bau_armaduras bolsas"));
            int before = Object.FindObjectsOfType<Container>().Length;
            // "bolsas" fills one chest with 7 items.
            Assert.Equal(new[] { "7 itens em 1 baú(s)." }, _world.Execute("runas_bau_armaduras bolsas"));
            Container chest = Object.FindObjectsOfType<Container>().Last();
            // Exactly one container was added by the command.
            Assert.Equal(before + 1, Object.FindObjectsOfType<Container>().Length);
            // The chest holds one of each bag prefab and nothing else; both lists are sorted, so
            // the order in the chest is not checked.
            Assert.Equal(Bags.Prefabs.OrderBy(n => n), chest.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name).OrderBy(n => n));
            // An unknown argument gives the curated armours: 28 pieces, 18 to a chest.
            Assert.Equal(new[] { "28 itens em 2 baú(s)." }, _world.Execute("runas_bau_armaduras armaduras"));
        }

        [Fact]
        public void RunasExportarArmaduras()
        {
            // Starting the export with 0.1 (seconds per piece) prints nothing at once; its lines
            // come while the engine runs.
            Assert.Empty(_world.Execute("runas_exportar_armaduras 0.1"));
            // A second call while the first export is still going is refused.
            Assert.Equal(new[] { "A exportação já está em andamento." }, _world.Execute("runas_exportar_armaduras"));
            // Ten seconds of engine time lets the export finish; TakeOutput then collects
            // everything printed meanwhile.
            EngineLoop.Run(10f);
            var output = _world.TakeOutput();
            // The expected count is every chest, legs or shoulder item known to ObjectDB.
            int armours = ObjectDB.instance.m_items.Select(i => i.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType)
                .Count(t => t is ItemDrop.ItemData.ItemType.Chest or ItemDrop.ItemData.ItemType.Legs or ItemDrop.ItemData.ItemType.Shoulder);
            string dir = Bep("rdy_armaduras");
            // The first line gives the count, the seconds per piece and the folder; the last line
            // starts with the same count and folder.
            Assert.Equal("Exportando " + armours + " peças, 0.1 s cada, em " + dir, output.First());
            Assert.StartsWith("Pronto: " + armours + " peças em " + dir, output.Last());
            // The folder holds numbered per-piece files and an index that names each item.
            Assert.True(File.Exists(Path.Combine(dir, "corpo_1.json")));
            Assert.Contains("\"item\":\"ArmorIronChest\"", File.ReadAllText(Path.Combine(dir, "indice.json")));
        }

        [Fact]
        public void RunasExportarCorpo()
        {
            Assert.Equal(new[] { "Entre num mundo antes de usar este comando." }, WithoutPlayer("runas_exportar_corpo"));
            string path = Path.Combine(_fixture.Folder, "meu corpo.json");
            // Everything after the command name is the path, spaces included; the reply counts
            // meshes and bones.
            Assert.Equal(new[] { "1 malhas e 0 ossos gravados em " + path }, _world.Execute("runas_exportar_corpo " + path));
            // The written file is JSON that starts with its format number, 2.
            Assert.StartsWith("{\"format\":2,", File.ReadAllText(path));
        }

        [Fact]
        public void RunasExportarMateriais()
        {
            // No model of the mod asks for a game material (its model bundle is not shipped), so none is written.
            string dir = Path.Combine(_fixture.Folder, "minha pasta");
            // The folder is created even when there is nothing to write into it.
            Assert.Equal(new[] { "0 materiais gravados em " + dir }, _world.Execute("runas_exportar_materiais " + dir));
            Assert.True(Directory.Exists(dir));
        }

        [Fact]
        public void RunasLiberarEspacos()
        {
            Assert.Equal(new[] { "Entre num mundo antes de usar este comando." }, WithoutPlayer("runas_liberar_espacos"));
            Inventory inventory = _world.Player.GetInventory();
            // A cape item is cloned from its prefab's data and given its drop prefab, as a real
            // inventory item would have.
            ItemDrop cape = ObjectDB.instance.GetItemPrefab("CapeLinen").GetComponent<ItemDrop>();
            ItemDrop.ItemData item = cape.m_itemData.Clone();
            item.m_dropPrefab = cape.gameObject;
            Assert.True(inventory.AddItem(item));
            // The cape is put straight into the mod's cape slot, and the next line checks that it
            // sits there.
            Assert.True(EquipLogic.PlaceIntoSlot(_world.Player, item, inventory, SlotKind.Cape));
            Assert.Same(item, EquipSlots.ItemIn(inventory, SlotKind.Cape));

            // The command moves the one slotted item back into the inventory.
            Assert.Equal(new[] { "1 itens levados para o inventário." }, _world.Execute("runas_liberar_espacos"));
            Assert.Null(EquipSlots.ItemIn(inventory, SlotKind.Cape));
            // The cape now lies on a row below the inventory's height, among the ordinary cells.
            Assert.True(item.m_gridPos.y < inventory.GetHeight());
            // Removes the cape so later tests start from the same inventory.
            inventory.RemoveItem(item);
        }

        [Fact]
        public void RunasAreas()
        {
            // A workbench placed near the player; one frame runs before its area marker is read.
            GameObject bench = ZNetScene.instance.CreateObject("piece_workbench", new Vector3(5f, 0f, 5f), Quaternion.identity);
            EngineLoop.Frame();
            GameObject marker = bench.GetComponent<CraftingStation>().m_areaMarker;
            // The marker starts hidden.
            Assert.False(marker.activeSelf);
            // The test does not assume which way the toggle starts: it reads the direction from
            // the reply, and one second later the marker must match it.
            bool shown = _world.Execute("runas_areas").Single() == "Áreas das bancadas: à mostra.";
            EngineLoop.Run(1f);
            Assert.Equal(shown, marker.activeSelf);
            // Typed again (with a stray word), it flips back.
            Assert.Equal(shown ? "Áreas das bancadas: escondidas." : "Áreas das bancadas: à mostra.", _world.Execute("runas_areas todas").Single());
            EngineLoop.Run(1f);
            Assert.Equal(!shown, marker.activeSelf);
            // The bench is destroyed so later tests do not find it.
            ZNetScene.instance.Destroy(bench);
        }
    }
}
