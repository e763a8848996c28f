/*
 * Keeps a counter label and an icon in step with the number of boxes in
 * PlayerProfile.Instance.data.gachas, hiding both when that number is zero. While enabled it
 * listens for purchase, tutorial purchase, counter update and level-up messages, and each one
 * leads to a delayed refresh in UpdateValueWithDelay. A repeating check compares the label with
 * the count and repairs any mismatch. The playingBoxTweens flag is set when a purchase animation
 * starts and cleared by the next finished refresh, so the repair waits for that animation.
 */
using UnityEngine;
using System.Collections;

public class GachaNotifications : MonoBehaviour {
	public const float UPDATE_DELAY = 0.1f;

	public UILabel notification;
	public UISprite icon;

	/// <summary>
	/// True from a purchase until the next UpdateValueWithDelay finishes; correctValue waits on it.
	/// </summary>
	private bool playingBoxTweens;

	public float checkEvery = 3f;
	public float delayBought = 1f;

	void Awake() {
		notification.text = string.Empty;
	}

	void OnEnable() {
		Messenger.AddListener( MessengerEventsEnum.GATCHA_BOX_BOUGHT, boxBought );
		Messenger<Common.Parameters>.AddListener( MessengerEventsEnum.TUTORIAL_GATCHA_BOX_BOUGHT, tutorialBoxBought );
		Messenger.AddListener( MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, UpdateValue );
		Messenger<Common.Parameters>.AddListener( MessengerEventsEnum.GACHA_BOX_LEVEL_UP, playerLevelUp );

		playingBoxTweens = false;
		// Refreshes at once on enable, since count messages may have been missed while disabled.
		UpdateValue();
		StartCoroutine(executeCorrection());
	}

	void OnDisable() {
		Messenger.RemoveListener( MessengerEventsEnum.GATCHA_BOX_BOUGHT, boxBought );
		Messenger<Common.Parameters>.RemoveListener( MessengerEventsEnum.TUTORIAL_GATCHA_BOX_BOUGHT, tutorialBoxBought );
		Messenger.RemoveListener( MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, UpdateValue );
		Messenger<Common.Parameters>.RemoveListener( MessengerEventsEnum.GACHA_BOX_LEVEL_UP, playerLevelUp );
	}

	/// <summary>
	/// Each pass waits for the profile, then waits checkEvery seconds, then starts the next pass,
	/// so it repeats while the object is active.
	/// </summary>
	IEnumerator executeCorrection() {
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null) {
			yield return null;
		}

		yield return new WaitForSeconds(checkEvery);

		// Example: the label reads "1" but the count is 2, so the label is refreshed.
		if (notification.text != PlayerProfile.Instance.data.gachas.Count.ToString() && gameObject.activeInHierarchy) {
			yield return StartCoroutine(correctValue());
		}

		if (gameObject.activeInHierarchy) {
			yield return StartCoroutine(executeCorrection());
		}
	}

	IEnumerator correctValue() {
		while (playingBoxTweens) {
			yield return null;
		}

		yield return StartCoroutine(UpdateValueWithDelay(UPDATE_DELAY));
	}

	void boxBought() {
		// Blocks the periodic repair until the delayed refresh below clears the flag.
		playingBoxTweens = true;
		transform.GetComponent<TweenScale>().ResetToBeginning();
		transform.GetComponent<TweenScale>().delay = 0.8f;
		transform.GetComponent<TweenScale>().PlayForward();
		StartCoroutine(UpdateValueWithDelay(delayBought));
	}

	void tutorialBoxBought( Common.Parameters parameters ) {
		boxBought();
	}

	/// <summary>
	/// Pulses the label at once, then sets the new text after UPDATE_DELAY.
	/// </summary>
	void UpdateValue() {

		if (notification == null) {
			return;
		}
		notification.GetComponent<TweenScale>().ResetToBeginning();
		notification.GetComponent<TweenScale>().PlayForward();
		// StartCoroutine cannot run on an inactive object, so the text refresh is skipped then.
		if (gameObject.activeInHierarchy) {
			StartCoroutine(UpdateValueWithDelay(UPDATE_DELAY));
		}
	}

	IEnumerator UpdateValueWithDelay(float delay) {
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null) {
			yield return null;
		}

		yield return new WaitForSeconds(delay);
		int gachas = PlayerProfile.Instance.data.gachas.Count;
		// A count of zero hides both the label and the icon, but the text is still set to "0".
		notification.gameObject.SetActive(gachas > 0);
		icon.gameObject.SetActive(gachas > 0);
		notification.text = PlayerProfile.Instance.data.gachas.Count.ToString();

		playingBoxTweens = false;
	}

	void playerLevelUp(Common.Parameters parameters)
	{
		StartCoroutine(UpdateValueWithDelay(0f));
	}
}
