using System.Collections.Generic;
using Common;
using Lanes;
using Messages;
using ServiceMessages;
using UnityEngine;

/// <summary>
/// The player's side of friend challenges, over the lobby session: the challenges sent, the answers to those
/// received, and the lobby's notices handed to the scene's NotificationController. When the lobby assigns a
/// challenge's room, both players launch its fight in Challenge mode.
/// </summary>
public class ChallengeClient : MonoBehaviour
{
	public static ChallengeClient Instance { get; private set; }

	/// <summary>
	/// Friends whose challenge is in play: those the player challenged who have not answered, and the one whose
	/// challenge the player accepted, until the room is assigned.
	/// </summary>
	readonly HashSet<string> playing = new HashSet<string>();

	/// <summary>
	/// Whether a friends challenge is in play; the notices wait meanwhile.
	/// </summary>
	public static bool IsPlaying { get { return Instance != null && Instance.playing.Count > 0; } }

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		ClientSession.instance.OnMessage += OnMessage;
	}

	void OnDestroy()
	{
		ClientSession.instance.OnMessage -= OnMessage;
	}

	/// <summary>
	/// Offers a battle to every friend online.
	/// </summary>
	public void ChallengeFriends()
	{
		ClientSession.instance.Send(Model.Challenge.BROADCAST);
	}

	/// <summary>
	/// Offers a battle to one friend.
	/// </summary>
	public void ChallengeFriend(string publicId)
	{
		ClientSession.instance.Send(Model.Challenge.REQUEST, publicId);
	}

	public void OnAcceptChallenge(string publicId, string username, string avatar)
	{
		playing.Add(publicId);
		ClientSession.instance.Send(Model.Challenge.REQUEST_ACCEPTED, publicId);
	}

	public void OnRejectChallenge(string publicId)
	{
		ClientSession.instance.Send(Model.Challenge.REQUEST_REJECTED, publicId);
	}

	void OnMessage(Message m)
	{
		if (m.Type == Model.Challenge.BROADCAST_ANSWER)
		{
			// How many friends were offered the battle, then their ids.
			for (uint i = 1; i <= m.GetInt(0); i++)
				playing.Add(m.GetString(i));
		}
		else if (m.Type == Model.Challenge.REQUEST_ANSWER)
		{
			// Whether the friend was offered the battle, and who.
			if (m.GetBoolean(0))
				playing.Add(m.GetString(1));
		}
		else if (m.Type == Model.Challenge.REQUEST_REJECTED)
		{
			Debug.Log("Challenge rejected by " + m.GetString(0));
			playing.Remove(m.GetString(0));
		}
		else if (m.Type == Model.Challenge.REQUEST_NOTIFICATION)
		{
			FindObjectOfType<NotificationController>().OnChallengeRequest(m.GetString(0), m.GetString(1), m.GetString(2));
		}
		else if (m.Type == Model.Challenge.AVAILABLE)
		{
			FindObjectOfType<NotificationController>().OnChallengeOfflineAvailable(m.GetString(0), m.GetString(1), m.GetString(2));
		}
		else if (m.Type == Model.Challenge.REQUEST_CANCEL)
		{
			playing.Remove(m.GetString(0));
			FindObjectOfType<NotificationController>().OnChallengeRequestCancel(m.GetString(0));
		}
		else if (m.Type == Model.Challenge.ASSIGN_ROOM)
		{
			playing.Clear();
			MatchMakingResponse response = new MatchMakingResponse();
			response.ParseFromMessage(m);
			GameManager.NextGameMode = EGameMode.Challenge;
			FightLauncher.LaunchFight(response.roomId, response.teamId, response.config, false);
		}
	}
}
