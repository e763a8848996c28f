/*
 * Fills the hero profile panel for the hero in `CurrentHero.id`. Fills include name, category,
 * element, trait markers, level-modified stats, upgrade bar, token requirement and level. OnEnable
 * subscribes to four messenger events and OnDisable removes the same four. Each of these events
 * rebuilds the panel, or only the bar for upgrade events. Level-dependent values use the sponsored
 * unit when the hero is sponsored, and the player's own unit otherwise.
 */
using System;
using UnityEngine;
using ServiceMessages;
using Common;
using GameObject = UnityEngine.GameObject;

public class ProfileHero : MonoBehaviour
{
	public UILabel unit_name;
	public UILabel unit_category_label;
	public UILabel unit_tokens;
	public UISprite unit_token_icon;
	public UISprite unit_bar_fill;
	public UILabel unit_current_level;
	public UISprite unit_family_icon;	
	public UISprite unit_element_icon;
	public GameObject unit_element_tooltip;	
	public UISprite unit_category_icon;
	public GameObject unit_category_tooltip;		

    public UIGrid gridParams;
    public GameObject magic; public GameObject anti_magic; public GameObject piercing; 
    
	//stats
	public UILabel unit_dps;
	public GameObject unit_dps_object;
	public UISprite unit_dps_icon;

	public UILabel unit_hp;
	public UILabel unit_range;
	public UILabel unit_speed;
	public UILabel label_powerup;
	public GameObject button_powerup;
	public GameObject unit_notif_button_levelup;
	public GameObject unit_max_level_panel;

	public UIGrid grid_stats;

	
/// <summary>
/// The same four listeners must be removed in OnDisable, so add or drop them in pairs. The panel is
/// filled at once only when a hero is already selected.
/// </summary>
void OnEnable()
{
	Messenger.AddListener(MessengerEventsEnum.ABILITY_UPGRADED, updateBar);
	Messenger.AddListener(MessengerEventsEnum.UNIT_UPGRADING, updateBar);
	Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
	Messenger.AddListener(MessengerEventsEnum.LOAD_HERO, loadNewHero);

	if (!string.IsNullOrEmpty(CurrentHero.id))
	{
		UpdateHeroProfile(CurrentHero.id);
	}
}

void OnDisable()
{
	Messenger.RemoveListener(MessengerEventsEnum.ABILITY_UPGRADED, updateBar);
	Messenger.RemoveListener(MessengerEventsEnum.UNIT_UPGRADING, updateBar);
	Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
	Messenger.RemoveListener(MessengerEventsEnum.LOAD_HERO, loadNewHero);
}

private void ProfileLoaded()
{
	UpdateHeroProfile(CurrentHero.id);
}

private void loadNewHero()
{
	UpdateHeroProfile(CurrentHero.id);
	// After a new hero is loaded, the panel's tweens are reset and replayed.
	PlayTweens.ResetAndPlay(this.gameObject, 5);
}

/// <summary>
/// Only the text, icons and requirement lines use `hero_name`. CheckOtherParams, UpdateStats and
/// updateBar read `CurrentHero.id` instead, so they match only when the caller passes
/// `CurrentHero.id`, as every call in this class does.
/// </summary>
public void UpdateHeroProfile(string hero_name)
{	
	string hero_family = Lanes.Content.UnitsData[hero_name].token_name;		
		
	Unit unit = Model.Unit.FindUnit(hero_name , PlayerProfile.Instance.data, false);

	unit_name.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[hero_name].name);		
			
	unit_category_label.text = InGame.Utils.LocUtils.Localize(getCategoryLabel(Lanes.Content.UnitsData[hero_name].category));
			
	unit_family_icon.spriteName =  hero_family+"_token2d";
	unit_element_icon.spriteName = "material_" + Lanes.Content.UnitsData[hero_name].element.ToString().ToLower();
	unit_element_tooltip.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize("TID_LEVEL_CHAR"+Lanes.Content.UnitsData[hero_name].element.ToString());
			
	unit_category_icon.spriteName = UnitCategory.spriteName(hero_name);
	unit_category_tooltip.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize(UnitCategory.tid(hero_name));
	
    CheckOtherParams();

    UpdateStats();
    
    updateBar();
    
    // This depends on updateBar having run just above. The level-up notice shows only when the
    // fill is exactly 1.
    unit_notif_button_levelup.SetActive(unit_bar_fill.fillAmount==1);

	heroRequeriments(hero_name);
		
	unit_token_icon.spriteName = hero_family+"_token2d";

	bool isSponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, hero_name);

	// A sponsored hero shows its sponsorship level instead of the player's own unit level.
	int levelToUse = isSponsored
		? Model.Sponsored.GetLevel(PlayerProfile.Instance.data, hero_name)
		: unit.level;

	bool isMaxLevel = SetLevelString(unit_current_level, levelToUse, hero_name);

	unit_max_level_panel.SetActive(isMaxLevel);

	bool isInvoker = Lanes.Content.UnitsData[hero_name].category == Category.Invoker; 
	// Invokers get the minions label; every other category gets the active-ability label.
	label_powerup.text = !isInvoker ? InGame.Utils.LocUtils.Localize("TID_ACTIVE_ABILITY") : InGame.Utils.LocUtils.Localize("TID_MINIONS");		
	button_powerup.SetActive(true);


}

