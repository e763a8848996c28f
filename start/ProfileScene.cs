// The sponsored-hero part of the "Main_Menu" scene that Unity's scene file and prefabs would hold: the video advert
// controller, the army panel's sponsored check (run each time the panel opens) and its sponsored popup with the hero's
// avatar, level, remaining time and the watch-video button.
// MenuScene.Build calls ProfileScene.Build(header) once the header and its panels are there.
using UnityEngine;

public static class ProfileScene
{
	public static void Build(PanelHeaderManager header)
	{
		new GameObject("AdsController", typeof(AdsController));
		GameObject army = header.panelArmy;
		army.AddComponent<SponsoredCheck>();
		GameObject sponsored = MenuScene.Child(army, "Sponsored PopUp");
		sponsored.SetActive(false);
		SponsoredPopUp popUp = sponsored.AddComponent<SponsoredPopUp>();
		popUp.popUp = MenuScene.Child(sponsored, "PopUp");
		popUp.buttonViewAd = MenuScene.Child(popUp.popUp, "Button View Ad", typeof(BoxCollider), typeof(UIButton));
		popUp.buttonViewAd.GetComponent<UIButton>().onClick.Add(new EventDelegate(popUp.OnWatchVideoButtonClicked));
		MenuScene.Fill(popUp, popUp.popUp, false);
		sponsored.SetActive(true);
	}
}
