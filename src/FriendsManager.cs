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

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Asks the lobby for the friends list again.
	/// </summary>
	public void ListRefresh()
	{
		Lanes.ClientSession.instance.Send(Model.Friends.LIST);
	}
}
