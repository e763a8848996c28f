/*
 * Keeps this waiting panel visible until the GAME_START_COUNTDOWN message hides it; the listener
 * is added in Awake and removed in OnDestroy.
 */
using InGame.Utils;
using UnityEngine;

public class Hud_WaitingPlayer : MonoBehaviour
{
	void Awake()
	{
		Messenger.AddListener(MessengerEventsEnum.GAME_START_COUNTDOWN, OnStartCountdown);
		gameObject.SetActive(true);
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GAME_START_COUNTDOWN, OnStartCountdown);
	}

	void Start()
	{
	}	
	
	void Update()
	{
	}

	void OnStartCountdown()
	{
		if (gameObject != null)
		{
			gameObject.SetActive(false);
		}
	}
}
