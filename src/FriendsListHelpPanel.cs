using UnityEngine;

/// <summary>
/// The friends panels' help (FRIENDS_LIST_HELP_PANEL): "disable_panel" hides it; any other help ("instructions",
/// "no_players_found", "show_nofriends") shows it with only its child of that name. Registered in Awake, so the
/// message arrives while the panel is hidden.
/// </summary>
public class FriendsListHelpPanel : MonoBehaviour
{
	void Awake()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, Show);
	}

	void OnDestroy()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, Show);
	}

	void Show(string action)
	{
		gameObject.SetActive(action != "disable_panel");
		foreach (Transform help in transform)
			help.gameObject.SetActive(help.name == action);
	}
}
