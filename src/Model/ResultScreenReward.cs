/*
 * Gives a profile that lacks one a new accumulated score record with zero score, zero last box and
 * the current local time as its start; existing records are left as they are.
 */
using System;
using ServiceMessages;
using Lanes;


namespace Model
{
    public class ResultScreenReward
    {
        public const string GET_REWARD = "getReward";
        public const string ANSWER = "resultReward";
        public static void Validate(PlayerProfileData profile)
        {
            if (profile.accumulatedScore == null)
            {
                profile.accumulatedScore = new AccumulatedScore();
                profile.accumulatedScore.score = 0;
                profile.accumulatedScore.started = DateTime.Now;
                profile.accumulatedScore.last_box = 0;
            }
        }
    }
}
