/*
 * Fills one achievement row from the player's progress entry and the achievement definition, and
 * handles the claim button. Setup keeps the filler, profile and index for later, then writes the
 * name, condition, progress and state toggles from `profile.achievements[index]`. Setup also marks
 * a newly claimable entry as seen, both in the profile and on the server. SetReward picks the
 * reward icon and amount. Claim checks again that the entry can be claimed, records analytics,
 * claims on the server and in the local profile, then asks the filler to reload.
 */
using UnityEngine;
using ServiceMessages;
using Model;
using Lanes;
using InGame.Utils;

public class AchievementWidgetController : MonoBehaviour 
{
	public const string DEFAULT_ACHIEVEMENT_NAME = "TID_ACHIEVEMENT_DEFAULT_NAME";
	public const string DEFAULT_ACHIEVEMENT_OBJECTIVE = "TID_QUEST_DEFAULT_OBJECTIVE";
	public const string ICON_CURRENCY = "icon_currency";
	public const string ICON_TOKEN_FORMAT = "{0}_token";

	public UISprite image;
	public UILabel nameLabel;
	public UILabel conditionLabel;
	public UILabel progressLabel;
	public UISprite progressBar;
	public UISprite rewardType;
	public UILabel rewardAmount;
	public UISprite avatar;
	public GameObject inProgress;
	public GameObject claimButton;
	public GameObject completed;
	public GameObject info;
	public GameObject reward;
    public GameObject claimableUnseen;

    public UIAtlas gemAtlas;
	public UIAtlas tokenAtlas;
	public UIAtlas materialAtlas;
	public UIAtlas gachaAtlas;

	PlayerProfileData playerProfile;
	int achievementIndex;
	FillAchievements fillAchievements;

	public void Setup(FillAchievements filler, PlayerProfileData profile, int index, Lanes.Achievement achievement)
	{
		playerProfile = profile;
		achievementIndex = index;
		fillAchievements = filler;

		// The entry at `index` holds the player's progress, while `achievement` holds the
		// definition. Callers must pass a matching pair.
		var entry = profile.achievements[index];

		if (image)
			image.spriteName = achievement.image;

		if (nameLabel)
		{
			var text = LocUtils.Localize(achievement.name);
			// If localizing the achievement's own name gives null or empty text, the default name
			// key is shown instead.
			nameLabel.text = !string.IsNullOrEmpty(text) ? text : LocUtils.Localize(DEFAULT_ACHIEVEMENT_NAME);
		}

		if (conditionLabel)
			conditionLabel.text = QuestUtils.BakeConditionText(achievement.text, achievement.textArgs);

		int goal = Achievements.GetGoal(achievement, Content.Parser);

		if (progressLabel)
			progressLabel.text = entry.value.ToString() + '/' + goal.ToString();

		if (progressBar)
			progressBar.fillAmount = (float)entry.value / (float)goal;

		// The info object shows only once progress has started and the achievement is not yet
		// completed.
		info.SetActive(entry.value > 0 && !entry.completed);

        bool claimable = Achievements.CanClaim(entry);

        claimButton.SetActive(claimable);

        // The unseen badge is set from the entry's `seen` flag before the marking below runs, so
        // it still shows during this display.
        if (claimableUnseen) 
			claimableUnseen.SetActive (claimable && !entry.seen);

		// A claimable, unseen entry is marked as seen in the local profile and the same index is
		// sent to the server, so both record it.
		if (claimable && !entry.seen) 
		{
			Achievements.MarkAsSeen (profile, index, true);
			ClientSession.instance.Send("AchievementsMarkSeen", index, true);
		}


		// This uses the non-short-circuit `&` on two bools, which gives the same result as `&&`.
		// The completed mark needs both completed and claimed.
		completed.SetActive(entry.completed & entry.claimed);
		reward.SetActive(!entry.claimed);
		// The avatar starts hidden on every setup, and SetReward turns it back on only for avatar
		// rewards.
		avatar.gameObject.SetActive(false);

		SetReward(achievement);
	}

