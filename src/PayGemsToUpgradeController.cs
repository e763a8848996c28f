using System;
using UnityEngine;
using Common;
using Lanes;

/// <summary>
/// Speed-up of the running hero upgrade (PAY_GEMS_TO_UPGRADE from the hero profile or a hero card):
/// when the profile holds the gems the time left costs, the lobby is asked to take them and finish the
/// upgrade, then for the profile, whose PROFILE_LOADED the speed-up buttons wait for; otherwise the
/// no-gems popup is asked for.
/// </summary>
public class PayGemsToUpgradeController : MonoBehaviour
{
	void Awake()
	{
		Messenger<Parameters>.AddListener(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, PayGemsToUpgrade);
	}

	void OnDestroy()
	{
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, PayGemsToUpgrade);
	}

	void PayGemsToUpgrade(Parameters param)
	{
		ServiceMessages.PlayerProfileData profile = PlayerProfile.Instance.data;
		if (profile.unit_upgrade == null)
			return;

		int cost = Model.Unit.CostToFinishUpgrade(profile, Content.Parser, CurrentServerTime.Instance.now());
		if (profile.gems < cost)
		{
			Messenger.Broadcast(MessengerEventsEnum.SHOW_POPUP_NO_GEMS);
			return;
		}

		ClientSession.instance.Send(Model.Unit.PAY_GEMS_TO_UPGRADE);
		ClientSession.instance.Send("ProfileRequest");

		TimeSpan remainingTime = TimeSpan.FromMilliseconds(double.Parse(param.ParseString("remainingTime", "0")));
		TrackingClient.trackSkipTimer(remainingTime, "hero_level_up", profile.unit_upgrade.unit, cost);
		TrackingClient.trackSpendCurrency("gems", cost, "hero_level_up", profile.unit_upgrade.unit);
	}
}
