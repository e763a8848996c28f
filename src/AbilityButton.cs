using UnityEngine;
using Lanes;

/// <summary>
/// The ability button of the hero profile: a leader's minions (MINIONS) or another hero's spell (SPELLS). A click
/// opens the ability's upgrade panel, or its max-level panel once the minions or the spell are at MAX_UNIT_LEVEL.
/// </summary>
public class AbilityButton : MonoBehaviour
{
	public enum button_types { SPELLS, MINIONS }

	public PanelAbility panelAbility;
	public PanelAbilityMaxLevel panelAbilityMaxLevel;
	public PanelTotemUnitsUpgrade panelTotemUnitsUpgrade;
	public PanelTotemUnitsMaxLevel panelTotemUnitsMaxLevel;

	void OnClick()
	{
		ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data);
		int maxLevel = Content.Globals.GetInt("MAX_UNIT_LEVEL");
		if (Content.UnitsData[CurrentHero.id].category == Common.Category.Invoker)
		{
			if (Model.Unit.FindUnit(Content.Parser.totems[unit.name].minion, PlayerProfile.Instance.data, true).level >= maxLevel)
			{
				panelTotemUnitsMaxLevel.gameObject.SetActive(true);
				panelTotemUnitsMaxLevel.Initialize(button_types.MINIONS);
			}
			else
			{
				panelTotemUnitsUpgrade.gameObject.SetActive(true);
				panelTotemUnitsUpgrade.Initialize(button_types.MINIONS);
			}
		}
		else if (unit.power_level >= maxLevel)
		{
			panelAbilityMaxLevel.gameObject.SetActive(true);
			panelAbilityMaxLevel.Initialize(button_types.SPELLS);
		}
		else
		{
			panelAbility.gameObject.SetActive(true);
			panelAbility.Initialize(button_types.SPELLS);
		}
	}
}
