/*
 * Drives the war lobby panel. When enabled, it waits until the profile, the session connection and
 * Content are all ready. It then shows the rank or elite footer and asks for the level-up popup.
 * Its buttons first check that the profile and both content files are loaded. They then either set
 * the next game mode and start FightLauncher on the waiting panel, or broadcast a friend challenge
 * and track it.
 */
using Common;
using ExitGames.Client.Photon;
using Lanes;
using ServiceMessages;
using Model;
using System.Collections;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class PanelWarLobbyManager : MonoBehaviour {
    public UILabel victories_next;
	public GameObject rank_footer;
	public GameObject elite_footer;

	public GameObject waitingOpponentPanel;

	public GameObject friendsController;
	
	// アクティベート時にコルーチン
	void OnEnable () {
		StartCoroutine( Initialize() ) ;
	}
	
	IEnumerator Initialize () {
		
		// Checked once per frame until all three are ready.
		while ( PlayerProfile.Instance.data == null ||
				!ClientSession.IsConnected ||
				!Content.Downloaded )
		{
			yield return null;
		}

		SetFooter();
		
		Parameters p = new Parameters();
		p.Add("source", "warlobby");
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.SHOW_POPUP_PLAYER_LEVELUP, p);

	}

	void SetFooter()
	{
		int rank = PlayerProfile.Instance.data.pub.rank;
		// A rank above 0 shows the rank footer and a rank of 0 shows the elite footer; a negative
		// rank shows neither.
		NGUITools.SetActive(rank_footer, rank > 0);
		NGUITools.SetActive(elite_footer, rank == 0);
	}
	
	bool CheckProfileAndContentLoaded()
	{
		if(PlayerProfile.Instance.data == null)
		{
			ConnectionError.lastError = ConnectionError.ERROR_FIGHT_PROFILE;
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, "Profile not loaded");
			return false;
		}
		if(!CoreContent.Downloaded || !Content.Downloaded)
		{
			// With both files missing, the message is "Content file missing : content.json.gz
			// metagamecontent.json.gz ".
			string error = "Content file missing : ";
			if(!CoreContent.Downloaded)
				error += "content.json.gz ";
			if(!Content.Downloaded)
				error += "metagamecontent.json.gz ";
			ConnectionError.lastError = ConnectionError.ERROR_FIGHT_DOWNLOAD;
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);
			return false;
		}
		return true;
	}
	
	public void OnButtonRankedPressed()
	{
		if(!CheckProfileAndContentLoaded())
			return;
		// The mode is set before Launch so the launcher starts this mode.
		GameManager.NextGameMode = EGameMode.Ranked;
        waitingOpponentPanel.SetActive(true);
        waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
	}
	public void OnButtonCasualPressed()
	{
		if(!CheckProfileAndContentLoaded())
			return;
		GameManager.NextGameMode = EGameMode.Casual;
        waitingOpponentPanel.SetActive(true);
        waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
	}
	
	public void OnButtonFriendsChallengePressed()
	{
		if(!CheckProfileAndContentLoaded())
			return;
		FriendsManager.Instance.ListRefresh();
		ChallengeClient.Instance.ChallengeFriends();
		TrackingClient.trackCustomEvent("challenge_friend_broadcast", Tracking.Parameters(
			"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Content.Parser).ToString(),
			"user_elo", PlayerProfile.Instance.data.pub.elo.ToString())
		);
	}
}
