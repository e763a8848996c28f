/*
 * Connects to the battle server once the player profile data has loaded, then creates or joins a
 * room. The room's properties carry the game mode, the team id and the battle configuration. When
 * no mode or config has been set, it falls back to a ranked game against a bot, on a random scene
 * entry that matches the active scene. The TimeOut started on connect ends on room join or error.
 * Errors and disconnects record an error code, broadcast an event and clear the static
 * BattleConfig.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using game;
using Lanes;
using Common;
using InGame.Utils;
using System.Linq;

public class PhotonGameClient : PhotonBaseClient
{
	public static string RoomId = string.Empty;
	public static string TeamId = string.Empty;

	/// <summary>
	/// Fetched in Awake, before Start connects. OnConnected, OnRoomJoined and OnError use it
	/// without a null check.
	/// </summary>
	TimeOut timeout;
	public static ServiceMessages.BattleConfig BattleConfig = null;

	private string Room()
	{
		return "BattleRoom";
	}

	void Awake()
	{
		timeout = GetComponent<TimeOut>();
	}

	IEnumerator Start()
	{
		// Wait for user data to be loaded.
		PlayerProfile profile = PlayerProfile.Instance;
		while (profile.data == null)
		{
			yield return null;
		}

		Connect();
	}

	protected override void OnConnected()
	{
		timeout.Begin();

		// This should only occur during development and testing.
		if (GameManager.NextGameMode == Common.EGameMode.None)
		{
			GameManager.NextGameMode = Common.EGameMode.Ranked;
			GameManager.PlayAgainstBot = true;
			Common.Logger.LogWarning("No Game Mode found, will create a " + GameManager.NextGameMode + " game against a bot.");
		}

		if (BattleConfig == null)
		{
			// During development and testing we use the current scene to create a game.
			BattleConfig = new ServiceMessages.BattleConfig();

			var parser = Lanes.Content.Parser ?? Lanes.MetaContentParser.Create();
			var sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
			var levelData = parser.scenes
					.Select(kv => kv.Value)
					.Where(s => s.scene == sceneName)
					.ElementAtChecked(new System.Random().Next());
			BattleConfig.sceneId = levelData.id;
			Common.Logger.LogWarning("No BattleConfig found, using the current scene " + sceneName + ", " + levelData.id + " was randomly chosen");
		}
		else
		{
			Debug.Log(string.Format("Fighting in scene {0}.", BattleConfig.sceneId));
		}

		ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable();

		roomProperties.Add("gamemode", GameManager.NextGameMode.ToString());

		// TeamId for Coop matches
		roomProperties.Add("TeamId", TeamId);

		// Battle Configuration
		if(string.IsNullOrEmpty(RoomId))
			RoomId = Cryptography.GetRandomAlphanumericString(20);

		List<string> lobby = new List<string>();
		byte maxPlayerCount = 2;
		// Hashtable.Add throws on a duplicate key, so the serialized config keys must not match
		// gamemode or TeamId.
		foreach (var item in BattleConfig.SerializeAsStrings("cfg."))
		{
		    roomProperties.Add(item.Key, item.Value);
		}

		// A non-empty TeamId turns this into a coop room in the Coop lobby, which raises the
		// player cap from two to four.
		if (!string.IsNullOrEmpty(TeamId)){
			lobby.Add("Coop");
			maxPlayerCount = 4;
		}
		CreateJoinRoom(RoomId, lobby, roomProperties, maxPlayerCount);
	}

	protected override void OnRoomJoined()
	{
		base.OnRoomJoined();
		timeout.End();
		Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_JOINED);
	}

    protected override void OnDisconnect(string message)
    {
        base.OnDisconnect(message);
        if (IsError)
        {
			ConnectionError.lastError = ConnectionError.ERROR_GAME_DISCONNECT;
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_DISCONNECT, message);
        }
        // BattleConfig is cleared on every disconnect, error or not, so the next OnConnected must
        // find a new config or rebuild one from the scene.
        BattleConfig = null;
    }

    protected override void OnError(string error)
    {
        // This returns before base.OnError when IsError is already set, so a repeated error does
        // not end the timeout or broadcast again.
        if (IsError)
        {
            return;
        }

        base.OnError(error);

        if (IsConnected)
        {
			ConnectionError.lastError = ConnectionError.ERROR_GAME_DISCONNECT;
            Disconnect();
        }
        else
        {
			ConnectionError.lastError = ConnectionError.ERROR_GAME_CONNECT;
        }
        
        timeout.End();
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);
        BattleConfig = null;
    }
}
