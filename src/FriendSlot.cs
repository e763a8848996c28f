using UnityEngine;
using Lanes;
using ServiceMessages;

/// <summary>
/// A row of the friends panel: a request received (accept, decline), a friend (online, busy, the gift they ask for;
/// unfriend, block, send the gift) or a blocked player (unblock). A button sends the request about the row's player and
/// keeps whom it was about in FriendsController; the panel handles the answer.
/// </summary>
public class FriendSlot : MonoBehaviour
{
	public enum PanelMode { FriendRequest, Friend, Blocked, SearchResult }

	public UILabel username;
	public UILabel rank;
	public GameObject requestButtons;
	public GameObject friendButtons;
	public GameObject blockedButtons;
	public GameObject searchButtons;
	public GameObject processing;
	public GameObject online;
	public GameObject busy;
	public GameObject buttonSendGift;
	public UISprite iconGift;

	public PublicProfile profile;
	public PanelMode CurrentMode { get; private set; }
	public bool IsOnline { get; private set; }
	public bool IsBusy { get; private set; }
	public bool FriendRequestSent { get; private set; }

	GiftStatus giftStatus;
	string source;

	public void InitWithProfile(PublicProfile p)
	{
		profile = p;
		username.text = p.username;
		rank.text = p.rank.ToString();
		ShowProcessing(false);
		SetOnline(false);
		buttonSendGift.SetActive(false);
	}

	/// <summary>
	/// A player found by a search (source: "friendcode" or "facebook"), to send a friend request to.
	/// </summary>
	public void InitWithSearchResult(PublicProfile p, string source)
	{
		this.source = source;
		InitWithProfile(p);
		EnableMode(PanelMode.SearchResult);
	}

	public void EnableMode(PanelMode mode)
	{
		CurrentMode = mode;
		requestButtons.SetActive(mode == PanelMode.FriendRequest);
		friendButtons.SetActive(mode == PanelMode.Friend);
		blockedButtons.SetActive(mode == PanelMode.Blocked);
		searchButtons.SetActive(mode == PanelMode.SearchResult && !FriendRequestSent);
	}

	public void SetOnline(bool value)
	{
		IsOnline = value;
		online.SetActive(value);
	}

	public void SetBusy(bool value)
	{
		IsBusy = value;
		busy.SetActive(value);
	}

	public void ShowProcessing(bool value)
	{
		processing.SetActive(value);
	}

	/// <summary>
	/// The friend's open gift request: the send button shows while it is not full and the player holds the token.
	/// </summary>
	public void SetGiftStatus(GiftStatus status)
	{
		giftStatus = status;
		bool open = !string.IsNullOrEmpty(status.gift_request) && status.gift_request_received < status.gift_request_total;
		buttonSendGift.SetActive(open && CurrentMode == PanelMode.Friend && Model.Gifts.CanSendGift(PlayerProfile.Instance.data, status.gift_request, 1));
		iconGift.spriteName = status.gift_request + "_token2d";
	}

	/// <summary>
	/// A gift sent: the token leaves the player's profile as the server took it, and the friend's request counts what it
	/// got.
	/// </summary>
	public void OnGiftSendResponse(MetaContentParser content, bool success, int amount)
	{
		if (success)
		{
			Model.Gifts.SendGift(PlayerProfile.Instance.data, content, giftStatus.gift_request, 1);
			giftStatus.gift_request_received += amount;
		}
		SetGiftStatus(giftStatus);
	}

	public void OnAddClick()
	{
		FriendRequestSent = true;
		searchButtons.SetActive(false);
		ClientSession.instance.Send(Model.Friends.REQUEST, profile.id);
		FriendsController.TrackRequestFriend(profile, source);
	}

	public void OnAcceptClick() { Request(Model.Friends.ACCEPT_REQUEST); }
	public void OnDeclineClick() { Request(Model.Friends.DECLINE_REQUEST); }
	public void OnUnfriendClick() { Request(Model.Friends.UNFRIEND); }
	/// <summary>
	/// Blocks a friend, or unblocks a blocked player (the server tells which by its lists).
	/// </summary>
	public void OnBlockClick() { Request(Model.Friends.BLOCK); }

	public void OnSendGiftClick()
	{
		buttonSendGift.SetActive(false);
		ClientSession.instance.Send(Model.Gifts.SEND, profile.id, giftStatus.gift_request);
	}

	void Request(string type)
	{
		FriendsController.Instance.RequestFriendId = profile.id;
		ShowProcessing(true);
		ClientSession.instance.Send(type, profile.id);
	}
}
