using Common;
using Lanes;
using ServiceMessages;

namespace Model
{
	/// <summary>
	/// Achievement rules: each profile entry counts its content condition until the goal, then
	/// can be claimed once for its reward.
	/// </summary>
	public class Achievements
	{
		public const string CLAIM = "AchievementsClaim";
		public const string MARK_SEEN = "AchievementsMarkSeen";

		/// <summary>
		/// Counts the trigger on every entry not yet completed, with the same rules as quest
		/// conditions; an entry reaching its goal is completed.
		/// </summary>
		public static void OnTrigger(EGameMode gameMode, PlayerProfileData profile, MetaContentParser content, TriggerContext context)
		{
			foreach (ServiceMessages.Achievement entry in profile.achievements)
			{
				if (entry.completed || !content.achievements.ContainsKey(entry.id))
					continue;

				Lanes.Achievement achievement = content.achievements[entry.id];
				Quests.UpdateCondition(gameMode, content, context, achievement.condition, ref entry.value);
				if (entry.value >= GetGoal(achievement, content))
					entry.completed = true;
			}
		}

		/// <summary>
		/// The goal is the condition's repeat count; a condition missing from content needs one.
		/// </summary>
		public static int GetGoal(Lanes.Achievement achievement, MetaContentParser content)
		{
			return content.conditions.ContainsKey(achievement.condition) ? content.conditions[achievement.condition].repeat : 1;
		}

		public static bool CanClaim(ServiceMessages.Achievement entry)
		{
			return entry.completed && !entry.claimed;
		}

		public static bool CanClaim(PlayerProfileData profile, MetaContentParser content, int index)
		{
			return index >= 0 && index < profile.achievements.Count && CanClaim(profile.achievements[index]);
		}

		/// <summary>
		/// Claimed is set before paying out, so a repeated claim pays nothing.
		/// </summary>
		public static void Claim(PlayerProfileData profile, MetaContentParser content, int index)
		{
			if (!CanClaim(profile, content, index))
				return;

			ServiceMessages.Achievement entry = profile.achievements[index];
			entry.claimed = true;
			Lanes.Achievement achievement = content.achievements[entry.id];
			if (achievement.reward != null)
				Profile.Reward(achievement.reward, profile, content);
		}

		public static void MarkAsSeen(PlayerProfileData profile, int index, bool seen)
		{
			profile.achievements[index].seen = seen;
		}
	}
}
