/*
 * Shows the current hero's localized name when opened. On close it shows the navigation options
 * and back button again, then broadcasts ABILITY_UPGRADED and a hero-profile navigation message
 * with action "show".
 */
using UnityEngine;
using Lanes;
using InGame.Utils;

public class PopupHeroUnlocked : MonoBehaviour 
{
	public UILabel heroName;
	
	void OnEnable()
	{
		heroName.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].name);
	}
	
	void OnDisable()
	{
		navigation_options.SetActive(true);
		back_button.SetActive(true);
		
		Messenger.Broadcast(MessengerEventsEnum.ABILITY_UPGRADED);
		Common.Parameters param = new Common.Parameters();
		param.Add("action", "show");

		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, param);
		
	}
	
	public UnityEngine.GameObject navigation_options;
	public UnityEngine.GameObject back_button;
}
