using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Lanes;
using InGame.Utils;

/// <summary>
/// Gets the three content files (core content, meta-game content, localization), keeps each in
/// Application.persistentDataPath with the checksum it was downloaded for, and loads them. A file whose
/// kept checksum matches the one the lobby gives is read from there instead of being downloaded again.
/// </summary>
public static class Downloader
{
	private const string CHECKSUMS_FILE = "content_checksums.json";

	// Core content first: the other two are read against it.
	private static readonly string[] FILES = { Globals.ContentFile, Globals.MetaContentFile, Globals.LocalizationFile };

	public static bool AllDownloaded
	{
		get { return CoreContent.Downloaded && Content.Downloaded && LocUtils.Downloaded; }
	}

	/// <summary>
	/// The checksums of the kept files, by file name (sent with the login).
	/// </summary>
	public static Dictionary<string, object> LoadContentChecksum()
	{
		string path = Path.Combine(Application.persistentDataPath, CHECKSUMS_FILE);
		if (!File.Exists(path))
			return new Dictionary<string, object>();
		return Lanes.MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
	}

	public static IEnumerator DownloadFromURLs(Dictionary<string, object> checksums, Dictionary<string, object> urls)
	{
		Dictionary<string, object> kept = LoadContentChecksum();
		foreach (string name in FILES)
		{
			string checksum = checksums[name].ToString();
			string path = Path.Combine(Application.persistentDataPath, name);
			string text;
			if (kept.ContainsKey(name) && kept[name].ToString() == checksum && File.Exists(path))
			{
				text = File.ReadAllText(path);
			}
			else
			{
				WWW www = new WWW(urls[name].ToString());
				yield return www;
				if (!string.IsNullOrEmpty(www.error))
				{
					Fail(name, www.error);
					yield break;
				}
				text = www.text;
				File.WriteAllText(path, text);
				kept[name] = checksum;
				SaveChecksums(kept);
			}
			Load(name, text);
		}
	}

	/// <summary>
	/// With no checksums and addresses from the lobby: loads the kept files.
	/// </summary>
	public static IEnumerator Download()
	{
		foreach (string name in FILES)
		{
			string path = Path.Combine(Application.persistentDataPath, name);
			if (!File.Exists(path))
			{
				Fail(name, "no content kept");
				yield break;
			}
			Load(name, File.ReadAllText(path));
		}
	}

	/// <summary>
	/// The lobby's copy of a file changed: the kept one no longer counts, so the next login downloads it, and
	/// changed core content is no longer taken as loaded.
	/// </summary>
	public static void onChecksumUpdated(string filename, string checksum)
	{
		if (filename == Globals.ContentFile)
			CoreContent.Invalidate();
		Dictionary<string, object> kept = LoadContentChecksum();
		kept.Remove(filename);
		SaveChecksums(kept);
	}

	private static void Load(string name, string text)
	{
		Debug.Log("Downloader : loading " + name);
		if (name == Globals.ContentFile)
			CoreContent.LoadContent(text);
		else if (name == Globals.MetaContentFile)
			Content.LoadContent(text);
		else
			LocUtils.LoadLocalization(text);
	}

	private static void Fail(string name, string error)
	{
		Debug.LogError("Downloader : " + name + " : " + error);
		ConnectionError.lastError = ConnectionError.ERROR_CONTENT_DOWNLOAD;
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);
	}

	private static void SaveChecksums(Dictionary<string, object> kept)
	{
		File.WriteAllText(Path.Combine(Application.persistentDataPath, CHECKSUMS_FILE), Lanes.MiniJSON.Json.Serialize(kept));
	}
}
