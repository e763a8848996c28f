/*
 * Builds stat rows in a UI grid from a stat-row prefab. Each row shows a stat's current value and
 * the change to the next level. Ability rows fill the level value into ability parameter strings
 * and pick out a fixed list of stat names. Unit rows compare level-modified unit descriptions at
 * two levels. Each method clears the grid first and flags it to reposition at the end.
 */
using System;
using System.Collections.Generic;
using ServiceMessages;
using Common;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public static class ShowUnitStats
{
	/// <summary>
	/// The rows appear in this order, for whichever of these names the ability defines.
	/// </summary>
	static private readonly List<string> search_params = new List<string> { "damage", "magic_damage", "hp_regen", "magic_dps", "stun_time", "mvt_speed", "attack_speed", "shield", "heal" };

	/// <summary>
	/// Compares the current level value `levels[ability_level - 1]` with the next one,
	/// `levels[ability_level]`. This needs 1 ≤ ability_level &lt; levels.Count.
	/// </summary>
	static public void ability(Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab)
	{
		List<string> abilityParams = ability.parameters;

		List<string> params_low = new List<string>(abilityParams);
		List<string> params_high = new List<string>(abilityParams);

		float low_level = ability.levels[ability_level - 1];
		float high_level = ability.levels[ability_level];

		// The `{L}` placeholder in each parameter is replaced with that level's value.
		Parameter.Replace(params_low, low_level, "{L}");
		Parameter.Replace(params_high, high_level, "{L}");
		
		NGUITools.DestroyChildren(grid_stats.transform);

		foreach (string param_name in search_params)
		{
			string value_low = Parameter.FindParameter(params_low, param_name);
			string value_high = Parameter.FindParameter(params_high, param_name);

			if (!String.IsNullOrEmpty(value_low))
			{
				try
				{
					// For example, low "10" and high "15" give a row showing 10 with a modifier of
					// 5. Both numbers are shown as absolute values.
					float diff = (float.Parse(value_high) - float.Parse(value_low));
                    
					AddStat(param_name, Mathf.Abs(float.Parse(value_low)).ToString(), Mathf.Abs(diff), grid_stats, stat_prefab);
				}
				catch
				{
     				if(param_name == "attack_speed" || param_name == "mvt_speed") {
						value_low = Parameter.FindParameter(params_low, "time");
					}
					AddStat(param_name, value_low, 0, grid_stats, stat_prefab);
				}
			}
		}

		grid_stats.repositionNow = true;
	}

	/// <summary>
	/// Shows only the current level, with every modifier 0. There is no catch here, so each shown
	/// value must parse as a float.
	/// </summary>
	public static void abilityMaxLevel(Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab)
	{
		List<string> abilityParams = ability.parameters;
		List<string> params_low = new List<string>(abilityParams);

		float low_level = ability.levels[ability_level - 1];
		
		Parameter.Replace(params_low, low_level, "{L}");

		NGUITools.DestroyChildren(grid_stats.transform);

		foreach(string param_name in search_params)
		{
			string value_low = Parameter.FindParameter(params_low, param_name);
			if(!String.IsNullOrEmpty(value_low))
			{
				if(param_name == "attack_speed" || param_name == "mvt_speed") {
					value_low = Parameter.FindParameter(params_low, "time");
				} 
                AddStat(param_name, Mathf.Abs(float.Parse(value_low)).ToString(), 0, grid_stats, stat_prefab);
            }
		}

		grid_stats.repositionNow = true;
	}

	/// <summary>
	/// Compares unit stats before and after one level step. unit.level is lowered by
	/// `upgradevalue`, then raised by one, and left there. For example, level 5 with upgradevalue 0
	/// compares 5 with 6 and leaves the unit at 6. With upgradevalue 1 it compares 4 with 5 and
	/// leaves it at 5.
	/// </summary>
	public static void abilityTotemUnits(Unit unit, UIGrid grid_stats, GameObject stat_prefab, int upgradevalue = 0)
	{
		NGUITools.DestroyChildren(grid_stats.transform);

		Messages.UnitDescription heroBefore = Lanes.CoreContent.Units[unit.name].Copy();
		Messages.UnitDescription heroAfter = Lanes.CoreContent.Units[unit.name].Copy();


		unit.level = unit.level - upgradevalue;
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, heroBefore);

		unit.level = unit.level + 1;
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, heroAfter);
		 	

		if (heroBefore.stats.magic_dps > 0)
		{
            AddStat("magicdps", heroBefore.stats.magic_dps.ToString(), heroAfter.stats.magic_dps - heroBefore.stats.magic_dps, grid_stats, stat_prefab);
        }
		else
		{
            AddStat("damage", heroBefore.stats.dps.ToString(), heroAfter.stats.dps - heroBefore.stats.dps, grid_stats, stat_prefab);
        }
		// HP and shield rows are added only when the value changes between the two levels.
		if (heroBefore.stats.hp != heroAfter.stats.hp)
		{
            AddStat("hp", heroBefore.stats.hp.ToString(), heroAfter.stats.hp - heroBefore.stats.hp, grid_stats, stat_prefab);
        }
		if (heroBefore.stats.shield != heroAfter.stats.shield)
		{
            AddStat("shield", heroBefore.stats.shield.ToString(), heroAfter.stats.shield - heroBefore.stats.shield, grid_stats, stat_prefab);
        }

		grid_stats.repositionNow = true;
	}

	public static void abilityTotemUnitsComplete(Unit unit, UIGrid grid_stats, GameObject stat_prefab)
	{
		// Passing 1 compares the level just reached with the level below it, and leaves unit.level
		// as it was.
		abilityTotemUnits(unit, grid_stats, stat_prefab, 1);
	}
	
	/// <summary>
	/// The prefab needs children named "icon" (a UISprite) and "stat_value" (a UILabel and a
	/// Tooltip). The icon is "icon_" plus the key, except "magicdps", and the tooltip key is the
	/// key in upper case.
	/// </summary>
	private static void AddStat(string statKey, string value, float modifier, UIGrid grid_stats, GameObject stat_prefab)
	{
		GameObject stat = NGUITools.AddChild(grid_stats.gameObject, stat_prefab);
		string icon;

		if (statKey == "magicdps") icon = "icon_magic_damage";
		else icon = "icon_" + statKey;

		stat.transform.FindChild("icon").GetComponent<UISprite>().spriteName = icon;
		stat.transform.FindChild("stat_value").GetComponent<UILabel>().text = HeroStatsTexts.statsText(statKey,value,modifier);
		stat.transform.FindChild("stat_value").GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_"+statKey.ToUpper());
	}
}
