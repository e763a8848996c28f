/*
 * Shows the current hero's spell or minion ability as it will be at the next level, with its
 * description, stats, upgrade cost rows and an upgrade button. Initialize chooses spell or minion
 * data by button type and stores that type for SetButtonState and the completion popup. OnClick
 * sends the upgrade message, applies it to the local profile, tracks it, hides this panel and
 * opens the completion popup.
 */
using UnityEngine;
using System.Linq;
using ServiceMessages;
using Lanes;
using Common;
using Model;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class PanelAbility : MonoBehaviour
{
    public GameObject popupUpgradeComplete;
	public UITexture icon;
	public GameObject base_icon;
    public UILabel level_value;
	public UILabel label_descrip;
	public UILabel label_title;
    public UILabel label_requeriment;
	public UIGrid grid_stats;
    public UIGrid grid_button;
    public GameObject stat_prefab;
    public UIButton button_upgrade;
    public GridBundles grid_requeriments;
    /// <summary>
    /// Set in Initialize and read later by SetButtonState and by the completion popup.
    /// </summary>
    AbilityButton.button_types button_type;

    public void Initialize(AbilityButton.button_types button_type) {
        popupUpgradeComplete.SetActive (false);
		ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id,PlayerProfile.Instance.data,false);
        ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
        this.button_type = button_type;

		if (button_type == AbilityButton.button_types.SPELLS) {
			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab+"_powerup_icon") as Texture;
			base_icon.SetActive(true);
			// Displays the next level, so power_level 2 shows 3.
			level_value.text = (unit.power_level+1).ToString();
			label_descrip.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].powerup_desc);
			label_title.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].powerup_title);
            // With no spell cost the requirement grid is not refilled, so it keeps the rows from
            // the previous Initialize.
            if (upgrade.powerup_cost != null)
                grid_requeriments.Initialize(upgrade.powerup_cost,CurrentHero.id);
            ShowUnitStats.ability(Lanes.CoreContent.Units[unit.name].active, unit.power_level, grid_stats, stat_prefab);

		} else if(button_type == AbilityButton.button_types.MINIONS) {
			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab+"_minion") as Texture;
			base_icon.SetActive(false);
			// Same next-level display as for spells, using auto_level.
			level_value.text = (unit.auto_level+1).ToString();
			label_descrip.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].auto_desc);
			label_title.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].auto_title);
            if (upgrade.auto_cost != null)
                grid_requeriments.Initialize(upgrade.auto_cost, CurrentHero.id);
            ShowUnitStats.ability(Lanes.CoreContent.Units[unit.name].automatic, unit.auto_level, grid_stats, stat_prefab);
        }
        SetButtonState(upgrade,unit);
	}

    /// <summary>
    /// The button needs the shown ability's cost to be affordable and the hero level to exceed
    /// that ability's level (the spell's, or the minions' on the minion panel).
    /// </summary>
    private void SetButtonState(ServiceMessages.Upgrade upgrade, ServiceMessages.Unit unit) {
        bool canUpgrade = false;
        bool minions = button_type == AbilityButton.button_types.MINIONS;
        int abilityLevel = minions ? unit.auto_level : unit.power_level;
        if (upgrade != null) {
            canUpgrade = Model.Profile.Have(minions ? upgrade.auto_cost : upgrade.powerup_cost, PlayerProfile.Instance.data);
        }
        // The hero level must be strictly above the ability level. A level-4 hero with a level-4
        // ability stays disabled even when the cost is covered; at hero level 5 it enables.
        button_upgrade.isEnabled = (canUpgrade && unit.level>abilityLevel);
		// The text asks for one level above the ability, so ability level 4 asks for hero level 5.
		label_requeriment.text = LocUtils.Localize ("TID_YOU_NEED_HERO_LEVEL", LocUtils.Localize (Content.UnitsData [unit.name].name), (abilityLevel+1).ToString ());
		// The level requirement text shows only when the hero level does not exceed the
		// ability's level.
		label_requeriment.gameObject.SetActive (unit.level<=abilityLevel);
        // Lays the grid out again, since the requirement label may have just been shown or hidden.
        grid_button.repositionNow = true;
    }

	public void OnClick()
	{
        // The upgrade is read before LevelUpPowerup runs, so trackCost gets the cost found for the
        // level being left.
        ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
        ServiceMessages.Unit unit = PlayerProfile.Instance.data.units.Where(o => o.name == CurrentHero.id).FirstOrDefault();
		ServiceMessages.Message m = ServiceMessages.Message.Create("UnitLevelUpPowerup",CurrentHero.id);
		Lanes.ClientSession.instance.Send(m);
        Model.Unit.LevelUpPowerup (CurrentHero.id, PlayerProfile.Instance.data,Content.Parser);
        TrackingClient.trackCost(upgrade.powerup_cost, "powerup_level_up", CurrentHero.id, (unit.power_level).ToString());
        TrackingClient.trackLevelUp((unit.power_level).ToString(),"powerup");
		// The panel hides itself first, then the completion popup is initialized with the same
		// button type and shown.
		this.gameObject.SetActive (false);
        displayPopupUpgradeAbilityComplete();
        // Broadcast last, after the local profile already holds the new level.
        Messenger.Broadcast(MessengerEventsEnum.ABILITY_UPGRADED);
	}

    private void displayPopupUpgradeAbilityComplete() {
        popupUpgradeComplete.GetComponent<PopupUpgradeAbilityComplete>().Initialize(this.button_type);
        popupUpgradeComplete.SetActive(true);
    }
}
