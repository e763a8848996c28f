using System.Collections.Generic;
using ServiceMessages;
using UnityEngine;

/// <summary>
/// The friends panel's side of friend requests.
/// </summary>
public class FriendsController : MonoBehaviour
{
	/// <summary>
	/// Reports a friend request sent from somewhere in the game (the battle's result screen, the
	/// friends panel...), with whom it went to.
	/// </summary>
	public static void TrackRequestFriend(PublicProfile friend, string source)
	{
		TrackingClient.trackCustomEvent("friend_request", new Dictionary<string, string>
		{
			{ "source", source },
			{ "friend_id", friend.id },
			{ "friend_rank", friend.rank.ToString() },
		});
	}
}
