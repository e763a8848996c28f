/*
 * Shows the current army's hero icons in slots and the summed DPS, HP and mana stats. It refreshes
 * on every enable and on TEAM_CHANGED, which it listens to from Awake until OnDestroy.
 */
using Lanes;
using UnityEngine;
using Inventory;
using InGame.Utils;


public class PanelSelectTeamManager : MonoBehaviour {

	public WarLobbySlotController[] slots;
	const float MANA_RELOAD_FACTOR = 500.0f;

	public UILabel mana_value;
	public UILabel dps_value;
	public UILabel hp_value;

	void Awake()
	{
		Messenger.AddListener(MessengerEventsEnum.TEAM_CHANGED,InvokerChanged);
	}


	void OnDestroy ()
	{
		Messenger.RemoveListener(MessengerEventsEnum.TEAM_CHANGED,InvokerChanged);
	}

	void OnEnable () 
	{
		SetHeroImages();
		UpdateStats();
	}

	void SetHeroImages ()
	{
		int i = 0;
		PlayerProfile profile = PlayerProfile.Instance;

		ServiceMessages.Army army = profile.data.armies[profile.data.currentArmy];
		// Hero i goes into slots[i], so slots needs at least as many entries as the army has
		// heroes.
		foreach (var heroName in army.heroes) {
			ServiceMessages.Unit hero = Model.Unit.FindUnit(heroName, profile.data);
			int tier          = hero.GetTier();
			int level         = hero.level;
			slots[i].SetHeroIconWarLobby(heroName,tier,level);
			++i;
		}
	}

	void InvokerChanged ()
	{
		SetHeroImages();
		UpdateStats();
	}

	void UpdateStats ()
	{
		int  dps  = 0;
		int  hp   = 0;
		float mana = 0;
		PlayerProfile profile = PlayerProfile.Instance;

		if ( profile == null || profile.data == null || profile.data.armies.Count < 1 ) return;
		var army = profile.data.armies[profile.data.currentArmy];
		foreach (var heroName in army.heroes) {
			dps  += CoreContent.Units[heroName].stats.dps;
			hp   += CoreContent.Units[heroName].stats.hp;
			// Mana is the sum of reload rates times 500, truncated for display. For example, rates
			// 0.01 and 0.02 give 15.0, shown as "15".
			mana += CoreContent.Units[heroName].stats.mana_reload_rate * MANA_RELOAD_FACTOR;
		}
		dps_value.text  = dps.ToString();
		hp_value.text   = hp.ToString();
		mana_value.text = ((int)mana).ToString();
	}
}
