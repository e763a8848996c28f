/*
 * Fills the hero upgrade popup each time it is enabled: upgrade time, cost, target level, and
 * current versus next-level stats. The stats come from applying level modifiers to two copies of
 * the base unit. The popup closes itself on UNIT_UPGRADED while enabled, and CanUpgrade decides
 * whether its button is enabled.
 */
using UnityEngine;
using Model;
using Messages;
using ServiceMessages;
using Lanes;
using InGame.Utils;

public class PanelUpgradeUnit : MonoBehaviour 
{
	public GridBundles grid_requeriments;
	public UIGrid grid_stats_upgrade;	
	public UILabel upgradeTime;
	
	/// <summary>
	/// Holds the duration in seconds from the latest displayUpgradeInfo; being static, it is shared
	/// by all instances.
	/// </summary>
	public static int upgradeTimeCost = 0;
	
	public  UILabel unit_dps_mod_next;
	public  UILabel unit_hp_mod_next;
	public  UILabel unit_speed_mod_next;
	public  UILabel unit_range_mod_next;
	public  UILabel unit_shield_mod_next;
	public  UILabel unit_next_level;
	public	UISprite icon_damage;
	public  UIButton button;
	
	protected void OnEnable()
	{
		string tokenName = Content.UnitsData[CurrentHero.id].token_name;
		var material = Content.UnitsData[CurrentHero.id].element.ToString();
		displayUpgradeInfo(CurrentHero.id, tokenName, material);
		Messenger.AddListener(MessengerEventsEnum.UNIT_UPGRADED, disablePopup);
    }

    protected void OnDisable()
    {
		Messenger.RemoveListener(MessengerEventsEnum.UNIT_UPGRADED, disablePopup);
	}
	
	private void disablePopup()
	{
		gameObject.SetActive(false);
	}
	
	private void displayUpgradeInfo(string hero_name, string token_name, string material_name)
	{
		var upgrade = Model.Unit.FindUpgrade(hero_name, PlayerProfile.Instance.data, Content.Parser);
		var unit = Model.Unit.FindUnit(hero_name, PlayerProfile.Instance.data, false).Copy();
		

		upgradeTimeCost = upgrade.time;
		upgradeTime.text = SetUpgradeTime(upgradeTimeCost);
		
		unit_next_level.text = LocUtils.Localize("TID_UPGRADE_TO_LEVEL") + " " + (unit.level+1).ToString();
		
		if(upgrade!=null)
		{
			grid_requeriments.Initialize(upgrade.cost, hero_name);
		}
		
		// current gets the modifiers for the unit's level and updated gets them for one level
		// higher; for example, a level 4 hero compares level 4 with level 5.
		var current = CoreContent.Units[hero_name].Copy();
		var updated =	CoreContent.Units[hero_name].Copy();
		
		CoreContent.ContentParser.ApplyLevelModifiers(unit, current);

		unit.level = unit.level+1;
		CoreContent.ContentParser.ApplyLevelModifiers(unit, updated);
		
		// Any magic damage makes the row show magic DPS; otherwise it shows plain DPS. The icon
		// comes from icon_damage when assigned, else from the label's child named icon.
		if(current.stats.magic_dps > 0)
		{
			unit_dps_mod_next.text = HeroStatsTexts.upgradeStatsText(current.stats.magic_dps, updated.stats.magic_dps, true);
			unit_dps_mod_next.GetComponent<Tooltip>().tidText = LocUtils.Localize("TID_TOOLTIP_MAGICDPS");
			if (icon_damage == null)
				UnityExtension.GetChildByName(unit_dps_mod_next.gameObject, "icon").GetComponent<UISprite>().spriteName = "icon_magic_damage";
			else
				icon_damage.spriteName = "icon_magic_damage";
		}
		else
		{
			unit_dps_mod_next.text = HeroStatsTexts.upgradeStatsText(current.stats.dps, updated.stats.dps, true);
			unit_dps_mod_next.GetComponent<Tooltip>().tidText = LocUtils.Localize("TID_TOOLTIP_DPS");
			if (icon_damage == null)
				UnityExtension.GetChildByName(unit_dps_mod_next.gameObject, "icon").GetComponent<UISprite>().spriteName = "icon_damage";
			else
				icon_damage.spriteName = "icon_damage";
			
		}
		unit_hp_mod_next.text = HeroStatsTexts.upgradeStatsText(current.stats.hp, updated.stats.hp, false);
	
		// Range and speed show only next-level values; invokers hide speed and the shield row is
		// always hidden.
		unit_range_mod_next.text = HeroStatsTexts.rangeStatsText(updated.stats.range);	
		
		unit_speed_mod_next.text = HeroStatsTexts.speedStatsText(updated.stats.speed);
		var invoker = Content.UnitsData[hero_name].category == Common.Category.Invoker;
		unit_speed_mod_next.gameObject.SetActive(!invoker);
		unit_shield_mod_next.gameObject.SetActive(false);
	
		grid_stats_upgrade.repositionNow = true;
		
		// Decided by CanUpgrade alone, separate from the cost grid filled above.
		button.isEnabled = Model.Unit.CanUpgrade(hero_name, PlayerProfile.Instance.data, Content.Parser);
	}


    private string SetUpgradeTime(int value)
    {
        return DateTimeTools.previewCountDown(System.TimeSpan.FromSeconds(value));
    }
}
