namespace RunasDeYggdrasil.Runes
{
    // Runa num engaste: id + tier, codificados como texto "id:tier".
    internal static class RuneSocket
    {
        // "id:tier" — tier pelo seu valor numérico.
        public static string Encode(RuneDefinition rune, RuneTier tier)
            => rune.Id + ":" + (int)tier;

        // Aceita os dois formatos: "id:tier" e "id" — sem tier fica Menor.
        public static bool TryDecode(string text, out RuneDefinition rune, out RuneTier tier)
        {
            // A null or unknown id returns false. A known id with a missing, non-numeric or
            // out-of-range tier still returns true as Menor.
            rune = null;
            tier = RuneTier.Menor;
            if (string.IsNullOrEmpty(text)) return false;
            int cut = text.IndexOf(':');
            string id = cut < 0 ? text : text.Substring(0, cut);
            rune = RuneCatalog.Find(id);
            if (rune == null) return false;
            // Accepts 0–2, the values Encode stores.
            if (cut >= 0 && int.TryParse(text.Substring(cut + 1), out int t) && t >= 0 && t <= 2) tier = (RuneTier)t;
            return true;
        }

        // Tier de um texto livre: Menor/Comum/Superior + variantes.
        public static bool TryParseTier(string text, out RuneTier tier)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                // Numbers in free text count from 1, unlike the 0–2 stored by Encode.
                case "menor": case "lesser": case "1": tier = RuneTier.Menor; return true;
                case "comum": case "common": case "2": tier = RuneTier.Comum; return true;
                case "superior": case "greater": case "3": tier = RuneTier.Superior; return true;
                default: tier = RuneTier.Menor; return false;
            }
        }
    }
}
