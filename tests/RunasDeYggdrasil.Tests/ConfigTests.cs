// The options, their old names and the server's sync; the rune and runeword tables; the texts in both languages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Jotunn.Managers;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// Tests in the "World" collection run one at a time and share one WorldFixture, so every test
    /// that changes global state puts it back in a finally block before the next test sees it.
    /// </summary>
    [Collection("World")]
    public class ConfigTests
    {
        /// <summary>
        /// The shared fixture: its World runs console lines in the running game and its Folder
        /// holds the files the tests write.
        /// </summary>
        private readonly WorldFixture _fixture;

        public ConfigTests(WorldFixture fixture) => _fixture = fixture;

        [Fact]
        public void ServerSyncSetsTheServersValuesAndTheFlag()
        {
            // Plugin.Settings is the single settings object every test reads, so the value and
            // flag changed here are restored in the finally block.
            ModConfig settings = Plugin.Settings;
            try
            {
                // Hands Jotunn a synced table in which only ValorMenor has a value, "7", as if it
                // had come from the server.
                SynchronizationManager.Instance.SynchronizeConfiguration(true,
                    new Dictionary<ConfigDefinition, string> { [settings.ValorMenor.Definition] = "7" });
                // The sync alone must raise the flag; nothing else in the test sets it.
                Assert.True(settings.RecebidaDoServidor);
                // The runas command reports where the settings came from on its first line and the
                // three strengths on its second.
                List<string> lines = _fixture.World.Execute("runas");
                Assert.Contains("configuração: servidor", lines[0]);
                // Only Menor changes, from its default 5 to the synced 7; Comum and Superior keep
                // 10 and 25.
                Assert.Equal("Forças: Menor +7% | Comum +10% | Superior +25%", lines[1]);
            }
            finally
            {
                // Puts Menor back to 5, the default the Runas console test expects to see.
                settings.ValorMenor.Value = 5f;
                // Reflection clears the flag, so later tests see "configuração: local" again.
                typeof(ModConfig).GetProperty(nameof(ModConfig.RecebidaDoServidor)).SetValue(settings, false);
            }
        }

        [Fact]
        public void OldOptionNamesAreCarriedOverAndOptionsThatAreGoneLeaveTheFile()
        {
            string path = Path.Combine(_fixture.Folder, "old.cfg");
            // An old-style file: one old section holding an old key with value 7, one interface
            // option at 500, and a section whose only key, Sumiu, no option reads any more.
            File.WriteAllText(path, "[1 - Runas]\nValorMenor = 7\n\n[09 - Interface]\nLarguraTooltip = 500\n\n[99 - Velho]\nSumiu = 1\n");
            // BepInEx saves a file created with this flag as soon as it is opened, and the
            // ModConfig constructor binds the options against it.
            var settings = new ModConfig(new ConfigFile(path, true));

            // The old values reach the new options.
            Assert.Equal(7f, settings.ValorMenor.Value);
            Assert.Equal(500f, settings.LarguraTooltip.Value);
            // The file as saved afterwards shows the new English key, no old section header and no
            // trace of the unknown key.
            string saved = File.ReadAllText(path);
            Assert.Contains("MinorValue = 7", saved);
            Assert.DoesNotContain("Runas]", saved);
            Assert.DoesNotContain("Sumiu", saved);
        }

        [Fact]
        public void TheServersTablesReachTheClientAndEmptyOnesBringBackTheCatalogue()
        {
            // Bal and the first runeword are the entries whose state the server's tables will
            // change.
            RuneDefinition bal = RuneCatalog.All.First(r => r.Id == "Bal");
            RunewordDefinition word = RunewordCatalog.All.First();
            // The server's handler answers this process, the client, whose handler applies the tables.
            void ServerAnswers(string runes, string words)
            {
                typeof(RuneYaml).GetProperty("LocalText").SetValue(null, runes);
                typeof(RunewordYaml).GetProperty("LocalText").SetValue(null, words);
                ((IEnumerator)typeof(RuneSync).GetMethod("ServerReceive", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { ZRoutedRpc.Everybody, new ZPackage() })).MoveNext();
            }
            // With the flag false this process takes the client's side when the answer arrives.
            ZNet.instance.m_isServer = false;
            try
            {
                // Bal is turned off, gets drop weight 3 and the custom values [1, 2, 3]; the
                // runeword is turned off.
                ServerAnswers("- Id: Bal\n  Enabled: false\n  DropWeight: 3\n  CustomValues: [1, 2, 3]\n", "- Id: " + word.Id + "\n  Enabled: false\n");
                // CustomValues[2] is the third listed value, 3.
                Assert.Equal((false, 3f, 3f, false), (bal.Enabled, bal.DropWeight, bal.CustomValues[2], word.Enabled));
                // With both texts null the catalogue's own values come back: enabled, weight 1, no
                // custom values, runeword enabled.
                ServerAnswers(null, null);
                Assert.Equal((true, 1f, null, true), (bal.Enabled, bal.DropWeight, bal.CustomValues, word.Enabled));
            }
            finally
            {
                // Server role back on, then both local YAML files are reloaded, so the tables the
                // later tests use match the files again.
                ZNet.instance.m_isServer = true;
                RuneYaml.LoadLocal();
                RunewordYaml.LoadLocal();
            }
        }

        [Fact]
        public void EveryTextHasBothLanguages()
        {
            // The two language tables the mod's texts are registered in.
            Localization localization = Localization.instance;
            Dictionary<string, string> en = localization.m_languages["English"];
            Dictionary<string, string> pt = localization.m_languages["Portuguese_Brazilian"];
            // Sorted, because the order of a Dictionary's keys is not fixed; any key missing from
            // one language fails here.
            Assert.Equal(en.Keys.OrderBy(k => k), pt.Keys.OrderBy(k => k));
            try
            {
                // With the language switched, Texts.T must look in the Portuguese table.
                localization.SetLanguage("Portuguese_Brazilian");
                Assert.Equal(pt["runas_msg_excluded"], Texts.T("runas_msg_excluded"));
            }
            finally { localization.SetLanguage("English"); }
            // Once English is back, Texts.T follows it again.
            Assert.Equal(en["runas_msg_excluded"], Texts.T("runas_msg_excluded"));
            // The two texts must differ; otherwise the two checks above would pass even with
            // nothing translated.
            Assert.NotEqual(en["runas_msg_excluded"], pt["runas_msg_excluded"]);
        }

        /// <summary>The game program started in Portuguese: item names, messages and option texts are Portuguese.</summary>
        [Fact]
        public void AGameStartedInPortugueseShowsPortugueseTexts()
        {
            // A new folder per run; the "N" format is 32 hex digits without hyphens, so it is safe
            // to use in a path.
            string folder = Path.Combine(Path.GetTempPath(), "rdy-pt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using Process game = WorldFixture.StartProgram(folder, "Portuguese_Brazilian");
                // The lines are written as the game's standard input, and closing it marks the end
                // of that input.
                game.StandardInput.Write("spawn RdY_CinzelEntalhador\ninventory\nclick RdY_CinzelEntalhador right\nquit\n");
                game.StandardInput.Close();
                // The output is read to its end before WaitForExit, since a child process whose
                // output pipe is full and unread can block and never exit; the wait allows 30000
                // ms.
                string output = game.StandardOutput.ReadToEnd();
                Assert.True(game.WaitForExit(30000));
                Dictionary<string, string> pt = Localization.instance.m_languages["Portuguese_Brazilian"];
                // The inventory listing puts each item's prefab name next to its quoted display
                // name, here the Portuguese one.
                Assert.Contains("RdY_CinzelEntalhador \"" + pt["runas_item_cinzel"] + "\"", output);
                // Right-clicking the chisel shows the prompt to choose an item in the centre of
                // the screen.
                Assert.Contains("Center: " + pt["runas_msg_choose"], output);
                // The option texts in the new game's own config file are also written in
                // Portuguese, and the English marker is absent.
                string options = File.ReadAllText(Path.Combine(folder, "BepInEx", "config", "zenlatix.runasdeyggdrasil.cfg"));
                Assert.Contains("[Definido pelo servidor]", options);
                Assert.DoesNotContain("[Set by the server]", options);
            }
            finally { Directory.Delete(folder, true); }
        }
    }
}
