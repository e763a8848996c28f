/*
 * Runs a monthly season cycle from the local clock. When a profile's stored season is older than
 * the current month, it grants the season reward for the rank held, records that rank, pushes the
 * rank back toward 25, clears recent wins and restarts rank rewards.
 */
using System;
using Common;
using Lanes;
using ServiceMessages;

namespace Model
{
	public class Season
	{
        
		public const string REMAINING_SECONDS = "SesonRemainingSeconds";
		public const string RANKING = "SeasonRanking";
		public const string RANK_POSITION = "SeasonRankPosition";
		public const string RESET_NEW_SEASON_FLAG = "SeasonResetNewSeasonFlag";

		public static int Current()
		{
			DateTime now = DateTime.Now;
			// Counts months since year zero, so going from December to January still rises by one.
			return (now.Year * 12 + now.Month);
		}

		public static int RemainingSeconds()
		{
			DateTime now = DateTime.Now;
			DateTime endDT = new DateTime(now.AddMonths(1).Year, now.AddMonths(1).Month, 1);
			return (int)((endDT - now).TotalSeconds);
		}
        
		public static void CheckSeason(PlayerProfileData profile, MetaContentParser content)
		{
			int season = Current();
            
			if(profile.season < season)
			{
				profile.season = season;
				profile.new_season = true;
                
				string current = profile.pub.rank.ToString();
                
				if(content.seasonRewards.ContainsKey(current))
				{
					Profile.Reward(content.seasonRewards[current].reward, profile, content);
				}
                
				// Saved before LowerRank changes pub.rank.
				profile.last_season_rank = profile.pub.rank;
				LowerRank(profile, content);
				profile.pub.last_wins.Clear();
                
                Rank.RestartSeason(profile, content, profile.pub.rank);
			}else if(profile.season > season)
			{
				Logger.LogError(string.Format("User {0} came from the future season {1} while the current is {2}", profile.pub.id, profile.season, season));
				profile.season = season;
			}else
			{
				profile.new_season = false;
			}
		}

		private static void LowerRank(PlayerProfileData profile, MetaContentParser content)
		{
			// Rank 10 gives 15 steps from rank 25 with 0 stars; each step adds a star, and going
			// past the rank's star count drops the rank by one.
			int starsToLower = 25 - profile.pub.rank;
			profile.pub.rank = 25;
			profile.stars = 0;

			while(starsToLower > 0)
			{
				profile.stars++;
				if(profile.stars > content.rankStars[profile.pub.rank.ToString()].stars)
				{
					profile.stars = 0;
					profile.pub.rank--;
				}

				starsToLower--;
			}
		}
	}
}
