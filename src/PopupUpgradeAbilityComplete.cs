/*
 * Completion popup for an ability upgrade. Initialize records the type and sets the current hero's
 * avatar; for SPELLS it also fills the spell icon, power level and stats, then it activates the
 * popup. Closing it asks for the player level-up popup with source heroprofile.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;
using Model;
using Messages;
using InGame.Utils;

public class PopupUpgradeAbilityComplete : MonoBehaviour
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
		var unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data , false);
		avatar.sprite2D = unit.GetAvatarS(Lanes.Avatar.Hud);
		// Only the spell fills the icon and stats, but the popup is activated for every type.
		if(button_type == AbilityButton.button_types.SPELLS)
		{
			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab + "_powerup_icon") as Texture;
			icon_base.SetActive(true);
			level_value.text = unit.power_level.ToString();
			// Stats use power_level - 1, so a spell at power level 3 passes 2 while the label
			// shows 3.
			ShowUnitStats.ability(CoreContent.Units[unit.name].active, unit.power_level - 1, grid_stats,stat_prefab);
		}
		
		
		gameObject.SetActive(true);
	}
	
	
}
