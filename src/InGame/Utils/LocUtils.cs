using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Lanes;

namespace InGame.Utils
{
	/// <summary>
	/// The game's texts by text id, in the player's language: the "Language" preference when set, else the
	/// device language, else English. A text id with no text in that language falls back to English, then to
	/// the id itself. When the language found differs from the one in use, LANGUAGE_CHANGED is broadcast.
	/// </summary>
	public static class LocUtils
	{
		private static readonly Dictionary<SystemLanguage, string> systemLanguages = new Dictionary<SystemLanguage, string> {
			{ SystemLanguage.English, "en" }, { SystemLanguage.Spanish, "es" }, { SystemLanguage.Portuguese, "pt" },
			{ SystemLanguage.Russian, "ru" }, { SystemLanguage.Italian, "it" }, { SystemLanguage.French, "fr" },
			{ SystemLanguage.German, "de" }
		};

		private static LocalizationParser parser;
		private static string language;

		public static bool Downloaded { get; private set; }

		public static void LoadLocalization(string json)
		{
			parser = new LocalizationParser(json);
			Downloaded = true;
		}

		/// <summary>
		/// The texts until the lobby's localization is loaded: the one kept from an earlier download, else the one
		/// that ships in Content/.
		/// </summary>
		public static void LoadKeptLocalization()
		{
			string path = Path.Combine(Application.persistentDataPath, Globals.LocalizationFile);
			if (!File.Exists(path))
				path = Path.Combine(AppContext.BaseDirectory, "Content", "localization.json");
			parser = new LocalizationParser(File.ReadAllText(path));
		}

		public static string GetLanguage()
		{
			string current;
			if (PlayerPrefs.HasKey("Language"))
				current = PlayerPrefs.GetString("Language");
			else if (!systemLanguages.TryGetValue(Application.systemLanguage, out current))
				current = "en";

			if (current != language)
			{
				bool changed = language != null;
				language = current;
				if (changed)
					Messenger<string>.Broadcast(MessengerEventsEnum.LANGUAGE_CHANGED, language);
			}
			return language;
		}

		public static bool HasKey(string tid)
		{
			return Find(tid) != null;
		}

		public static string Localize(this string tid, params object[] args)
		{
			string text = Find(tid);
			if (text == null)
				return tid;
			return args.Length > 0 ? string.Format(text, args) : text;
		}

		private static string Find(string tid)
		{
			if (parser == null || tid == null)
				return null;
			string text;
			Dictionary<string, string> texts = parser.GetDictionary(GetLanguage());
			if (texts != null && texts.TryGetValue(tid, out text))
				return text;
			if (parser.GetDictionary("en").TryGetValue(tid, out text))
				return text;
			return null;
		}
	}
}
