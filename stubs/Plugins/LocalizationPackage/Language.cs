// Stand-in for the LocalizationPackage plug-in (LocalizationPackage.Language): per-language "key=value" text tables.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LanguageCode { EN, ZH, ZH_CN, ZH_TW, ZH_HK, ZH_SG, JA, KO, ID, DE, FR, IT, ES, TH, RU, PL }

namespace LocalizationPackage
{
    public static class Language
    {
        static string current = "EN";
        static Dictionary<string, string> table;

        // The table of the current language: Resources "Languages/<code>", lines "KEY=text" ("\n" in the
        // text is a line break, lines starting with # are comments). No such asset: an empty table.
        static Dictionary<string, string> Table
        {
            get
            {
                if (table != null) return table;
                table = new Dictionary<string, string>();
                TextAsset asset = Resources.Load<TextAsset>("Languages/" + current);
                if (asset == null || asset.text == null) return table;
                foreach (string raw in asset.text.Split('\n'))
                {
                    string line = raw.TrimEnd('\r');
                    int eq = line.IndexOf('=');
                    if (eq <= 0 || line.StartsWith("#")) continue;
                    table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                }
                return table;
            }
        }

        // The text of the key; where the table has none, the given default text, else the key itself.
        // The sheet name only groups keys in the original tables; keys are looked up by name alone.
        public static string Get(string key, string sheet = null, string defaultText = null)
        {
            string text;
            if (key != null && Table.TryGetValue(key, out text)) return text;
            return defaultText ?? key;
        }

        public static void SwitchLanguage(string code)
        {
            current = string.IsNullOrEmpty(code) ? "EN" : code;
            table = null;
        }

        public static LanguageCode CurrentLanguage()
        {
            LanguageCode code;
            return Enum.TryParse(current, true, out code) ? code : LanguageCode.EN;
        }
    }
}
