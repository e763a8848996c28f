/*
 * Completion popup for a minion level-up, initialized by PanelTotemUnitsUpgrade before it is
 * shown. For MINIONS it fills the minion icon, avatar, level and final stats from the profile;
 * other types only hide the icon base. Closing it asks for the player level-up popup with source
 * heroprofile.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;
using Model;
using Messages;
using InGame.Utils;

public class PopupUpgradeTotemUnitsComplete : MonoBehaviour
{
	
	public UITexture icon;
	public UnityEngine.GameObject icon_base;
	
	public UILabel level_value;
	public UI2DSprite avatar;
	public UIGrid grid_stats;
	public GameObject stat_prefab;
	
	
	private AbilityButton.button_types button_type;
	
	
	void OnDisable()
	{
        Common.Parameters param = new Common.Parameters();
		param.Add("source","heroprofile");
        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.SHOW_POPUP_PLAYER_LEVELUP,param);
	}

	public void Initialize(AbilityButton.button_types type)
	{
		button_type = type;
		icon_base.SetActive(false);
		
		var unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data , false);
		
		if(button_type == AbilityButton.button_types.MINIONS)
		{
			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab + "_minion") as Texture;
			
			var totem = Content.Parser.totems[unit.name];
			var minion_id = totem.minion;
			var minion = Model.Unit.FindUnit(minion_id, PlayerProfile.Instance.data, true);

			avatar.sprite2D = minion.GetAvatarS(Lanes.Avatar.Hud);
			// Shows the minion level as stored after the local level-up, with no +1 as in the
			// upgrade panel.
			level_value.text = minion.level.ToString();
			
			ShowUnitStats.abilityTotemUnitsComplete(minion.Copy(), grid_stats, stat_prefab);
		}
		
		
	}
	
	
}
