/*
 * While enabled, listens for PLAY_ANIM_HERO_LEVEL_UP and answers it by calling
 * SetTrigger("Upgrade") on the main menu camera instance.
 */
using UnityEngine;

public class PlayAnimHeroLevelUp : MonoBehaviour
{
	protected void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP, playAnimHeroLevelUp);
	}
	
	protected void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP, playAnimHeroLevelUp);
	}
	
	private void playAnimHeroLevelUp()
	{
		MainMenuCamera.instance.SetTrigger("Upgrade");
	}
}
