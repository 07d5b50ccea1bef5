// Stand-in for Jotunn's CustomLocalization: a mod's words per language, fed into the game's Localization.
using System.Collections.Generic;

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        /// <summary>
        /// Adds (or replaces) the words of a language, tokens without the leading "$", in the game's Localization, which
        /// answers them whenever that language is selected. A token or text that is null is skipped with a warning.
        /// </summary>
        public void AddTranslation(in string language, Dictionary<string, string> map)
        {
            if (string.IsNullOrEmpty(language) || map == null)
            {
                Logger.LogWarning("Translations without a language or without words were not added.");
                return;
            }
            foreach (KeyValuePair<string, string> pair in map)
            {
                if (string.IsNullOrEmpty(pair.Key) || pair.Value == null)
                {
                    Logger.LogWarning("Translation " + (pair.Key ?? "(null)") + " (" + language + ") has no text and was not added.");
                    continue;
                }
                Localization.instance.AddWord(language, pair.Key, pair.Value);
            }
        }
    }
}
