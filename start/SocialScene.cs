// The social part of the "Main_Menu" scene that Unity's scene file and prefabs would hold, in the header's clans panel
// (with its header button and the count of rank rewards to claim): the season leaderboard (TopRanking with its slot prefab, the other player's profile panel,
// the season's month and time left) and the rank ladder (PanelFriendsRanking with the badge prefabs and the rank
// rewards), plus the friends list holder (FriendsManager) and AvatarManager.
// MenuScene.Build calls SocialScene.Build(header).
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Menus.PanelControllers.Ranking;
using UnityEngine;
using static SceneParts;

public static class SocialScene
{
	public static void Build(PanelHeaderManager header)
	{
		new GameObject("FriendsManager", typeof(FriendsManager));
		new GameObject("AvatarManager", typeof(AvatarManager));
		GameObject panel = header.panelClans;
		panel.name = "Panel Social";
		GameObject button = Child(header.gridButtons.gameObject, "Button Social", typeof(BoxCollider), typeof(UIButton));
		button.SetActive(false);
		button.AddComponent<MenuButtonController>().panel = panel;
		button.AddComponent<RankNotification>().notification = Child(button, "Notification", typeof(UILabel));
		button.SetActive(true);
		SeasonRanking(Child(panel, "Panel Season Ranking"));
		RankLadder(Child(panel, "Panel Rank Ladder"));
		Fill(Child(panel, "Button Share", typeof(BoxCollider), typeof(UIButton)).AddComponent<ShareSheetButton>()).text = "TID_SHARE_INVITE";
		Child(panel, "Button WhatsApp", typeof(BoxCollider), typeof(UIButton)).AddComponent<WhatsAppShareButton>().shareText = "TID_SHARE_INVITE";
		Child(panel, "Button Facebook", typeof(BoxCollider), typeof(UIButton), typeof(EnableOnFacebook));
	}

