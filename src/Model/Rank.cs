/*
 * Keeps per-rank reward flags in the profile's ranking_rewards list, indexed by rank number,
 * alongside content.rankStars entries keyed by the rank as a string. FillFirstTime and
 * ValidateNumOfRankRewards size the list to match the content, UnlockReward sets the unlocked
 * flag, and ClaimReward grants the reward once through canClaimReward. RestartSeason clears both
 * flags and records the season's starting rank, which both unlocking and claiming compare against.
 */
using System;
using ServiceMessages;
using Lanes;

namespace Model
{
	public class Rank
	{
		public const string CAN_CLAIM = "CanClaim";
		public const string CLAIM = "Claim";
        
		/// <summary>
		/// All four checks must pass, and the rank must be a valid index into both the content
		/// table and the profile list.
		/// </summary>
		public static bool canClaimReward(PlayerProfileData profile, MetaContentParser content, int rank)
		{
			if(content.rankStars[rank.ToString()].instant_reward == null)
				return false;
            
			if(!profile.ranking_rewards[rank].unlocked)
				return false;
            
			if(profile.ranking_rewards[rank].claimed)
				return false;
            
            // Mudança de rank no meio da temporada - Caso abaixe (inválido) ou suba (postergado) precisamos considerar o rank inicial da temporada
            if (rank > profile.initial_season_rank)
                return false;

            return true;
        }
        
		public static void ClaimReward(PlayerProfileData profile, MetaContentParser content, int rank)
		{
			if(!canClaimReward(profile, content, rank))
				return;
            
			// Marked claimed before the reward is granted, so a second call fails canClaimReward.
			profile.ranking_rewards[rank].claimed = true;
			Profile.Reward(content.rankStars[rank.ToString()].instant_reward, profile, content);
		}
        
		public static void UnlockReward(PlayerProfileData profile, MetaContentParser content, int rank)
		{
			if(content.rankStars[rank.ToString()].instant_reward == null)
				return;
            
			if(profile.pub.rank != rank)
				return;
            
			// Only ranks below the season's starting rank unlock: with initial rank 10, reaching
			// rank 9 unlocks but rank 10 does not.
			if(rank >= profile.initial_season_rank)
				return;
            
			if(profile.ranking_rewards[rank].unlocked)
				return;
            
			profile.ranking_rewards[rank].unlocked = true;
		}
        
		public static void FillFirstTime(PlayerProfileData profile, MetaContentParser content)
		{
            // Zero means no starting rank has been recorded yet.
            if (profile.initial_season_rank == 0)
                profile.initial_season_rank = profile.pub.rank;

			int count = content.rankStars.Count;
			while(profile.ranking_rewards.Count < count)
			{
				RankingRewards reward = new RankingRewards();
				reward.claimed = false;
				reward.unlocked = false;
				profile.ranking_rewards.Add(reward);
			}
            
			ValidateNumOfRankRewards(profile, content);
		}
        
        public static void ValidateNumOfRankRewards(PlayerProfileData profile, MetaContentParser content)
        {
            // the profile must only contain the ammount of current rank rewards, no more and no less
            int count = content.rankStars.Count;

            if (profile.ranking_rewards.Count > count)
            {
                // Example: 25 rank entries and 27 rewards removes 2 entries starting at index 25.
                profile.ranking_rewards.RemoveRange(count, (profile.ranking_rewards.Count-count));
            }

            if (profile.ranking_rewards.Count < count)
            {
                // FillFirstTime calls back here, but its loop has already filled the list, so
                // neither branch runs again.
                FillFirstTime(profile, content);
            }
        }

        public static void RestartSeason(PlayerProfileData profile, MetaContentParser content, int initial_rank)
        {
            profile.initial_season_rank = initial_rank;

            // Rankings rewards restart
            for (int i = 0; i < profile.ranking_rewards.Count; i++)
            {
                profile.ranking_rewards[i].unlocked = false;
                profile.ranking_rewards[i].claimed = false;
            }
        }
    }
}
