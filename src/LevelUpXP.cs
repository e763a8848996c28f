/*
 * Handles SHOW_POPUP_PLAYER_LEVELUP for as long as this object exists. When the profile's
 * xp_level_up flag is set, it fills in the level numbers and reward box icon, opens the panel,
 * claims the reward, requests the profile and broadcasts PLAYER_LEVELUP. Otherwise it broadcasts
 * PLAY_ANIM_HERO_LEVEL_UP. If levels are still pending, a coroutine waits for the panel to close
 * and then runs the same handler again.
 */
using UnityEngine;
using System.Collections;
using Model;
using Lanes;
using Common;
using GameObject = UnityEngine.GameObject;

public class LevelUpXP : MonoBehaviour {
    public GameObject panel_level_up;
    public UILabel value_old;
    public UILabel value_new;
    public UISprite box_icon;

    void Awake ()
    {
        Messenger<Parameters>.AddListener(MessengerEventsEnum.SHOW_POPUP_PLAYER_LEVELUP, showPopup);
    }

    void OnDestroy ()
    {
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.SHOW_POPUP_PLAYER_LEVELUP, showPopup);
    }

    void showPopup(Parameters parameters)
    {
		if (PlayerProfile.Instance.data.xp_level_up) {
			int player_level = Profile.GetLevel (PlayerProfile.Instance.data, Content.Parser);
			// Shows a single step, from the current level minus the pending levels to one above
			// it. For example, level 7 with 2 pending shows 5 to 6.
			value_old.text = (player_level - PlayerProfile.Instance.data.xp_level_up_nlevels).ToString ();
			value_new.text = (player_level - PlayerProfile.Instance.data.xp_level_up_nlevels + 1).ToString ();

			//Get Box
			ServiceMessages.Bundle reward = Content.xp [player_level.ToString ()].reward;
			if (reward.gachas.Count>0) {
				Box box = Content.Boxes[reward.gachas[0].type.ToString()];
				box_icon.spriteName = box.image;
			}

			//Show popup
			string source = parameters.ParseString("source",string.Empty);
			panel_level_up.SetActive(true);
			// The box HUD is on only for the "heroprofile" source. GachaNotificationPanelLevelUp
			// then skips its own GACHA_BOX_LEVEL_UP broadcast, because it only broadcasts when the
			// HUD is off.
			panel_level_up.GetComponent<GachaNotificationPanelLevelUp>().boxHUD.SetActive(source=="heroprofile");

			if (parameters.ParseString("source", string.Empty) == "warlobby")
            {
				Parameters parametersGacha = new Parameters();
				// Sends an empty string, not "0", when there are no unopened boxes.
				string unopened = PlayerProfile.Instance.data.gachas.Count != 0? PlayerProfile.Instance.data.gachas.Count.ToString () : string.Empty;
				parametersGacha.Add("current_boxes", unopened);
				parametersGacha.Add("block", "true");
				Messenger<Parameters>.Broadcast(MessengerEventsEnum.GACHA_BOX_LEVEL_UP, parametersGacha);
            }

			Lanes.ClientSession.instance.Send("ProfileClaimLevelUpReward");
			Lanes.ClientSession.instance.Send("ProfileRequest");
			Messenger<Parameters>.Broadcast (MessengerEventsEnum.PLAYER_LEVELUP, new Parameters ());

			TrackingClient.trackPlayerLevelUpXP ();

			// Nothing here lowers xp_level_up_nlevels. The repeated call reads whatever the
			// profile holds once the panel closes.
			if (PlayerProfile.Instance.data.xp_level_up_nlevels != 0) {
				StartCoroutine (multipleLevelUp (parameters));
			}

		} else {
			Messenger.Broadcast(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP);
		}
    }

    IEnumerator multipleLevelUp(Parameters parameters) {
        while (panel_level_up.activeSelf) {
            yield return null;
        }
        showPopup(parameters);
    }

}
