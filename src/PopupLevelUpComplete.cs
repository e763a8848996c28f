/*
 * Fills the level-up result popup each time it is enabled with the current hero's level, avatar
 * and stat changes. The stat changes use the same two-copy method as the upgrade panel, treating
 * the profile level as the new one. Closing the popup requests the player level-up popup with
 * source heroprofile.
 */
using UnityEngine;
using Lanes;
using Messages;
using Model;

public class PopupLevelUpComplete : MonoBehaviour {
	public UILabel newLevel;
	public UI2DSprite unit_avatar;
	
	public UILabel unit_new_dps;
	public UILabel unit_new_hp;
	public  UILabel unit_new_speed;
	public  UILabel unit_new_range;
	public  UILabel unit_new_shield;
	
	public  UIGrid grid_stats;
	public	UISprite icon_damage;
	
	void OnEnable()
	{
		displayNewStats(CurrentHero.id);
	}
	
	void OnDisable()
	{
        Common.Parameters param = new Common.Parameters();
		param.Add("source","heroprofile");
        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.SHOW_POPUP_PLAYER_LEVELUP,param);
	}
	
	private void displayNewStats(string hero_name)
	{
		ServiceMessages.Unit unit = Model.Unit.FindUnit(hero_name, PlayerProfile.Instance.data,false).Copy();
		
		newLevel.text = unit.level.ToString();
		unit_avatar.sprite2D = unit.GetAvatarS(Lanes.Avatar.Hud);
				
		var current = CoreContent.Units[hero_name].Copy();
		var updated = CoreContent.Units[hero_name].Copy();
		
		// The level is stepped down for the old stats and back up for the new ones; for example, a
		// hero now at level 5 compares level 4 with level 5.
		unit.level = unit.level-1;
        CoreContent.ContentParser.ApplyLevelModifiers(unit,current);

		unit.level = unit.level+1;
		CoreContent.ContentParser.ApplyLevelModifiers(unit,updated);
		
		// Magic damage wins when the old stats have any. The icon_damage field wins over the child
		// named icon when assigned.
		if(current.stats.magic_dps > 0)
		{
			unit_new_dps.text = HeroStatsTexts.upgradeStatsText(current.stats.magic_dps, updated.stats.magic_dps, true);
			unit_new_dps.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_MAGICDPS");
			if (icon_damage == null)
				UnityExtension.GetChildByName(unit_new_dps.gameObject, "icon").GetComponent<UISprite>().spriteName = "icon_magic_damage";
			else
				icon_damage.spriteName = "icon_magic_damage";
		}
		else
		{
			unit_new_dps.text = HeroStatsTexts.upgradeStatsText(current.stats.dps, updated.stats.dps, true);
			unit_new_dps.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_DPS");
			if (icon_damage == null)
				UnityExtension.GetChildByName(unit_new_dps.gameObject, "icon").GetComponent<UISprite>().spriteName = "icon_damage";
			else
				icon_damage.spriteName = "icon_damage";
		}
		unit_new_hp.text = HeroStatsTexts.upgradeStatsText(current.stats.hp, updated.stats.hp, false);
		
		// Range and speed show only new values; invokers hide speed and the shield row stays
		// hidden.
		unit_new_range.text = HeroStatsTexts.rangeStatsText(updated.stats.range);	
		
		
		unit_new_speed.text = HeroStatsTexts.speedStatsText(updated.stats.speed);
		
		var invoker = Content.UnitsData[hero_name].category == Common.Category.Invoker;
		unit_new_speed.gameObject.SetActive(!invoker);
		unit_new_shield.gameObject.SetActive(false);
		
        // Lays the grid out again after rows were shown or hidden.
        grid_stats.repositionNow = true;
	}
}
