/*
 * Fills a max-level ability panel for the current hero. For the spell button type it sets the
 * powerup icon, the localized title and description, and the stats through
 * ShowUnitStats.abilityMaxLevel. Any other button type leaves the panel unchanged.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;
using Common;
using Model;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class PanelAbilityMaxLevel : MonoBehaviour
{
	public UITexture icon;
	public GameObject icon_base;
	public UILabel label_descrip;
	public UILabel label_title;
	public UIGrid grid_stats;
	public GameObject stat_prefab;

    public void Initialize(AbilityButton.button_types button_type) {
        ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id,PlayerProfile.Instance.data,false);

		if (button_type == AbilityButton.button_types.SPELLS) {
            // The texture is loaded from Resources using the unit's prefab name plus a fixed
            // suffix; the same path PanelAbility uses for its spell icon.
            icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab + "_powerup_icon") as Texture;
			icon_base.SetActive(true);
			label_descrip.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].powerup_desc);
			label_title.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].powerup_title);
            ShowUnitStats.abilityMaxLevel(Lanes.CoreContent.Units[unit.name].active, unit.power_level, grid_stats, stat_prefab);
		}
	}
}
