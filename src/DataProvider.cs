using System.Linq;
using Messages;
using UnityEngine;

/// <summary>
/// The battle scene's data about the match in play, filled from its start info.
/// </summary>
public class DataProvider : MonoBehaviour
{
    public static DataProvider Instance { get; private set; }

    /// <summary>
    /// Public id of the first player in the match who is not the local one.
    /// </summary>
    public string EnemyPublicId { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void Populate(GameStartInfo info)
    {
        string ownId = PlayerProfile.Instance.data.pub.id;
        PlayerConfig enemy = info.playersConfig.FirstOrDefault(p => p.profile.id != ownId);
        EnemyPublicId = enemy != null ? enemy.profile.id : string.Empty;
    }
}
