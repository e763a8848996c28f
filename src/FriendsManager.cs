using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;

/// <summary>
/// The player's friends as the lobby lists them; FriendsLoaded once the list has arrived.
/// </summary>
public class FriendsManager : MonoBehaviour
{
	public static FriendsManager Instance { get; private set; }

	public bool FriendsLoaded { get; private set; }
	public List<PublicProfile> Friends = new List<PublicProfile>();
	public List<PublicProfile> Blocked = new List<PublicProfile>();

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		Lanes.ClientSession.instance.OnMessage += OnMessage;
		ListRefresh();
	}

	void OnDestroy()
	{
		Lanes.ClientSession.instance.OnMessage -= OnMessage;
	}

	/// <summary>
	/// The lobby's friends list replaces the one held; the panels showing friends are told.
	/// </summary>
	void OnMessage(Message m)
	{
		if (m.Type == Model.Friends.LIST_ANSWER)
		{
			var list = new PublicProfileList();
			list.ParseFromMessage(m);
			Friends = list.profiles;
			FriendsLoaded = true;
			Messenger.Broadcast(MessengerEventsEnum.FRIENDS_REFRESH);
		}
	}

	public bool IsFriend(string publicId)
	{
		return Friends.Exists(f => f.id == publicId);
	}

	public bool IsBlocked(string publicId)
	{
		return Blocked.Exists(f => f.id == publicId);
	}

	/// <summary>
	/// Asks the lobby for the friends list again.
	/// </summary>
	public void ListRefresh()
	{
		Lanes.ClientSession.instance.Send(Model.Friends.LIST);
	}
}
