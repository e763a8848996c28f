/*
 * Fills a popup's name and description labels with localized unit data for a hero key, and on
 * disable broadcasts a hero-profile navigation message with action "show".
 */
using UnityEngine;
using InGame.Utils;
public class PanelInfo : MonoBehaviour
{

	public UILabel unit_name;
	public UILabel unit_desc;
	
	public void createPopup(string hero_name)
	{		
		unit_name.text = LocUtils.Localize(Lanes.Content.UnitsData[hero_name].name);
		unit_desc.text = LocUtils.Localize(Lanes.Content.UnitsData[hero_name].hero_desc);
		
	}
	
	protected void OnDisable()
	{
		Common.Parameters param = new Common.Parameters();
		param.Add("action", "show");

		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, param);
	}
}
