/*
 * Parses a JSON localization table into one string map per language code. Each value of the
 * top-level object is a list of rows; a row's first cell is the text id, and cells from index 2 on
 * hold translations in the order of the languages array. Maps exist for every listed language up
 * front, so GetDictionary returns null only for unlisted codes.
 */
using System;
using System.Collections.Generic;
using Common;
using Lanes.MiniJSON;

namespace Lanes
{
    class LocalizationParser
    {
        Dictionary<string, Dictionary<string, string>> data;
        string[] languages = {
            "en",//Initial
            "es",
            "pt",
            "ru",
            "it",
            "fr",
            "de"
        };

        public LocalizationParser(string json)
        {
            data = new Dictionary<string, Dictionary<string, string>>();
            foreach (var l in languages)
                data.Add(l, new Dictionary<string, string>());

            var deserialized = Json.Deserialize(json) as Dictionary<string, object>;
            foreach (var localization in deserialized)
            {
                var localizationData = localization.Value as List<object>;

                foreach (List<object> translation in localizationData)
                {
                    string tid = translation[0].ToString();
                    if (string.IsNullOrEmpty(tid))
                        continue;
                    // A failing Add, such as a repeated id, is logged; cells of that row added
                    // before the failure stay.
                    try
                    {
                        // Cell 1 is skipped; cell 2 goes to "en", cell 3 to "es".
                        for (int i = 2; i < translation.Count; i++)
                        {
                            string language = languages[i - 2];
                            data[language].Add(tid, translation[i].ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("LocalizationParser : ERROR parsing tid=" + tid + " : " + e.Message);
                    }
                }
            }
        }

        public Dictionary<string, string> GetDictionary(string language)
        {
            if (!data.ContainsKey(language))
                return null;
            return data[language];
        }
    }
}
