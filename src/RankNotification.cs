/*
 * Shows a badge with the number of ranking rewards that are unlocked but not yet claimed. It
 * recounts on every enable and on each GATCHA_BOX_UPDATE_COUNTER while enabled.
 */
using UnityEngine;

public class RankNotification : MonoBehaviour {
    public GameObject notification;
	// Use this for initialization
	void OnEnable () {
        Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
        updateNotification();
	}
	
	void OnDisable () {
        Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
	}

    void updateNotification()
    {
        if (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
            return;

        int count = 0;
        foreach (var item in PlayerProfile.Instance.data.ranking_rewards)
        {
            // For example, three rewards with two unlocked and unclaimed show "2"; a count of 0
            // hides the badge.
            if (!item.claimed && item.unlocked)
                ++count;
        }
        bool isZero = count == 0;

        notification.SetActive(!isZero);
        notification.GetComponent<UILabel>().text = count.ToString();
    }
}
