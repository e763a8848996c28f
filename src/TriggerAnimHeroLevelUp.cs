/*
 * When disabled, broadcasts the hero level-up animation event only if the profile has no pending
 * level-ups (`xp_level_up_nlevels` is 0).
 */
using UnityEngine;

public class TriggerAnimHeroLevelUp : MonoBehaviour {

	void OnDisable()
	{
		if (PlayerProfile.Instance.data.xp_level_up_nlevels == 0)
			Messenger.Broadcast(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP);
	}
}
