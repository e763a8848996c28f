using UnityEngine;
using Lanes;

/// <summary>
/// The player's side of friend challenges, over the lobby session.
/// </summary>
public class ChallengeClient : MonoBehaviour
{
	public static ChallengeClient Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Offers a battle to every friend online.
	/// </summary>
	public void ChallengeFriends()
	{
		ClientSession.instance.Send(Model.Challenge.BROADCAST);
	}
}
