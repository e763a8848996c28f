/*
 * While enabled, listens for HERO_IS_NEW. On that message it clears the current hero's new flag on
 * the server and in the local profile, and tracks an unlock event. After a three-second delay it
 * shows the hero-unlocked popup with its tweens restarted.
 */
using UnityEngine;
using System.Collections;
using Model;
using Lanes;
using Common;
using GameObject = UnityEngine.GameObject;

public class HeroIsNew : MonoBehaviour {
    public GameObject popup_hero_unlocked;

    void OnEnable() {

        // The popup is hidden on every enable, so it only appears through the delayed coroutine.
        popup_hero_unlocked.SetActive (false);
        Messenger.AddListener(MessengerEventsEnum.HERO_IS_NEW, OnHeroIsNew);
    }

    void OnDisable() {

        Messenger.RemoveListener(MessengerEventsEnum.HERO_IS_NEW, OnHeroIsNew);
    }

    void OnHeroIsNew ()
    {
        StartCoroutine(showPopup(popup_hero_unlocked,3));
        // The flag is cleared right away; only the popup waits for the coroutine.
        Lanes.ClientSession.instance.Send("UnitIsNotNew", CurrentHero.id);
        Model.Unit.UnitIsNotNew(CurrentHero.id, PlayerProfile.Instance.data);

        TrackingClient.trackCustomEvent("unlock_character", Tracking.Parameters(
                                                                new string[]{
                    "user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString(),
                    "character_id", CurrentHero.id,
                    "character_type", Content.UnitsData[CurrentHero.id].category.ToString(),
                    "is_spender", (!PlayerProfile.Instance.data.has_purchased)? bool.FalseString : bool.TrueString
                }));
    }

    IEnumerator showPopup(GameObject popup, float wait)
    {
        yield return new WaitForSeconds(wait);
        ShowPanelAndTweens(popup);
    }

    void ShowPanelAndTweens(GameObject go)
    {
        go.SetActive (true);
        // Passing true includes inactive children, so tweens under disabled objects also restart
        // from their beginning.
        UITweener[] tweens = go.GetComponentsInChildren<UITweener> (true);
        foreach (UITweener tween in tweens) {
            tween.ResetToBeginning ();
            tween.PlayForward ();
        }
    }
}
