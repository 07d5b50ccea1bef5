/*
 * Defines the fixed set of rune definitions the program works with and finds them by id or display
 * name. Small builder methods fill in the target flags, the target labels and, for resistances,
 * the per-tier values that each family of runes shares, so each entry only supplies its own texts.
 * WithValues and Disabled then change a built definition in place and hand back the same object.
 * List order matters: Find returns the first match, and the drop roll in RuneDrops walks All
 * cumulatively. Entries without their own three values take the configured tier values whenever
 * RuneDefinition.Value is asked for a tier.
 */
using System.Collections.Generic;
using System.Linq;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>Catalogue of all runes.</summary>
    internal static class RuneCatalog
    {
        /// <summary>
        /// Target flags shared by every rune built with Resist: armour, shields and accessories
        /// OR-ed into a single RuneTarget value. The English and Portuguese labels in Resist are
        /// written by hand and do not read these flags, so the two must be kept in step when either
        /// one changes.
        /// </summary>
        private const RuneTarget Defensive = RuneTarget.Armaduras | RuneTarget.Escudos | RuneTarget.Acessorios;

        /// <summary>
        /// Builds a weapon-only rune with no per-rune values, so its strength comes from the
        /// configured tier values unless WithValues wraps the call. The property texts pass through
        /// unchanged with their {0} placeholder for the tier value. A text with {0} twice, like
        /// Jor's, shows the same number in both places: blunt damage and stagger get the same
        /// percentage. The element comes from the caller, so impregnation runes get an element
        /// colour while upgrade runes pass None.
        /// </summary>
        private static RuneDefinition Weapon(string id, string name, RuneElement element,
            string propEn, string propPt, string quoteEn, string quotePt, string sourceEn, string sourcePt)
            => new RuneDefinition { Id = id, DisplayName = name, Element = element,
                Targets = RuneTarget.Armas, PropertyEn = propEn, PropertyPt = propPt,
                TargetsEn = "Weapons", TargetsPt = "Armas", QuoteEn = quoteEn, QuotePt = quotePt,
                SourceEn = sourceEn, SourcePt = sourcePt };

        /// <summary>
        /// Builds a resistance rune for defensive gear with fixed values of 1, 2 and 5 percent, so
        /// config tier values never apply to these. The English text wraps the type, so "fire"
        /// gives "Reduces fire damage taken by {0}%.". In Portuguese only the noun types fogo,
        /// gelo, raio and veneno take the preposition "de", while adjective types go in bare. So
        /// "fogo" gives "Reduz em {0}% o dano de fogo recebido." and "contundente" gives "Reduz em
        /// {0}% o dano contundente recebido.". Any new noun type has to join that list to read
        /// correctly.
        /// </summary>
        private static RuneDefinition Resist(string id, string name, RuneElement element,
            string typeEn, string typePt, string quoteEn, string quotePt, string sourceEn, string sourcePt)
            => new RuneDefinition { Id = id, DisplayName = name, Element = element,
                Targets = Defensive, CustomValues = new[] { 1f, 2f, 5f },
                PropertyEn = "Reduces " + typeEn + " damage taken by {0}%.",
                PropertyPt = "Reduz em {0}% o dano " + (typePt == "fogo" || typePt == "gelo" || typePt == "raio" || typePt == "veneno"
                    ? "de " + typePt : typePt) + " recebido.",
                TargetsEn = "Armor, shields and accessories", TargetsPt = "Armaduras, escudos e acessórios",
                QuoteEn = quoteEn, QuotePt = quotePt, SourceEn = sourceEn, SourcePt = sourcePt };

        /// <summary>
        /// Builds an element-less rune that fits both weapons and shields, with fixed target labels
        /// in both languages. Like Weapon it sets no per-rune values. Val and Þol get theirs
        /// through WithValues, while Skj keeps the configured tier values.
        /// </summary>
        private static RuneDefinition Blocker(string id, string name, string propEn, string propPt,
            string quoteEn, string quotePt, string sourceEn, string sourcePt)
            => new RuneDefinition { Id = id, DisplayName = name, Element = RuneElement.None,
                Targets = RuneTarget.Armas | RuneTarget.Escudos, PropertyEn = propEn, PropertyPt = propPt,
                TargetsEn = "Shields and weapons", TargetsPt = "Escudos e armas",
                QuoteEn = quoteEn, QuotePt = quotePt, SourceEn = sourceEn, SourcePt = sourcePt };

        /// <summary>
        /// General builder for element-less runes. The caller picks the target flags and must pass
        /// matching labels, because nothing here derives the labels from the flags. It sets no
        /// values, so And, Bur, Mun and Létt use the configured tier values, and the other Stat
        /// runes are wrapped in WithValues.
        /// </summary>
        private static RuneDefinition Stat(string id, string name, RuneTarget targets, string targetsEn, string targetsPt,
            string propEn, string propPt, string quoteEn, string quotePt, string sourceEn, string sourcePt)
            => new RuneDefinition { Id = id, DisplayName = name, Element = RuneElement.None, Targets = targets,
                PropertyEn = propEn, PropertyPt = propPt, TargetsEn = targetsEn, TargetsPt = targetsPt,
                QuoteEn = quoteEn, QuotePt = quotePt, SourceEn = sourceEn, SourcePt = sourcePt };

        /// <summary>
        /// Clears Enabled on an already built definition and returns that same instance, so it can
        /// wrap a builder call inside the list initializer. A disabled rune still stays in All, so
        /// Find can return it. Only the drop roll in RuneDrops skips it, both when summing weights
        /// and when picking.
        /// </summary>
        private static RuneDefinition Disabled(RuneDefinition rune)
        {
            rune.Enabled = false;
            return rune;
        }

        /// <summary>
        /// Replaces the per-rune values of a built definition and returns it, for use inline around
        /// a builder. RuneDefinition.Value indexes the array by (int)tier, so the lesser, common
        /// and greater arguments have to follow the numeric order of RuneTier. Ulf, for example,
        /// stores 0.5, 1 and 2.5 percent life steal, and Smið stores 50, 100 and 250 percent
        /// durability.
        /// </summary>
        private static RuneDefinition WithValues(RuneDefinition rune, float lesser, float common, float greater)
        {
            // Each call makes a new array, so no two runes share a values array. Wrapping a Resist
            // rune would overwrite its built-in 1, 2 and 5.
            rune.CustomValues = new[] { lesser, common, greater };
            return rune;
        }

        /// <summary>
        /// Built once when the class is first used. Each Id feeds the prefab name and the
        /// localization tokens in RuneDefinition, so ids must stay unique and stable, and Find
        /// would hide a later entry with a repeated id. The order also decides which rune owns each
        /// slice of the cumulative drop roll. Ham, Geir and Svip are built directly because their
        /// targets (armour only, spears, atgeirs) match no builder. Geir's text uses {0} twice, so
        /// its damage bonus and slow share one tier value. Units differ by rune: Heil adds an
        /// absolute 0.2, 0.4 or 1 health per second, while most others are percentages.
        /// </summary>
        public static readonly IReadOnlyList<RuneDefinition> All = new List<RuneDefinition>
        {
            // ------------------------------------------------------------------ Impregnations
            Weapon("Bal", "Bál", RuneElement.Fire,
                "Adds fire damage equal to {0}% of the weapon's base damage.",
                "Adiciona dano de fogo igual a {0}% do dano base da arma.",
                "When Surtr comes from the south, he will bring no swords. He will bring the end of shadows.",
                "Quando Surtr vier do sul, não trará espadas. Trará o fim das sombras.",
                "Völuspá, adapted", "Völuspá, adaptado"),
            Weapon("Is", "Ís", RuneElement.Frost,
                "Adds frost damage equal to {0}% of the weapon's base damage.",
                "Adiciona dano de gelo igual a {0}% do dano base da arma.",
                "In Niflheim, even a scream freezes before it reaches the ear.",
                "No Niflheim, até o grito congela antes de chegar aos ouvidos.",
                "Winter song of Hálogaland", "Canção de inverno de Hálogaland"),
            Weapon("Thrym", "Þrym", RuneElement.Lightning,
                "Adds lightning damage equal to {0}% of the weapon's base damage.",
                "Adiciona dano de raio igual a {0}% do dano base da arma.",
                "Each thunderclap is Thor reminding the giants he is still awake.",
                "Cada trovão é Thor lembrando aos gigantes que ainda está acordado.",
                "Fishermen's saying", "Ditado de pescadores"),
            Weapon("Eit", "Eit", RuneElement.Poison,
                "Adds poison damage equal to {0}% of the weapon's base damage.",
                "Adiciona dano de veneno igual a {0}% do dano base da arma.",
                "From the venom of the World Serpent came the first silence.",
                "Do veneno da Serpente do Mundo nasceu o primeiro silêncio.",
                "Skaldic kenning", "Kenning dos escaldos"),
            Weapon("Jor", "Jor", RuneElement.Earth,
                "Adds blunt damage equal to {0}% of the weapon's base damage and +{0}% stagger.",
                "Adiciona dano contundente igual a {0}% do dano base da arma e +{0}% de atordoamento.",
                "The earth does not hurry. But when it moves, no hall stays standing.",
                "A terra não se apressa. Mas quando se move, nenhum salão fica de pé.",
                "Proverb of Jötunheim", "Provérbio de Jótunheim"),
            Weapon("Ond", "Önd", RuneElement.Spirit,
                "Adds spirit damage equal to {0}% of the weapon's base damage. Strong against the undead.",
                "Adiciona dano espiritual igual a {0}% do dano base da arma. Forte contra mortos-vivos.",
                "The breath Odin gave to men can also be taken back.",
                "O sopro que Odin deu aos homens também pode ser tomado de volta.",
                "Words of a vǫlva", "Fala de uma vǫlva"),

            // ------------------------------------------------------------------ Resistance impregnations
            Resist("Sur", "Sur", RuneElement.Fire, "fire", "fogo",
                "One born by the forge does not fear the ember.",
                "Quem nasceu perto da forja não teme a brasa.", "Smith's proverb", "Provérbio de ferreiro"),
            Resist("Hrim", "Hrim", RuneElement.Frost, "frost", "gelo",
                "The frost giants laughed at the cold. Then the cold learned to laugh with them.",
                "Os gigantes de gelo riram do frio. Depois, o frio aprendeu a rir com eles.",
                "Hearth tale", "Conto da lareira"),
            Resist("Sky", "Ský", RuneElement.Lightning, "lightning", "raio",
                "When the sky turns red, tie your boat to a stone, never to a tree.",
                "Quando o céu ficar ruivo, amarre o barco a uma pedra, nunca a uma árvore.",
                "Helmsman's advice", "Conselho de timoneiro"),
            Resist("Lyf", "Lyf", RuneElement.Poison, "poison", "veneno",
                "The swamp takes its toll from all but those who know its herbs.",
                "O pântano cobra pedágio de todos, menos de quem conhece suas ervas.",
                "Lore of the healers", "Saber das curandeiras"),
            Resist("Berg", "Berg", RuneElement.Earth, "blunt", "contundente",
                "The mountain does not argue with the hammer. It waits for it to tire.",
                "A montanha não discute com o martelo. Espera que ele se canse.",
                "Dwarven saying", "Ditado dos anões"),
            Resist("Sal", "Sál", RuneElement.Spirit, "spirit", "espiritual",
                "The draugr hunt for loose souls. Bind yours with your ancestors' names.",
                "Os draugr procuram almas soltas. Amarre a sua com o nome dos antepassados.",
                "Funeral rite", "Rito funerário"),

            // ------------------------------------------------------------------ Weapon upgrades
            Weapon("Tyr", "Tyr", RuneElement.None,
                "+{0}% slash damage.", "+{0}% de dano cortante.",
                "Tyr gave his hand to the wolf so the oath would hold. May your blade hold as true.",
                "Tyr deu a mão ao lobo para que o juramento valesse. Que sua lâmina valha o mesmo.",
                "Warrior's oath", "Juramento de guerreiro"),
            Weapon("Gung", "Gung", RuneElement.None,
                "+{0}% pierce damage.", "+{0}% de dano perfurante.",
                "Gungnir never misses, because it never doubts.",
                "Gungnir nunca erra, porque nunca duvida.",
                "Saying of Ásgard", "Ditado de Ásgard"),
            Weapon("Mjo", "Mjo", RuneElement.None,
                "+{0}% blunt damage.", "+{0}% de dano contundente.",
                "Not every problem is a nail. But the hammer need not know that.",
                "Nem todo problema é um prego. Mas o martelo não precisa saber disso.",
                "Smith's humor", "Humor de ferreiro"),
            Weapon("Vig", "Vig", RuneElement.None,
                "+{0}% total weapon damage.", "+{0}% de dano total da arma.",
                "In battle there is no half a blow.",
                "Na batalha não existe meio golpe.",
                "Law of the Jomsvikings, adapted", "Lei dos jomsvikings, adaptada"),
            Weapon("Nid", "Nid", RuneElement.None,
                "+{0}% sneak attack damage.", "+{0}% de dano em ataques furtivos.",
                "Loki never won a fair fight. He never lost one either.",
                "Loki nunca venceu uma luta justa. Também nunca perdeu uma.",
                "Saying of Midgard", "Dito de Midgard"),
            WithValues(Weapon("Ulf", "Ulf", RuneElement.None,
                "Heals you for {0}% of the damage dealt.", "Recupera vida igual a {0}% do dano causado.",
                "The wolf does not ask whose blood it is; it simply drinks.",
                "O lobo não pergunta de quem é o sangue; apenas bebe.",
                "Song of the úlfheðnar", "Canção dos úlfheðnar"), 0.5f, 1f, 2.5f),
            Weapon("Ragn", "Ragn", RuneElement.None,
                "+{0}% stagger.", "+{0}% de atordoamento causado.",
                "Even the gods stagger when fate strikes hard.",
                "Até os deuses cambaleiam quando o destino bate com força.",
                "Prophecy of the Norns", "Profecia das Nornas"),
            Weapon("Rok", "Rök", RuneElement.None,
                "+{0}% knockback.", "+{0}% de empurrão.",
                "\"Fall back,\" said the sea to the shore. And the shore fell back.",
                "“Recue”, disse o mar à praia. E a praia recuou.",
                "Saga of Ægir", "Saga de Ægir"),
            WithValues(Weapon("Odd", "Odd", RuneElement.None,
                "{0}% chance of a critical hit (double damage).", "{0}% de chance de golpe crítico (dano dobrado).",
                "One well-placed point is worth a hundred angry blows.",
                "Uma ponta bem colocada vale mais que cem golpes de raiva.",
                "Advice of an old hunter", "Conselho de um velho caçador"), 1f, 2f, 5f),

            // ------------------------------------------------------------------ Defense / blocking
            Blocker("Skj", "Skj", "+{0}% block power.", "+{0}% de poder de bloqueio.",
                "A shield wall is a single soul with a hundred arms.",
                "Uma parede de escudos é uma só alma com cem braços.",
                "Battle chant", "Canto de batalha"),
            WithValues(Blocker("Val", "Val", "+{0}% parry bonus.", "+{0}% de bônus de aparar.",
                "The valkyries choose who falls. To parry is to disagree with them.",
                "As valquírias escolhem quem cai. Aparar é discordar delas.",
                "Duelists' saying", "Ditado de duelistas"), 2.5f, 5f, 12.5f),
            WithValues(Blocker("Thol", "Þol", "-{0}% stamina spent on blocking and parrying.",
                "−{0}% de vigor gasto ao bloquear e aparar.",
                "To endure is also a way to strike.",
                "Suportar também é uma forma de atacar.",
                "Lesson of an old jarl", "Lição de um velho jarl"), 1f, 2f, 5f),
            new RuneDefinition { Id = "Ham", DisplayName = "Ham", Element = RuneElement.None, Targets = RuneTarget.Armaduras,
                PropertyEn = "+{0}% armor.", PropertyPt = "+{0}% de armadura.",
                TargetsEn = "Armor", TargetsPt = "Armaduras",
                QuoteEn = "Mail is woven by dwarves, but worn by the stubborn.",
                QuotePt = "A cota de malha é tecida por anões, mas é usada por teimosos.",
                SourceEn = "Saying from Hedeby", SourcePt = "Dito de Hedeby" },

            // ------------------------------------------------------------------ Other upgrades
            WithValues(Stat("Lif", "Lif", RuneTarget.Armaduras | RuneTarget.Acessorios,
                "Armor and accessories", "Armaduras e acessórios", "+{0}% max health.", "+{0}% de vida máxima.",
                "Líf and Lífþrasir survived the end of the world hidden in a tree. Life insists.",
                "Líf e Lífþrasir sobreviveram ao fim do mundo escondidos numa árvore. A vida insiste.",
                "Vafþrúðnismál, adapted", "Vafþrúðnismál, adaptado"), 2.5f, 5f, 12.5f),
            WithValues(Stat("Heil", "Heil", RuneTarget.Qualquer,
                "Any equipment", "Qualquer equipamento", "+{0} health per second.", "+{0} de vida por segundo.",
                "Eir does not ask how you were wounded, only how long you can wait.",
                "Eir não pergunta como você se feriu, só quanto tempo pode esperar.",
                "Healers' prayer", "Prece das curandeiras"), 0.2f, 0.4f, 1f),
            Stat("And", "And", RuneTarget.Qualquer, "Any equipment", "Qualquer equipamento",
                "+{0}% max stamina.", "+{0}% de vigor máximo.",
                "The rower's breath decides the war before the ship reaches the shore.",
                "O fôlego do remador decide a guerra antes da chegada à praia.",
                "Rowing song", "Canção de remo"),
            WithValues(Stat("Ro", "Ró", RuneTarget.Qualquer,
                "Any equipment", "Qualquer equipamento", "+{0} stamina per second while regenerating.",
                "+{0} de vigor por segundo enquanto regenera.",
                "Even Thor sits at the table between one battle and the next.",
                "Até Thor senta à mesa entre uma batalha e outra.",
                "Saying of the hall", "Dito do salão"), 1f, 2f, 4f),
            WithValues(Stat("Seid", "Seið", RuneTarget.Qualquer, "Any equipment", "Qualquer equipamento",
                "+{0}% max eitr and eitr regeneration.", "+{0}% de eitr máximo e de regeneração de eitr.",
                "Freyja taught seiðr to Odin. He never told what it cost.",
                "Freyja ensinou o seiðr a Odin. Ele nunca contou o preço.",
                "Whisper of a vǫlva", "Sussurro de uma vǫlva"), 2.5f, 5f, 12.5f),
            WithValues(Stat("Far", "Far", RuneTarget.Acessorios | RuneTarget.Calcas,
                "Legs, capes and accessories", "Calças, capas e acessórios", "+{0}% movement speed.",
                "+{0}% de velocidade de movimento.",
                "The traveler who waits for a fair wind dies in port.",
                "O viajante que espera o vento bom morre no porto.",
                "Sailor's proverb", "Provérbio de navegante"), 1f, 2f, 5f),
            Stat("Bur", "Bur", RuneTarget.Armaduras | RuneTarget.Acessorios,
                "Armor and accessories", "Armaduras e acessórios", "+{0}% carry weight.", "+{0}% de capacidade de carga.",
                "Good plunder weighs on the back and lightens the heart.",
                "Um bom saque pesa nas costas e alivia o coração.",
                "Raider's laughter", "Riso de saqueador"),
            WithValues(Stat("Sle", "Sle", RuneTarget.Acessorios | RuneTarget.Calcas,
                "Legs, capes and accessories", "Calças, capas e acessórios",
                "-{0}% stamina spent running and jumping.", "−{0}% de vigor gasto ao correr e pular.",
                "Sleipnir does not run. The world simply passes beneath him.",
                "Sleipnir não corre. O mundo é que passa por baixo dele.",
                "Road tale", "Conto de estrada"), 2.5f, 5f, 12.5f),
            WithValues(Weapon("Run", "Rún", RuneElement.None,
                "{0}% chance to blind the target for 10 s: disoriented for the first 5 s, then it hunts by sound.",
                "{0}% de chance de cegar o alvo por 10 s: desnorteado nos primeiros 5 s, depois caça pelo som.",
                "Those who read the runes see what others cannot. Those who suffer them see nothing at all.",
                "Quem lê as runas vê o que os outros não veem. Quem as sofre não vê mais nada.",
                "Riddle of the vǫlva", "Enigma da vǫlva"), 1f, 2f, 5f),
            Stat("Mun", "Mun", RuneTarget.Acessorios | RuneTarget.Capacetes,
                "Helmets and accessories", "Capacetes e acessórios", "+{0}% food duration.", "+{0}% de duração da comida.",
                "The mead of Valhöll never runs out. Yours does; drink slowly.",
                "O hidromel de Valhöll nunca acaba. O seu acaba; beba devagar.",
                "Tavern toast", "Brinde de taverna"),
            Weapon("Hra", "Hra", RuneElement.None,
                "+{0}% attack speed.", "+{0}% de velocidade de ataque.",
                "Odin's ravens fly before thought. Be faster than them.",
                "Os corvos de Odin voam antes do pensamento. Seja mais rápido que eles.",
                "Proverb of Uppsala", "Provérbio de Uppsala"),
            WithValues(Stat("Smid", "Smið", RuneTarget.Qualquer, "Any equipment", "Qualquer equipamento",
                "+{0}% max durability.", "+{0}% de durabilidade máxima.",
                "Völund forged wings in prison. Your sword can take one more battle.",
                "Völund forjou asas na prisão. Sua espada aguenta mais uma batalha.",
                "Legend of Völund", "Lenda de Völund"), 50f, 100f, 250f),
            Stat("Lett", "Létt", RuneTarget.Qualquer, "Any equipment", "Qualquer equipamento",
                "-{0}% item weight.", "−{0}% do peso do item.",
                "The best armor is the one you forget you are wearing.",
                "A melhor armadura é a que você esquece que está vestindo.",
                "Mercenary's advice", "Conselho de mercenário"),

            // ------------------------------------------------------------------ Polearms only
            new RuneDefinition { Id = "Geir", DisplayName = "Geir", Element = RuneElement.None, Targets = RuneTarget.Lancas,
                PropertyEn = "+{0}% spear damage and throwing speed. Hits slow the target by {0}% (max 50%), wearing off gradually over 10 s.",
                PropertyPt = "+{0}% de dano de lanças e de velocidade do arremesso. Acertos deixam o alvo {0}% mais lento (máx. 50%), voltando ao normal aos poucos em 10 s.",
                TargetsEn = "Spears", TargetsPt = "Lanças",
                QuoteEn = "Before the sword existed, man already knew how to point.",
                QuotePt = "Antes de existir a espada, o homem já sabia apontar.",
                SourceEn = "Saying of the first hunters", SourcePt = "Dito dos primeiros caçadores" },
            new RuneDefinition { Id = "Svip", DisplayName = "Svip", Element = RuneElement.None, Targets = RuneTarget.Atgeirs,
                PropertyEn = "+{0}% damage, reach and knockback of the atgeir's spinning attack, and half of that bonus to all atgeir attacks.",
                PropertyPt = "+{0}% de dano, alcance e empurrão do ataque giratório do atgeir, e metade desse bônus no dano de todos os ataques do atgeir.",
                TargetsEn = "Atgeirs", TargetsPt = "Atgeirs",
                QuoteEn = "Gunnar made his atgeir sing; his foes only heard the chorus.",
                QuotePt = "Gunnar fazia o atgeir cantar; os inimigos só ouviam o refrão.",
                SourceEn = "Saga of Njáll, adapted", SourcePt = "Saga de Njáll, adaptada"},

        };

        /// <summary>
        /// The three tiers from lesser to greater, the same order as the lesser, common and greater
        /// arguments of WithValues. It lets other code visit every tier of a rune without
        /// hard-coding the enum members.
        /// </summary>
        public static readonly RuneTier[] Tiers = { RuneTier.Menor, RuneTier.Comum, RuneTier.Superior };

        /// <summary>Lookup by id ("Bal") or by display name ("Bál"), case-insensitive.</summary>
        public static RuneDefinition Find(string idOrName)
        {
            // Null or empty input returns null without scanning the list.
            if (string.IsNullOrEmpty(idOrName)) return null;
            // Two passes: every Id is tried before any DisplayName, so an id wins over another
            // rune's display name that happens to equal it. The ordinal case-insensitive
            // comparison keeps diacritics significant. So "bal" finds Bál by Id, "Bál" and "BÁL"
            // match its display name, and "Bäl" finds nothing. The result is null when neither
            // pass matches.
            return All.FirstOrDefault(r => string.Equals(r.Id, idOrName, System.StringComparison.OrdinalIgnoreCase))
                ?? All.FirstOrDefault(r => string.Equals(r.DisplayName, idOrName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
