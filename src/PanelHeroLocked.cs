/*
 * Shows a locked hero's name, token icon and unlock text, and switches between a requirement view
 * and an info view with scrolling icons. isShowingInfo remembers the view across createPanel calls
 * and resets to requirements on each enable. The navigation info button is hidden while this panel
 * is enabled and shown again on disable.
 */
using UnityEngine;
using Lanes;
using Common;
using Model;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class PanelHeroLocked : MonoBehaviour
{
	public GameObject body_req_siblings;
    public GameObject body_req_parent;
    public UILabel unit_name;
	public GameObject scrollViewIcons;
	public UI2DSprite avatar_requirement;
    public GameObject requeriments_locked_icon;
    public UISprite token_icon;
    public GameObject navigationInfoButton;

    string token_name;
    bool isShowingInfo;

    void OnEnable(){
        isShowingInfo = false;
        navigationInfoButton.SetActive(false);
        scrollViewIcons.SetActive(false);
    }

    void OnDisable(){
        navigationInfoButton.SetActive(true);
    }

    public void createPanel()
    {
        unit_name.text = LocUtils.Localize(Lanes.Content.UnitsData[CurrentHero.id].name);
        token_name = Lanes.Content.UnitsData[CurrentHero.id].token_name;
		token_icon.spriteName = token_name + "_token2d";
		// populatePopup turns the requirement text on, so the info branch must run after it to
		// hide the text again.
		populatePopup ();
        if (isShowingInfo) {
            // Icons are refilled only when the info view is restored here; showInfo on its own
            // just reveals the scroll view.
            scrollViewIcons.GetComponent<FillGridIconsDescHero>().populateIcons();
			showInfo ();
		} else {
			showRequeriments ();
		}
    }

	void populatePopup(){
		body_req_parent.SetActive (true);
        body_req_parent.GetComponent<UILabel>().text = LocUtils.Localize("TID_UNLOK_PARENT_TEXT", LocUtils.Localize(Content.Tokens[token_name].name));
	}

    public void showInfo(){
        isShowingInfo = true;
        scrollViewIcons.SetActive (true);
		body_req_parent.SetActive (false);
    }

    public void showRequeriments(){
        isShowingInfo = false;
        scrollViewIcons.SetActive(false);
		body_req_parent.SetActive (true);
    }
}
