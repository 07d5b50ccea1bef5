// The start: the plugin loads as in the game (config, tables, registrations, patches, commands).
using System.IO;
using System.Linq;
using HarmonyLib;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using UnityEngine;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// Joins the "World" collection, so xUnit gives every class in it the same WorldFixture and
    /// never runs those classes in parallel. The game world is built once, and this test reads the
    /// state that loading left behind.
    /// </summary>
    [Collection("World")]
    public class StartTests
    {
        /// <summary>
        /// The fixture owns the loaded world and the folder whose BepInEx/config holds the files
        /// the plugin wrote while loading.
        /// </summary>
        private readonly WorldFixture _fixture;

        public StartTests(WorldFixture fixture) => _fixture = fixture;

        [Fact]
        public void PluginLoadsWholly()
        {
            World world = _fixture.World;
            // No exception or error may appear anywhere in the load log, and the load message must
            // have been logged word for word.
            Assert.DoesNotContain(world.Log, e => e.Type == LogType.Exception || e.Type == LogType.Error);
            Assert.Contains(world.Log, e => e.Text == "Runas de Yggdrasil 0.1.1 carregado.");

            // On load the plugin writes its config and two YAML tables under BepInEx/config. The
            // test checks that the config carries MinorValue = 5 and that both tables exist.
            string config = Path.Combine(_fixture.Folder, "BepInEx", "config");
            Assert.Contains("MinorValue = 5", File.ReadAllText(Path.Combine(config, "zenlatix.runasdeyggdrasil.cfg")));
            Assert.True(File.Exists(Path.Combine(config, "runas.yaml")));
            Assert.True(File.Exists(Path.Combine(config, "palavras_runicas.yaml")));

            // Every patch class of the mod is applied.
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Concat(p.Finalizers))
                .Where(p => p.owner == Plugin.ModGuid).Select(p => p.PatchMethod.DeclaringType).ToHashSet();
            // Patch classes are found by a HarmonyPatch attribute declared on the type itself,
            // since inherit is false. Each one must be the declaring type of at least one prefix,
            // postfix, transpiler or finalizer owned by Plugin.ModGuid.
            var classes = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0).ToList();
            // Keeps the next check from passing when reflection finds no patch classes at all.
            Assert.NotEmpty(classes);
            // Asserting on the list of full names makes a failure print every class that was not
            // patched.
            Assert.Empty(classes.Where(t => !applied.Contains(t)).Select(t => t.FullName).ToList());

            // Every mod item is in ObjectDB, every piece in the hammer's table, the summons in the scene.
            var items = Bags.Prefabs.Concat(Belts.Prefabs)
                .Concat(RuneCatalog.All.SelectMany(r => new[] { RuneTier.Menor, RuneTier.Comum, RuneTier.Superior }.Select(r.PrefabName)))
                .Concat(Enumerable.Range(0, 8).SelectMany(b => Enumerable.Range(0, 3).Select(t => Rings.PrefabName(b, t))))
                .Concat(System.Enum.GetValues<EnhancementKind>().SelectMany(k =>
                    Enumerable.Range(0, Enhancements.MaxTier + 1).Select(t => Enhancements.PrefabOf(k, false, t)).Append(Enhancements.PrefabOf(k, true))))
                .Concat(new[] { ModItems.ChiselPrefab, ModItems.DvalinPrefab, EitrOrb.PrefabName, Enhancements.EitrPrefab,
                    AltarExtensions.DamagedArk, AltarExtensions.VaultParts, AltarExtensions.ArkItem, AltarExtensions.VaultItem, SealedVault.SealedItem })
                .ToList();
            // Rings add 8 × 3 = 24 names, and each enhancement kind adds MaxTier + 1 tiers plus
            // its true variant. The count pins only names that begin with RdY_Runa_ (catalog
            // entries times three tiers), so it fails if the catalog or the tier list changes
            // size.
            Assert.Equal(120, items.Count(n => n.StartsWith("RdY_Runa_")));
            // Collecting the missing names, rather than asserting item by item, makes one failure
            // show every name ObjectDB lacks.
            Assert.Empty(items.Where(n => ObjectDB.instance.GetItemPrefab(n) == null).ToList());
            // The hammer's piece table is reached through its ItemDrop's shared data. Each mod
            // piece must be listed there by GameObject name.
            var hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            foreach (string piece in new[] { AltarPiece.Prefab, AltarExtensions.ArkPrefab, AltarExtensions.VaultPrefab, SealedVault.SealedPiece })
                Assert.Contains(hammer.m_pieces, p => p.name == piece);
            // Summons are looked up in ZNetScene, not ObjectDB, because they are scene prefabs
            // rather than items.
            Assert.NotNull(ZNetScene.instance.GetPrefab(Summons.Wolf));
            Assert.NotNull(ZNetScene.instance.GetPrefab(Summons.Skeleton));

            // Commands are looked up by name in Terminal.commands. The name is passed as the
            // failure message, so a missing command is named.
            foreach (string command in new[] { "runas", "runas_pontos", "runas_bau_armaduras", "runas_exportar_armaduras",
                         "runas_exportar_corpo", "runas_exportar_materiais", "runas_liberar_espacos", "runas_areas" })
                Assert.True(Terminal.commands.ContainsKey(command), command);
        }
    }
}
