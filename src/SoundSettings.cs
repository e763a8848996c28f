using UnityEngine;

/// <summary>
/// The player's sound and music levels (0 is off), kept in the player's settings.
/// </summary>
public class SoundSettings
{
    public static readonly SoundSettings Instance = new SoundSettings();

    public int SoundLevel
    {
        get { return PlayerPrefs.GetInt("SoundLevel", 1); }
    }

    public static float GetSoundLevel()
    {
        return Instance.SoundLevel;
    }

    public static float GetMusicLevel()
    {
        return PlayerPrefs.GetInt("MusicLevel", 1);
    }
}
