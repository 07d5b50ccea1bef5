/*
 * Registers everything the mod adds when BepInEx wakes the plugin. Awake builds the config first,
 * then texts and items. It loads the rune and runeword YAML tables before the items that read from
 * them, then status effects, altar pieces and console commands. Last, it applies every Harmony
 * patch in the assembly and logs a warning if Epic Loot is also loaded. RunasCommand reads the
 * same Settings instance to print the version and the active values to the game console.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Commands;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RunasDeYggdrasil
{
    /// <summary>
    /// Jotunn's NetworkCompatibility with EveryoneMustHaveMod and Minor strictness requires every
    /// peer to have the mod, with versions matching up to the minor number.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("com.ValheimModding.YamlDotNetDetector", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "zenlatix.runasdeyggdrasil";
        public const string ModName = "Runas de Yggdrasil";
        /// <summary>
        /// ModVersion feeds the plugin attribute, the load log line and the /runas output, so
        /// changing it here changes all three.
        /// </summary>
        public const string ModVersion = "0.1.1";

        /// <summary>
        /// Epic Loot is only looked up among loaded plugins; it is not declared as a dependency.
        /// </summary>
        private const string EpicLootGuid = "randyknapp.mods.epicloot";

        /// <summary>
        /// Set once at the start of Awake; anything reading it before then gets null.
        /// </summary>
        internal static ModConfig Settings { get; private set; }

        private void Awake()
        {
            // Configuração primeiro: a mensagem de versão no jogo (/runas) consulta o servidor.
            Settings = new ModConfig(Config);
            Texts.Register();
            global::RunasDeYggdrasil.Items.ModItems.Register();
            global::RunasDeYggdrasil.Items.Belts.Register();
            global::RunasDeYggdrasil.Items.Bags.Register();
            global::RunasDeYggdrasil.Items.Rings.Register();
            global::RunasDeYggdrasil.Items.Enhancements.Register();

            // Runas (nivel 10): a tabela YAML tem de estar pronta antes dos itens registrados
            // por ela, que leem de DescricaoPor(nome).
            RuneYaml.LoadLocal();
            RunewordYaml.LoadLocal();

            // Protecao do item acoplado (endurecimento + bookkeeping).
            gameObject.AddComponent<RunewordTicker>();

            // Rune items come after both LoadLocal calls, as the comment above them requires.
            RuneItems.Register();
            RuneSync.Register();
            BlindEffect.Register();
            SE_RdYSlow.Register();
            SE_RdYHold.Register();
            SE_RdYWound.Register();
            EitrOrb.Register();
            Summons.Register();
            AltarPiece.Register();
            AltarExtensions.Register();
            SealedVault.Register();
            VanillaMaterials.Register();
            // Each command object is handed to Jotunn's CommandManager, which exposes it by its
            // Name in the console.
            CommandManager.Instance.AddConsoleCommand(new RunasCommand());
            CommandManager.Instance.AddConsoleCommand(new BagPointsCommand());
            CommandManager.Instance.AddConsoleCommand(new ArmorChestCommand());
            CommandManager.Instance.AddConsoleCommand(new DumpArmorsCommand());
            CommandManager.Instance.AddConsoleCommand(new DumpBodyCommand());
            CommandManager.Instance.AddConsoleCommand(new DumpMaterialsCommand());
            CommandManager.Instance.AddConsoleCommand(new ReleaseSlotsCommand());
            CommandManager.Instance.AddConsoleCommand(new global::RunasDeYggdrasil.Base.WorkbenchAreasCommand());

            // PatchAll uses ModGuid as the Harmony id and applies every HarmonyPatch class in this
            // assembly, nested ones included. It runs after all registrations.
            new Harmony(ModGuid).PatchAll(typeof(Plugin).Assembly);

            // Only a warning is logged; loading goes on with both mods active.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(EpicLootGuid))
            {
                Jotunn.Logger.LogWarning("Epic Loot detectado. O Runas de Yggdrasil não é " +
                                         "compatível com ele: os dois alteram os dados e a " +
                                         "descrição dos itens.");
            }

            // Reached only if no registration above threw.
            Jotunn.Logger.LogInfo(ModName + " " + ModVersion + " carregado.");
        }
    }

    /// <summary>
    /// /runas — versão do mod e configuração em uso, e se quem responde é o servidor.
    /// </summary>
    internal class RunasCommand : ConsoleCommand
    {
        public override string Name { get { return "runas"; } }
        public override string Help { get { return "Mostra a versão do Runas de Yggdrasil e a configuração em uso."; } }

        public override void Run(string[] args)
        {
            ModConfig s = Plugin.Settings;
            // RecebidaDoServidor decides whether the line says the configuration came from the
            // server or is the local one.
            string quem = s.RecebidaDoServidor ? "servidor" : "local";
            // Admin status comes from Jotunn's SynchronizationManager.
            string admin = SynchronizationManager.Instance.PlayerIsAdmin ? "sim" : "não";
            Console.instance.Print(Plugin.ModName + " " + Plugin.ModVersion + " | configuração: " + quem + " | admin: " + admin);
            Console.instance.Print(string.Format("Forças: Menor +{0}% | Comum +{1}% | Superior +{2}%",
                s.ValorMenor.Value, s.ValorComum.Value, s.ValorSuperior.Value));
            Console.instance.Print(string.Format("Repetição: {0} com valor cheio, depois ×{1} a cada runa",
                s.RunasComValorCheio.Value, s.FatorDeReducao.Value));
            // When TetosPorRuna is empty or whitespace, the third placeholder stays empty.
            // Otherwise ", próprios: " and the raw per-rune cap string are appended inside the
            // parentheses.
            Console.instance.Print(string.Format("Teto global: {0} ({1} Superiores por runa{2})",
                s.TetoGlobalAtivado.Value ? "ligado" : "desligado", s.TetoEmSuperiores.Value,
                string.IsNullOrWhiteSpace(s.TetosPorRuna.Value) ? "" : ", próprios: " + s.TetosPorRuna.Value));
        }
    }
}