	void SetReward(Lanes.Achievement achievement)
	{
		// When there is no definition or no reward, the reward widgets keep whatever they showed
		// before.
		if (achievement == null || achievement.reward == null)
			return;

		// Only one reward kind is displayed, chosen in this order: gachas, tokens, materials,
		// avatar, then gems. Within that kind only the first item is shown.
		if (achievement.reward.gachas.Count > 0)
		{
			if (rewardType)
			{
				rewardType.atlas = gachaAtlas;
				// The box image is looked up by the gacha type's string form. The amount is left
				// blank because no quantity is shown for boxes.
				rewardType.spriteName = Content.Boxes[achievement.reward.gachas[0].type.ToString()].image;
			}

			if (rewardAmount)
			{
				rewardAmount.text = string.Empty;
			}
		}
		else if (achievement.reward.tokens.Count > 0)
		{
			if (rewardType)
			{
				rewardType.atlas = tokenAtlas;
				// The sprite name is the token's name with "_token" appended. For example, a token
				// named "x" gives "x_token".
				rewardType.spriteName = string.Format(ICON_TOKEN_FORMAT, Content.Tokens[achievement.reward.tokens[0].id].name);
			}

			if (rewardAmount)
			{
				rewardAmount.text = achievement.reward.tokens[0].quantity.ToString();
			}
		}
		else if (achievement.reward.materials.Count > 0)
		{
			if (rewardType)
			{
				rewardType.atlas = materialAtlas;
				rewardType.spriteName = Content.Materials[achievement.reward.materials[0].id].icon;
			}

			if (rewardAmount)
			{
				rewardAmount.text = achievement.reward.materials[0].quantity.ToString();
			}
		}
		else if (achievement.reward.avatar != string.Empty)
		{
			// For an avatar reward the amount and type icon are hidden, and the avatar sprite is
			// shown on its own from the gacha atlas.
			rewardAmount.gameObject.SetActive(false);

			if (rewardType)
			{
				rewardType.gameObject.SetActive(false);
			}

			if (avatar)
			{
				avatar.gameObject.SetActive(true);
				avatar.atlas = gachaAtlas;
				avatar.spriteName = achievement.reward.avatar + "_token2d";
			}
		}
		else
		{
			// When no other reward kind applies, the gem count is shown with the currency icon.
			if (rewardType)
			{
				rewardType.atlas = gemAtlas;
				rewardType.spriteName = ICON_CURRENCY;
			}

			if (rewardAmount)
			{
				rewardAmount.text = achievement.reward.gems.ToString();
			}
		}
	}

	public void Claim()
	{
		// UPDATING MODEL
		if (Achievements.CanClaim(playerProfile, Content.Parser, achievementIndex))
		{
			// TrackClaim reads the entry and the player level from the profile, so it runs while
			// the profile is still in its pre-claim state.
			TrackClaim();		// has to be done before Claim

			ClientSession.instance.Send("AchievementsClaim", achievementIndex);

			Achievements.Claim(playerProfile, Content.Parser, achievementIndex);

			// The filler reloads the list from the profile after the local claim.
			fillAchievements.Reload();
		}
	}

	/// <summary>
	/// Sends a "complete_achievement" event carrying the achievement id and player level. It then
	/// reports the reward from the achievement's content definition, tagged "achievement_claim".
	/// </summary>
	private void TrackClaim()
	{
		var entry = playerProfile.achievements[achievementIndex];

        string eventName = "complete_achievement";
        System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
        parameters.Add("achievement_id", entry.id);
        parameters.Add("user_level", Profile.GetLevel(playerProfile, Content.Parser).ToString());
        TrackingClient.trackCustomEvent(eventName, parameters);

        TrackingClient.trackReward(Content.Achievements[entry.id].reward, "achievement_claim", entry.id);
	}
}
