// The war lobby's part of the "Main_Menu" scene that Unity's scene file would hold: the panel with its
// PanelWarLobbyManager, footers, Ranked/Casual, Launch Battle and friends-challenge buttons, and the waiting panel that carries the
// FightLauncher with its MatchMakingClient and TimeOut. Program.cs adds it to Main_Menu's root objects.
using System;
using UnityEngine;

public static class WarLobbyScene
{
	public static PanelWarLobbyManager Build()
	{
		GameObject panel = new GameObject("PanelWarLobby");
		PanelWarLobbyManager lobby = panel.AddComponent<PanelWarLobbyManager>();
		lobby.rank_footer = Child(panel, "RankFooter");
		lobby.elite_footer = Child(panel, "EliteFooter");
		lobby.waitingOpponentPanel = Child(panel, "WaitingOpponent", typeof(TimeOut), typeof(MatchMakingClient), typeof(FightLauncher));
		lobby.waitingOpponentPanel.SetActive(false);
		Child(panel, "Button_Ranked", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(lobby.OnButtonRankedPressed));
		Child(panel, "Button_Casual", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(lobby.OnButtonCasualPressed));
		Child(panel, "Button_LaunchBattle", typeof(BoxCollider), typeof(UIButton), typeof(OnClickLaunchBattle));
		Child(panel, "Button_FriendsChallenge", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(lobby.OnButtonFriendsChallengePressed));
		new GameObject("ChallengeClient", typeof(ChallengeClient));
		return lobby;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject child = new GameObject(name, components);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
