using System.Collections.Generic;
using ServiceMessages;
using UnityEngine;

/// <summary>
/// The friends panel's side of friend requests.
/// </summary>
public class FriendsController : MonoBehaviour
{
	public static FriendsController Instance { get; private set; }

	/// <summary>
	/// The player a request went out about (accept, decline, block, unfriend), for its answer, which names no one.
	/// </summary>
	public string RequestFriendId = string.Empty;

	void Awake()
	{
		Instance = this;
	}

	public bool IsFriend(string publicId)
	{
		return FriendsManager.Instance.IsFriend(publicId);
	}

	public void TrackSearchFriend(string code, string source)
	{
		TrackingClient.trackCustomEvent("friend_search", new Dictionary<string, string>
		{
			{ "source", source },
			{ "code", code },
		});
	}

	public void TrackGiftRequested(GiftStatus status)
	{
		TrackingClient.trackCustomEvent("gift_request", new Dictionary<string, string>
		{
			{ "token_id", status.gift_request },
			{ "amount", status.gift_request_total.ToString() },
		});
	}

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
