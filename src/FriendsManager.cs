using System;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;

/// <summary>
/// The player's friends as the lobby lists them; FriendsLoaded once the list has arrived. Also the requests received,
/// the players blocked, and which friends are online (busy: in a battle) as the lobby tells.
/// </summary>
public class FriendsManager : MonoBehaviour
{
	public enum ProfileType { Friend, Request, Blocked }

	public static FriendsManager Instance { get; private set; }

	/// <summary>
	/// Raised when a friend's online or busy state changes.
	/// </summary>
	public event Action OnlineChanged;
	public List<PublicProfile> Requests = new List<PublicProfile>();
	readonly HashSet<string> online = new HashSet<string>();
	readonly HashSet<string> busy = new HashSet<string>();
	readonly HashSet<string> challenged = new HashSet<string>();

	public int FriendsOnline { get { return Friends.FindAll(f => online.Contains(f.id)).Count; } }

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
		else if (m.Type == Model.Friends.LIST_REQUESTS_ANSWER || m.Type == Model.Friends.LIST_BLOCKED_ANSWER)
		{
			var list = new PublicProfileList();
			list.ParseFromMessage(m);
			if (m.Type == Model.Friends.LIST_REQUESTS_ANSWER)
				Requests = list.profiles;
			else
				Blocked = list.profiles;
			NotifyRefresh();
		}
		else if (m.Type == Model.Friends.REQUEST_RECEIVED || m.Type == Model.Friends.REFRESH)
		{
			// A request that arrives (the sender's id and name) shows in a notice.
			if (m.Type == Model.Friends.REQUEST_RECEIVED)
				FindObjectOfType<NotificationController>().OnFriendRequest(m.GetString(0), m.GetString(1));
			ListRefresh();
		}
		else if (m.Type == Model.Friends.ONLINE_STATUS)
		{
			// The friend's id, whether online, whether busy.
			string id = m.GetString(0);
			if (m.GetBoolean(1)) online.Add(id); else online.Remove(id);
			if (m.GetBoolean(2)) busy.Add(id); else busy.Remove(id);
			if (OnlineChanged != null)
				OnlineChanged();
		}
	}

	public bool IsFriendOnline(string publicId)
	{
		return online.Contains(publicId);
	}

	public bool IsFriendBusy(string publicId)
	{
		return busy.Contains(publicId);
	}

	public void SetFriendChallenged(string publicId, bool value)
	{
		if (value) challenged.Add(publicId); else challenged.Remove(publicId);
	}

	/// <summary>
	/// Tells the panels showing friends that the lists held changed.
	/// </summary>
	public void NotifyRefresh()
	{
		Messenger.Broadcast(MessengerEventsEnum.FRIENDS_REFRESH);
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
	/// Asks the lobby for the friends, requests and blocked lists again.
	/// </summary>
	public void ListRefresh()
	{
		Lanes.ClientSession.instance.Send(Model.Friends.LIST);
		Lanes.ClientSession.instance.Send(Model.Friends.LIST_REQUESTS);
		Lanes.ClientSession.instance.Send(Model.Friends.LIST_BLOCKED);
	}
}