/// <summary>
/// Shows owned versus needed tokens for the next upgrade. If the upgrade cost lists no tokens, both
/// counts stay 0. For example, owning 12 with 20 needed gives the first color tag, then "12", then
/// the second tag and " / 20". With enough tokens the other color tag is used.
/// </summary>
void heroRequeriments(string hero_name)
{
	Upgrade upgrade = Model.Unit.FindUpgrade(hero_name, PlayerProfile.Instance.data, Lanes.Content.Parser);



	int numTokensOwned = 0;
	int numTokensNeeded = 0;

	if (upgrade.cost.tokens.Count != 0)	
	{
		numTokensOwned = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, hero_name);
		numTokensNeeded = upgrade.cost.tokens[0].quantity;
	}

	string color = numTokensNeeded > numTokensOwned ? "[D51D1DFF]":"[B5FF49FF]";

    unit_tokens.text = color+ ""+numTokensOwned+"[FFFFFFFF] / "+numTokensNeeded;        
	
}	

private void updateBar()
{
	// The fill ratio for the current hero comes from FillBarRequeriments.
	unit_bar_fill.fillAmount = FillBarRequeriments.fillBar(CurrentHero.id, FillBarRequeriments.Type.Unit);
}

/// <summary>
/// Each trait marker shows only when the hero has that stat. The grid is then flagged to reposition
/// so hidden markers leave no gaps.
/// </summary>
void CheckOtherParams()
{
	Messages.UnitDescription hero = Lanes.CoreContent.Units[CurrentHero.id];
    magic.SetActive(hero.stats.magic_dps > 0);
	anti_magic.SetActive(hero.stats.magic_resistance > 0);
	piercing.SetActive(hero.stats.hitParams.shield_piercing);
    gridParams.repositionNow = true;
}

/// <summary>
/// Returns the first material, in dictionary order, whose element string equals the hero's element.
/// Returns null if none matches.
/// </summary>
ServiceMessages.Material GetMaterialFromHero(string hero_name)
{
	string element = Lanes.Content.UnitsData[hero_name].element.ToString();
	foreach (var material in Lanes.Content.Materials)
	{
		if (material.Value.element == element)
		{
			return material.Value;
		}
	}

	return null;
}

private int GetHeroNumMaterials(string hero_name)
{
	var mat = GetMaterialFromHero(hero_name);
	var owned = PlayerProfile.Instance.data.materials.Find(o => o.id == mat.id);

	// If the player owns none of that material, the count is 0.
	return owned == null ? 0 : owned.quantity;
}

public void UpdateStats()
{       
	// Level modifiers are applied to the result of `Copy()`. That object, for either a sponsored
	// or an owned unit, supplies all the numbers below.
	Messages.UnitDescription hero = Lanes.CoreContent.Units[CurrentHero.id].Copy();

	bool isSponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, CurrentHero.id);

	Unit unit;
	if (isSponsored)
	{
		unit = Model.Sponsored.GetUnit(PlayerProfile.Instance.data, CurrentHero.id);
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, hero);
	}
	else
	{
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(Model.Unit.FindUnit(CurrentHero.id , PlayerProfile.Instance.data, false), hero);
	}
	// Magic DPS replaces normal DPS, with its own icon and tooltip, whenever it is above zero.
	if (hero.stats.magic_dps > 0)
	{
		unit_dps.text = hero.stats.magic_dps.ToString() + InGame.Utils.LocUtils.Localize("TID_SLASH_SEC"); 
		unit_dps_object.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_MAGICDPS");
		unit_dps_icon.spriteName = "icon_magic_damage"; 
	}
	else
	{
		unit_dps.text = hero.stats.dps.ToString() + InGame.Utils.LocUtils.Localize("TID_SLASH_SEC"); 
		unit_dps_object.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_DPS");
		unit_dps_icon.spriteName = "icon_damage"; 
	}

	unit_hp.text = hero.stats.hp.ToString();		

	unit_range.text = HeroStatsTexts.rangeStatsText(hero.stats.range);

	
	unit_speed.text = HeroStatsTexts.speedStatsText(hero.stats.speed);

	bool isInvoker = Lanes.Content.UnitsData[CurrentHero.id].category == Category.Invoker; 
	// Invokers hide the speed stat.
	unit_speed.gameObject.SetActive(!isInvoker);

	grid_stats.repositionNow = true;
}

/// <summary>
/// Writes the level into the label and returns true only when it equals the global MAX_UNIT_LEVEL
/// exactly.
/// </summary>
public bool SetLevelString(UILabel label, int unitLevel, string heroName)
{
	int maxLevel = Lanes.Content.Globals.GetInt("MAX_UNIT_LEVEL");

	label.text = unitLevel.ToString();

	return unitLevel == maxLevel;
}

/// <summary>
/// Maps a category to a label key. Any category that is not DPS, tank or support falls through to
/// the invoker label.
/// </summary>
private string getCategoryLabel(Category category)
{
	if (EnumUtils.IsDps(category))
		return "TID_DPS";
	else if (EnumUtils.IsTank(category))
		return "TID_TANK";
	else if (EnumUtils.IsSupport(category))
		return "TID_SUPPORT";
	else 
		return "TID_INVOKER";
}
}
