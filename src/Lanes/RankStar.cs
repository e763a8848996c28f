/*
 * Data record for a rank and star step with a title and instant and season reward Bundles.
 */
using Common;
using ServiceMessages;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{rank}.{stars}")]
    public class RankStar
    {
        public int rank;
        public int stars;
        public string title;
        public Bundle instant_reward;
        public Bundle season_reward;
    }
} //Lanes
