/*
 * Shows and runs the minion level-up for the current totem hero. Initialize records the button
 * type and, for MINIONS, fills the icon, next level, texts, cost grid and stats, then sets the
 * button state. OnClick sends LevelUpMinions to the server, applies it locally and tracks the
 * cost. It then hides this panel, opens the completion popup and broadcasts ABILITY_UPGRADED.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;
using Model;
using InGame.Utils;

public class PanelTotemUnitsUpgrade : MonoBehaviour
{
	public GameObject popupUpgradeComplete;
	public UITexture icon;
	public UnityEngine.GameObject icon_base;
	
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
	/// Set by Initialize and read by SetButtonState and OnClick, so Initialize must run first.
	/// </summary>
	private AbilityButton.button_types button_type;
	
	
	public void Initialize(AbilityButton.button_types button_type)
	{
		popupUpgradeComplete.SetActive(false);
		icon_base.SetActive(false);
		
		var unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data,false);
		this.button_type = button_type;
		var upgrade = Model.Unit.FindUpgrade(unit.name, PlayerProfile.Instance.data, Content.Parser);

		
		if(button_type == AbilityButton.button_types.MINIONS)
		{
			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab + "_minion") as Texture;

			var totem = Content.Parser.totems[unit.name];
			var minion_id = totem.minion;
			var minion = Model.Unit.FindUnit(minion_id, PlayerProfile.Instance.data, true);

			// Shows the level the minion will reach; a minion at level 3 shows 4.
			level_value.text = (minion.level+1).ToString();
			label_title.text = LocUtils.Localize(Content.UnitsData[minion_id].name);
			label_descrip.text = LocUtils.Localize(Content.UnitsData[minion_id].hero_desc);

			grid_requeriments.Initialize(upgrade.auto_cost, unit.name);
		
			ShowUnitStats.abilityTotemUnits(minion.Copy(), grid_stats, stat_prefab, 0);
			SetButtonState(upgrade, unit, minion);
		}
	}
	
	/// <summary>
	/// The button needs the auto_cost resources and a hero level above the minion's; a null upgrade
	/// leaves the requirement false. Example: hero 5 and minion 5 disable the button and show the
	/// requirement asking for hero level 6.
	/// </summary>
	private void SetButtonState(ServiceMessages.Upgrade upgrade, ServiceMessages.Unit totem, ServiceMessages.Unit minion)
	{
  		bool requirement = false;
		if(button_type == AbilityButton.button_types.MINIONS)
		{
			
			if(upgrade!=null)
				requirement = Model.Profile.Have(upgrade.auto_cost,PlayerProfile.Instance.data);
			
			button_upgrade.isEnabled = ( requirement &&
							  					totem.level > minion.level );
			label_requeriment.text = LocUtils.Localize("TID_YOU_NEED_HERO_LEVEL",LocUtils.Localize(Content.UnitsData[totem.name].name),(minion.level+1).ToString());
			label_requeriment.gameObject.SetActive(totem.level <= minion.level);
			
		}

		grid_button.repositionNow = true;
	}
	
	public void OnClick()
	{
		
		ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
		var unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data,false);

		if(button_type == AbilityButton.button_types.MINIONS)
		{
			var message = Message.Create("LevelUpMinions", CurrentHero.id);
			ClientSession.instance.Send(message);	
								
			// Applied locally right after sending, so the minion read below reflects the local
			// level-up when it is tracked.
			Model.Unit.LevelUpMinions(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);

			var totem = Content.Parser.totems[unit.name];
			var minion_id = totem.minion;
			ServiceMessages.Unit minion = Model.Unit.FindUnit(minion_id, PlayerProfile.Instance.data, true);
			
			TrackingClient.trackCost(upgrade.auto_cost, "minion_level_up", minion.name, minion.level.ToString());
			TrackingClient.trackLevelUp(minion.level.ToString(), "minion");
		}
		
		// The completion popup is filled before it is shown; its OnDisable later asks for the
		// player level-up popup.
		gameObject.SetActive(false);
		displayPopupUpgradeTotemUnitsComplete();
		Messenger.Broadcast(MessengerEventsEnum.ABILITY_UPGRADED);
	}
		
	private void displayPopupUpgradeTotemUnitsComplete()
	{
		popupUpgradeComplete.GetComponent<PopupUpgradeTotemUnitsComplete>().Initialize(button_type);
		popupUpgradeComplete.SetActive(true);
	}

	
}
