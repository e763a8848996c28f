/*
 * Fills an info panel about the current totem hero's minion. For the MINIONS button type, it loads
 * the minion icon from Resources, looks up the totem's minion in the profile, and shows its
 * localized title, description and stats; other types only hide the icon base.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;
using Model;
using InGame.Utils;

public class PanelTotemUnitsMaxLevel : MonoBehaviour
{	
	public UITexture icon;
	public GameObject icon_base;
	
	public UILabel label_descrip;
	public UILabel label_title;
	
	
	public UIGrid grid_stats;
	public GameObject stat_prefab;
	
	public void Initialize(AbilityButton.button_types button_type)
	{
		icon_base.SetActive(false);
		
		ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data,false);
		if(button_type == AbilityButton.button_types.MINIONS)
		{
			// The texture path is Powerups/ plus the hero's prefab name plus _minion; if nothing
			// loads, the texture ends up null.
			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab + "_minion") as Texture;

			var minion_id = Content.Parser.totems[unit.name].minion;
			var minion = Model.Unit.FindUnit(minion_id, PlayerProfile.Instance.data, true);

			label_descrip.text = LocUtils.Localize(Content.UnitsData[minion_id].hero_desc);
			label_title.text = LocUtils.Localize(Content.UnitsData[minion_id].name);

			ShowUnitStats.abilityTotemUnits(minion.Copy(), grid_stats,stat_prefab, 0);
		}
		
	}
	
}