	/// <summary>
	/// The leaderboard: the scrolled grid of ranking slots, the player's overlaid slot, the profile panel a slot opens.
	/// </summary>
	static void SeasonRanking(GameObject panel)
	{
		panel.SetActive(false);
		TopRanking top = panel.AddComponent<TopRanking>();
		top.scroll = Child(panel, "Scroll View", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
		top.grid = Child(top.scroll.gameObject, "Grid", typeof(UIGrid)).GetComponent<UIGrid>();
		top.slotPrefab = UnityHost.CreatePrefab("Ranking Slot", typeof(UIWidget), typeof(BoxCollider), typeof(UIButton));
		RankingSlot slot = Fill(top.slotPrefab.AddComponent<RankingSlot>(), top.slotPrefab, true, "button");
		slot.button = top.slotPrefab.GetComponent<UIButton>();
		top.panelProfile = Child(panel, "Panel Friend Profile");
		AddFriend addFriend = Fill(Child(top.panelProfile, "Add Friend").AddComponent<AddFriend>());
		addFriend.content.AddComponent<BoxCollider>();
		addFriend.content.AddComponent<UIButton>().onClick.Add(new EventDelegate(addFriend.Add));
		Fill(top.panelProfile.AddComponent<FriendProfileManager>()).addFriend = addFriend;
		top.panelProfile.SetActive(false);
		Fill(top);
		Fill(Child(panel, "Time To End Season").AddComponent<TimeToEndSeason>());
		Fill(Child(panel, "Season").AddComponent<SeasonController>());
		panel.SetActive(true);
	}

	/// <summary>
	/// The ladder: a badge per rank (stars, friends at that rank), the elite badge, and the centred rank's rewards.
	/// </summary>
	static void RankLadder(GameObject panel)
	{
		panel.SetActive(false);
		PanelFriendsRanking ladder = panel.AddComponent<PanelFriendsRanking>();
		ladder.scrollView = Child(panel, "Scroll View", typeof(UIPanel), typeof(UIScrollView));
		UIPanel clip = ladder.scrollView.GetComponent<UIPanel>();
		clip.clipping = UIDrawCall.Clipping.SoftClip;
		clip.baseClipRegion = new Vector4(0, 0, 1000, 300);
		ladder.grid = Child(ladder.scrollView, "Grid", typeof(UIGrid), typeof(UICenterOnChild));
		ladder.grid.GetComponent<UIGrid>().cellWidth = 200;
		// The ladder reads the centred badge off the clip offset, the grid centred on the panel.
		ladder.grid.transform.localPosition = new Vector3(-(Lanes.Content.RankStars.Count - 1) * 200 / 2f, 0, 0);
		GameObject friends = UnityHost.CreatePrefab("Friends At Rank", typeof(BoxCollider));
		AnimationFriendsController animation = Fill(friends.AddComponent<AnimationFriendsController>(), friends, true);
		foreach (GameObject layout in new[] { animation.friend1, animation.friend2, animation.friend3, animation.friend4, animation.friend5 })
			Fill(layout.AddComponent<AnimationFriendsLogic>(), layout, true);
		ladder.badge_prefab = UnityHost.CreatePrefab("Badge", typeof(BoxCollider));
		BadgeLogic badge = Fill(ladder.badge_prefab.AddComponent<BadgeLogic>(), ladder.badge_prefab, true, "friends_prefab");
		badge.friends_prefab = friends;
		Part(badge.badge_star_prefab, true, "won", typeof(GameObject));
		ladder.badge_elite_prefab = UnityHost.CreatePrefab("Badge Elite", typeof(BoxCollider));
		Fill(ladder.badge_elite_prefab.AddComponent<BadgeEliteLogic>(), ladder.badge_elite_prefab, true, "friends_prefab").friends_prefab = friends;
		ladder.rewards = Child(panel, "Rewards");
		RankingReward rewards = Fill(ladder.rewards.AddComponent<RankingReward>(), ladder.rewards, false, "claim_button");
		rewards.grid.AddComponent<UIGrid>();
		rewards.claim_button = Child(ladder.rewards, "Button Claim", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>();
		rewards.claim_button.onClick.Add(new EventDelegate(rewards.ClaimOnClick));
		// The grid lays out the two reward panels; the box, its claim button and mark belong to the instant one.
		Under(rewards.grid, rewards.instant_reward_panel, rewards.season_reward_panel);
		Under(rewards.instant_reward_panel, rewards.box_icon, rewards.claimed_notification, rewards.claim_button.gameObject, rewards.instant_reward_label.gameObject);
		Under(rewards.box_icon, rewards.box_icon_sprite.gameObject);
		Under(rewards.season_reward_panel, rewards.season_reward_label.gameObject, rewards.grid_season_reward.gameObject);
		foreach (GameObject item in new[] { rewards.item_1, rewards.item_2, rewards.item_3 })
		{
			Under(rewards.grid_season_reward.gameObject, item);
			Child(item, "amount", typeof(UILabel));
			Child(item, "icon", typeof(UISprite));
		}
		Fill(ladder);
		FriendsRanking rows = Child(panel, "Friends Ranking").AddComponent<FriendsRanking>();
		rows.grid = Child(rows.gameObject, "Grid", typeof(UIGrid), typeof(UICenterOnChild));
		rows.rowPrefab = UnityHost.CreatePrefab("Friend Ranking Row");
		Fill(rows.rowPrefab.AddComponent<FriendRankingRow>(), rows.rowPrefab, true);
		Fill(rows);
		panel.SetActive(true);
	}

	/// <summary>
	/// The parts moved under parent, as the scene file nests them.
	/// </summary>
	static void Under(GameObject parent, params GameObject[] parts)
	{
		foreach (GameObject part in parts)
			part.transform.SetParent(parent.transform, false);
	}

	/// <summary>
	/// What the scene file would hold in the component's own public object fields still empty (other than skip): a part
	/// named after the field with the field's component, itself filled when it is one of the game's components; four parts
	/// for an object array. Parts go under parent (default: the component's object); a prefab's parts belong to the prefab.
	/// </summary>
	static T Fill<T>(T component) where T : Component
	{
		return Fill(component, component.gameObject, false);
	}

	static T Fill<T>(T component, GameObject parent, bool prefab, params string[] skip) where T : Component
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
		{
			if (field.GetValue(component) != null || skip.Contains(field.Name))
				continue;
			if (field.FieldType == typeof(GameObject[]))
				field.SetValue(component, Enumerable.Range(0, 4).Select(i => (GameObject)Part(parent, prefab, field.Name + i, typeof(GameObject))).ToArray());
			else if (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
			{
				object part = Part(parent, prefab, field.Name, field.FieldType);
				field.SetValue(component, part);
				if (part is MonoBehaviour game && field.FieldType.Assembly == typeof(TopRanking).Assembly)
					Fill(game, game.gameObject, prefab);
			}
		}
		return component;
	}
}
