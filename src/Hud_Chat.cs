using UnityEngine;

/// <summary>
/// Shows, for a few seconds, each chat message received in battle from one side: the player's own (isPlayer) or the
/// enemy's. The text of each message id is the scene's.
/// </summary>
public class Hud_Chat : MonoBehaviour
{
	public bool isPlayer = true;
	public UILabel label;
	public string[] texts;
	public float showTime = 3f;

	void Awake()
	{
		Messenger<int, int>.AddListener(MessengerEventsEnum.BATTLE_CHAT_RECEIVED, OnChatReceived);
	}

	void OnDestroy()
	{
		Messenger<int, int>.RemoveListener(MessengerEventsEnum.BATTLE_CHAT_RECEIVED, OnChatReceived);
	}

	void OnChatReceived(int playerId, int msgId)
	{
		if ((playerId == GameManager.Instance.GetPlayerConfig().connection.id) != isPlayer)
			return;
		label.text = texts[msgId];
		label.gameObject.SetActive(true);
		CancelInvoke("Hide");
		Invoke("Hide", showTime);
	}

	void Hide()
	{
		label.gameObject.SetActive(false);
	}
}
