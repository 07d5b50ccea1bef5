/*
 * Defines the runeword data model and a static catalog of runewords. Each runeword is an ordered
 * sequence of rune IDs tied to one weapon kind, with English and Portuguese names, quotes and
 * effect texts. The W helper turns each compact entry into a definition by splitting its
 * space-separated rune string, and the All list is built once from those calls in declaration
 * order. Find looks entries up by ID, Validate logs warnings for unknown runes and for sequences
 * that begin another sequence of the same weapon kind, and Build flattens the whole list into a
 * token-to-text dictionary for one language. All three read the same All list, so an entry added
 * there is checked and gets its tokens with no other registration step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RunasDeYggdrasil.Runes
{
    // Palavras rúnicas nomeadas após manuscritos do mundo das sagas: poemas
    // éddicos, sagas islandesas (Hrólfs saga kraka, Völsunga saga, Hervarar
    // saga, Njáls saga), Þórsdrápa, Fjölsvinnsmál, Skáldskaparmál, Grímnismál
    // e afins. Cada uma combina runas que já existem — nenhuma runa nova — e
    // concede efeitos próprios.
    internal sealed class RunewordDefinition
    {
        /// <summary>
        /// The three token properties below are built from this value, and it keeps its exact case
        /// in them even though Find matches it case-insensitively. Build's dictionary keys are
        /// case-sensitive, so a reader of the texts must use the same spelling as declared here.
        /// </summary>
        public string Id;                 // estável: usado nos tokens de idioma
        /// <summary>
        /// Build copies the display name into the dictionary unchanged, with no fallback when it is
        /// null, unlike the quote.
        /// </summary>
        public string NameEn;
        public string NamePt;
        /// <summary>
        /// W fills this array by splitting the entry's rune string, so "Tyr Odd Hra" becomes three
        /// elements. Validate looks up every element in RuneCatalog. It also warns when another
        /// sequence of the same weapon kind starts with this whole sequence, because the longer one
        /// could then never form.
        /// </summary>
        public string[] Sequence;         // IDs de runa, em ordem
        /// <summary>
        /// Validate compares sequences only between entries that share this value. The same rune
        /// order under two different weapon kinds therefore raises no warning.
        /// </summary>
        public WeaponKind Kind;           // a qual classe de arma pertence
        /// <summary>
        /// When a quote is null, Build stores an empty string for its token instead of a null
        /// value.
        /// </summary>
        public string QuoteEn;            // citação curta
        public string QuotePt;
        /// <summary>
        /// Each element gets its own token by index. The English and Portuguese arrays are turned
        /// into tokens independently, so each language's token count follows its own array's
        /// length. The empty default lets Build's effect loop simply run zero times for a
        /// definition created without effects.
        /// </summary>
        public string[] EffectsEn = new string[0];   // um texto por efeito
        /// <summary>
        /// Read by Build only when its language flag is false. Nothing in this class requires its
        /// length to match EffectsEn.
        /// </summary>
        public string[] EffectsPt = new string[0];
        /// <summary>
        /// Defaults to true and W never sets it, so every entry in All starts enabled.
        /// </summary>
        public bool Enabled = true;

        /// <summary>
        /// Every token is "runas_word_" plus Id, which keeps tokens distinct as long as IDs are.
        /// For example, Id "Hofud" gives "runas_word_Hofud", the key under which Build stores the
        /// name.
        /// </summary>
        public string NameToken => "runas_word_" + Id;
        /// <summary>
        /// Appends "_quote" to the name key, giving "runas_word_Hofud_quote" for Hofud. This is the
        /// key under which Build stores the quote.
        /// </summary>
        public string QuoteToken => "runas_word_" + Id + "_quote";
        /// <summary>
        /// The index is zero-based, and Build creates keys only for 0 through the effect array's
        /// length minus one. Tyrfing's two effects give "runas_word_Tyrfing_fx0" and
        /// "runas_word_Tyrfing_fx1". Nothing here checks the range, so a larger index produces a
        /// key that Build never filled.
        /// </summary>
        public string EffectToken(int i) => "runas_word_" + Id + "_fx" + i;   // i de 0..EffectsEn.Length-1
    }

    /// <summary>
    /// The static field initializer fills All once. Find, Validate and Build only read the list and
    /// never add, remove or repair entries.
    /// </summary>
    internal static class RunewordCatalog
    {
        /// <summary>
        /// Compact constructor used by every entry in All. The rune string is split on the single
        /// space character, so runes must be separated by exactly one space; "Vig Tyr Eit Ulf"
        /// becomes a four-element array in that order. Enabled is not among the parameters, so it
        /// keeps its default.
        /// </summary>
        private static RunewordDefinition W(string id, WeaponKind kind, string sequence,
            string nameEn, string namePt, string quoteEn, string quotePt,
            string[] fxEn, string[] fxPt)
        {
            // The effect arrays are stored by reference, not copied, so the inline new[] written
            // in each entry becomes that definition's own effect list. Changing an element later
            // changes what Build emits.
            return new RunewordDefinition
            {
                Id = id, Kind = kind, Sequence = sequence.Split(' '),
                NameEn = nameEn, NamePt = namePt,
                QuoteEn = quoteEn, QuotePt = quotePt,
                EffectsEn = fxEn, EffectsPt = fxPt
            };
        }

        /// <summary>
        /// Entries stay in declaration order; the section comments group them visually by weapon
        /// kind but impose nothing. Find returns the first match in this order. Build also walks it
        /// in order, so with a repeated ID the later entry's texts replace the earlier one's. The
        /// IReadOnlyList type blocks adding or removing through this field, yet each definition's
        /// public fields remain writable.
        /// </summary>
        public static readonly IReadOnlyList<RunewordDefinition> All = new List<RunewordDefinition>
        {
            // ===== Espada =====
            W("Skalmold", WeaponKind.EspadaUmaMao, "Tyr Val",
                "Skalmöld", "Skalmöld",
                "\"Sword-age comes before the end. Block the first blow, and the second one is yours.\" — saying of the dueling grounds",
                "\"A era das espadas vem antes do fim. Apare o primeiro golpe, e o segundo é seu.\" — ditado dos campos de duelo",
                new[] { "10% of the damage you blocked with your shield in the last 6 seconds is added to your attacks, stacking up to 3 times." },
                new[] { "10% do dano bloqueado com o escudo nos últimos 6 segundos é somado aos seus ataques, acumulando até 3 vezes." }),

            W("Hofud", WeaponKind.EspadaUmaMao, "Tyr Odd Hra",
                "Hǫfuð", "Hǫfuð",
                "\"Heimdall hears the grass grow and the wool on the sheep. His sword was named for a head, so it would never forget where to strike.\" — Skáldskaparmál, retold",
                "\"Heimdall ouve a grama crescer e a lã das ovelhas. Sua espada recebeu o nome de uma cabeça, para nunca esquecer onde golpear.\" — Skáldskaparmál, recontado",
                new[] { "Each hit in a row without taking damage adds 5% critical chance, up to 25%. Taking damage resets it." },
                new[] { "Cada acerto seguido sem receber dano soma 5% de chance de crítico, até 25%. Receber dano zera o bônus." }),

            W("Dainsleif", WeaponKind.EspadaUmaMao, "Vig Tyr Eit Ulf",
                "Dáinsleif", "Dáinsleif",
                "\"Once drawn, Dáinsleif must taste a death. Its wounds never close, and on Hildr's island the fallen rise every dawn to fight again.\" — the endless battle of the Hjaðningar",
                "\"Desembainhada, Dáinsleif precisa provar uma morte. Suas feridas nunca fecham, e na ilha de Hildr os caídos se levantam toda manhã para lutar de novo.\" — a batalha sem fim dos Hjaðningar",
                new[] { "Its wounds don't close: the enemy bleeds 20% of the weapon's damage per second and can't regenerate while you keep hitting." },
                new[] { "Suas feridas não fecham: o inimigo sangra 20% do dano da arma por segundo e não regenera enquanto você continuar acertando." }),

            W("Hrotti", WeaponKind.EspadaDuasMaos, "Ragn Tyr",
                "Hrotti", "Hrotti",
                "\"Sigurd took the helm of terror, the golden mail and Hrotti from the serpent's lair. The gold brought the curse; the sword kept the scent of treasure.\" — Fáfnismál, retold",
                "\"Sigurd tirou da toca da serpente o elmo do terror, a cota de ouro e Hrotti. O ouro trouxe a maldição; a espada guardou o faro do tesouro.\" — Fáfnismál, recontado",
                new[] { "Slain enemies have a 10% chance to drop a gem: Amber (Meadows, Black Forest), Amber Pearl (Swamp, Mountain) or Ruby (Plains onward)." },
                new[] { "Inimigos mortos têm 10% de chance de deixar cair uma pedra preciosa: Âmbar (Prado, Floresta Negra), Pérola de âmbar (Pântano, Montanha) ou Rubi (das Planícies em diante)." }),

            W("Gramr", WeaponKind.EspadaDuasMaos, "Tyr Bal Odd Vig",
                "Gramr", "Gramr",
                "\"Regin reforged the shards of Sigmund's blade, and Sigurd split the anvil in two with it. The dragon's heart was the next thing it split.\" — Völsunga saga",
                "\"Regin reforjou os pedaços da lâmina de Sigmund, e Sigurd partiu a bigorna em duas com ela. O coração do dragão foi a próxima coisa que ela partiu.\" — Saga dos Volsungos",
                new[] { "Every fourth hit in a row makes large monsters bleed: 20% of the weapon's damage per second for 5 seconds." },
                new[] { "Todo quarto acerto seguido faz monstros grandes sangrarem: 20% do dano da arma por segundo por 5 segundos." }),

            W("Tyrfing", WeaponKind.EspadaDuasMaos, "Vig Ulf Tyr Odd Ragn Ond",
                "Tyrfing", "Tyrfing",
                "\"Dvalin and Durin forged it under threat and cursed it as they sang: each time it is drawn, a man must die, and three great evils will follow its bearer.\" — Hervarar saga",
                "\"Dvalin e Durin a forjaram sob ameaça e a amaldiçoaram cantando: sempre que for desembainhada, um homem há de morrer, e três grandes males seguirão quem a carregar.\" — Saga de Hervör",
                new[] { "Each attack costs you health equal to 10% of the damage dealt.",
                        "When the enemy dies, you recover 50% of all the damage you dealt to it." },
                new[] { "Cada ataque custa vida igual a 10% do dano causado.",
                        "Quando o inimigo morre, você recupera 50% de todo o dano causado nele." }),

            // ===== Machado =====
            W("Skeggold", WeaponKind.MachadoUmaMao, "Tyr Ragn",
                "Skeggöld", "Skeggöld",
                "\"Axe-age, sword-age, shields are cloven. Every blow opens the way for the next.\" — Völuspá",
                "\"Era dos machados, era das espadas, escudos partidos. Cada golpe abre caminho para o próximo.\" — Völuspá",
                new[] { "Each hit in a row makes the enemy take 5% more damage, up to 25%." },
                new[] { "Cada acerto seguido faz o inimigo receber 5% a mais de dano, até 25%." }),

            W("Ulfhedinn", WeaponKind.MachadoUmaMao, "Ulf Heil Hra",
                "Úlfheðinn", "Úlfheðinn",
                "\"They wore no mail, only the wolf's skin, and howled until the pack answered from the trees.\" — of King Harald's wolf-coats",
                "\"Não vestiam cota, só a pele do lobo, e uivavam até a matilha responder do meio das árvores.\" — sobre os peles-de-lobo do rei Harald",
                new[] { "Every 10 hits, a spectral wolf answers your call for 10 seconds." },
                new[] { "A cada 10 acertos, um lobo espectral atende ao seu chamado por 10 segundos." }),

            W("Vargold", WeaponKind.MachadoUmaMao, "Vig Ragn Hra Ulf",
                "Vargöld", "Vargöld",
                "\"Wolf-age, before the world sinks. No man will spare another.\" — Völuspá",
                "\"Era dos lobos, antes que o mundo afunde. Nenhum homem poupará o outro.\" — Völuspá",
                new[] { "Each hit adds 2% attack speed, up to 20 times." },
                new[] { "Cada acerto soma 2% de velocidade de ataque, até 20 vezes." }),

            // ===== Maça =====
            W("MalhoBrokkr", WeaponKind.MacaUmaMao, "Mjo Ragn",
                "Brokkr's Maul", "Malho de Brokkr",
                "\"Loki, as a fly, stung Brokkr's eyelid until it bled. He never let go of the bellows, and ever since, his blows find the crack.\" — Skáldskaparmál, retold",
                "\"Loki, como uma mosca, picou a pálpebra de Brokkr até sangrar. Ele nunca largou o fole, e desde então seus golpes acham a rachadura.\" — Skáldskaparmál, recontado",
                new[] { "Each hit cracks the enemy's defense by 10%, and every crack makes it take more damage. Fully broken, the maul burns like the forge." },
                new[] { "Cada acerto racha a defesa do inimigo em 10%, e cada rachadura o faz receber mais dano. Quebrada por inteiro, a maça arde como a forja." }),

            W("Mjollnir", WeaponKind.MacaUmaMao, "Mjo Thrym Jor",
                "Mjöllnir", "Mjöllnir",
                "\"Throw it as hard as you like: it will always come back to your hand.\" — Brokkr, to Thor",
                "\"Arremesse com toda a força que quiser: ele sempre voltará à sua mão.\" — Brokkr, a Thor",
                new[] { "Special attack: throw the mace like Thor. It turns to lightning and always comes back, striking whoever stands in its way." },
                new[] { "Ataque especial: arremesse a maça como Thor. Ela vira raio e sempre volta, atingindo quem estiver no caminho." }),

            W("Jotunbani", WeaponKind.MacaUmaMao, "Jor Mjo Rok Vig",
                "Jötunbani", "Jötunbani",
                "\"Thor does not wait for giants to come down. He climbs.\" — saying of the mountain farms",
                "\"Thor não espera os gigantes descerem. Ele sobe.\" — ditado das fazendas da montanha",
                new[] { "Attack in mid-air near an enemy to cling to it for 3 blows, the last dealing 200% damage. 60 second cooldown." },
                new[] { "Ataque no ar perto de um inimigo para se agarrar a ele por 3 golpes, o último com 200% de dano. Recarga de 60 segundos." }),

            // ===== Maça Duas Mãos =====
            W("Hrungnir", WeaponKind.MacaDuasMaos, "Jor Ragn",
                "Hrungnir", "Hrungnir",
                "\"Hrungnir's heart was stone, with three corners. When he fell the earth shook, and a shard of his whetstone is still lodged in Thor's head.\" — Skáldskaparmál",
                "\"O coração de Hrungnir era de pedra, com três pontas. Quando ele caiu a terra tremeu, e um pedaço de sua pedra de amolar ainda está cravado na cabeça de Thor.\" — Skáldskaparmál",
                new[] { "Special attacks shake the earth, stunning nearby enemies for 3 seconds; the stunned take 25% more damage." },
                new[] { "Ataques especiais fazem a terra tremer, atordoando os inimigos próximos por 3 segundos; os atordoados recebem 25% a mais de dano." }),

            W("Ymir", WeaponKind.MacaDuasMaos, "Ragn Jor Mjo Rok",
                "Ymir", "Ymir",
                "\"From his flesh the earth, from his blood the sea, from his skull the sky. Hold this maul, and his frost will remember you.\" — Grímnismál, and a warning",
                "\"Da carne dele, a terra; do sangue, o mar; do crânio, o céu. Segure este malho, e o gelo dele se lembrará de você.\" — Grímnismál, e um aviso",
                new[] { "Grants the power of the giants.",
                        "Attacks deal 40% extra frost damage and slow nearby enemies by 10%." },
                new[] { "Concede o poder dos gigantes.",
                        "Os ataques causam 40% de dano adicional de gelo e deixam os inimigos próximos 10% mais lentos." }),

            W("Thorsdrapa", WeaponKind.MacaDuasMaos, "Thrym Mjo Ragn Jor Vig Thrym",
                "Þórsdrápa", "Þórsdrápa",
                "\"On the road to Geirröðr's hall, the river rose to drown Thor. He answered with fire, with ice and with lightning, one blow at a time.\" — Þórsdrápa, retold",
                "\"No caminho para o salão de Geirröðr, o rio subiu para afogar Thor. Ele respondeu com fogo, gelo e raio, um golpe de cada vez.\" — Þórsdrápa, recontada",
                new[] { "Each combo finisher strikes with a different element, dealing 100% extra damage." },
                new[] { "O golpe que fecha cada sequência atinge com um elemento diferente, causando 100% de dano adicional." }),

            // ===== Faca =====
            W("LinguaLoki", WeaponKind.Faca, "Nid Odd",
                "Loki's Tongue", "Língua de Loki",
                "\"Brokkr sewed Loki's lips shut. They say the thread did not last the night, and that gold still finds its way to him.\" — rumor by Haldor's fire",
                "\"Brokkr costurou os lábios de Loki. Dizem que a linha não durou a noite, e que o ouro ainda acha o caminho até ele.\" — boato à fogueira de Haldor",
                new[] { "Special attack: the knife flies, multiplies and hunts the enemy before returning to your hand.",
                        "Slain enemies pay in gold: 1 to 9 coins." },
                new[] { "Ataque especial: a faca voa, se multiplica e caça o inimigo antes de voltar à sua mão.",
                        "Inimigos mortos pagam em ouro: de 1 a 9 moedas." }),

            W("BeijoHel", WeaponKind.Faca, "Eit Nid Hra",
                "Hel's Kiss", "Beijo de Hel",
                "\"Half her face is a maiden's, half a corpse's. She only kisses those already halfway to her.\" — of Hel",
                "\"Metade do rosto dela é de donzela, metade de cadáver. Ela só beija quem já está a meio caminho dela.\" — sobre Hel",
                new[] { "Enemies below 30% health get a visit from your shadow, and its poison. Once every 30 seconds." },
                new[] { "Inimigos abaixo de 30% de vida recebem a visita da sua sombra, e do veneno dela. Uma vez a cada 30 segundos." }),

            W("Laevateinn", WeaponKind.Faca, "Nid Run Odd Hra",
                "Lævateinn", "Lævateinn",
                "\"Loki forged it beneath the gates of death. Sinmara keeps it in an iron chest with nine strong locks, and yet here it is.\" — Fjölsvinnsmál",
                "\"Loki a forjou sob os portões da morte. Sinmara a guarda numa arca de ferro com nove fechaduras, e mesmo assim aqui está ela.\" — Fjölsvinnsmál",
                new[] { "Attacks raise a belt of up to 10 flying daggers around you, each adding 10% critical chance.",
                        "Special attack: enter the shadow realm for 10 seconds, beyond your enemies' reach.",
                        "On your next attack, your enemy will learn what terror from the shadows means." },
                new[] { "Ataques criam um cinturão de até 10 adagas voadoras ao seu redor, aumentando sua chance de crítico em 10% cada.",
                        "Ataque especial: entra no reino sombrio por 10 segundos, fugindo do alcance de seus inimigos.",
                        "Em seu próximo ataque, seu inimigo saberá o que é o terror vindo das sombras." }),

            // ===== Lança =====
            W("Geirskogul", WeaponKind.Lanca, "Geir Gung",
                "Geirskögul", "Geirskögul",
                "\"Leaning on their spear shafts, the valkyries chose who would ride to Valhalla. Geirskögul never had to throw twice.\" — Hákonarmál, retold",
                "\"Apoiadas nas hastes das lanças, as valquírias escolhiam quem cavalgaria para o Valhalla. Geirskögul nunca precisou arremessar duas vezes.\" — Hákonarmál, recontado",
                new[] { "Throws pierce up to 3 enemies, and the spear always finds its way back to your hands." },
                new[] { "Os arremessos atravessam até 3 inimigos, e a lança sempre acha o caminho de volta para as suas mãos." }),

            W("Gungnir", WeaponKind.Lanca, "Gung Odd Geir",
                "Gungnir", "Gungnir",
                "\"Odin hurled his spear over the enemy host, and from then on they all belonged to him.\" — Völuspá",
                "\"Odin arremessou sua lança sobre o exército inimigo, e dali em diante todos pertenciam a ele.\" — Völuspá",
                new[] { "Hits call down lightning that deals the same damage again, as lightning." },
                new[] { "Os acertos fazem cair um raio que causa o mesmo dano de novo, como raio." }),

            W("Valkyrja", WeaponKind.Lanca, "Geir Ond Gung Vig",
                "Valkyrja", "Valkyrja",
                "\"You hear her before you see her: the cry of a hawk, and then the sky falls on you.\" — told by the only survivor",
                "\"Você a ouve antes de vê-la: o grito de um falcão, e então o céu cai sobre você.\" — contado pelo único sobrevivente",
                new[] { "Special attack (hold): choose where to land, up to 30 meters away. You descend as the valkyries do, and those beneath won't rise soon. 60 second cooldown." },
                new[] { "Ataque especial (segurado): escolha onde cair, a até 30 metros. Você desce como as valquírias, e quem estiver embaixo não se levanta tão cedo. Recarga de 60 segundos." }),

            // ===== Atgeir =====
            W("AtgeirGunnar", WeaponKind.Atgeir, "Svip Rok",
                "Gunnar's Atgeir", "Atgeir de Gunnar",
                "\"Gunnar's atgeir sang before a killing, a high ringing note. His friends learned to stand close when they heard it.\" — Njáls saga, retold",
                "\"O atgeir de Gunnar cantava antes de uma morte, um tinido agudo. Seus amigos aprenderam a ficar por perto quando o ouviam.\" — Saga de Njáll, recontada",
                new[] { "Nearby enemies bleed (20% of the weapon's damage per second for 5 seconds), and allies within 10 meters heal by the same amount." },
                new[] { "Os inimigos próximos sangram (20% do dano da arma por segundo por 5 segundos), e os aliados a até 10 metros recuperam o mesmo valor em vida." }),

            W("CantoGunnar", WeaponKind.Atgeir, "Svip Hra Rok Ragn",
                "Gunnar's Song", "Canto de Gunnar",
                "\"His bowstring snapped, and Hallgerðr refused him a lock of her hair. So Gunnar held the door alone, spinning his atgeir against them all.\" — Njáls saga",
                "\"A corda do arco rompeu, e Hallgerðr lhe negou uma mecha do cabelo. Então Gunnar defendeu a porta sozinho, girando o atgeir contra todos.\" — Saga de Njáll",
                new[] { "Special attack: spin up to 10 times (10 stamina each), stunning those you hit and dragging back those who try to flee." },
                new[] { "Ataque especial: gire até 10 vezes (10 de vigor cada), atordoando quem você acerta e trazendo de volta quem tenta fugir." }),

            W("Njalsbrenna", WeaponKind.Atgeir, "Svip Bal Tyr Gung Rok Vig",
                "Njálsbrenna", "Njálsbrenna",
                "\"A hundred men stood around the burning hall, and each fought harder for the one beside him. Old Njáll lay down under an ox-hide and waited.\" — Njáls saga",
                "\"Cem homens cercaram o salão em chamas, e cada um lutava com mais força pelo que estava ao lado. O velho Njáll deitou-se sob um couro de boi e esperou.\" — Saga de Njáll",
                new[] { "Normal attacks set enemies on fire in a cone up to 5 meters ahead.",
                        "+5% attack speed for each nearby ally." },
                new[] { "Os ataques normais incendeiam os inimigos num cone de até 5 metros à frente.",
                        "+5% de velocidade de ataque para cada aliado próximo." }),

            // ===== Machado Duas Mãos =====
            W("Bjarki", WeaponKind.MachadoDuasMaos, "Tyr Rok",
                "Bjarki", "Bjarki",
                "\"While Böðvar slept in the hall, a great bear fought in the front line, and no blade could bite it. The enemy dead were never counted, only their heads.\" — Hrólfs saga kraka",
                "\"Enquanto Böðvar dormia no salão, um grande urso lutava na linha de frente, e nenhuma lâmina o feria. Os mortos do inimigo nunca foram contados, só as cabeças.\" — Saga de Hrólfr Kraki",
                new[] { "5% chance to slay a common enemy instantly, which drops its trophy. Doesn't work on bosses." },
                new[] { "5% de chance de matar na hora um inimigo comum, que deixa cair o próprio troféu. Não funciona em chefes." }),

            W("Berserksgangr", WeaponKind.MachadoDuasMaos, "Hra Vig Ulf Tyr",
                "Berserksgangr", "Berserksgangr",
                "\"Wound him, and he laughs. Wound him again, and run.\" — saying of the shield wall",
                "\"Fira-o, e ele ri. Fira-o de novo, e corra.\" — ditado da parede de escudos",
                new[] { "The less health you have, the stronger you get: each 1% missing gives +1% damage, +0.25% attack speed and +0.5% damage resistance." },
                new[] { "Quanto menos vida, mais forte: cada 1% de vida perdida dá +1% de dano, +0,25% de velocidade de ataque e +0,5% de resistência a dano." }),

            W("Ragnarok", WeaponKind.MachadoDuasMaos, "Ragn Rok Bal Thrym Vig Tyr",
                "Ragnarök", "Ragnarök",
                "\"Surtr comes from the south with fire; Thor slays the serpent and walks nine steps. Then all burns, and the earth rises green from the sea.\" — Völuspá",
                "\"Surtr vem do sul com o fogo; Thor mata a serpente e dá nove passos. Então tudo queima, e a terra se ergue verde do mar.\" — Völuspá",
                new[] { "Combo finishers bring the doom of the gods: now fire from the sky, now lightning leaping between up to 3 enemies." },
                new[] { "Os golpes finais trazem o fim dos deuses: ora fogo do céu, ora raios que saltam entre até 3 inimigos." }),

            // ===== Arco =====
            W("Ullr", WeaponKind.Arco, "Odd Gung",
                "Ullr", "Ullr",
                "\"Swear by Ullr's ring and by his bow, for he never looses a second arrow at the same deer.\" — hunters' oath",
                "\"Jure pelo anel de Ullr e pelo seu arco, pois ele nunca dispara uma segunda flecha no mesmo cervo.\" — juramento dos caçadores",
                new[] { "Fully drawn shots deal double damage.",
                        "Animals slain this way drop twice the items (not trophies)." },
                new[] { "Tiros com o arco totalmente puxado causam o dobro de dano.",
                        "Animais mortos assim deixam cair o dobro de itens (troféus não)." }),

            W("Vindold", WeaponKind.Arco, "Hra Gung Thrym Odd",
                "Vindöld", "Vindöld",
                "\"Wind-age, before the world sinks. The arrows fell like hail on a roof, and the roof was us.\" — Völuspá, and a skald's verse",
                "\"Era dos ventos, antes que o mundo afunde. As flechas caíam como granizo num telhado, e o telhado éramos nós.\" — Völuspá, e um verso de escaldo",
                new[] { "Quick shots fly as far as charged ones. Charged shots open into a fan of 3 to 5 arrows." },
                new[] { "Tiros rápidos voam tão longe quanto os carregados. Tiros carregados se abrem num leque de 3 a 5 flechas." }),

            W("Skadi", WeaponKind.Arco, "Is Gung Odd Nid Is Vig",
                "Skaði", "Skaði",
                "\"She came down from Þrymheimr on skis to avenge her father. Those who heard her coming were the lucky ones.\" — Skáldskaparmál, retold",
                "\"Ela desceu de Þrymheimr em esquis para vingar o pai. Os que a ouviram chegar foram os sortudos.\" — Skáldskaparmál, recontado",
                new[] { "Shots slow the target by 50%. Those who don't see her coming freeze, and the next shot shatters them." },
                new[] { "Os tiros deixam o alvo 50% mais lento. Quem não a vê chegar congela, e o tiro seguinte o estilhaça." }),

            // ===== Besta =====
            W("Dvergr", WeaponKind.Besta, "Gung Rok",
                "Dvergr", "Dvergr",
                "\"A dwarf never makes just one of anything. The second always comes out better.\" — saying of Niðavellir",
                "\"Um anão nunca faz uma coisa só. A segunda sempre sai melhor.\" — ditado de Niðavellir",
                new[] { "Each shot fires a second bolt; if it misses, it ricochets toward the nearest enemy." },
                new[] { "Cada disparo lança um segundo virote; se ele errar, ricocheteia na direção do inimigo mais próximo." }),

            W("ForjaSindri", WeaponKind.Besta, "Gung Bal Rok Vig",
                "Sindri's Forge", "Forja de Sindri",
                "\"Sindri laid a pig's hide in the fire and drew out Gullinbursti, whose bristles shine in the dark. Bolts are easier.\" — Skáldskaparmál, retold",
                "\"Sindri pôs um couro de porco no fogo e tirou Gullinbursti, de cerdas que brilham no escuro. Virotes são mais fáceis.\" — Skáldskaparmál, recontado",
                new[] { "Bolts deal 50% extra fire damage.", "25% faster reload." },
                new[] { "Os virotes causam 50% de dano adicional de fogo.", "Recarga 25% mais rápida." }),

            W("Volundr", WeaponKind.Besta, "Gung Odd Thrym Rok Vig Gung",
                "Völundr", "Völundr",
                "\"King Níðuðr cut his hamstrings so he could never leave the island. Völundr forged himself wings, and left the king a gift in every room.\" — Völundarkviða, retold",
                "\"O rei Níðuðr cortou-lhe os tendões para que nunca deixasse a ilha. Völundr forjou asas para si e deixou um presente para o rei em cada cômodo.\" — Völundarkviða, recontada",
                new[] { "Each shot becomes a burst of 5 bolts, and some shatter on the target, wounding whoever stands behind it." },
                new[] { "Cada disparo vira uma rajada de 5 virotes, e alguns se partem no alvo, ferindo quem estiver atrás dele." }),

            // ===== Cajado =====
            W("Seidr", WeaponKind.CajadoElemental, "Seid Ond",
                "Seiðr", "Seiðr",
                "\"Freyja taught Odin the seiðr, and the men laughed, until the dead began to answer him.\" — told by the fires of the Tenth World",
                "\"Freyja ensinou o seiðr a Odin, e os homens riram, até os mortos começarem a responder a ele.\" — contado nas fogueiras do Décimo Mundo",
                new[] { "Slain enemies drop an eitr orb that nearby allies can absorb." },
                new[] { "Inimigos mortos deixam cair um orbe de eitr que os aliados próximos podem absorver." }),

            W("Ginnungagap", WeaponKind.CajadoElemental, "Bal Is Seid Ond",
                "Ginnungagap", "Ginnungagap",
                "\"Before anything was, the sparks of Muspelheim met the ice of Niflheim, and from the melting drops came the first giant.\" — Gylfaginning",
                "\"Antes de existir qualquer coisa, as faíscas de Muspelheim encontraram o gelo de Niflheim, e das gotas do degelo nasceu o primeiro gigante.\" — Gylfaginning",
                new[] { "Fire and ice feed on each other: the frozen burn those around them, and the burning slow their neighbors by 50%." },
                new[] { "Fogo e gelo se alimentam um do outro: os congelados queimam quem está por perto, e os que queimam deixam os vizinhos 50% mais lentos." }),

            W("Voluspa", WeaponKind.CajadoElemental, "Ond Seid Run Bal Is Thrym",
                "Völuspá", "Völuspá",
                "\"Would you know yet more? The seeress told Odin of fire, of frost and of the end, but never which would come first.\" — Völuspá",
                "\"Quereis saber mais? A vidente falou a Odin do fogo, do gelo e do fim, mas nunca disse qual viria primeiro.\" — Völuspá",
                new[] { "All your damage becomes a random element, at 100% of the original." },
                new[] { "Todo o seu dano vira um elemento aleatório, com 100% do valor original." }),

            // ===== Cajado de Sangue =====
            W("Kvasir", WeaponKind.CajadoSangue, "Ulf Seid",
                "Kvasir", "Kvasir",
                "\"Kvasir could answer any question. The dwarves drained his blood into three vessels, and whoever drinks from them still speaks with his wisdom.\" — Skáldskaparmál",
                "\"Kvasir respondia a qualquer pergunta. Os anões derramaram seu sangue em três vasilhas, e quem bebe delas ainda fala com a sabedoria dele.\" — Skáldskaparmál",
                new[] { "Turns on a healing aura that heals everyone within 10 meters, costing you 5 health per second." },
                new[] { "Liga uma aura que cura todos a até 10 metros, custando 5 de vida sua por segundo." }),

            W("Draugr", WeaponKind.CajadoSangue, "Ond Ulf Seid Eit",
                "Draugr", "Draugr",
                "\"Glámr's eyes in the moonlight were the last thing Grettir ever feared. Never walk past a barrow when the mist lies low.\" — Grettis saga, and a warning",
                "\"Os olhos de Glámr ao luar foram a última coisa que Grettir temeu. Nunca passe perto de um túmulo quando a névoa estiver baixa.\" — Saga de Grettir, e um aviso",
                new[] { "Spreads a black mist on the ground for 15 seconds that constantly damages enemies inside it." },
                new[] { "Espalha uma névoa negra no chão por 15 segundos, que causa dano contínuo aos inimigos dentro dela." }),

            W("Niflhel", WeaponKind.CajadoSangue, "Ond Eit Ulf Seid Run Vig",
                "Niflhel", "Niflhel",
                "\"Below Hel lies Niflhel, where the worst of the dead go. Some of them still remember the way back.\" — Vafþrúðnismál, and a fear",
                "\"Abaixo de Hel fica Niflhel, para onde vão os piores mortos. Alguns ainda se lembram do caminho de volta.\" — Vafþrúðnismál, e um medo",
                new[] { "Summons black skeletons that fight for you for 30 seconds and drink the life of whatever they hit. 120 second cooldown." },
                new[] { "Invoca esqueletos negros que lutam por você por 30 segundos e bebem a vida de quem acertam. Recarga de 120 segundos." }),
        };

        /// <summary>
        /// Scans All in order, comparing IDs ordinally and ignoring case, so "hofud" and "HOFUD"
        /// both find Hofud. It returns null when nothing matches, and also for a null id, since no
        /// entry's Id is null. If two entries share an ID, only the earlier one is ever returned.
        /// </summary>
        public static RunewordDefinition Find(string id)
            => All.FirstOrDefault(w => string.Equals(w.Id, id, StringComparison.OrdinalIgnoreCase));

        // Valida o catálogo: sai um aviso se faltar uma runa ou se uma sequência
        // for prefixo de outra da mesma classe (sequências são prefixo-livres).
        // Diagnóstico interno, nunca consertado em silêncio.
        public static void Validate()
        {
            // First pass: every rune ID of every entry is looked up in RuneCatalog, and each miss
            // logs one warning naming both the runeword and the unknown rune. An entry with
            // several unknown runes logs one line per rune, and it remains in All either way.
            foreach (var w in All)
                foreach (var id in w.Sequence)
                    if (RuneCatalog.Find(id) == null)
                        Jotunn.Logger.LogWarning("Palavra rúnica " + w.Id + ": runa desconhecida '" + id + "'.");

            // Second pass visits every ordered pair of entries, so each unordered pair is checked
            // in both directions. (a, b) asks whether a begins b, and (b, a) asks the reverse. Two
            // same-kind entries with identical sequences therefore log two warnings, one each way.
            // The work grows with the square of the catalog size, which is small for a few dozen
            // entries.
            foreach (var a in All)
                foreach (var b in All)
                {
                    // Skips an entry paired with itself, since every sequence trivially begins
                    // itself. It also skips pairs of different weapon kinds, because sequences
                    // only need to be prefix-free within one kind.
                    if (ReferenceEquals(a, b) || a.Kind != b.Kind) continue;
                    // The length test must come first. && short-circuits, so b.Sequence[i] is only
                    // read when b is at least as long as a, which keeps i within b's bounds. Then
                    // every position of a must equal b at the same index, ignoring case. Example:
                    // a = "Tyr Odd" against b = "Tyr Odd Hra" matches at indexes 0 and 1 and warns
                    // that b never forms. "Tyr Val" against "Tyr Odd Hra" fails at index 1 and
                    // logs nothing.
                    if (a.Sequence.Length <= b.Sequence.Length &&
                        a.Sequence.Select((id, i) => string.Equals(id, b.Sequence[i], StringComparison.OrdinalIgnoreCase)).All(x => x))
                        Jotunn.Logger.LogWarning("Palavras rúnicas " + a.Id + " e " + b.Id +
                            ": a sequência de " + a.Id + " é o começo da de " + b.Id + "; " + b.Id + " nunca se formaria.");
                }
        }

        // Dicionários de texto por token, um em cada idioma embutido.

        public static Dictionary<string, string> TextsEn() => Build(true);
        /// <summary>
        /// Each call builds a fresh dictionary through Build. Callers may modify the result without
        /// affecting later calls or the catalog, but each call repeats the full walk over All.
        /// </summary>
        public static Dictionary<string, string> TextsPt() => Build(false);

        /// <summary>
        /// Flattens All into token-keyed texts for one language. A true flag reads the En fields
        /// and a false flag reads the Pt fields, with the same keys in both cases, so the two
        /// dictionaries line up key for key when the effect counts agree.
        /// </summary>
        private static Dictionary<string, string> Build(bool en)
        {
            // Uses the default string comparer, so keys are ordinal and case-sensitive, unlike
            // Find. A lookup must use the token with the Id's exact case.
            var d = new Dictionary<string, string>();
            // Writes go through the indexer rather than Add, so a repeated key overwrites instead
            // of throwing. When two entries share an ID, only the later entry's name, quote and
            // overlapping effect texts survive. Any extra effect keys from the earlier entry are
            // left behind.
            foreach (var w in All)
            {
                // The name is stored as given. Only the quote below gets a null fallback, so a
                // null name would appear as a null value under its token.
                d[w.NameToken] = en ? w.NameEn : w.NamePt;
                // A null quote is replaced with an empty string, so the quote token is present
                // with a non-null value for every entry.
                d[w.QuoteToken] = (en ? w.QuoteEn : w.QuotePt) ?? "";
                // The effect array is chosen per language. If an entry's English and Portuguese
                // arrays differ in length, the two dictionaries end up with different numbers of
                // effect tokens for it.
                string[] fx = en ? w.EffectsEn : w.EffectsPt;
                // Keys are created in array order as fx0, fx1, and so on, matching EffectToken's
                // numbering. Lævateinn's three effects give fx0 through fx2, and an empty array
                // adds no effect keys.
                for (int i = 0; i < fx.Length; i++) d[w.EffectToken(i)] = fx[i];
            }
            // With distinct IDs, each entry contributes exactly two keys plus one per effect in
            // the chosen language. Tyrfing, for example, contributes four keys in either language.
            return d;
        }
    }
}
