/*
 * While enabled, routes HERO_PROFILE_NAVIGATION messages for the current hero. "show" either loads
 * the hero, sets up the locked panel, or hides all navigation and hands off to HERO_IS_NEW. "info"
 * opens the info panel.
 */
using UnityEngine;
using Common;
using GameObject = UnityEngine.GameObject;

public class NavigationController : MonoBehaviour
{
    bool FullScreen = false;
    public GameObject panelHeroLocked;
    public GameObject panelProfileHero;
    public GameObject containerOptNavigations;
    public GameObject backButton;
    public GameObject panelHeroInfo;
    public GameObject panelHeroUnlocked;

    void OnEnable(){
        FullScreen = false;
        Messenger<Parameters>.AddListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, startNavigation);
    }

    void OnDisable(){
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, startNavigation);
    }

    void startNavigation(Parameters parameters)
    {
        // Both containers are switched on first, and showHero or showInfo then hides what does not
        // apply. Any other action leaves both on.
        panelProfileHero.SetActive(true);
        containerOptNavigations.SetActive (true);
        if (parameters.ParseString ("action", string.Empty) == "show") {
            showHero(CurrentHero.id);
        }

        if (parameters.ParseString("action", string.Empty) == "info") {
            showInfo(CurrentHero.id);
        }
    }

    void showHero(string hero_name){
        ServiceMessages.Unit unit = Model.Unit.FindUnit(hero_name, PlayerProfile.Instance.data,false);
        bool sponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data,Lanes.Content.Parser,hero_name);
        // Owned (level above zero) or sponsored heroes that are not new are loaded. Level-zero
        // unsponsored heroes get the locked panel. New heroes hide everything and broadcast
        // HERO_IS_NEW. A new, level-zero, unsponsored hero meets both of the last two conditions,
        // so the locked panel is built and played, then hidden again.
        if (!FullScreen && (unit.level>0 || sponsored) && !unit.isNew) {
            panelHeroLocked.SetActive(false);
            Messenger.Broadcast(MessengerEventsEnum.LOAD_HERO);
        }
        if (!FullScreen && (unit.level == 0 && !sponsored)) {
            panelProfileHero.SetActive(false);
            panelHeroLocked.SetActive(true);
            panelHeroLocked.GetComponent<PanelHeroLocked>().createPanel();
            PlayTweens.ResetAndPlay(panelHeroLocked, 0);
        }
        if (!FullScreen && unit.isNew) {
            panelHeroLocked.SetActive(false);
            panelProfileHero.SetActive(false);
            containerOptNavigations.SetActive(false);
            backButton.SetActive(false);
            Messenger.Broadcast (MessengerEventsEnum.HERO_IS_NEW);
        }
    }

    void showInfo(string hero_name){
        // Hides both hero panels before the info popup is built and its tweens play.
        panelHeroLocked.SetActive(false);
        panelProfileHero.SetActive(false);
        panelHeroInfo.SetActive(true);
        panelHeroInfo.GetComponent<PanelInfo>().createPopup(hero_name);
        PlayTweens.ResetAndPlay(panelHeroInfo,5);
    }
}
