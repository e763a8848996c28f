using Lanes;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// On the war lobby's waiting panel, beside its MatchMakingClient and TimeOut: Launch asks matchmaking for a
/// battle room (the outcome and the wait are tracked), and LaunchFight takes the player into a room's battle.
/// </summary>
public class FightLauncher : MonoBehaviour
{
	public void Launch()
	{
		MatchMakingClient client = GetComponent<MatchMakingClient>();
		client.Connect(assigned => TrackingClient.trackCustomEvent("matchmaking", Tracking.Parameters(
			"result", assigned.ToString(), "waiting_time", client.TimeElapsed().ToString())));
	}

	/// <summary>
	/// The battle client joins roomId when the config's scene has loaded; playAgainstBot makes it ask the room
	/// for a bot once joined.
	/// </summary>
	public static void LaunchFight(string roomId, string teamId, BattleConfig config, bool playAgainstBot)
	{
		PhotonGameClient.RoomId = roomId;
		PhotonGameClient.TeamId = teamId;
		PhotonGameClient.BattleConfig = config;
		GameManager.PlayAgainstBot = playAgainstBot;
		SceneManager.LoadSceneAsync(Content.Parser.scenes[config.sceneId].scene);
	}
}
