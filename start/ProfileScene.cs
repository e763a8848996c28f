// The player's profile part of the "Main_Menu" scene that Unity's scene file and prefabs would hold: the profile panel
// the header's avatar opens, with the player's avatar, the avatar buttons (one per hero, coloured where an achievement
// gave its avatar) and the flag buttons; and the sponsored-hero part: the video advert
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
		GameObject sponsored = SceneParts.Child(army, "Sponsored PopUp");
		sponsored.SetActive(false);
		SponsoredPopUp popUp = sponsored.AddComponent<SponsoredPopUp>();
		popUp.popUp = SceneParts.Child(sponsored, "PopUp");
		popUp.buttonViewAd = SceneParts.Child(popUp.popUp, "Button View Ad", typeof(BoxCollider), typeof(UIButton));
		popUp.buttonViewAd.GetComponent<UIButton>().onClick.Add(new EventDelegate(popUp.OnWatchVideoButtonClicked));
		MenuScene.Fill(popUp, popUp.popUp, false);
		sponsored.SetActive(true);

		GameObject panel = SceneParts.Child(header.transform.parent.gameObject, "Panel User Profile");
		panel.SetActive(false);
		header.avatarWidget.gameObject.AddComponent<BoxCollider>();
		header.avatarWidget.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => panel.SetActive(true)));
		UserProfileController user = panel.AddComponent<UserProfileController>();
		user.avatar = SceneParts.Child(panel, "Avatar").AddComponent<UserAvatar>();
		MenuScene.Fill(user.avatar);
		UIScrollView scrollView = SceneParts.Child(panel, "Scroll View", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();

		GameObject avatars = SceneParts.Child(scrollView.gameObject, "Avatars", typeof(UIGrid));
		avatars.GetComponent<UIGrid>().maxPerLine = 4;
		FillAvatarSelectors selectors = avatars.AddComponent<FillAvatarSelectors>();
		selectors.scrollView = scrollView;
		selectors.setSelectedAvatar = avatars.AddComponent<SetSelectedAvatar>();
		selectors.avatarButtonPrefab = UnityHost.CreatePrefab("Avatar Button", typeof(BoxCollider), typeof(UIButton), typeof(UIDragScrollView));
		Part(selectors.avatarButtonPrefab, "sprite_avatar_circle", typeof(UISprite));
		selectors.avatarButtonPrefab.AddComponent<SelectAvatar>().frame = Part(selectors.avatarButtonPrefab, "Frame");
		selectors.avatarButtonPrefab.GetComponent<SelectAvatar>().frame.SetActive(false);
		MenuScene.Fill(selectors);

		GameObject flags = SceneParts.Child(scrollView.gameObject, "Flags", typeof(UIGrid));
		flags.GetComponent<UIGrid>().maxPerLine = 4;
		FillFlags fill = flags.AddComponent<FillFlags>();
		fill.scrollView = scrollView;
		fill.userProfileController = user;
		fill.flagButtonPrefab = UnityHost.CreatePrefab("Flag Button", typeof(BoxCollider), typeof(UIButton), typeof(UIDragScrollView), typeof(UIWidget), typeof(SetFlag));
		Part(fill.flagButtonPrefab, "flag_icon", typeof(UISprite));
		Part(fill.flagButtonPrefab, "Region_Label", typeof(UILabel));
		Part(fill.flagButtonPrefab, "Current Flag").SetActive(false);
	}

	static GameObject Part(GameObject prefab, string name, params System.Type[] components)
	{
		GameObject part = UnityHost.CreatePrefab(name, components);
		part.transform.SetParent(prefab.transform, false);
		return part;
	}
}
