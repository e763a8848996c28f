// The friends part of the "Main_Menu" scene that Unity's scene file and prefabs would hold, in the social panel: the
// friends list (requests received, friends, blocked players; a row prefab with its buttons), the gift request (the
// tokens to ask for) and the gifts received, the search by friend code or Facebook, the count of friends online, the panels'
// help texts, and FriendsController; over every panel, the friend and challenge notices (NotificationController).
// MenuScene.Build calls FriendsScene.Build(header) after SocialScene's.
using UnityEngine;

public static class FriendsScene
{
	public static void Build(PanelHeaderManager header)
	{
		new GameObject("FriendsController", typeof(FriendsController));
		GameObject social = header.panelClans;
		SceneParts.Child(social, "Friends Online", typeof(UILabel), typeof(NumFriendsOnLine));
		// The panels' help, a text for each help they ask for; before them, so that it wakes first and hears their first.
		GameObject help = SceneParts.Child(social, "Friends Help", typeof(FriendsListHelpPanel));
		SceneParts.Child(help, "instructions", typeof(UILabel)).GetComponent<UILabel>().text = "Enter a friend code to find a player.";
		SceneParts.Child(help, "no_players_found", typeof(UILabel)).GetComponent<UILabel>().text = "No player has this friend code.";
		SceneParts.Child(help, "show_nofriends", typeof(UILabel)).GetComponent<UILabel>().text = "No friends yet: find players by their friend code.";
		GameObject panel = SceneParts.Child(social, "Panel Friends");
		panel.SetActive(false);
		PanelFriendsManager friends = panel.AddComponent<PanelFriendsManager>();
		friends.panelFriends = SceneParts.Child(panel, "Friends");
		friends.scrollView = SceneParts.Child(friends.panelFriends, "Scroll View", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
		friends.table = SceneParts.Child(friends.scrollView.gameObject, "Table", typeof(UITable)).GetComponent<UITable>();
		friends.grid_request = SceneParts.Child(friends.table.gameObject, "Grid Requests", typeof(UIGrid));
		friends.grid_friends = SceneParts.Child(friends.table.gameObject, "Grid Friends", typeof(UIGrid));
		friends.grid_blocked = SceneParts.Child(friends.table.gameObject, "Grid Blocked", typeof(UIGrid));
		friends.rowPrefab = UnityHost.CreatePrefab("Friend Slot", typeof(UIWidget), typeof(UIDragScrollView));
		FriendSlot slot = MenuScene.Fill(friends.rowPrefab.AddComponent<FriendSlot>(), friends.rowPrefab, true);
		Button(Part(slot.requestButtons, "Button Accept"), null, slot, "OnAcceptClick");
		Button(Part(slot.requestButtons, "Button Decline"), null, slot, "OnDeclineClick");
		Button(Part(slot.friendButtons, "Button Unfriend"), null, slot, "OnUnfriendClick");
		Button(Part(slot.friendButtons, "Button Block"), null, slot, "OnBlockClick");
		Button(Part(slot.blockedButtons, "Button Unblock"), null, slot, "OnBlockClick");
		Button(slot.buttonSendGift, null, slot, "OnSendGiftClick");
		Button(Part(slot.searchButtons, "Button Add"), null, slot, "OnAddClick");
		friends.buttonGiftRequest = Button(panel, "Button Gift Request", friends, "OnGiftRequestClick").GetComponent<UIButton>();

		friends.panelGiftsRequest = SceneParts.Child(panel, "Panel Gifts Request");
		friends.panelGiftsRequest.SetActive(false);
		PanelGiftsRequest request = friends.panelGiftsRequest.AddComponent<PanelGiftsRequest>();
		request.grid = SceneParts.Child(request.gameObject, "Grid", typeof(UIGrid)).GetComponent<UIGrid>();
		request.prefab = UnityHost.CreatePrefab("Gift Token", typeof(UIWidget), typeof(BoxCollider));
		MenuScene.Fill(request.prefab.AddComponent<GiftToken>(), request.prefab, true);

		friends.panelGiftsCollect = SceneParts.Child(panel, "Panel Gifts Received");
		friends.panelGiftsCollect.SetActive(false);
		PanelGiftsReceived received = friends.panelGiftsCollect.AddComponent<PanelGiftsReceived>();
		received.grid = SceneParts.Child(received.gameObject, "Grid", typeof(UIGrid)).GetComponent<UIGrid>();
		received.prefab = UnityHost.CreatePrefab("Gift Received", typeof(UIWidget));
		MenuScene.Fill(received.prefab.AddComponent<GiftReceived>(), received.prefab, true);

		MenuScene.Fill(friends);
		panel.SetActive(true);
		Search(SceneParts.Child(social, "Panel Search Friends"), friends.rowPrefab);
		Notifications(header.transform.parent.gameObject);
	}

	/// <summary>
	/// The notices over every panel (NotificationController), each panel hidden until used: a friend request (accept,
	/// decline), a friend's challenge (name, avatar, accept, decline), the co-op challenge, a friend challenged while offline
	/// who is online now.
	/// </summary>
	static void Notifications(GameObject uiRoot)
	{
		NotificationController notices = SceneParts.Child(uiRoot, "Notifications").AddComponent<NotificationController>();
		notices.PanelFriendRequest = SceneParts.Child(notices.gameObject, "Panel Friend Request");
		notices.LabelRequestUser = SceneParts.Child(notices.PanelFriendRequest, "Label User", typeof(UILabel)).GetComponent<UILabel>();
		foreach (bool accept in new[] { true, false })
			SceneParts.Child(notices.PanelFriendRequest, accept ? "Button Accept" : "Button Decline", typeof(BoxCollider), typeof(UIButton))
				.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => notices.OnButtonFriendRequestClick(accept)));
		notices.PanelFriendChallenge = SceneParts.Child(notices.gameObject, "Panel Friend Challenge");
		notices.LabelChallengeUser = SceneParts.Child(notices.PanelFriendChallenge, "Label User", typeof(UILabel)).GetComponent<UILabel>();
		notices.AvatarChallengeUser = SceneParts.Child(notices.PanelFriendChallenge, "Avatar").AddComponent<PlayerAvatarDisplay>();
		SceneParts.Child(notices.AvatarChallengeUser.gameObject, "Sprite", typeof(UISprite));
		SceneParts.Child(notices.AvatarChallengeUser.gameObject, "Texture", typeof(UITexture));
		Button(notices.PanelFriendChallenge, "Button Accept", notices, "OnButtonAcceptChallengeClick");
		Button(notices.PanelFriendChallenge, "Button Decline", notices, "OnButtonCancelChallengeClick");
		notices.PanelCoopChallenge = SceneParts.Child(notices.gameObject, "Panel Coop Challenge");
		notices.PanelOfflineChallenge = SceneParts.Child(notices.gameObject, "Panel Offline Challenge");
		notices.LabelOfflineChallengeUser = SceneParts.Child(notices.PanelOfflineChallenge, "Label User", typeof(UILabel)).GetComponent<UILabel>();
		Button(notices.PanelOfflineChallenge, "Button Accept", notices, "OnButtonAcceptChallengeOfflineClick");
		Button(notices.PanelOfflineChallenge, "Button Decline", notices, "OnButtonCancelChallengeOfflineClick");
		foreach (GameObject panel in new[] { notices.PanelFriendRequest, notices.PanelFriendChallenge, notices.PanelCoopChallenge, notices.PanelOfflineChallenge })
			panel.SetActive(false);
	}

	/// <summary>
	/// The search by friend code (the code typed in the input's label) or among the Facebook friends, with its results.
	/// </summary>
	static void Search(GameObject panel, GameObject rowPrefab)
	{
		panel.SetActive(false);
		PanelSearchFriendsManager search = panel.AddComponent<PanelSearchFriendsManager>();
		search.rowPrefab = rowPrefab;
		search.panelResults = SceneParts.Child(panel, "Results");
		search.scrollView = SceneParts.Child(search.panelResults, "Scroll View", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
		search.grid = SceneParts.Child(search.scrollView.gameObject, "Grid", typeof(UIGrid));
		search.buttonUsernameSearch = Button(panel, "Button Search", search, "OnButtonSearchClick").GetComponent<UIButton>();
		Button(panel, "Button Facebook Search", search, "OnButtonFacebookClick");
		Button(panel, "Button Invite", search, "OnButtonSendInvitesClick");
		MenuScene.Fill(search);
		panel.SetActive(true);
	}

	/// <summary>
	/// A part of a prefab.
	/// </summary>
	static GameObject Part(GameObject parent, string name)
	{
		GameObject part = UnityHost.CreatePrefab(name);
		part.transform.SetParent(parent.transform, false);
		return part;
	}

	/// <summary>
	/// A button (under parent, or parent itself when name is null) whose click calls target's method.
	/// </summary>
	static GameObject Button(GameObject parent, string name, MonoBehaviour target, string method)
	{
		GameObject button = name == null ? parent : SceneParts.Child(parent, name);
		button.AddComponent<BoxCollider>();
		button.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
		return button;
	}
}
