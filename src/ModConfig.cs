/*
 * Defines every option of the mod by binding it into a BepInEx ConfigFile, then adapts the file to
 * the current option names. Each Opt call binds an entry under an English section and key. It
 * stores the description in English or Portuguese according to the game's language, and marks
 * server-driven options as admin-only so Jotunn can synchronize them. Opt also records the two
 * Portuguese section/key pairs each option used to have. Once every option is bound,
 * MigrateOldNames copies values left under those old names and drops the remaining orphaned lines.
 * Event handlers react to the glyph option changing and to the server sending its configuration.
 * The parse helpers turn list-shaped string options into lookups.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;
using RunasDeYggdrasil.Sockets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil
{
    /// <summary>
    /// Todas as opções do mod, com seção, descrição e nome mostrado em inglês ou português.
    /// </summary>
    internal class ModConfig
    {
        // Bônus, em %, de cada força de runa. Runas com escala própria não usam estes valores.
        public ConfigEntry<float> ValorMenor { get; }
        /// <summary>
        /// No AcceptableValueRange is passed for the three strength values, so any float is stored
        /// as given; the defaults step 5, 10 and 25 from Menor to Superior.
        /// </summary>
        public ConfigEntry<float> ValorComum { get; }
        /// <summary>
        /// Superior is the unit TetoEmSuperiores is measured in, so raising this value also raises
        /// the global cap whenever that cap is on.
        /// </summary>
        public ConfigEntry<float> ValorSuperior { get; }

        // Várias runas iguais num item: as primeiras valem 100% (RunasComValorCheio);
        // cada uma além vale o FatorDeReducao da anterior.
        public ConfigEntry<int> RunasComValorCheio { get; }
        /// <summary>
        /// Bound with a 0 to 1 range that BepInEx clamps to. With the defaults of 3 full-value
        /// runes and 0.5, a fourth equal rune counts 50%, a fifth 25% and a sixth 12.5%.
        /// </summary>
        public ConfigEntry<float> FatorDeReducao { get; }

        // Teto global: ativado, o total de cada runa no equipamento equipado não passa de
        // TetoEmSuperiores runas Superiores daquela runa.
        public ConfigEntry<bool> TetoGlobalAtivado { get; }
        /// <summary>
        /// Kept as a float, so a cap of, say, 2.5 Superior runes is accepted; values outside 1 to
        /// 30 are clamped by the bound range.
        /// </summary>
        public ConfigEntry<float> TetoEmSuperiores { get; }

        // Tetos diferentes do padrão para runas específicas, em porcentagem: "Odd:10,Sur:15".
        // Runa fora da lista usa o teto das Superiores acima.
        public ConfigEntry<string> TetosPorRuna { get; }

        // Custos do Altar.
        public ConfigEntry<int> AltarRestauracaoEitr { get; }
        /// <summary>
        /// Restoration Eitr may be 0, because its range starts at 0, while the material amount
        /// starts at 1, so a restoration never costs no material.
        /// </summary>
        public ConfigEntry<int> AltarRestauracaoMaterial { get; }
        public ConfigEntry<int> AltarAplicarEitrPorNivel { get; }
        public ConfigEntry<int> AltarExtracaoChefe { get; }
        /// <summary>
        /// Range 2 to 10, so combining always consumes at least two equal items.
        /// </summary>
        public ConfigEntry<int> AltarCombinarQuantidade { get; }

        // Custo e bônus da reforja.
        public ConfigEntry<int> ReforjaVolatilPequeno { get; }
        /// <summary>
        /// Volatile and Refined costs come in pairs split at 4 sockets. The Refined ones default to
        /// far smaller numbers (2 and 3 against 10 and 15) and are capped at 50 instead of 200.
        /// </summary>
        public ConfigEntry<int> ReforjaVolatilGrande { get; }
        public ConfigEntry<int> ReforjaRefinadoPequeno { get; }
        public ConfigEntry<int> ReforjaRefinadoGrande { get; }
        /// <summary>
        /// A relative increase, as its description shows: with 20, a 10% chance becomes 10 × 1.2 =
        /// 12%. The range allows 0 (no bonus) up to 200 (chances tripled).
        /// </summary>
        public ConfigEntry<float> ReforjaBonusRefinado { get; }

        /// <summary>
        /// Per-item limit of the Storage, clamped between 100 and 1,000,000; default 10,000.
        /// </summary>
        public ConfigEntry<int> ArmazemCapacidade { get; }

        /// <summary>
        /// Local option: each player turns extra logging on without the server overriding it.
        /// </summary>
        public ConfigEntry<bool> LogsDetalhados { get; }

        // Espaços de runa: máximo por grupo de item e pesos de cada quantidade.
        public ConfigEntry<int> MaxPequeno { get; }
        /// <summary>
        /// Each group maximum has range 1 to 6, so no group can be set to zero sockets through
        /// these entries; excluding an item goes through ItensExcluidos or the Excluido group
        /// instead.
        /// </summary>
        public ConfigEntry<int> MaxGrande { get; }
        public ConfigEntry<int> MaxAcessorio { get; }
        /// <summary>
        /// The weight strings are stored raw; their length matches the default maximums, four
        /// weights for small items and six for large ones.
        /// </summary>
        public ConfigEntry<string> PesosPequeno { get; }
        /// <summary>
        /// The six default weights add up to 100 (30+25+20+12+8+5), so as relative weights they
        /// read directly as percents: 30% for one socket, 5% for six.
        /// </summary>
        public ConfigEntry<string> PesosGrande { get; }
        // Prefab separados por vírgula que nunca recebem espaços de runa.
        public ConfigEntry<string> ItensExcluidos { get; }
        // "Prefab:Grupo", separados por vírgula; sobrepõe o grupo que a classificação daria.
        public ConfigEntry<string> GruposForcados { get; }

        // Cinzel do Entalhador: chance em monstros de 2 estrelas e em baús de masmorra.
        public ConfigEntry<float> ChanceMonstroDuasEstrelas { get; }
        /// <summary>
        /// Both chisel chances are percents clamped to 0 to 100 by their ranges.
        /// </summary>
        public ConfigEntry<float> ChanceBauMasmorra { get; }
        // Baús fora de masmorras que também guardam cinzéis, como os de masmorra; separados por vírgula.
        public ConfigEntry<string> BausDeMasmorra { get; }

        // Drop por chefe: cinzéis sempre e Cinzel de Dvalin com a chance abaixo.
        public ConfigEntry<int> CinzeisPorChefe { get; }
        /// <summary>
        /// Range 0 to 100 like the other chances, applied per boss chisel, so with 2 chisels and 25
        /// each one is rolled separately.
        /// </summary>
        public ConfigEntry<float> ChanceDvalinChefe { get; }

        // Runas por bioma. "chance%;pesos" por bioma, na ordem Menor,Comum,Superior.
        public ConfigEntry<string> DropPrado { get; }
        /// <summary>
        /// Every biome string shares the "chance%;weights" layout; the defaults raise the chance
        /// from 1.5 in the Meadows to 4 in the Ashlands and shift weight from Menor toward
        /// Superior.
        /// </summary>
        public ConfigEntry<string> DropFlorestaNegra { get; }
        public ConfigEntry<string> DropPantano { get; }
        public ConfigEntry<string> DropMontanha { get; }
        public ConfigEntry<string> DropPlanicies { get; }
        public ConfigEntry<string> DropNevoas { get; }
        /// <summary>
        /// Here key and old key are both "Ashlands", but the old definition sits under the
        /// Portuguese section name, so it is still a distinct ConfigDefinition for migration.
        /// </summary>
        public ConfigEntry<string> DropAshlands { get; }

        // Multiplicadores de estrelas do monstro em cima da chance do bioma.
        public ConfigEntry<float> MultUmaEstrela { get; }
        /// <summary>
        /// The multipliers have no range; the defaults are 1.5 for one star and 2.5 for two or
        /// more.
        /// </summary>
        public ConfigEntry<float> MultDuasEstrelas { get; }
        // Quantas runas cada chefe sempre solta, além do cinzel.
        public ConfigEntry<int> RunasPorChefe { get; }

        // Cura de comida contínua: cura fracionada a cada 250 ms e pausa de 6 s depois de dano.
        public ConfigEntry<bool> CuraContinuaDaComida { get; }

        // Descrição dos itens do jogo pela escrita do mod e largura/escala dela.
        public ConfigEntry<bool> TooltipPropria { get; }
        /// <summary>
        /// Both tooltip sizes are local and clamped: width 300 to 700 pixels, scale 0.5 to 1.5.
        /// </summary>
        public ConfigEntry<float> LarguraTooltip { get; }
        public ConfigEntry<float> EscalaTooltip { get; }

        // Deslocamento da janela de equipamentos do inventário, em pixels (positivo: direita e cima).
        public ConfigEntry<float> EquipamentosX { get; }
        /// <summary>
        /// Offsets have no range, so any pixel shift is stored; 0 leaves the window where the
        /// layout puts it.
        /// </summary>
        public ConfigEntry<float> EquipamentosY { get; }

        // Botão Login Rápido no menu principal: endereço, senha e nome do servidor.
        public ConfigEntry<bool> LoginRapido { get; }
        /// <summary>
        /// Address, password and name are local entries, so each player keeps their own and the
        /// server never overwrites them.
        /// </summary>
        public ConfigEntry<string> LoginRapidoEndereco { get; }
        public ConfigEntry<string> LoginRapidoSenha { get; }
        /// <summary>
        /// Empty by default; the description says this name is used only when the server reports
        /// none.
        /// </summary>
        public ConfigEntry<string> LoginRapidoNome { get; }

        // Atalhos de comida e poção por espaço do cinto (por jogador, não vão ao servidor).
        public ConfigEntry<KeyboardShortcut> AtalhoComida1 { get; }
        /// <summary>
        /// All six shortcuts are built by Key, so each defaults to the number key plus Left Alt,
        /// from Alpha1 for the first food up to Alpha6 for the third potion.
        /// </summary>
        public ConfigEntry<KeyboardShortcut> AtalhoComida2 { get; }
        public ConfigEntry<KeyboardShortcut> AtalhoComida3 { get; }
        public ConfigEntry<KeyboardShortcut> AtalhoPocao1 { get; }
        public ConfigEntry<KeyboardShortcut> AtalhoPocao2 { get; }
        /// <summary>
        /// Shortcuts are KeyboardShortcut entries, which carry a main key and modifiers, unlike the
        /// plain KeyCode entries used for the swap and base keys.
        /// </summary>
        public ConfigEntry<KeyboardShortcut> AtalhoPocao3 { get; }

        // Espaços de comida e poção do cinto na janela de equipamentos, e posição da barra deles na tela.
        public ConfigEntry<bool> MostrarComidas { get; }
        /// <summary>
        /// Both visibility flags are local; the description says the belt button changes the same
        /// entries.
        /// </summary>
        public ConfigEntry<bool> MostrarPocoes { get; }
        public ConfigEntry<float> BarraCintoX { get; }
        /// <summary>
        /// Belt bar offsets, like the equipment offsets, have no range and default to 0.
        /// </summary>
        public ConfigEntry<float> BarraCintoY { get; }

        // Tecla que, segurada, troca o item da barra pelo item reserva em vez de usá-lo.
        public ConfigEntry<KeyCode> TrocaBarra { get; }

        // Anéis: chance em baús e por estrela de monstro.
        public ConfigEntry<float> AnelChanceBau { get; }
        /// <summary>
        /// Per-star chance: with 0.5, a two-star monster rolls 2 × 0.5 = 1%.
        /// </summary>
        public ConfigEntry<float> AnelChancePorEstrela { get; }
        // Chance de um anel vir com um ou dois status; o resto vem sem status.
        public ConfigEntry<float> AnelChanceUmStatus { get; }
        /// <summary>
        /// The two stat chances share one roll space: with the defaults 40 and 15, the remaining
        /// 100 − 40 − 15 = 45% of rings get no stat.
        /// </summary>
        public ConfigEntry<float> AnelChanceDoisStatus { get; }
        // Dano de referência de cada tier, do 0 ao 9: "p0,...,p9".
        public ConfigEntry<string> AnelValoresTiers { get; }

        // Teclas da base: guardar nos baús e ligar a produção automática.
        public ConfigEntry<KeyCode> TeclaGuardarBase { get; }
        /// <summary>
        /// Single KeyCode entries, local to each player; the automatic-production key is used
        /// together with Shift.
        /// </summary>
        public ConfigEntry<KeyCode> TeclaAutomatico { get; }

        // Desenho das runas gravadas no modelo dos itens equipados. Muda na hora.
        public ConfigEntry<bool> RunasNaArma { get; }

        // Raio de busca da produção automática nos baús e raio de coleta do chão pelos baús.
        public ConfigEntry<float> RaioProducao { get; }
        /// <summary>
        /// Both radii are in meters and have no range; a pickup radius of 0 switches pickup off.
        /// </summary>
        public ConfigEntry<float> RaioColeta { get; }

        // Aprimoramento: drop de itens desgastados. Chance em monstro e em baú; em chefe,
        // quantidade entre o mínimo e o máximo.
        public ConfigEntry<float> AprimChanceMonstro { get; }
        /// <summary>
        /// The enhancement chances are percents with no range attached.
        /// </summary>
        public ConfigEntry<float> AprimChanceBau { get; }
        public ConfigEntry<int> AprimChefeMin { get; }
        /// <summary>
        /// Min and max are separate unranged integers, defaulting to 1 and 3 per boss.
        /// </summary>
        public ConfigEntry<int> AprimChefeMax { get; }

        // True depois que o servidor mandou a configuração dele.
        public bool RecebidaDoServidor { get; private set; }

        /// <summary>
        /// Binds every option in declaration order, hooks the two change handlers and runs the name
        /// migration. The call order matters: _file first, then every Opt, then MigrateOldNames.
        /// </summary>
        public ModConfig(ConfigFile file)
        {
            // Must be assigned before the first Opt, which binds into _file, and before
            // MigrateOldNames, which reads its orphaned entries.
            _file = file;

            // Worked through Opt: section 1 and key "MinorValue" land in the file as "01 - Runes"
            // / MinorValue. An old value saved under "01 - Runas" or "1 - Runas" with key
            // ValorMenor is copied here by MigrateOldNames.
            ValorMenor = Opt(1, "MinorValue", "ValorMenor", "Valor da runa Menor", 5f, true,
                "Bonus, in %, given by a Lesser rune. Runes with their own scale (Ulf, resistances, "
                    + "Odd and others) ignore this value.",
                "Bônus, em %, que uma runa Menor dá. Runas com escala própria (Ulf, resistências, "
                    + "Odd e outras) não usam este valor.");
            ValorComum = Opt(1, "CommonValue", "ValorComum", "Valor da runa Comum", 10f, true,
                "Bonus, in %, given by a Common rune.",
                "Bônus, em %, que uma runa Comum dá.");
            ValorSuperior = Opt(1, "SuperiorValue", "ValorSuperior", "Valor da runa Superior", 25f, true,
                "Bonus, in %, given by a Greater rune.",
                "Bônus, em %, que uma runa Superior dá.");

            // The int range 1 to 6 matches the largest socket count, so at least one equal rune
            // always keeps its full value.
            RunasComValorCheio = Opt(2, "FullValueRunes", "RunasComValorCheio", "Runas com valor cheio", 3, true,
                "How many equal runes on the same item give their full bonus. The next ones get the "
                    + "reduction below.",
                "Quantas runas iguais no mesmo item valem o bônus inteiro. As seguintes recebem a "
                    + "redução abaixo.",
                new AcceptableValueRange<int>(1, 6));
            FatorDeReducao = Opt(2, "ReductionFactor", "FatorDeReducao", "Fator de redução", 0.5f, true,
                "Each equal rune past the full-value ones is worth this fraction of the previous one. "
                    + "0.5 = half; 1 = no reduction.",
                "Cada runa igual além das de bônus inteiro vale esta fração da anterior. 0,5 = metade; "
                    + "1 = sem redução.",
                new AcceptableValueRange<float>(0f, 1f));

            // Key "Enabled" is also used by LoginRapido. They do not collide because a
            // ConfigDefinition is section plus key, and the sections are "03 - Global cap" and "10
            // - Quick login".
            TetoGlobalAtivado = Opt(3, "Enabled", "Ativado", "Ativado", false, true,
                "Caps the total of each rune, adding up all equipped gear.",
                "Limita o total de cada runa somando todo o equipamento equipado.");
            // The float type also decides the literal: 4f binds a float entry, while a plain 4
            // would have bound an int.
            TetoEmSuperiores = Opt(3, "CapInSuperiors", "TetoEmSuperiores", "Teto em runas Superiores", 4f, true,
                "Cap of each rune, measured in Greater runes of that rune. With 4: Bál up to 100%, Sur "
                    + "up to 20%, Ulf up to 10%.",
                "Teto de cada runa, em quantidade de runas Superiores dela. Com 4: Bál até 100%, Sur "
                    + "até 20%, Ulf até 10%.",
                new AcceptableValueRange<float>(1f, 30f));
            // Empty string default means no per-rune caps; this class stores the text only and
            // parses none of it.
            TetosPorRuna = Opt(3, "CapsPerRune", "TetosPorRuna", "Tetos por runa", "", true,
                "Own cap, in %, for specific runes, replacing the one above. Format Id:value, "
                    + "comma-separated. Example: Odd:10,Sur:15. The Ids are in runas.yaml.",
                "Teto próprio, em %, para runas específicas, no lugar do de cima. Formato Id:valor, "
                    + "separados por vírgula. Exemplo: Odd:10,Sur:15. Os Ids estão no runas.yaml.");

            // server is false, so the description gets the local suffix and the entry is not
            // admin-only.
            LogsDetalhados = Opt(4, "DetailedLogs", "LogsDetalhados", "Logs detalhados", false, false,
                "Writes extra details to the log, to investigate problems.",
                "Escreve detalhes extras no log, para investigar problemas.");

            // Small and large maximums default to 4 and 6, the same counts the two weight strings
            // cover.
            MaxPequeno = Opt(5, "MaxSmall", "MaxPequeno", "Máximo em itens pequenos", 4, true,
                "Maximum rune sockets on small items: one-handed weapons, shields, helmets, legs, gloves, "
                    + "pickaxes and axes. The item's biome may limit it further.",
                "Máximo de espaços de runa em itens pequenos: armas de uma mão, escudos, capacetes, "
                    + "calças, luvas, picaretas e machados. O bioma do item pode limitar a menos.",
                new AcceptableValueRange<int>(1, 6));
            MaxGrande = Opt(5, "MaxLarge", "MaxGrande", "Máximo em itens grandes", 6, true,
                "Maximum rune sockets on large items: two-handed weapons, bows, crossbows and chest "
                    + "armor. The item's biome may limit it further.",
                "Máximo de espaços de runa em itens grandes: armas de duas mãos, arcos, bestas e "
                    + "peitorais. O bioma do item pode limitar a menos.",
                new AcceptableValueRange<int>(1, 6));
            // Default of 1 socket for accessories, though the range still allows up to 6.
            MaxAcessorio = Opt(5, "MaxAccessory", "MaxAcessorio", "Máximo em acessórios", 1, true,
                "Maximum rune sockets on accessories: capes, utility items and trinkets.",
                "Máximo de espaços de runa em acessórios: capas, itens de utilidade e Trinkets.",
                new AcceptableValueRange<int>(1, 6));
            // The four default weights sum to 100, so one socket comes out 40% of the time and
            // four sockets 10%.
            PesosPequeno = Opt(5, "SmallWeights", "PesosPequeno", "Pesos dos itens pequenos", "40,30,20,10", true,
                "Relative chance of getting 1, 2, 3 and 4 sockets on small items, with the chisel and "
                    + "the Reforge.",
                "Chance relativa de sair 1, 2, 3 e 4 espaços em itens pequenos, no cinzel e na Reforja.");
            PesosGrande = Opt(5, "LargeWeights", "PesosGrande", "Pesos dos itens grandes", "30,25,20,12,8,5", true,
                "Relative chance of getting 1 to 6 sockets on large items, with the chisel and the "
                    + "Reforge.",
                "Chance relativa de sair de 1 a 6 espaços em itens grandes, no cinzel e na Reforja.");

            // Read through ParseExcludedItems, which splits this string on each call, so a new
            // value synced from the server is seen on the next parse.
            ItensExcluidos = Opt(5, "ExcludedItems", "ItensExcluidos", "Itens excluídos", "Wishbone,Demister", true,
                "Items that never get rune sockets. Prefab names, comma-separated.",
                "Itens que nunca recebem espaços de runa. Nomes de prefab separados por vírgula.");
            // Read through ParseForcedGroups; malformed pairs are skipped there, not rejected
            // here.
            GruposForcados = Opt(5, "ForcedGroups", "GruposForcados", "Grupos forçados", "", true,
                "Changes the group of specific items. Format Prefab:Group, comma-separated. Groups: "
                    + "Pequeno (small), Grande (large), Acessorio (accessory), Excluido (excluded). "
                    + "Example: BackpackMeadows:Pequeno",
                "Muda o grupo de itens específicos. Formato Prefab:Grupo, separados por vírgula. "
                    + "Grupos: Pequeno, Grande, Acessorio, Excluido. Exemplo: BackpackMeadows:Pequeno");

            // Chance rule for 2-star monsters, clamped to 0 to 100.
            ChanceMonstroDuasEstrelas = Opt(6, "TwoStarMonsterChance", "ChanceMonstroDuasEstrelas", "Chance em monstros de 2 estrelas", 5f, true,
                "Chance, in %, of a monster with 2 or more stars dropping a Carver's Chisel.",
                "Chance, em %, de um monstro com 2 ou mais estrelas soltar um Cinzel do Entalhador.",
                new AcceptableValueRange<float>(0f, 100f));
            // Dungeon chest chance, clamped the same way; BausDeMasmorra adds more chest prefabs
            // to this rule.
            ChanceBauMasmorra = Opt(6, "DungeonChestChance", "ChanceBauMasmorra", "Chance em baús de masmorra", 10f, true,
                "Chance, in %, of a dungeon chest holding a Carver's Chisel.",
                "Chance, em %, de um baú de masmorra conter um Cinzel do Entalhador.",
                new AcceptableValueRange<float>(0f, 100f));
            // Range 0 to 10; 0 stops the guaranteed boss chisels.
            CinzeisPorChefe = Opt(6, "ChiselsPerBoss", "CinzeisPorChefe", "Cinzéis por chefe", 1, true,
                "Chisels every boss always drops.",
                "Cinzéis que cada chefe sempre solta.",
                new AcceptableValueRange<int>(0, 10));
            // Per-chisel chance, so with CinzeisPorChefe at 1 and 25 here a boss yields a Dvalin
            // chisel one time in four on average.
            ChanceDvalinChefe = Opt(6, "BossDvalinChance", "ChanceDvalinChefe", "Chance de Cinzel de Dvalin", 25f, true,
                "Chance, in %, of each boss chisel being a Dvalin's Chisel (opens at least half of the "
                    + "maximum sockets).",
                "Chance, em %, de cada cinzel de chefe ser um Cinzel de Dvalin (abre no mínimo metade "
                    + "do máximo de espaços).",
                new AcceptableValueRange<float>(0f, 100f));
            // The value argument is the comma-separated prefab list, built by string concatenation
            // across lines, so each piece must keep its trailing comma.
            BausDeMasmorra = Opt(6, "DungeonChests", "BausDeMasmorra", "Baús de masmorra",
                "TreasureChest_forestcrypt,TreasureChest_sunkencrypt,TreasureChest_mountaincave,"
                    + "TreasureChest_dvergrtower,TreasureChest_dvergrtown,TreasureChest_charredfortress",
                true,
                "Chests outside dungeons that can also hold chisels, like dungeon chests. Prefab "
                    + "names, comma-separated.",
                "Baús fora de masmorras que também podem conter cinzéis, como os de masmorra. Nomes "
                    + "de prefab separados por vírgula.");

            // Meadows default "1.5;100,0,0": 1.5% per monster and all weight on Menor, so no Comum
            // or Superior rune drops there by default.
            DropPrado = Opt(7, "Meadows", "Prado", "Prado", "1.5;100,0,0", true,
                "Runes dropped by Meadows monsters. Format: chance%;weights Lesser,Common,Greater. "
                    + "Example: 2;90,10,0 = 2% per monster, 90% Lesser and 10% Common.",
                "Runas que os monstros do Prado soltam. Formato: chance%;pesos Menor,Comum,Superior. "
                    + "Exemplo: 2;90,10,0 = 2% por monstro, 90% Menor e 10% Comum.");
            // Black Forest default matches the example in its description: 2% with 90 Menor and 10
            // Comum.
            DropFlorestaNegra = Opt(7, "BlackForest", "FlorestaNegra", "Floresta Negra", "2;90,10,0", true,
                "Runes dropped by Black Forest monsters. Format: chance%;weights Lesser,Common,Greater. "
                    + "Example: 2;90,10,0 = 2% per monster, 90% Lesser and 10% Common.",
                "Runas que os monstros da Floresta Negra soltam. Formato: chance%;pesos "
                    + "Menor,Comum,Superior. Exemplo: 2;90,10,0 = 2% por monstro, 90% Menor e 10% "
                    + "Comum.");
            // The Swamp entry also covers ocean monsters; 2.5% with 70/30 weights and still no
            // Superior.
            DropPantano = Opt(7, "Swamp", "Pantano", "Pântano", "2.5;70,30,0", true,
                "Runes dropped by Swamp and ocean monsters. Format: chance%;weights Lesser,Common,"
                    + "Greater. Example: 2;90,10,0 = 2% per monster, 90% Lesser and 10% Common.",
                "Runas que os monstros do Pântano e do oceano soltam. Formato: chance%;pesos "
                    + "Menor,Comum,Superior. Exemplo: 2;90,10,0 = 2% por monstro, 90% Menor e 10% "
                    + "Comum.");
            // The Mountain is the first default with any Superior weight (5).
            DropMontanha = Opt(7, "Mountain", "Montanha", "Montanha", "3;50,45,5", true,
                "Runes dropped by Mountain monsters. Format: chance%;weights Lesser,Common,Greater. "
                    + "Example: 2;90,10,0 = 2% per monster, 90% Lesser and 10% Common.",
                "Runas que os monstros da Montanha soltam. Formato: chance%;pesos Menor,Comum,"
                    + "Superior. Exemplo: 2;90,10,0 = 2% por monstro, 90% Menor e 10% Comum.");
            // Plains default: 3% with 30/55/15.
            DropPlanicies = Opt(7, "Plains", "Planicies", "Planícies", "3;30,55,15", true,
                "Runes dropped by Plains monsters. Format: chance%;weights Lesser,Common,Greater. "
                    + "Example: 2;90,10,0 = 2% per monster, 90% Lesser and 10% Common.",
                "Runas que os monstros das Planícies soltam. Formato: chance%;pesos Menor,Comum,"
                    + "Superior. Exemplo: 2;90,10,0 = 2% por monstro, 90% Menor e 10% Comum.");
            // Mistlands default: 3.5% with 15/55/30.
            DropNevoas = Opt(7, "Mistlands", "Nevoas", "Névoas", "3.5;15,55,30", true,
                "Runes dropped by Mistlands monsters. Format: chance%;weights Lesser,Common,Greater. "
                    + "Example: 2;90,10,0 = 2% per monster, 90% Lesser and 10% Common.",
                "Runas que os monstros das Névoas soltam. Formato: chance%;pesos Menor,Comum,Superior. "
                    + "Exemplo: 2;90,10,0 = 2% por monstro, 90% Menor e 10% Comum.");
            // Ashlands default: 4% with 5/45/50, the only biome where Superior outweighs the
            // others; it also covers the Deep North.
            DropAshlands = Opt(7, "Ashlands", "Ashlands", "Ashlands", "4;5,45,50", true,
                "Runes dropped by Ashlands and Deep North monsters. Format: chance%;weights "
                    + "Lesser,Common,Greater. Example: 2;90,10,0 = 2% per monster, 90% Lesser and 10% "
                    + "Common.",
                "Runas que os monstros de Ashlands e do Deep North soltam. Formato: chance%;pesos "
                    + "Menor,Comum,Superior. Exemplo: 2;90,10,0 = 2% por monstro, 90% Menor e 10% "
                    + "Comum.");
            // Stars multiply the biome chance: with Montanha at 3% and 1.5 here, a one-star
            // mountain monster rolls 4.5%.
            MultUmaEstrela = Opt(7, "OneStarMultiplier", "MultUmaEstrela", "Multiplicador de 1 estrela", 1.5f, true,
                "Multiplies the rune chance of 1-star monsters.",
                "Multiplica a chance de runa de monstros com 1 estrela.");
            // With 2.5, a two-star mountain monster rolls 3 × 2.5 = 7.5%.
            MultDuasEstrelas = Opt(7, "TwoStarMultiplier", "MultDuasEstrelas", "Multiplicador de 2 estrelas", 2.5f, true,
                "Multiplies the rune chance of monsters with 2 or more stars.",
                "Multiplica a chance de runa de monstros com 2 ou mais estrelas.");
            // Range 0 to 10; the strengths use the next biome's weights, as the description
            // states.
            RunasPorChefe = Opt(7, "RunesPerBoss", "RunasPorChefe", "Runas por chefe", 2, true,
                "Runes every boss always drops, with strengths rolled as in the biome after the boss's.",
                "Runas que cada chefe sempre solta, com as forças sorteadas como no bioma seguinte ao "
                    + "dele.",
                new AcceptableValueRange<int>(0, 10));

            // Server-set flag, so every player on a server follows the server's choice.
            CuraContinuaDaComida = Opt(8, "ContinuousFoodHealing", "CuraContinuaDaComida",
                "Cura contínua da comida", true, true,
                "Food healing comes little by little (every 250 ms) instead of all at once every 10 s, "
                    + "with the same total. Pauses for 6 s after any damage.",
                "A cura da comida vem aos poucos (a cada 250 ms) em vez de toda a cada 10 s, com o mesmo "
                    + "total. Pausa por 6 s depois de qualquer dano.");

            // Local switch; off restores the game's tooltip.
            TooltipPropria = Opt(9, "CustomTooltip", "TooltipPropria", "Descrição própria", true, false,
                "Uses the mod's item description. Off, the game's description comes back.",
                "Usa a descrição de itens do mod. Desligada, volta a do jogo.");
            // Width and scale only matter while TooltipPropria is on.
            LarguraTooltip = Opt(9, "TooltipWidth", "LarguraTooltip", "Largura da descrição", 420f, false,
                "Width of the mod's item description, in pixels.",
                "Largura da descrição de itens do mod, em pixels.",
                new AcceptableValueRange<float>(300f, 700f));
            EscalaTooltip = Opt(9, "TooltipScale", "EscalaTooltip", "Tamanho da descrição", 0.8f, false,
                "Size of the mod's item description. 1 = full size.",
                "Tamanho da descrição de itens do mod. 1 = tamanho cheio.",
                new AcceptableValueRange<float>(0.5f, 1.5f));

            // Positive X moves right, negative left.
            EquipamentosX = Opt(9, "EquipmentX", "EquipamentosX", "Equipamentos X", 0f, false,
                "Moves the equipment window horizontally, in pixels. Negative = to the left.",
                "Move a janela de equipamentos na horizontal, em pixels. Negativo = para a esquerda.");
            // Positive Y moves up, negative down.
            EquipamentosY = Opt(9, "EquipmentY", "EquipamentosY", "Equipamentos Y", 0f, false,
                "Moves the equipment window vertically, in pixels. Negative = down.",
                "Move a janela de equipamentos na vertical, em pixels. Negativo = para baixo.");

            // Default on, but the button still needs LoginRapidoEndereco, which defaults to empty.
            LoginRapido = Opt(10, "Enabled", "Ativado", "Ativado", true, false,
                "Shows the Quick Login button in the main menu, which joins the server below directly.",
                "Mostra o botão Login Rápido no menu principal, que entra direto no servidor abaixo.");
            // Expected as IP:port; stored as free text with no format check here.
            LoginRapidoEndereco = Opt(10, "Address", "Endereco", "Endereço", "", false,
                "Quick Login server address, as IP:port.",
                "Endereço do servidor do Login Rápido, no formato IP:porta.");
            // Left empty, the game prompts for the password when joining.
            LoginRapidoSenha = Opt(10, "Password", "Senha", "Senha", "", false,
                "Quick Login server password. Empty, the game asks for it when joining.",
                "Senha do servidor do Login Rápido. Vazia, o jogo pede ao entrar.");
            // Fallback label for the button.
            LoginRapidoNome = Opt(10, "Name", "Nome", "Nome", "", false,
                "Name shown on the button when the server doesn't report its own name.",
                "Nome mostrado no botão quando o servidor não informa o próprio nome.");

            // Key fixes section 11, local scope and Left Alt as modifier, so only key names,
            // default key and texts vary between these six calls.
            AtalhoComida1 = Key("FoodKey1", "AtalhoComida1", "Atalho da comida 1", KeyCode.Alpha1,
                "Eats the food in the 1st belt slot.", "Come a comida do 1º espaço do cinto.");
            // Default Alt+2.
            AtalhoComida2 = Key("FoodKey2", "AtalhoComida2", "Atalho da comida 2", KeyCode.Alpha2,
                "Eats the food in the 2nd belt slot.", "Come a comida do 2º espaço do cinto.");
            // Default Alt+3.
            AtalhoComida3 = Key("FoodKey3", "AtalhoComida3", "Atalho da comida 3", KeyCode.Alpha3,
                "Eats the food in the 3rd belt slot.", "Come a comida do 3º espaço do cinto.");
            // Potions continue the number row: Alt+4.
            AtalhoPocao1 = Key("PotionKey1", "AtalhoPocao1", "Atalho da poção 1", KeyCode.Alpha4,
                "Drinks the potion in the 1st belt slot.", "Bebe a poção do 1º espaço do cinto.");
            // Default Alt+5.
            AtalhoPocao2 = Key("PotionKey2", "AtalhoPocao2", "Atalho da poção 2", KeyCode.Alpha5,
                "Drinks the potion in the 2nd belt slot.", "Bebe a poção do 2º espaço do cinto.");
            // Default Alt+6; the six defaults cover Alpha1 to Alpha6 with no overlap.
            AtalhoPocao3 = Key("PotionKey3", "AtalhoPocao3", "Atalho da poção 3", KeyCode.Alpha6,
                "Drinks the potion in the 3rd belt slot.", "Bebe a poção do 3º espaço do cinto.");
            // Local flag, default on.
            MostrarComidas = Opt(11, "ShowFood", "MostrarComidas", "Mostrar comidas", true, false,
                "Shows the belt's food slots in the equipment window. Also toggled by the button next "
                    + "to the belt.",
                "Mostra os espaços de comida do cinto na janela de equipamentos. Também muda pelo "
                    + "botão ao lado do cinto.");
            // Local flag, default on.
            MostrarPocoes = Opt(11, "ShowPotions", "MostrarPocoes", "Mostrar poções", true, false,
                "Shows the belt's potion slots in the equipment window. Also toggled by the button "
                    + "next to the belt.",
                "Mostra os espaços de poção do cinto na janela de equipamentos. Também muda pelo botão "
                    + "ao lado do cinto.");
            // Horizontal pixel shift of the on-screen belt bar, separate from EquipamentosX.
            BarraCintoX = Opt(11, "BeltBarX", "BarraCintoX", "Barra do cinto X", 0f, false,
                "Moves the belt's food and potion bar on the game screen horizontally, in pixels.",
                "Move na horizontal, em pixels, a barra de comida e poções do cinto na tela de jogo.");
            // Vertical pixel shift of the belt bar.
            BarraCintoY = Opt(11, "BeltBarY", "BarraCintoY", "Barra do cinto Y", 0f, false,
                "Moves the belt's food and potion bar on the game screen vertically, in pixels.",
                "Move na vertical, em pixels, a barra de comida e poções do cinto na tela de jogo.");
            // Plain KeyCode with no modifier, defaulting to Left Shift, and the only option in
            // section 12.
            TrocaBarra = Opt(12, "SwapKey", "TeclaDeTroca", "Tecla de troca", KeyCode.LeftShift, false,
                "While holding this key, keys 1 to 8 swap the hotbar slot's item with its reserve item "
                    + "instead of using it.",
                "Segurando esta tecla, as teclas 1 a 8 trocam o item do espaço da barra pelo item "
                    + "reserva dele, em vez de usá-lo.");

            // Per-ring chance, rolled for each of the biome's 3 rings.
            AnelChanceBau = Opt(13, "ChestChance", "ChancePorBau", "Chance por baú", 2f, true,
                "Chance, in %, of each of the biome's 3 rings being in a dungeon or ruin chest, the "
                    + "first time it is opened.",
                "Chance, em %, de cada um dos 3 anéis do bioma estar num baú de masmorra ou ruína, na "
                    + "primeira vez que ele é aberto.");
            // Chance per star; animals are excluded, according to the description.
            AnelChancePorEstrela = Opt(13, "ChancePerStar", "ChancePorEstrela", "Chance por estrela", 0.5f, true,
                "Chance, in %, per star, of a monster dropping a ring of the biome. With 0.5: 1 star = "
                    + "0.5%, 2 stars = 1%. Animals don't count.",
                "Chance, em %, por estrela, de um monstro soltar um anel do bioma. Com 0,5: 1 estrela = "
                    + "0,5%, 2 estrelas = 1%. Animais não contam.");
            // Added to AnelChanceDoisStatus, the two chances should stay within 100 for the
            // no-stat share to remain.
            AnelChanceUmStatus = Opt(13, "OneStatChance", "ChanceUmStatus", "Chance de 1 status", 40f, true,
                "Chance, in %, of a ring coming with 1 rune stat.",
                "Chance, em %, de um anel vir com 1 status de runa.");
            // Two-stat chance, 15 by default.
            AnelChanceDoisStatus = Opt(13, "TwoStatChance", "ChanceDoisStatus", "Chance de 2 status", 15f, true,
                "Chance, in %, of a ring coming with 2 rune stats. The rest come with none.",
                "Chance, em %, de um anel vir com 2 status de runa. O resto vem sem status.");
            // Empty default; the description says the tier values then come from the game's axe
            // damage, and a stat rolls between a quarter and a third of its reference.
            AnelValoresTiers = Opt(13, "TierReference", "ReferenciaTiers", "Referência dos tiers", "", true,
                "Reference damage of each ring stat tier, from 0 to 9, comma-separated. The stat rolls "
                    + "between 1/4 and 1/3 of the reference. Empty = calculated from the game's axe damage.",
                "Dano de referência de cada tier dos status dos anéis, do 0 ao 9, separados por vírgula. "
                    + "O status sai entre 1/4 e 1/3 da referência. Vazio = calculado pelo dano dos "
                    + "machados do jogo.");

            // Local key, default U, used together with Shift.
            TeclaAutomatico = Opt(14, "AutoProductionKey", "TeclaAutomatico", "Tecla da produção automática",
                KeyCode.U, false,
                "Shift + this key turns automatic production on or off for the building you are looking "
                    + "at (smelter, kiln, windmill and others).",
                "Shift + esta tecla liga ou desliga a produção automática da construção que você está "
                    + "olhando (fornalha, carvoaria, moinho e outras).");
            // Server-set search radius in meters for ore and fuel.
            RaioProducao = Opt(14, "ProductionRadius", "RaioProducao", "Raio da produção", 15f, true,
                "Distance, in meters, within which automatic production takes ore and fuel from chests.",
                "Distância, em metros, em que a produção automática busca minério e combustível nos "
                    + "baús.");
            // Server-set pickup radius; 0 disables it.
            RaioColeta = Opt(14, "PickupRadius", "RaioColeta", "Raio de coleta", 20f, true,
                "Distance, in meters, within which chests pick up from the ground the items they "
                    + "already store. 0 turns it off.",
                "Distância, em metros, em que os baús recolhem do chão os itens que já guardam. 0 "
                    + "desliga.");
            // Local key, default Y.
            TeclaGuardarBase = Opt(14, "StoreKey", "TeclaGuardar", "Tecla de guardar", KeyCode.Y, false,
                "Stores inventory and bag items in the base chests that already hold the same items.",
                "Guarda os itens do inventário e da bolsa nos baús da base que já têm itens iguais.");

            // Local toggle; the SettingChanged handler below makes changes take effect without a
            // restart.
            RunasNaArma = Opt(15, "Show", "Mostrar", "Mostrar", true, false,
                "Shows the engraved runes on the model of equipped items. Changes immediately.",
                "Mostra as runas gravadas no modelo dos itens equipados. Muda na hora.");
            // One handler on the whole file fires for every entry, so it filters by reference
            // against the RunasNaArma entry. The property is read when the event fires, not when
            // it is subscribed.
            file.SettingChanged += (sender, args) =>
            {
                // Only this option needs a redraw; all other changes pass through without action.
                if (args.ChangedSetting == RunasNaArma)
                    Runes.WeaponGlyphs.Invalidate();
            };

            // Enhancement chance per monster, a percent without range.
            AprimChanceMonstro = Opt(16, "MonsterChance", "ChanceMonstro", "Chance em monstros", 1f, true,
                "Chance, in %, of a monster dropping a worn enhancement item of a random type. Animals "
                    + "don't count.",
                "Chance, em %, de um monstro soltar um item de aprimoramento desgastado, de tipo "
                    + "sorteado. Animais não contam.");
            // Chest chance, applied the first time a dungeon or ruin chest is opened.
            AprimChanceBau = Opt(16, "ChestChance", "ChanceBau", "Chance em baús", 5f, true,
                "Chance, in %, of a dungeon or ruin chest holding a worn enhancement item, the first "
                    + "time it is opened.",
                "Chance, em %, de um baú de masmorra ou ruína ter um item de aprimoramento desgastado, "
                    + "na primeira vez que ele é aberto.");
            // Minimum worn items per boss.
            AprimChefeMin = Opt(16, "BossMin", "ChefeMinimo", "Mínimo por chefe", 1, true,
                "Minimum worn enhancement items every boss drops.",
                "Mínimo de itens de aprimoramento desgastados que cada chefe solta.");
            // Maximum worn items per boss.
            AprimChefeMax = Opt(16, "BossMax", "ChefeMaximo", "Máximo por chefe", 3, true,
                "Maximum worn enhancement items every boss drops.",
                "Máximo de itens de aprimoramento desgastados que cada chefe solta.");

            // Restoration Eitr cost, 0 to 100.
            AltarRestauracaoEitr = Opt(17, "RestoreEitr", "RestauracaoEitr", "Eitr da restauração", 5, true,
                "Volatile Eitr spent to restore a worn enhancement item.",
                "Eitr Volátil gasto para restaurar um item de aprimoramento desgastado.",
                new AcceptableValueRange<int>(0, 100));
            // Biome material cost of a restoration, 1 to 100.
            AltarRestauracaoMaterial = Opt(17, "RestoreMaterial", "RestauracaoMaterial", "Material da restauração", 5, true,
                "Amount of the biome material spent to restore a worn item.",
                "Quantidade do material de bioma gasta para restaurar um item desgastado.",
                new AcceptableValueRange<int>(1, 100));
            // Cost scales with the level reached: 5 per level means +3 costs 3 × 5 = 15.
            AltarAplicarEitrPorNivel = Opt(17, "ApplyEitrPerLevel", "AplicarEitrPorNivel", "Eitr por nível ao aplicar", 5, true,
                "Volatile Eitr per level when applying an enhancement. With 5: taking the item to +3 "
                    + "costs 15.",
                "Eitr Volátil por nível ao aplicar um aprimoramento. Com 5: levar o item a +3 custa 15.",
                new AcceptableValueRange<int>(0, 100));
            // Boss trophy yield, 1 to 100; other trophies follow the per-biome rule in the
            // description.
            AltarExtracaoChefe = Opt(17, "BossExtraction", "ExtracaoChefe", "Extração de troféu de chefe", 10, true,
                "Volatile Eitr extracted from each boss trophy. Other trophies give 1 in the Meadows "
                    + "and +1 per biome.",
                "Eitr Volátil extraído de cada troféu de chefe. Os outros troféus rendem 1 no Prado e "
                    + "+1 por bioma.",
                new AcceptableValueRange<int>(1, 100));
            // How many equal items combine into one of the next step, 2 to 10.
            AltarCombinarQuantidade = Opt(17, "CombineAmount", "CombinarQuantidade", "Quantidade para combinar", 3, true,
                "How many equal enhancement items or runes become 1 of the next version or strength.",
                "Quantos itens de aprimoramento ou runas iguais viram 1 da versão ou força seguinte.",
                new AcceptableValueRange<int>(2, 10));
            // Volatile cost for items of up to 4 sockets.
            ReforjaVolatilPequeno = Opt(17, "ReforgeVolatileSmall", "ReforjaVolatilPequeno",
                "Reforja: Volátil (até 4 espaços)", 10, true,
                "Volatile Eitr spent per reforge on items of up to 4 sockets.",
                "Eitr Volátil gasto por reforja em itens de até 4 espaços.",
                new AcceptableValueRange<int>(1, 200));
            // Volatile cost for items of up to 6 sockets.
            ReforjaVolatilGrande = Opt(17, "ReforgeVolatileLarge", "ReforjaVolatilGrande",
                "Reforja: Volátil (até 6 espaços)", 15, true,
                "Volatile Eitr spent per reforge on items of up to 6 sockets.",
                "Eitr Volátil gasto por reforja em itens de até 6 espaços.",
                new AcceptableValueRange<int>(1, 200));
            // Refined cost when it replaces Volatile on small items.
            ReforjaRefinadoPequeno = Opt(17, "ReforgeRefinedSmall", "ReforjaRefinadoPequeno",
                "Reforja: Refinado (até 4 espaços)", 2, true,
                "Refined Eitr spent per reforge on items of up to 4 sockets, when used instead of "
                    + "Volatile.",
                "Eitr Refinado gasto por reforja em itens de até 4 espaços, quando usado no lugar do "
                    + "Volátil.",
                new AcceptableValueRange<int>(1, 50));
            // Refined cost when it replaces Volatile on large items.
            ReforjaRefinadoGrande = Opt(17, "ReforgeRefinedLarge", "ReforjaRefinadoGrande",
                "Reforja: Refinado (até 6 espaços)", 3, true,
                "Refined Eitr spent per reforge on items of up to 6 sockets, when used instead of "
                    + "Volatile.",
                "Eitr Refinado gasto por reforja em itens de até 6 espaços, quando usado no lugar do "
                    + "Volátil.",
                new AcceptableValueRange<int>(1, 50));
            // Refined bonus, 0 to 200 percent.
            ReforjaBonusRefinado = Opt(17, "ReforgeRefinedBonus", "ReforjaBonusRefinado",
                "Reforja: bônus do Refinado", 20f, true,
                "Increase, in %, of the chances of gaining sockets when reforging with Refined Eitr. "
                    + "With 20: 10% becomes 12%.",
                "Aumento, em %, das chances de ganhar espaços ao reforjar com Eitr Refinado. Com 20: "
                    + "10% vira 12%.",
                new AcceptableValueRange<float>(0f, 200f));
            // Storage capacity per item.
            ArmazemCapacidade = Opt(17, "StorageCapacity", "ArmazemCapacidade", "Capacidade do Armazém", 10000, true,
                "How many of each item fit in the Runic Vault's Storage.",
                "Quantos de cada item cabem no Armazém do Cofre Rúnico.",
                new AcceptableValueRange<int>(100, 1000000));
            // Must run after every Opt call. Binding consumes matching orphans, so what remains
            // are entries no current option claimed, and the migration then clears them. An Opt
            // placed after this line would find its saved value already cleared and start at its
            // default.
            MigrateOldNames();

            // Jotunn raises this event when server values arrive; the flag is only ever set to
            // true, and nothing in this class sets it back.
            SynchronizationManager.OnConfigurationSynchronized += (_, args) =>
            {
                RecebidaDoServidor = true;
                // The first sync and later updates log different messages.
                Jotunn.Logger.LogInfo(args.InitialSynchronization ?
                    "Configuração recebida do servidor." :
                    "Configuração atualizada pelo servidor.");
            };
        }

        /// <summary>Nomes e prefab excluídos, já separados.</summary>
        public HashSet<string> ParseExcludedItems() => ItemClassifier.SplitList(ItensExcluidos.Value);

        /// <summary>Grupos forçados por prefab.</summary>
        public Dictionary<string, SocketGroup> ParseForcedGroups()
        {
            // Case-insensitive keys, so "backpackmeadows" and "BackpackMeadows" are the same
            // prefab.
            var result = new Dictionary<string, SocketGroup>(StringComparer.OrdinalIgnoreCase);
            // Splitting is delegated to ItemClassifier.SplitList, the same splitter
            // ParseExcludedItems uses.
            foreach (var entry in ItemClassifier.SplitList(GruposForcados.Value))
            {
                // Only the first colon separates name and group; everything after it goes to
                // TryParseGroup.
                int sep = entry.IndexOf(':');
                // sep < 0 means no colon and sep == 0 means an empty name; both, and any unknown
                // group, are skipped. Example: "BackpackMeadows:Pequeno" has its colon at index
                // 15, so the name is "BackpackMeadows" and the group is parsed from "Pequeno".
                if (sep <= 0 || !ItemClassifier.TryParseGroup(entry.Substring(sep + 1), out var group))
                    continue;
                // Assigning through the indexer lets a repeated prefab keep its last group instead
                // of throwing.
                result[entry.Substring(0, sep).Trim()] = group;
            }

            // A new dictionary is built from the current value on each call, so server updates
            // show up on the next call.
            return result;
        }

        /// <summary>
        /// Shortcut helper for the belt keys: section 11, local scope, and a KeyboardShortcut
        /// combining the given key with Left Alt.
        /// </summary>
        private ConfigEntry<KeyboardShortcut> Key(string key, string oldKey, string ptName,
            KeyCode code, string en, string pt)
            => Opt(11, key, oldKey, ptName, new KeyboardShortcut(code, KeyCode.LeftAlt), false, en,
                pt);

        /// <summary>
        /// Os nomes das opções passaram do português para o inglês; copia cada valor antigo para a
        /// opção nova e tira do arquivo as opções que não existem mais.
        /// </summary>
        private void MigrateOldNames()
        {
            // Any failure, from reflection to saving, is caught below, and the options keep their
            // bound values.
            try
            {
                // Pela reflexão porque a propriedade é interna ao BepInEx.
                var orphan = typeof(ConfigFile)
                    .GetProperty("OrphanedEntries",
                        System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Instance)
                    ?.GetValue(_file, null) as Dictionary<ConfigDefinition, string>;
                // A missing property, a different dictionary type or an empty list all end here
                // with nothing to do.
                if (orphan == null || orphan.Count == 0) return;

                // Tracks whether the file changed, so it is saved only when needed.
                bool moved = false;
                // Each option has two legacy definitions, padded section first and unpadded
                // second. If both exist, the unpadded value is applied last and wins.
                foreach (var pair in _legacy)
                    foreach (var def in pair.Value)
                    {
                        // Only legacy names still present as orphans are copied.
                        if (!orphan.TryGetValue(def, out var raw)) continue;
                        // Writes the old text straight into the new entry, which parses it with
                        // the entry's own type.
                        pair.Key.SetSerializedValue(raw);
                        // Removed so the copied line is not written back under its old name.
                        orphan.Remove(def);
                        moved = true;
                    }

                // O que sobrar não corresponde a nenhuma opção atual e sai do arquivo.
                if (orphan.Count > 0)
                {
                    // Logs only the count of dropped entries.
                    Jotunn.Logger.LogInfo($"Configuração: {orphan.Count} opções que não existem mais "
                        + "foram tiradas do arquivo.");
                    // Clearing before Save is what drops these lines, because BepInEx writes
                    // remaining orphans back along with the bound entries.
                    orphan.Clear();
                    moved = true;
                }

                if (moved)
                {
                    // Rewrites the file once with the new names and copied values.
                    _file.Save();
                    Jotunn.Logger.LogInfo(
                        "Configuração: opções renomeadas para os nomes em inglês; valores antigos "
                        + "mantidos.");
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and startup continues.
                Jotunn.Logger.LogWarning(
                    "Configuração: não foi possível copiar os valores dos nomes antigos. "
                    + e.Message);
            }
        }

        /// <summary>
        /// The file all options are bound into and whose orphans MigrateOldNames edits.
        /// </summary>
        private readonly ConfigFile _file;
        /// <summary>
        /// Filled by Opt, pairing each entry with its two old definitions.
        /// </summary>
        private readonly List<KeyValuePair<ConfigEntryBase, ConfigDefinition[]>> _legacy =
            new List<KeyValuePair<ConfigEntryBase, ConfigDefinition[]>>();
        /// <summary>
        /// Starts at 1000 and is decremented on every Opt, so earlier options get higher Order
        /// values and the config manager sorts them first.
        /// </summary>
        private int _order = 1000;

        /// <summary>Jogo em português: descrição, categoria e nome mostrado vão em português.</summary>
        private static readonly bool Pt = PlayerPrefs.GetString("language", "English")
            .StartsWith("Portuguese");

        /// <summary>Nome de cada seção, na ordem em que aparecem, nos dois idiomas.</summary>
        private static readonly Dictionary<int, string[]> Sections = new Dictionary<int, string[]>
        {
            [1] = new[] { "Runes", "Runas" },
            [2] = new[] { "Repetition", "Repeticao" },
            [3] = new[] { "Global cap", "Teto global" },
            [4] = new[] { "Development", "Desenvolvimento" },
            [5] = new[] { "Sockets", "Espacos" },
            [6] = new[] { "Chisel", "Cinzel" },
            [7] = new[] { "Rune drops", "Drops de runas" },
            [8] = new[] { "Attributes", "Atributos" },
            [9] = new[] { "Interface", "Interface" },
            [10] = new[] { "Quick login", "Login rapido" },
            [11] = new[] { "Belt", "Cinto" },
            [12] = new[] { "Double hotbar", "Barra dupla" },
            [13] = new[] { "Rings", "Aneis" },
            [14] = new[] { "Base", "Base" },
            [15] = new[] { "Runes on weapons", "Runas na arma" },
            [16] = new[] { "Enhancement", "Aprimoramento" },
            [17] = new[] { "Altar", "Altar" },
        };

        /// <summary>
        /// Binds one option and records its legacy names. The section number picks the English name
        /// for the file and the Portuguese name for display and for old definitions. server chooses
        /// both the admin-only flag and the description suffix.
        /// </summary>
        private ConfigEntry<T> Opt<T>(int section, string key, string oldKey, string ptName, T value, bool server,
            string en, string pt, AcceptableValueBase range = null)
        {
            // A section number missing from Sections throws KeyNotFoundException, so every number
            // used must be listed there.
            var name = Sections[section];
            // In Portuguese the category and display name are Portuguese; otherwise null keeps the
            // manager's defaults, the bound section and key.
            var attributes = new ConfigurationManagerAttributes
            {
                IsAdminOnly = server,
                Order = _order--,
                Category = Pt ? $"{section:00} - {name[1]}" : null,
                DispName = Pt ? ptName : null
            };
            // The suffix tells players whether the server or they themselves control the value.
            var where = !server ? (Pt ? " [Local, de cada jogador]" : " [Local, per player]") :
                (Pt ? " [Definido pelo servidor]" : " [Set by the server]");
            // The stored section is always English, "{section:00} - name", so section 7 becomes
            // "07 - Rune drops" whatever the game language.
            var entry = _file.Bind($"{section:00} - {name[0]}", key, value,
                new ConfigDescription((Pt ? pt : en) + where, range, attributes));
            // Nomes antigos: seção e chave em português, com e sem o zero inicial na seção.
            _legacy.Add(new KeyValuePair<ConfigEntryBase, ConfigDefinition[]>(entry, new[]
            {
                new ConfigDefinition($"{section:00} - {name[1]}", oldKey),
                new ConfigDefinition($"{section} - {name[1]}", oldKey)
            }));
            // Returned so the constructor stores it in the matching property.
            return entry;
        }
    }
}
