// Stands in for the game's Localization: the words of each language and the replacement of $tokens in texts.
using System;
using System.Collections.Generic;
using System.Text;

public partial class Localization
{
    private static Localization m_instance;

    public static Localization instance
    {
        get
        {
            if (m_instance == null) m_instance = new Localization();
            return m_instance;
        }
    }

    public const string DefaultLanguage = "English";

    /// <summary>Words of every language: language name, then token (without the $) to text.</summary>
    public Dictionary<string, Dictionary<string, string>> m_languages =
        new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The language the game keeps in its preferences ("language"), English when none is saved.</summary>
    public string m_language = UnityEngine.PlayerPrefs.GetString("language", DefaultLanguage);

    /// <summary>Raised after SetLanguage changed the language.</summary>
    public event Action<string> OnLanguageChanged;

    /// <summary>The words of the current language.</summary>
    public Dictionary<string, string> m_translations => Words(m_language);

    public void SetLanguage(string language)
    {
        if (string.IsNullOrEmpty(language) || language == m_language) return;
        m_language = language;
        Words(language);
        OnLanguageChanged?.Invoke(language);
    }

    /// <summary>Adds or replaces a word of the given language.</summary>
    public void AddWord(string language, string key, string text)
    {
        if (string.IsNullOrEmpty(key)) return;
        Words(string.IsNullOrEmpty(language) ? DefaultLanguage : language)[Key(key)] = text ?? "";
    }

    /// <summary>
    /// Replaces every $token of the text with its word in the current language. A token with no word stays as it is
    /// ($ included), so it can be seen.
    /// </summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text;
        Dictionary<string, string> words = m_translations;
        var sb = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (c == '$' && i + 1 < text.Length && IsTokenStart(text[i + 1]))
            {
                int end = i + 1;
                while (end < text.Length && IsTokenChar(text[end])) end++;
                string token = text.Substring(i + 1, end - i - 1);
                if (words.TryGetValue(token, out string word)) sb.Append(word);
                else sb.Append(text, i, end - i);
                i = end;
                continue;
            }
            sb.Append(c);
            i++;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Localizes the text, then puts the (localized) words in place of $1, $2… in it.
    /// </summary>
    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        if (result == null || words == null) return result;
        // From the last argument down, so $1 does not eat the start of $10.
        for (int n = words.Length; n >= 1; n--)
            result = result.Replace("$" + n, Localize(words[n - 1]) ?? "");
        return result;
    }

    private Dictionary<string, string> Words(string language)
    {
        if (!m_languages.TryGetValue(language, out Dictionary<string, string> words))
        {
            words = new Dictionary<string, string>(StringComparer.Ordinal);
            m_languages[language] = words;
        }
        return words;
    }

    private static string Key(string key) => key.StartsWith("$") ? key.Substring(1) : key;

    private static bool IsTokenStart(char c) => char.IsLetter(c) || c == '_';

    private static bool IsTokenChar(char c) => char.IsLetterOrDigit(c) || c == '_';
}
