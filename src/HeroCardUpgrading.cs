/*
 * Shows the upgrade state on a hero card. After enabling, it checks whether the profile's ongoing
 * unit upgrade belongs to the parent card's hero and, if so, shows the content and the speed-up
 * button. A TIMER_HERO_UPGRADE_FINISHED broadcast, heard only while enabled, swaps speed-up for
 * the ready button. Speed-up asks for a gem payment and reopens the hero once PROFILE_LOADED
 * arrives.
 */
using UnityEngine;
using System.Collections;

public class HeroCardUpgrading : MonoBehaviour {

    public GameObject content;
    public GameObject button_speed_up;
    public GameObject button_ready;
    public UILabel time_value;
    public GameObject parent;

    private string hero_name;
    string tmp_hero_name;

    void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED,TimerHeroUpgradeFinished);

        button_speed_up.SetActive(false);
        content.SetActive(false);
        button_ready.SetActive(false);

        // The check waits until the end of the frame, so it reads the parent card's heroName as it
        // stands after that frame; until then every part stays hidden.
        StartCoroutine(isUpgrading());
    }

    IEnumerator isUpgrading()
    {
        yield return new WaitForEndOfFrame();

        ServiceMessages.UnitUpgrade unit_upgrade = PlayerProfile.Instance.data.unit_upgrade;
        hero_name = parent.GetComponent<HeroCardController>().heroName;

		if(unit_upgrade != null && unit_upgrade.unit == hero_name)
		{
			button_ready.SetActive(false);
			button_speed_up.SetActive(true);
			content.SetActive(true);
		}
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
    }

    private void TimerHeroUpgradeFinished()
    {
        button_speed_up.SetActive(false);
        button_ready.SetActive(true);
    }
    
    public void OnButtonReadyPressed()
    {
        if (PlayerProfile.Instance.data.unit_upgrade == null)
        {
            Debug.Log("ERROR: Esto no deberia ocurrir");
            return;
        }

        // Opens the upgrading hero in the header panel and sends UnitIsUpgradeReady to the server.
        // With no upgrade in the profile, it only logs.
        PanelHeaderManager.instance.HeroButtonClicked(PlayerProfile.Instance.data.unit_upgrade.unit, true, false);
        Lanes.ClientSession.instance.Send("UnitIsUpgradeReady");

    }

    public void OnButtonSpeedUpPressed()
    {
        // The name is kept in tmp_hero_name, so ProfileLoaded reopens the hero that was upgrading
        // when the button was pressed. The remaining time goes out in milliseconds as a string.
        tmp_hero_name = PlayerProfile.Instance.data.unit_upgrade.unit;
        System.TimeSpan remainingTime = time_value.GetComponent<TimerHeroUpgrade>().remainingTime;

        Common.Parameters eventParams = new Common.Parameters();
        eventParams.Add("remainingTime", remainingTime.TotalMilliseconds.ToString());

        if(PanelHeaderManager.instance.moreOptions) PanelHeaderManager.instance.moreOptions.Hide();
        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, eventParams);
        // The listener is removed before it is added, so repeated presses do not register it
        // twice. ProfileLoaded removes it again, so it handles a single profile load.
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED,ProfileLoaded);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
    }

    private void ProfileLoaded()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        loadHeroUpgradePopup(tmp_hero_name);
    }

    private void loadHeroUpgradePopup(string unit)
    {
        PanelHeaderManager.instance.HeroButtonClicked(unit, true, false);
        Messenger.Broadcast(MessengerEventsEnum.IS_UPGRADE_READY);
    }
}
